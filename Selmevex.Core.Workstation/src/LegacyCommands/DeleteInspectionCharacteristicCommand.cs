using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Deletes the characteristic whose id is the parameter, with its children.
    /// </summary>
    public class DeleteInspectionCharacteristicCommand : InspectionCommand
    {
        public DeleteInspectionCharacteristicCommand() : base("DeleteInspectionCharacteristic", "Delete Characteristic")
        {
        }

        public override void Execute(object commandParameter)
        {
            Recipe.RemoveCharacteristic(Characteristic(commandParameter).Id, new ProgressTracker());
            GiveToDocument();
        }
    }
}
