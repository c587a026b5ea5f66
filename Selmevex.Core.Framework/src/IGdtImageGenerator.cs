/*
 * Declares one operation that produces a GdtImage for an annotation from camera settings and a
 * text height in meters.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework
{
    public interface IGdtImageGenerator
    {
        GdtImage GenerateImage(ICameraSettings cameraSettings, float textHeightInMeters, GdtImageAnnotation gdtImageAnnotation);
    }
}
