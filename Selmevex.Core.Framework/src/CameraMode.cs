/*
 * Lists the camera interaction modes: none, pan, rotate, dolly and marquee.
 */
namespace Selmevex.Core.Framework
{
    public enum CameraMode
    {
        None,
        PanCamera,
        RotateCamera,
        DollyCamera,
        Marquee
    }
}
