using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Opens the Views panel's numeric camera editor on a copy of the 3D view's camera; the
    /// editor applies its values through the panel's Edit3DViewCommand.
    /// </summary>
    public class ShowNumericCameraEditorCommand : WorkstationCommand
    {
        private readonly ViewsViewModel viewModel;

        public ShowNumericCameraEditorCommand(ViewsViewModel viewModel) : base("ShowNumericCameraEditor", "Edit Camera Numerically")
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object commandParameter)
        {
            var renderer = viewModel.RenderView ?? throw new CommandCannotExecuteException("There is no 3D view.");
            var camera = new CameraSettings();
            camera.CopySettingsFrom(renderer.CameraSettings);
            viewModel.NumericCameraSettings = camera;
            viewModel.IsNumericCameraEditorOpen = true;
        }
    }
}
