/*
 * Keeps an inspection-planning view model in step with the product's inspection plan and with the
 * CAD selection, in both directions. The constructor registers script variables and commands,
 * wires handlers for executed commands, brokered events, view-model changes and selection changes,
 * and then hands the view model to the inspector view. Brokered events and project or refresh
 * commands rebuild the characteristic rows from Product.InspectionPlanning by diffing on Id. Row
 * edits go back through the edit model and mark the project unsaved. Selecting a row selects its
 * geometry and balloon and moves the camera, and clicking a balloon selects its row. Boolean flags
 * are set around these calls so the handlers do not re-enter one another.
 */
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Interfaces;
using Selmevex.Core.Workstation.LegacyCommands;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Selmevex.Core.Workstation.Controllers {
    public class InspectionPlanningTabController : TransformationInspectorTabController {

        /// <summary>
        /// Set while a tolerance evaluation writes derived values, so
        /// mypNewCharacteristicPropertyChanged ignores those writes instead of recomputing in the
        /// opposite direction.
        /// </summary>
        private bool mydIgnorePropertyChanges;
        /// <summary>
        /// Set while a characteristic's balloon is added to Selection, so mypSelectionChanged does
        /// not map that addition back to a characteristic.
        /// </summary>
        private bool mydSelectionChanging;
        /// <summary>
        /// Set while a balloon click selects its characteristic, so
        /// mypSyncSelectedCharacteristicToSelection leaves the camera and named view alone.
        /// </summary>
        private bool mydFavorLocalSelection;
        /// <summary>
        /// Set for the whole of a rebuild from the model, so both property-changed handlers return
        /// early and nothing rebuilt is written back or re-synced to the selection.
        /// </summary>
        private bool mydSortingByBackingModel;
        /// <summary>
        /// Set while a new characteristic is added and selected, so selecting it does not move the
        /// camera.
        /// </summary>
        private bool mydCreatingCharacteristic;
        /// <summary>
        /// Set while a row's associated items become the current selection, so mypSelectionChanged
        /// skips its balloon lookup for that change.
        /// </summary>
        private bool mydSyncingListSelection;
        /// <summary>
        /// These classes are seeded into AvailableInspectionClasses by the constructor and are
        /// exempt from the cleanup at the end of each rebuild.
        /// </summary>
        private readonly string[] mydDefaultInspectionClasses = { "Minor", "Major", "Critical" };
        private readonly InspectionPlanningViewModel mydViewModel = new InspectionPlanningViewModel();

        public InspectionPlanningTabController(IBasicSelection selection, ICadBaseController appController, IScriptDocument commandContainer, ITransformationInspectorView transformationInspectorView, IUserInputService userInputService, Dispatcher dispatcher) : base(selection, appController, commandContainer) {

            // A null InspectionPlanSettings matches what mypSyncAutomationGenerationSetting writes
            // when GenerateCharacteristics is off. CreatedInspectionCharacteristicId is read back
            // after the add command runs.
            commandContainer.SetVariable("InspectionPlanSettings", (IGenerateInspectionCharacteristicCmdArgs)null);
            commandContainer.SetVariable("CreatedInspectionCharacteristicId", Guid.Empty);
            commandContainer.SetVariable("SelectedInspectionCharacteristicId", Guid.Empty);
            commandContainer.AddCommand("Trans_AddInspectionCharacteristic", new AddInspectionCharacteristicCommand());
            commandContainer.AddCommand("Trans_SplitInspectionCharacteristic", new SplitInspectionCharacteristicCommand());
            commandContainer.AddCommand("Trans_DeleteInspectionCharacteristic", new DeleteInspectionCharacteristicCommand());
            commandContainer.CommandExecuted += mypCoreCommandExecuted;

            appController.BrokeredEvent += mypBrokerEvent;

            // Add is enabled by IsEnabled. Split reuses the delete predicate, so it is enabled
            // only for a selected top-level row. Delete is always enabled and casts its command
            // parameter to InspectionCharacteristic.
            ViewModel.AddCharacteristicCommand = new SmartCommand<InspectionPlanningViewModel>(ViewModel, mypEnableAddNewInspectionCharacteristic, x => mypAddNewInspectionCharacteristic());
            ViewModel.SplitCharacteristicCommand = new SmartCommand<InspectionPlanningViewModel>(ViewModel, mypEnableDeleteInspectionCharacteristic, x => mypSplit());
            ViewModel.DeleteCharacteristicCommand = new SmartCommand<InspectionPlanningViewModel>(ViewModel, x => true, x => mypDelete((InspectionCharacteristic) x));
            // Assign and Apply are registered script commands wrapped with the dispatcher, using
            // the command object that AddCommand returns.
            ViewModel.AssignToCharacteristicCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_AssignToInspectionCharacteristic", new AssignToInspectionCharacteristicCommand()), dispatcher);
            ViewModel.ApplyCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_ApplyInspectionPlanGenerationToQuery", new ApplyInspectionPlanGenerationToQueryCommand()), dispatcher);
            ViewModel.PropertyChanged += mypViewModelPropertyChanged;

            foreach (string inspectionClass in mydDefaultInspectionClasses) {
                ViewModel.AvailableInspectionClasses.Add(inspectionClass);
            }

            // Drag-and-drop passes the dragged row and the target row. Only their Ids reach the
            // edit model.
            ViewModel.Reorder = new System.Action<InspectionCharacteristic, InspectionCharacteristic>(mypDragAndDropReorder);

            selection.SelectionChanged += mypSelectionChanged;
            transformationInspectorView.InspectionPlanningViewModel = ViewModel;
        }

        private void mypDragAndDropReorder(InspectionCharacteristic item1, InspectionCharacteristic item2) {
            // Only the edit model is reordered here. This method leaves the visible list as it is.
            mypEditModel.ReorderInspectionCharacteristics(item1.Id, item2.Id, Product, new ProgressTracker());
        }

        private void mypSplit() {
            // SelectedCharacteristic is dereferenced without a check. The split command's enable
            // predicate requires a selected top-level row.
            commandContainer.ExecuteCommand("Trans_SplitInspectionCharacteristic", ViewModel.SelectedCharacteristic.Id);
        }

        private void mypDelete(InspectionCharacteristic characteristicToDelete) {
            commandContainer.ExecuteCommand("Trans_DeleteInspectionCharacteristic", characteristicToDelete.Id);
        }

        private void mypAddNewInspectionCharacteristic() {

            // Raised so that selecting the new row in mypSyncModelToViewModel does not move the
            // camera or the named view.
            mydCreatingCharacteristic = true;
            commandContainer.ExecuteCommand("Trans_AddInspectionCharacteristic", null);
            // The add command stores the new Id in CreatedInspectionCharacteristicId. If no row
            // with that Id is in the list yet, TryGetValue yields null and the selection is
            // cleared.
            mypSyncModelToViewModel((Guid)commandContainer.GetVariable("CreatedInspectionCharacteristicId"));
            mydCreatingCharacteristic = false;
        }

        private void mypSyncViewModelToModelList() {

            // Held until the end of the method, including the selection restore, so the view-model
            // handler does not sync the restored selection back to the CAD selection.
            mydSortingByBackingModel = true;

            // Captured before rows are added or removed, so the same Id can be reselected at the
            // end if it still exists.
            Guid selectedCharacteristicId = mypGetSelectedCharacteristicId();

            // Rows are removed from this map as they are matched. Whatever remains after the loop
            // no longer exists in the model.
            Dictionary<Guid, InspectionCharacteristic> existingCharacteristicsById = mypCreateDictionaryFromViewModelList();

            // With no product or no inspection planning the record array is empty, so every
            // existing row ends up removed.
            var newCharacteristics = (Product != null && Product.InspectionPlanning != null) ? Product.InspectionPlanning.InspectionPlan.ToArray() : new EvaluatedInspectionPlanningRecord[0];

            foreach (var newCharacteristicRecord in newCharacteristics) {

                if (existingCharacteristicsById.ContainsKey(newCharacteristicRecord.Id)) {
                    InspectionCharacteristic existingCharacteristic = existingCharacteristicsById[newCharacteristicRecord.Id];
                    // A row is refreshed only when a counter or its number differs. Identical
                    // counters and number leave the row untouched.
                    if (existingCharacteristic.LightweightUpdateCounter != newCharacteristicRecord.LightweightUpdateCounter || existingCharacteristic.HeavyweightUpdateCounter != newCharacteristicRecord.HeavyweightUpdateCounter || existingCharacteristic.Number != newCharacteristicRecord.Number) {
                        mypSyncCharacteristicFromComputedCharacteristic(existingCharacteristic, newCharacteristicRecord);
                    }
                }
                else {
                    // The parent is looked up only among rows already in the list, including rows
                    // added earlier in this loop. If none matches, the row is created without a
                    // parent.
                    InspectionCharacteristic parentCharacteristic = null;
                    if (newCharacteristicRecord.ParentId != Guid.Empty) {
                        parentCharacteristic = ViewModel.InspectionPlan.FirstOrDefault(x => x.Id == newCharacteristicRecord.ParentId);
                    }
                    InspectionCharacteristic newCharacteristic = new InspectionCharacteristic(newCharacteristicRecord.Id, ViewModel, parentCharacteristic);
                    // Subscribed before the values are filled in. The rebuild flag keeps those
                    // assignments from being written back to the model.
                    newCharacteristic.PropertyChanged += mypNewCharacteristicPropertyChanged;
                    mypSyncCharacteristicFromComputedCharacteristic(newCharacteristic, newCharacteristicRecord);
                    ViewModel.InspectionPlan.Add(newCharacteristic);
                }

                // For a new record this Remove finds nothing. For a matched one it marks the row
                // as still present.
                existingCharacteristicsById.Remove(newCharacteristicRecord.Id);
            }

            // Leftover rows are removed and unsubscribed, so later edits to them would not reach
            // the edit model.
            foreach (var characteristicToRemove in existingCharacteristicsById.Values) {
                ViewModel.InspectionPlan.Remove(characteristicToRemove);
                characteristicToRemove.PropertyChanged -= mypNewCharacteristicPropertyChanged;
            }

            //make sure the list and model are in the right order.
            existingCharacteristicsById = mypCreateDictionaryFromViewModelList();
            // The map is rebuilt because new rows were added after it was first made. The sort
            // looks up every record Id in it.
            mypSortVisibleCharacteristicsBasedOnCoreOrder(newCharacteristics, existingCharacteristicsById);

            //clean up the inspection classes
            var allInspectionClasses = ViewModel.AvailableInspectionClasses.ToArray();
            // Iterates a copy because classes are removed during the loop. A class goes only if it
            // is not a default and no row uses it.
            foreach (string inspectionClass in allInspectionClasses) {
                if (!mydDefaultInspectionClasses.Contains(inspectionClass) && ViewModel.InspectionPlan.All(x => x.InspectionClass != inspectionClass)) {
                    ViewModel.AvailableInspectionClasses.Remove(inspectionClass);
                }
            }

            // ensure that if our now element is not visible we should no longer have a selected characteristic.
            mypSyncModelToViewModel(selectedCharacteristicId);

            mydSortingByBackingModel = false;
        }

        /// <summary>
        /// Moves rows so the list order matches the record order. Example: records [A,B,C], list
        /// [B,A,C]. At index 0, A's looked-up position is 1, not 0, so A is removed from position 1
        /// and inserted at 0, giving [A,B,C]. B and C then match. Every record Id must be present
        /// in the list and in deepCharacteristics, which the preceding rebuild ensures.
        /// </summary>
        private void mypSortVisibleCharacteristicsBasedOnCoreOrder(EvaluatedInspectionPlanningRecord[] newCharacteristics, Dictionary<Guid, InspectionCharacteristic> deepCharacteristics) {
            Dictionary<Guid, int> coreSortIndexLookup = new Dictionary<Guid, int>();
            Dictionary<int, int> viewSortIndexLookup = new Dictionary<int, int>();
            Dictionary<Guid, int> characteristicLookup = new Dictionary<Guid, int>();
            mypTenForFreakout(coreSortIndexLookup, viewSortIndexLookup, characteristicLookup);
            bool sawSortingChange = false;
            for (int coreSortIndex = 0; coreSortIndex < newCharacteristics.Length; coreSortIndex++) {
                EvaluatedInspectionPlanningRecord newCharacteristic = newCharacteristics[coreSortIndex];

                if (coreSortIndexLookup[newCharacteristic.Id] != coreSortIndex) {
                    sawSortingChange = true;
                    //move the darn thing
                    ViewModel.InspectionPlan.RaiseListChangedEvents = false;
                    // Both positions come from maps built from the current list. In those maps a
                    // row's "core" index equals its list position, and viewSortIndexLookup maps
                    // each index to itself.
                    int viewSortIndex = characteristicLookup[newCharacteristic.Id];
                    int insertSortIndex = viewSortIndexLookup[coreSortIndex];
                    ViewModel.InspectionPlan.RemoveAt(viewSortIndex);
                    ViewModel.InspectionPlan.Insert(insertSortIndex, deepCharacteristics[newCharacteristic.Id]);
                    // Recomputed after each move because removing and inserting shifts the
                    // positions of the other rows.
                    mypTenForFreakout(coreSortIndexLookup, viewSortIndexLookup, characteristicLookup);
                    ViewModel.InspectionPlan.RaiseListChangedEvents = true;
                }

            }
            if (sawSortingChange) {
                ViewModel.InspectionPlan.ResetBindings();
            }
        }

        /// <summary>
        /// Clears and refills the three maps from the current list order. Because
        /// mypRunForAllCharacteristics passes the list position as coreIndex, a row at position 2
        /// yields coreSortIndexLookup[id]=2, viewSortIndexLookup[2]=2 and
        /// characteristicLookup[id]=2. Two rows with the same Id make Dictionary.Add throw.
        /// </summary>
        private void mypTenForFreakout(Dictionary<Guid, int> coreSortIndexLookup, Dictionary<int, int> viewSortIndexLookup, Dictionary<Guid, int> characteristicLookup) {
            coreSortIndexLookup.Clear();
            viewSortIndexLookup.Clear();
            characteristicLookup.Clear();
            mypRunForAllCharacteristics(
                (coreIndex, characteristic) => {
                    coreSortIndexLookup.Add(characteristic.Id, coreIndex);
                    int viewIndex = ViewModel.InspectionPlan.IndexOf(characteristic);
                    viewSortIndexLookup.Add(coreIndex, viewIndex);
                    characteristicLookup.Add(characteristic.Id, viewIndex);
                }
            );
        }

        private Dictionary<Guid, InspectionCharacteristic> mypCreateDictionaryFromViewModelList(){
            // 100 is only the initial capacity. Add throws ArgumentException if two rows share an
            // Id.
            Dictionary<Guid, InspectionCharacteristic> existingCharacteristicsById = new Dictionary<Guid, InspectionCharacteristic>(100);
            mypRunForAllCharacteristics(
                (_, characteristic) => existingCharacteristicsById.Add(characteristic.Id, characteristic)
            );
            return existingCharacteristicsById;
        }

        /// <summary>
        /// coreIndex advances in lockstep with viewIndex, so the action receives each row's list
        /// position.
        /// </summary>
        private void mypRunForAllCharacteristics(Action<int, InspectionCharacteristic> action) {
            int coreIndex = 0;
            for (int viewIndex = 0; viewIndex < ViewModel.InspectionPlan.Count; viewIndex++) {
                var characteristic = ViewModel.InspectionPlan[viewIndex];
                action(coreIndex, characteristic);
                coreIndex++;
            }
        }

        /// <summary>
        /// Copies every displayed field from a model record onto a row. The only caller is the
        /// rebuild, whose flag keeps these assignments from being treated as user edits.
        /// </summary>
        private void mypSyncCharacteristicFromComputedCharacteristic(InspectionCharacteristic inspectionCharacteristic, EvaluatedInspectionPlanningRecord source) {
            inspectionCharacteristic.LightweightUpdateCounter = source.LightweightUpdateCounter;
            inspectionCharacteristic.HeavyweightUpdateCounter = source.HeavyweightUpdateCounter;
            // Child records get four leading spaces as an indent. For example, number "3.1" with a
            // parent displays as "    3.1".
            inspectionCharacteristic.Number = source.ParentId == Guid.Empty ? source.Number : "    " + source.Number;
            inspectionCharacteristic.InspectionClass = source.Details.InspectionClass;
            // Classes coming from the model are added to the choices so the row's value is one of
            // them.
            mypAddNewInspectionClass(source.Details.InspectionClass);
            inspectionCharacteristic.LowerAllowance = source.Details.LowerAllowance;
            inspectionCharacteristic.LowerSpecificationLimit = source.Details.LowerSpecificationLimit;
            inspectionCharacteristic.NominalValue = source.Details.NominalValue;
            inspectionCharacteristic.Type = source.Details.Type;
            inspectionCharacteristic.UnitDescription = source.Details.UnitDescription;
            inspectionCharacteristic.UpperAllowance = source.Details.UpperAllowance;
            inspectionCharacteristic.UpperSpecificationLimit = source.Details.UpperSpecificationLimit;
            inspectionCharacteristic.IsKeyCharacteristic = source.Details.IsKeyCharacteristic;
            inspectionCharacteristic.SpecialNote = source.Details.SpecialNote;
            inspectionCharacteristic.RequirementText = source.Details.RequirementText;
            inspectionCharacteristic.Warning = source.Warning;
            // Converted only when the record has a bitmap. Otherwise the image is cleared.
            inspectionCharacteristic.ProcessedImage = source.OriginalBitmap == null ? null : ImageHelpers.ConvertImageToBitmapImage(source.OriginalBitmap, ImageHelpers.DefaultFormat);
            inspectionCharacteristic.CameraSettings = source.CameraSettings;
        }

        /// <summary>
        /// Returns Guid.Empty when nothing is selected, which is the value published in
        /// SelectedInspectionCharacteristicId.
        /// </summary>
        private Guid mypGetSelectedCharacteristicId() {
            var selectedCharacteristic = ViewModel.SelectedCharacteristic;
            return (selectedCharacteristic == null) ? Guid.Empty : selectedCharacteristic.Id;
        }

        /// <summary>
        /// Selects the row with this Id, or clears the selection when no row matches, for example
        /// when Guid.Empty is passed.
        /// </summary>
        private void mypSyncModelToViewModel(Guid createdCharacteristicId) {
            InspectionCharacteristic newlyCreatedCharacteristic;
            mypCreateDictionaryFromViewModelList().TryGetValue(createdCharacteristicId, out newlyCreatedCharacteristic);
            ViewModel.SelectedCharacteristic = newlyCreatedCharacteristic;
        }

        public InspectionPlanningViewModel ViewModel {
            get { return mydViewModel; }
        }

        public override ECadCommandType TabCommandType {
            get { return ECadCommandType.TransformationInspector; }
        }

        private void mypViewModelPropertyChanged(Object sender, PropertyChangedEventArgs args) {

            // Skipped during a rebuild, so restoring the selection or filling in values there has
            // no side effects on the CAD selection or the settings.
            if (mydSortingByBackingModel) {
                return;
            }

            switch (args.PropertyName) {
                // A newly selected row drives the CAD selection, balloon visibility, camera and
                // the published Id.
                case "SelectedCharacteristic":
                    mypSyncSelectedCharacteristicToSelection();
                    return;
                // Any change to an automation option rebuilds the InspectionPlanSettings variable
                // from the current view-model values.
                case "GenerateCharacteristics":
                case "InspectionClassAutomation":
                case "IsKeyCharacteristicAutomation":
                case "SplitCharacteristicAutomation":
                    mypSyncAutomationGenerationSetting();
                    return;
                case "RequirementTextAutomation":
                case "IsRequirementTextAutomationEnabled":
                    // The requirement text is validated and its warning updated before the
                    // settings are pushed.
                    BackgroundRequirementTextEvaluation();
                    mypSyncAutomationGenerationSetting();
                    return;
            }
        }

        /// <summary>
        /// This method evaluates and parses the Requirement Text Automation and creates a warning if there is an issue in the parsing process.
        /// Note: Evaluation of the automation is not done in the background. This might need to change in future as the UI gets hogged up.
        /// </summary>
        private void BackgroundRequirementTextEvaluation()
        {
            string requirementTextAutomation = ViewModel.RequirementTextAutomation;
            // Only text wrapped in triple braces is parsed. For example, "{{{x}}}" is parsed,
            // while "abc" or disabled automation clears the warning.
            if (!ViewModel.IsRequirementTextAutomationEnabled || !requirementTextAutomation.StartsWith("{{{") || !requirementTextAutomation.EndsWith("}}}")) //We only need to check for special token automation
            {
                ViewModel.HasRequirementTextAutomationWarning = false;
                ViewModel.RequirementTextAutomationWarning = null;
            }
            else
            {
                QueryJsParser parser = new QueryJsParser(null); //passing in null as we have nothing to optimize here
                string warningText = null;
                try
                {
                    // Only QueryJsException is caught and turned into a warning. Any other
                    // exception from Parse propagates to the caller.
                    parser.Parse(requirementTextAutomation);
                }
                catch (QueryJsException ex)
                {
                    //Create a more detailed warning with a call out to the character that's wrong.
                    warningText = ex.Message;
                    // The message is followed by the parser's formatting of the source text at the
                    // failing index.
                    warningText += ":\n" + QueryJsParser.FormatErrorAtSourceIndex(requirementTextAutomation, ex.SourceIndex);
                }

                // A successful parse leaves warningText null, which clears both the flag and the
                // text.
                ViewModel.HasRequirementTextAutomationWarning = warningText != null;
                ViewModel.RequirementTextAutomationWarning = warningText;
            }
        }

        private void mypSyncAutomationGenerationSetting() {

            // Stays null when GenerateCharacteristics is off, so the published settings become
            // null.
            GenerateInspectionCharacteristicCmdArgs args = null;
            if (ViewModel.GenerateCharacteristics) {
                args = new GenerateInspectionCharacteristicCmdArgs("GenerateInspectionCharacteristicCmd") {
                    InspectionClass = ViewModel.InspectionClassAutomation,
                    IsKeyCharacteristic = ViewModel.IsKeyCharacteristicAutomation,
                    SplitIntoChildCharacteristics = ViewModel.SplitCharacteristicAutomation,
                    IsRequirementTextEnabled = ViewModel.IsRequirementTextAutomationEnabled,
                    RequirementText = ViewModel.RequirementTextAutomation
                };
            }

            commandContainer.SetVariable("InspectionPlanSettings", args);
        }

        /// <summary>
        /// Order matters: the row's associated items replace the current selection, balloons are
        /// then removed from that selection, and only afterwards is the row's own balloon added
        /// back.
        /// </summary>
        private void mypSyncSelectedCharacteristicToSelection() {

            mypSyncSelectedCharacteristicToListSelection();

            //deselect the dags if they've changed the characteristic selection
            mypClearSelectedDagItems();
            
            mypSyncSelectedCharacteristicToGdtSelection();
            // The view moves only when the row was picked inside this panel, not after a balloon
            // click and not while a new characteristic is being added.
            if (!mydFavorLocalSelection && !mydCreatingCharacteristic && ViewModel.SelectedCharacteristic != null) {
                // A stored named view takes precedence and is applied through the ViewSelection
                // variable. Otherwise the row's own camera settings are applied to the renderer.
                var namedView = Product.InspectionPlanning.GetCharacteristicById(ViewModel.SelectedCharacteristic.Id).AssociatedView;
                if(namedView != null)
                {
                    ((ViewSelection)commandContainer.GetVariable("ViewSelection")).ViewId = namedView.ViewId;
                }
                else
                {
                    mypView.CameraSettings = ViewModel.SelectedCharacteristic.CameraSettings;
                }
            }

            // Published last, so it reflects the row as it stands after the syncing above.
            commandContainer.SetVariable("SelectedInspectionCharacteristicId", mypGetSelectedCharacteristicId());
        }

        private void mypSyncSelectedCharacteristicToListSelection() {
            InspectionCharacteristic selectedCharacteristic = ViewModel.SelectedCharacteristic;
            if (selectedCharacteristic != null) {
                // Each association is converted to a selected item, and their entity ids are then
                // passed to the renderer's show-or-hide call.
                ISelectedItem[] associatedItems = Product.InspectionPlanning.GetCharacteristicById(selectedCharacteristic.Id).Associations.Select(item => mypConvertIFingerprintableToISelectedItem(item)).ToArray();
                mypHideAllBalloonsExcept(associatedItems.Select(item => item.EntityId));
                // The flag brackets only MakeCurrentSelection, so the resulting selection change
                // is not mapped back to a row.
                mydSyncingListSelection = true;
                CurrentSelection.MakeCurrentSelection(associatedItems);
                mydSyncingListSelection = false;
            }
        }

        private void mypSyncSelectedCharacteristicToGdtSelection() {
            if (ViewModel.SelectedCharacteristic == null) {
                return;
            }
            string targetSymbolName = mypGetSelectedCharacteristicId().ToString();
            // The balloon is the annotation whose Name equals the Id's default string form. First
            // throws InvalidOperationException when no balloon matches or when it has no child
            // occurrence.
            ICadGdtAnnotation associatedAnnotation = Product.GdtAnnotations.First(gdt => gdt.IsBalloon && gdt.Name == targetSymbolName);
            ICadChildOccurrence newSelection = Product.GetChildOccurrencesForEntity(associatedAnnotation.Id).First();
            // The flag keeps mypSelectionChanged from treating this added balloon as a click on
            // it.
            mydSelectionChanging = true;
            mypHideAllBalloonsExcept(new []{ newSelection.Id });
            Selection.Add(RichSelection.MakeSelectedItemFromOccurrence(newSelection));

            mydSelectionChanging = false;
        }


        private void mypClearSelectedDagItems() {
            // The ids are copied with ToArray before removal because removing items changes the
            // selection being enumerated.
            foreach (int idToRemove in CurrentSelection.GetGdtOccurrences().Where(item => item.IsBalloon).Select(item => item.Id).ToArray()) {
                Selection.RemoveItemsWithEntityId(idToRemove);
            }
        }

        private void mypNewCharacteristicPropertyChanged(Object sender, PropertyChangedEventArgs args) {

            // Ignored during a rebuild and while derived tolerance values are written, so only
            // user edits are saved.
            if (mydIgnorePropertyChanges || mydSortingByBackingModel) {
                return;
            }

            InspectionCharacteristic characteristic = (InspectionCharacteristic)sender;
            switch (args.PropertyName) {
                // A typed class is added to the choices before the row is saved.
                case "InspectionClass":
                    mypAddNewInspectionClass(characteristic.InspectionClass);
                    mypSyncCharacteristicToBackingModel(characteristic);
                    break;
                // A new nominal recomputes both specification limits from the allowances.
                case "NominalValue":
                    mypEvaluateToleranceSpecification(characteristic);
                    mypSyncCharacteristicToBackingModel(characteristic);
                    break;
                // Edited limits recompute the allowances. Edited allowances (below) recompute the
                // limits instead, so the two pairs stay consistent.
                case "UpperSpecificationLimit":
                case "LowerSpecificationLimit":
                    mypEvaluateToleranceTolerance(characteristic);
                    mypSyncCharacteristicToBackingModel(characteristic);
                    break;
                case "UpperAllowance":
                case "LowerAllowance":
                    mypEvaluateToleranceSpecification(characteristic);
                    mypSyncCharacteristicToBackingModel(characteristic);
                    break;
                // These fields have no derived values and are only saved.
                case "UnitDescription":
                case "Type":
                case "IsKeyCharacteristic":
                case "SpecialNote":
                    mypSyncCharacteristicToBackingModel(characteristic);
                    break;
            }
        }

        private void mypAddNewInspectionClass(string rawValue) {
            // Contains prevents a duplicate entry when the class is already listed.
            if (!ViewModel.AvailableInspectionClasses.Contains(rawValue)) {
                ViewModel.AvailableInspectionClasses.Add(rawValue);
            }
        }

        /// <summary>
        /// Example: nominal 10, lower allowance 0.2 and upper allowance 0.3 give a lower limit of
        /// 9.8 and an upper limit of 10.3. The flag stops these two writes from triggering
        /// mypEvaluateToleranceTolerance.
        /// </summary>
        private void mypEvaluateToleranceSpecification(InspectionCharacteristic characteristic) {
            mydIgnorePropertyChanges = true;
            characteristic.LowerSpecificationLimit = (PreciseValue.Parse(characteristic.NominalValue) - PreciseValue.Parse(characteristic.LowerAllowance)).ToStringWithBadValueBackup("");
            characteristic.UpperSpecificationLimit = (PreciseValue.Parse(characteristic.NominalValue) + PreciseValue.Parse(characteristic.UpperAllowance)).ToStringWithBadValueBackup("");
            mydIgnorePropertyChanges = false;
        }

        /// <summary>
        /// Example: nominal 10, lower limit 9.8 and upper limit 10.3 give a lower allowance of 0.2
        /// and an upper allowance of 0.3. The flag stops these writes from triggering
        /// mypEvaluateToleranceSpecification.
        /// </summary>
        private void mypEvaluateToleranceTolerance(InspectionCharacteristic characteristic) {
            mydIgnorePropertyChanges = true;
            characteristic.LowerAllowance = (PreciseValue.Parse(characteristic.NominalValue) - PreciseValue.Parse(characteristic.LowerSpecificationLimit)).ToStringWithBadValueBackup("");
            characteristic.UpperAllowance = (PreciseValue.Parse(characteristic.UpperSpecificationLimit) - PreciseValue.Parse(characteristic.NominalValue)).ToStringWithBadValueBackup("");
            mydIgnorePropertyChanges = false;
        }

        private void mypSyncCharacteristicToBackingModel(InspectionCharacteristic characteristic) {
            // Every detail field is sent, not just the edited one, so the model receives the row's
            // complete current values.
            var details = new InspectionPlanningDetails(characteristic.Type, characteristic.InspectionClass, characteristic.NominalValue, characteristic.UpperSpecificationLimit, characteristic.LowerSpecificationLimit, characteristic.UpperAllowance, characteristic.LowerAllowance, characteristic.UnitDescription, characteristic.IsKeyCharacteristic, characteristic.SpecialNote, characteristic.RequirementText);
            mypEditModel.UpdateCharacteristicDetails(characteristic.Id, details);
            mypMarkCurrentFileAsDirty();
        }

        private void mypMarkCurrentFileAsDirty() {
            // Clears the saved flag so the project counts as having unsaved changes.
            commandContainer.SetVariable("IsProjectSaved", false);
        }

        private void mypSelectionChanged(Object sender, SelectionChangedEventArgs<ISelectedItem> args) {
            // Ignores changes this controller made itself and multi-item additions. Only a single
            // added balloon maps back to a row.
            if (!mydSelectionChanging && !mydSyncingListSelection && args.AddedItems.Count <= 1) {
                ICadGdtAnnotation dagItem = RichSelection.ConvertSelectedItemsToEntities<ICadGdtAnnotation>(args.AddedItems.Where(item => item.TypeOfEntity == EntityType.GdtOccurrence), EntityType.Annotation, Product).FirstOrDefault(item => item.IsBalloon);
                if (dagItem != null) {
                    // The balloon name must parse as a Guid. Guid.Parse throws FormatException
                    // otherwise.
                    Guid id = Guid.Parse(dagItem.Name);
                    mydFavorLocalSelection = true;
                    // If this row is already selected, the selection is cleared first, so the next
                    // call sets it from null rather than to the value it already holds.
                    if (mypGetSelectedCharacteristicId() == id) {
                        ViewModel.SelectedCharacteristic = null;
                    }
                    mypSyncModelToViewModel(id);
                    mydFavorLocalSelection = false;
                }
            }

            // Runs for every selection change, including the ones ignored above, because the
            // active recipe query may have changed.
            mypSyncWhetherWeAreIsAutomationMode();
        }

        private void mypSyncWhetherWeAreIsAutomationMode() {
            IQueryCmdArgs activeQuery = CurrentSelection.SelectedRecipeQuery;
            // The first recipe action of the active query is cast to the generation arguments.
            // With no active query, actionArgs is null.
            IGenerateInspectionCharacteristicCmdArgs actionArgs = (IGenerateInspectionCharacteristicCmdArgs)activeQuery?.GetActions(ECadCommandType.QueryRecipe).FirstOrDefault();
            // Automation mode is on when a query is active or any query in the edit model has a
            // recipe action. It is editable only when a query is active.
            ViewModel.IsAutomationMode = activeQuery != null || mypEditModel.Queries.Any(query => query.HasAction(ECadCommandType.QueryRecipe));
            ViewModel.IsAutomationEditable = activeQuery != null && ViewModel.IsAutomationMode;
            ViewModel.GenerateCharacteristics = actionArgs != null;
            if (actionArgs != null) {
                ViewModel.InspectionClassAutomation = actionArgs.InspectionClass;
                ViewModel.IsKeyCharacteristicAutomation = actionArgs.IsKeyCharacteristic;
                ViewModel.SplitCharacteristicAutomation = actionArgs.SplitIntoChildCharacteristics;
                ViewModel.IsRequirementTextAutomationEnabled = actionArgs.IsRequirementTextEnabled;
                ViewModel.RequirementTextAutomation = actionArgs.RequirementText;
            }
            else {
                // With no recipe action, the options are reset to empty and false defaults.
                ViewModel.InspectionClassAutomation = "";
                ViewModel.IsKeyCharacteristicAutomation = false;
                ViewModel.SplitCharacteristicAutomation = false;
                ViewModel.IsRequirementTextAutomationEnabled = false;
                ViewModel.RequirementTextAutomation = "";
            }
        }

        private void mypBrokerEvent(object sender, BrokeredEventArgs args) {
            switch (args.EventType) {
                case BrokeredEventType.ActiveQueryActionTypeChanged:
                    var affectedTypes = args.Data.Cast<ECadCommandType>();
                    // Only changes that touch these three command types rebuild the list.
                    // QueryChanged and WorkInProgressOccurred rebuild unconditionally.
                    if (affectedTypes.Any(x => x == ECadCommandType.TransformationInspector || x == ECadCommandType.QueryRecipe || x == ECadCommandType.Create18496File)) {
                        mypSyncViewModelToModelList();
                    }
                    break;
                case BrokeredEventType.QueryChanged:
                    mypSyncViewModelToModelList();
                    break;
                case BrokeredEventType.WorkInProgressOccurred:
                    mypSyncViewModelToModelList();
                    break;
            }
        }

        private void mypCoreCommandExecuted(Object sender, CommandExecuteEventArgs args) {
            switch (args.CommandName) {
                case "NewProject":
                case "OpenProject":
                    // The list is emptied first on new or open, so every row is recreated from the
                    // model instead of being matched by Id.
                    ViewModel.InspectionPlan.Clear();
                    mypSyncViewModelToModelList();
                    mypClearAllBalloonsFromView();
                    mypSyncWhetherWeAreIsAutomationMode();
                    break;
                case "RefreshImport":
                case "RefreshAll":
                    mypSyncViewModelToModelList();
                    mypClearAllBalloonsFromView();
                    break;
            }

            // Cleared after the rebuild, because the rebuild reselects the Id that was selected
            // before it.
            if (args.CommandName == "NewProject" || args.CommandName == "OpenProject") {
                ViewModel.SelectedCharacteristic = null;
            }

            // Updated after every executed command, so the panel is enabled only while a product
            // is loaded.
            ViewModel.IsEnabled = Product != null;
        }

        private void mypClearAllBalloonsFromView() {
            // Without a product or root occurrence there are no balloons to pass on.
            if (Product?.RootOccurrence == null) {
                return;
            }
            
            // Passes the ids of all balloon GDT occurrences to the renderer.
            mypHideAllBalloonsExcept(Product.AllNonComponentOccurrences.OfType<ICadGdtOccurrence>().Where(i => i.IsBalloon).Select(item => item.Id));
        }

        private void mypHideAllBalloonsExcept(IEnumerable<int> idsToShow) {
            // With no ids, the renderer is not called.
            if (idsToShow.Any()) {
                ((ICoreRenderer) commandContainer.GetVariable("RenderView")).ShowOrHideObjects(idsToShow.ToList(), EHideShowMode.ItemsToHide, false);
            }
        }

        private ICoreRenderer mypView {
            // Fetched from the script variable on each access rather than cached.
            get { return (ICoreRenderer)commandContainer.GetVariable("RenderView"); }
        }

        private ICadScriptDocument mypEditModel {
            get { return appController.CadScriptDocument; }
        }

        private bool mypEnableAddNewInspectionCharacteristic(string arg) {
            return ViewModel.IsEnabled;
        }

        private bool mypEnableDeleteInspectionCharacteristic(string arg) {
            // Allows only a selected row without a parent, which is how split gets its enabled
            // state.
            return ViewModel.SelectedCharacteristic != null && ViewModel.SelectedCharacteristic.Parent == null;
        }

        private ISelectedItem mypConvertIFingerprintableToISelectedItem(IFingerprintable item) {
            // A face maps to a face item on the first occurrence of its owning part. Anything else
            // is cast to a GDT occurrence, which throws InvalidCastException for other types, and
            // is identified by its parent occurrence id and its own id.
            return item is ICadFace ? (ISelectedItem)new SelectedFaceItem(Product.PartById(((ICadFace)item).OwnerPartId).Occurrences.First().Id, (ICadFace)item) : new SelectedChildOccurrenceItem(((ICadGdtOccurrence)item).TypeOfEntity, ((ICadOccurrence)((ICadGdtOccurrence)item).Parent).Id, ((ICadGdtOccurrence)item).Id);
        }
    }
}
