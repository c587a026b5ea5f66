using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.Commands;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Splits the characteristic whose id is the parameter into child characteristics: one for
    /// each line of a GD&amp;T of several lines it inspects, and one for each other entity.
    /// </summary>
    public class SplitInspectionCharacteristicCommand : InspectionCommand
    {
        public SplitInspectionCharacteristicCommand() : base("SplitInspectionCharacteristic", "Split Characteristic")
        {
        }

        public override void Execute(object commandParameter)
        {
            var characteristic = Characteristic(commandParameter);
            var parts = GenerateInspectionCharacteristicCmd.Split(characteristic.Associations, Product).ToList();
            if (parts.Count < 2)
                throw new CommandCannotExecuteException("The characteristic inspects only one feature.");
            var plan = Recipe.GetInspectionPlanningCmdArgs(false);
            foreach (var part in parts)
                plan.AddInspectionCharacteristic(characteristic.Id, new[] { part }, characteristic.Details, characteristic.CapturedCameraSettings);
            GiveToDocument();
        }
    }
}
