namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Moves the 3D view's camera to the frame's camera, leaving what it shows as it is.
    /// </summary>
    public class GoToAnimationFrameCameraCommand : AnimationFrameCommand
    {
        public GoToAnimationFrameCameraCommand() : base("GoToAnimationFrameCamera", "Go To Camera")
        {
        }

        public override void Execute(object commandParameter)
        {
            Renderer.SetCameraSettings(CameraOf(Sequence, Frame), true);
        }
    }
}
