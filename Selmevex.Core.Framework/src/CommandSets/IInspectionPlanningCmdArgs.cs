/*
 * Declares the arguments for building an inspection plan. Characteristics are added under a parent
 * id. Each is then addressed by a Guid for removal, reordering, or updates to its associations,
 * details and camera settings. The plan built so far is read back as records through
 * UserDefinedInspectionPlan.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Interfaces;
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Arguments for <see cref="InspectionPlanningCmdBase"/> commands.
    /// </summary>
    public interface IInspectionPlanningCmdArgs : ICadCommandArgs, IActionIdAuthority
    {
        /// <summary>
        /// The returned Guid is of the kind that RemoveCharacteristic,
        /// ReorderInspectionCharacteristics and the Update methods take as id.
        /// </summary>
        Guid AddInspectionCharacteristic(Guid parentId, IEnumerable<InspectionPlanningRecordAssociation> associations,
            InspectionPlanningDetails details, Utility.ICameraSettings capturedCameraSettings);

        void RemoveCharacteristic(Guid id);

        void UpdateCharacteristicAssociations(Guid id, IEnumerable<InspectionPlanningRecordAssociation> associations,
            Utility.ICameraSettings cameraSettings);

        void UpdateCharacteristicDetails(Guid id, InspectionPlanningDetails details);

        void IncrementAllRecordsUpdateCounter(bool includeHeavyUpdates);

        void UpdateCharacteristicBalloonLocation(IBalloon balloon);

        IEnumerable<InspectionPlanningRecord> UserDefinedInspectionPlan { get; }

        bool IsAutomation { get; set; }

        void Clear();
        void ReorderInspectionCharacteristics(Guid sourceCharacteristicId, Guid targetCharacteristicId);
    }
}
