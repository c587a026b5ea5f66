using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A row of the inspection planning tab: one characteristic of the inspection plan, a child
    /// one under its parent. The values are text as the user edits them.
    /// </summary>
    public class InspectionCharacteristic : PropertyChangedNotifier
    {
        private string number;
        private string type;
        private string inspectionClass;
        private string nominalValue;
        private string upperSpecificationLimit;
        private string lowerSpecificationLimit;
        private string upperAllowance;
        private string lowerAllowance;
        private string unitDescription;
        private bool isKeyCharacteristic;
        private string specialNote;
        private string requirementText;
        private string warning;
        private object processedImage;

        public InspectionCharacteristic(Guid id, InspectionPlanningViewModel viewModel, InspectionCharacteristic parent)
        {
            Id = id;
            ViewModel = viewModel;
            Parent = parent;
        }

        public Guid Id { get; }

        /// <summary>
        /// The tab's view model, whose inspection classes the row offers.
        /// </summary>
        public InspectionPlanningViewModel ViewModel { get; }

        public InspectionCharacteristic Parent { get; }

        /// <summary>
        /// The counters of the plan's record when the row was filled; a row is filled again when
        /// they differ.
        /// </summary>
        public int LightweightUpdateCounter { get; set; }
        public int HeavyweightUpdateCounter { get; set; }

        public string Number { get => number; set => Set(ref number, value); }
        public string Type { get => type; set => Set(ref type, value); }
        public string InspectionClass { get => inspectionClass; set => Set(ref inspectionClass, value); }
        public string NominalValue { get => nominalValue; set => Set(ref nominalValue, value); }
        public string UpperSpecificationLimit { get => upperSpecificationLimit; set => Set(ref upperSpecificationLimit, value); }
        public string LowerSpecificationLimit { get => lowerSpecificationLimit; set => Set(ref lowerSpecificationLimit, value); }
        public string UpperAllowance { get => upperAllowance; set => Set(ref upperAllowance, value); }
        public string LowerAllowance { get => lowerAllowance; set => Set(ref lowerAllowance, value); }
        public string UnitDescription { get => unitDescription; set => Set(ref unitDescription, value); }
        public bool IsKeyCharacteristic { get => isKeyCharacteristic; set => Set(ref isKeyCharacteristic, value); }
        public string SpecialNote { get => specialNote; set => Set(ref specialNote, value); }
        public string RequirementText { get => requirementText; set => Set(ref requirementText, value); }
        public string Warning { get => warning; set => Set(ref warning, value); }

        /// <summary>
        /// The picture of the characteristic, as the WPF image the list shows (object, so that the
        /// row needs no WPF to load).
        /// </summary>
        public object ProcessedImage { get => processedImage; set => Set(ref processedImage, value); }

        /// <summary>
        /// The camera the characteristic is shown from.
        /// </summary>
        public ICameraSettings CameraSettings { get; set; }
    }
}
