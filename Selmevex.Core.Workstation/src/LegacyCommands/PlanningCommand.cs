using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the commands of the inspection and process planning tabs: they edit the recipe
    /// ("Recipe") and give the result to the document ("ProjectDoc") on what is selected
    /// ("CoreSelectionList"); an edit leaves the project unsaved ("IsProjectSaved").
    /// </summary>
    public abstract class PlanningCommand : WorkstationCommand
    {
        protected PlanningCommand(string commandName, string displayText) : base(commandName, displayText)
        {
            AddParameter<ICadScriptDocument>(VariableNames.Recipe, CoreParameterDirection.Input);
            AddParameter<ICadDocument>(VariableNames.ProjectDoc, CoreParameterDirection.Input);
            AddParameter<IBasicSelection>(VariableNames.CoreSelectionList, CoreParameterDirection.Input);
            AddParameter<bool>(VariableNames.IsProjectSaved, CoreParameterDirection.Output);
        }

        protected ICadScriptDocument Recipe => Get<ICadScriptDocument>(VariableNames.Recipe) ?? throw new CommandCannotExecuteException("There is no recipe.");

        protected ICadDocument Document => Get<ICadDocument>(VariableNames.ProjectDoc) ?? throw new CommandCannotExecuteException("There is no CAD document.");

        protected ICadProduct Product => Document.GetProduct();

        protected IBasicSelection Selection => Get<IBasicSelection>(VariableNames.CoreSelectionList);

        /// <summary>
        /// The selection read against the document and recipe.
        /// </summary>
        protected RichSelection CurrentSelection => new RichSelection(Selection, Product, Recipe);

        protected void RecordEdit() => Set(VariableNames.IsProjectSaved, false);

        private IBasicSelection watchedSelection;

        /// <summary>
        /// Whether the command can run is asked again when the selection changes.
        /// </summary>
        protected override void OnParameterSet(string parameterName, object value)
        {
            if (parameterName != VariableNames.CoreSelectionList || ReferenceEquals(value, watchedSelection))
                return;
            if (watchedSelection != null)
                watchedSelection.SelectionChanged -= SelectionChanged;
            watchedSelection = value as IBasicSelection;
            if (watchedSelection != null)
                watchedSelection.SelectionChanged += SelectionChanged;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs<ISelectedItem> e) => UpdateCanExecute();

        /// <summary>
        /// The selected component occurrences become the selection.
        /// </summary>
        protected void Select(System.Collections.Generic.IEnumerable<ICadOccurrence> occurrences) =>
            Selection.MakeCurrentSelectionAndEliminateDuplicates(occurrences.Select(RichSelection.MakeSelectedItemFromOccurrence));
    }
}
