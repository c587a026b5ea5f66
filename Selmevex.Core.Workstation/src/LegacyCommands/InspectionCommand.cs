using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the inspection planning tab's commands: what they change in the recipe's
    /// inspection plan is given to the document at once (ForceInspectionPlanningRefresh). A
    /// characteristic inspects the selected GD&amp;T occurrences and faces, seen from the 3D
    /// view's camera ("RenderView").
    /// </summary>
    public abstract class InspectionCommand : PlanningCommand
    {
        protected InspectionCommand(string commandName, string displayText) : base(commandName, displayText)
        {
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
        }

        protected ICameraSettings Camera => Get<ICoreRenderer>(VariableNames.RenderView)?.CameraSettings;

        protected List<InspectionPlanningRecordAssociation> SelectedAssociations()
        {
            var selected = CurrentSelection.GetGdtOccurrences().Where(o => !o.IsBalloon).Cast<IFingerprintable>()
                .Concat(Selection.Where(i => i.HasFaceInfo).Select(i => (Product.EntityById(i.EntityId) as ICadPart)?.FindFaceByPid(i.Pid)).Where(f => f != null));
            return selected.Select(e => new InspectionPlanningRecordAssociation(e.Fingerprint, -1)).ToList();
        }

        protected InspectionPlanningRecord Characteristic(object id) =>
            (id is Guid guid ? Recipe.GetInspectionPlanningCmdArgs(false)?.UserDefinedInspectionPlan.FirstOrDefault(r => r.Id == guid) : null)
            ?? throw new CommandCannotExecuteException("The inspection plan has no such characteristic.");

        protected void GiveToDocument()
        {
            Recipe.ForceInspectionPlanningRefresh();
            RecordEdit();
        }
    }
}
