/*
 * Makes the characteristic whose id is given as the SelectedInspectionCharacteristicId input
 * inspect the current selection, using the 3D view's camera, then hands the change to the
 * document.
 */
using System;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// The characteristic selected in the tab ("SelectedInspectionCharacteristicId") inspects
    /// what is selected now, seen from the 3D view's camera.
    /// </summary>
    public class AssignToInspectionCharacteristicCommand : InspectionCommand
    {
        public AssignToInspectionCharacteristicCommand() : base("AssignToInspectionCharacteristic", "Assign To Characteristic")
        {
            AddParameter<Guid>(VariableNames.SelectedInspectionCharacteristicId, CoreParameterDirection.Input);
        }

        private Guid SelectedId => Get<Guid>(VariableNames.SelectedInspectionCharacteristicId);

        /// <summary>
        /// An empty id means no characteristic is chosen, so the command cannot run.
        /// </summary>
        public override bool CanExecute => SelectedId != Guid.Empty;

        public override void Execute(object commandParameter)
        {
            Recipe.UpdateCharacteristicAssociations(Characteristic(SelectedId).Id, SelectedAssociations(), new ProgressTracker(), Camera);
            GiveToDocument();
        }
    }
}
