/*
 * Overwrites the recipe's selected view from the renderer, tree provider and selection that the
 * script binds to the inputs. It first runs the same collapsed-assembly capture check as the frame
 * update. It clears the dirty flag only when the updated view is the one currently selected, then
 * records the edit.
 */
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// The view takes what the 3D view shows now: shown occurrences, camera, placements,
    /// clipping. Its name, queries and default stay.
    /// </summary>
    public class UpdateViewCommand : ViewCommand
    {
        public UpdateViewCommand() : base("UpdateView", "Update View")
        {
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
            AddParameter<ITreeObjectProvider>(VariableNames.TreeObjectProvider, CoreParameterDirection.Input);
            AddSelectionInput();
            AddProjectSavedOutput();
        }

        public override void Execute(object commandParameter)
        {
            var view = GetRecipeView();
            var renderer = Get<ICoreRenderer>(VariableNames.RenderView);
            var treeObjectProvider = Get<ITreeObjectProvider>(VariableNames.TreeObjectProvider);
            var factory = new ViewFactory();
            // The check comes before UpdateView, so a refused capture changes nothing in the view.
            if (factory.CheckIfCurrentViewCanBeCaptured(renderer, treeObjectProvider, Document, Recipe) == ViewFactory.Error.CannotTargetEntitiesUnderCollapsedAssembly)
                throw new CommandCannotExecuteException("Entities under collapsed assemblies cannot be used in views or animations. If you un-collapse the assembly, you will be able to target those entities individually.");

            factory.UpdateView(view, Document, renderer, treeObjectProvider, Get<IBasicSelection>(VariableNames.CoreSelectionList), Recipe);
            // When ViewSelection is null the comparison is false and the dirty flag is left alone.
            if (ViewSelection?.ViewId == view.ViewId)
                ViewSelection.IsViewDirty = false;
            RecordEdit();
        }
    }
}
