/*
 * Builds the characteristic's details from the selected GD&T, adds the characteristic to the
 * recipe's inspection planning action with the selected associations and the camera, publishes the
 * returned id as the command's output, then gives the edit to the document.
 */
using System;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Adds a characteristic that inspects what is selected, with the details of the first
    /// GD&amp;T selected; its id goes to "CreatedInspectionCharacteristicId".
    /// </summary>
    public class AddInspectionCharacteristicCommand : InspectionCommand
    {
        public AddInspectionCharacteristicCommand() : base("AddInspectionCharacteristic", "Add Characteristic")
        {
            AddParameter<Guid>(VariableNames.CreatedInspectionCharacteristicId, CoreParameterDirection.Output);
        }

        public override void Execute(object commandParameter)
        {
            // Balloon occurrences are skipped; when no other GD&T occurrence is selected, gdt
            // stays null and is passed on as it is.
            var gdt = CurrentSelection.GetGdtOccurrences().FirstOrDefault(o => !o.IsBalloon)?.Gdt;
            var details = GenerateInspectionCharacteristicCmd.DetailsOf(gdt, "", false, "");
            Guid id = Recipe.GetInspectionPlanningCmdArgs(true).AddInspectionCharacteristic(Guid.Empty, SelectedAssociations(), details, Camera);
            // The output takes the id that AddInspectionCharacteristic returned.
            Set(VariableNames.CreatedInspectionCharacteristicId, id);
            GiveToDocument();
        }
    }
}
