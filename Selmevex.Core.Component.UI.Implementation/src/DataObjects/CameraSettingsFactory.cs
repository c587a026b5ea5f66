using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    /// <summary>
    /// Creates new, independent camera settings for the 3D view to fill.
    /// </summary>
    public class CameraSettingsFactory : ICameraSettingsFactory
    {
        public ICameraSettings CreateCameraSettings()
        {
            return new CameraSettings();
        }
    }
}
