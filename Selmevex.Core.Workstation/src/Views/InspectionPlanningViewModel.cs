using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// What the inspection planning tab shows and runs: the characteristics of the inspection
    /// plan, the inspection classes offered, the commands on them, and the settings a selected
    /// query uses to generate characteristics (automation).
    /// </summary>
    public class InspectionPlanningViewModel : PropertyChangedNotifier
    {
        private InspectionCharacteristic selectedCharacteristic;
        private bool isEnabled;
        private bool isAutomationMode;
        private bool isAutomationEditable;
        private bool generateCharacteristics;
        private string inspectionClassAutomation = "";
        private bool isKeyCharacteristicAutomation;
        private bool splitCharacteristicAutomation;
        private bool isRequirementTextAutomationEnabled;
        private string requirementTextAutomation = "";
        private bool hasRequirementTextAutomationWarning;
        private string requirementTextAutomationWarning;

        public BindingList<InspectionCharacteristic> InspectionPlan { get; } = new BindingList<InspectionCharacteristic>();

        public ObservableCollection<string> AvailableInspectionClasses { get; } = new ObservableCollection<string>();

        public InspectionCharacteristic SelectedCharacteristic { get => selectedCharacteristic; set => Set(ref selectedCharacteristic, value); }

        /// <summary>
        /// A product is loaded.
        /// </summary>
        public bool IsEnabled { get => isEnabled; set => Set(ref isEnabled, value); }

        /// <summary>
        /// A query is selected, or some query generates characteristics.
        /// </summary>
        public bool IsAutomationMode { get => isAutomationMode; set => Set(ref isAutomationMode, value); }

        /// <summary>
        /// The generation settings can be edited: a query is selected.
        /// </summary>
        public bool IsAutomationEditable { get => isAutomationEditable; set => Set(ref isAutomationEditable, value); }

        public bool GenerateCharacteristics { get => generateCharacteristics; set => Set(ref generateCharacteristics, value); }
        public string InspectionClassAutomation { get => inspectionClassAutomation; set => Set(ref inspectionClassAutomation, value); }
        public bool IsKeyCharacteristicAutomation { get => isKeyCharacteristicAutomation; set => Set(ref isKeyCharacteristicAutomation, value); }
        public bool SplitCharacteristicAutomation { get => splitCharacteristicAutomation; set => Set(ref splitCharacteristicAutomation, value); }
        public bool IsRequirementTextAutomationEnabled { get => isRequirementTextAutomationEnabled; set => Set(ref isRequirementTextAutomationEnabled, value); }
        public string RequirementTextAutomation { get => requirementTextAutomation; set => Set(ref requirementTextAutomation, value); }
        public bool HasRequirementTextAutomationWarning { get => hasRequirementTextAutomationWarning; set => Set(ref hasRequirementTextAutomationWarning, value); }

        /// <summary>
        /// Where the requirement text template is at fault, and why.
        /// </summary>
        public string RequirementTextAutomationWarning { get => requirementTextAutomationWarning; set => Set(ref requirementTextAutomationWarning, value); }

        public ICommand AddCharacteristicCommand { get; set; }
        public ICommand SplitCharacteristicCommand { get; set; }
        public ICommand DeleteCharacteristicCommand { get; set; }
        public ICommand AssignToCharacteristicCommand { get; set; }

        /// <summary>
        /// Puts the generation settings on the selected query.
        /// </summary>
        public ICommand ApplyCommand { get; set; }

        /// <summary>
        /// The list tells of a row dropped on another: the first takes the place of the second.
        /// </summary>
        public Action<InspectionCharacteristic, InspectionCharacteristic> Reorder { get; set; }
    }
}
