using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Moves the 3D view's camera to the view's camera, leaving what it shows as it is.
    /// </summary>
    public class GoToCameraPositionCommand : ViewCommand
    {
        public GoToCameraPositionCommand() : base("GoToCameraPosition", "Go To Camera Position")
        {
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
        }

        public override void Execute(object commandParameter)
        {
            Get<ICoreRenderer>(VariableNames.RenderView).SetCameraSettings(GetDocumentView(), true);
        }
    }
}
