using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the commands on a named view: the view the context menu was opened on
    /// ("ContextView"), else the view shown ("ViewSelection"). An edit is made on the recipe's
    /// view ("Recipe") and reaches the document ("ProjectDoc") as the recipe is regenerated; the
    /// project is then no longer saved ("IsProjectSaved").
    /// </summary>
    public abstract class ViewCommand : WorkstationCommand
    {
        protected ViewCommand(string commandName, string displayText) : base(commandName, displayText)
        {
            AddParameter<ICadScriptDocument>(VariableNames.Recipe, CoreParameterDirection.Input);
            AddParameter<ICadDocument>(VariableNames.ProjectDoc, CoreParameterDirection.Input);
            AddParameter<ViewId>(VariableNames.ContextView, CoreParameterDirection.Input);
            AddParameter<ViewSelection>(VariableNames.ViewSelection, CoreParameterDirection.Input);
        }

        protected ICadScriptDocument Recipe => Get<ICadScriptDocument>(VariableNames.Recipe);

        protected ICadDocument Document => Get<ICadDocument>(VariableNames.ProjectDoc);

        protected ViewSelection ViewSelection => Get<ViewSelection>(VariableNames.ViewSelection);

        protected ViewId TargetViewId
        {
            get
            {
                var contextView = Get<ViewId>(VariableNames.ContextView);
                return contextView != ViewId.InvalidId ? contextView : ViewSelection?.ViewId ?? ViewId.InvalidId;
            }
        }

        public override bool CanExecute => TargetViewId != ViewId.InvalidId;

        /// <summary>
        /// The view as the document has it, user view or imported.
        /// </summary>
        protected INamedView GetDocumentView() =>
            Document?.GetProduct().GetViewById(TargetViewId) ?? throw new CommandCannotExecuteException("No view is chosen.");

        /// <summary>
        /// The view as the recipe keeps it, for an edit.
        /// </summary>
        protected INamedView GetRecipeView() =>
            Recipe?.GetViewById(TargetViewId) ?? throw new CommandCannotExecuteException("The chosen view is not a view of the recipe.");

        /// <summary>
        /// Gives the edited recipe views to the document and marks the project unsaved.
        /// </summary>
        protected void RecordEdit()
        {
            Recipe.RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType.Save, ECadCommandType.Save, new ProgressTracker());
            Set(VariableNames.IsProjectSaved, false);
        }

        /// <summary>
        /// For the commands that select: what the pick finds in the view becomes the selection
        /// ("CoreSelectionList").
        /// </summary>
        protected void SelectInView(Func<EvaluatedNamedView, IEnumerable<ICadOccurrence>> pick)
        {
            var evaluatedView = new EvaluatedNamedView(GetDocumentView(), Document, null);
            Get<IBasicSelection>(VariableNames.CoreSelectionList).MakeCurrentSelectionAndEliminateDuplicates(pick(evaluatedView).Select(RichSelection.MakeSelectedItemFromOccurrence));
        }

        protected void AddSelectionInput() => AddParameter<IBasicSelection>(VariableNames.CoreSelectionList, CoreParameterDirection.Input);

        /// <summary>
        /// For the commands that edit: the script puts this into "IsProjectSaved" after a run.
        /// </summary>
        protected void AddProjectSavedOutput() => AddParameter<bool>(VariableNames.IsProjectSaved, CoreParameterDirection.Output);
    }
}
