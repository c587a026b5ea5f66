using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Creates the camera settings a view fills with its camera.
    /// </summary>
    public interface ICameraSettingsFactory
    {
        ICameraSettings CreateCameraSettings();
    }
}
