/*
 * Turns a string into annotation geometry. The core text generator lays out the text in a fixed
 * local frame at height 1. The core result is then converted into SDK 2D geometry groups on the
 * requested layer and wrapped in an SdkAnnotationGeometry.
 */
using System;
using System.Drawing;
using Selmevex.Core.Framework.Primitives.TextGeneration;
using Selmevex.Core.Framework.Utility.Math;
using DrawingRectangle = System.Drawing.Rectangle;
using Vector3d = Selmevex.Core.Framework.Utility.Math.Vector3d;
using Color4f = Selmevex.Core.Framework.Utility.Math.Color4f;
using static Selmevex.Core.Framework.Primitives.TextGeneration.TextGenerator;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkTextRenderer : ISdkTextRenderer
    {
        public ISdkAnnotationGeometry GetGeometry(
            string text, 
            string fontName = "Arial",
            SdkColor4F color = null,
            bool fill = true, 
            StringAlignment alignment = StringAlignment.Near, 
            StringAlignment verticalAlignment = StringAlignment.Center,
            int layer = 1)
        {
            // A null color falls back to black.
            color = color ?? SdkColor4F.Black;

            // Fixed frame: origin at zero, xVector along X and yVector along Y, so the text lies
            // in the XY plane at size 1; callers can resize the result with CreateScaledGeometry.
            var localPosition = new Vector3d(0, 0, 0);
            var localAlignment = new Vector3d(1, 0, 0);
            var localOrientation = new Vector3d(0, 1, 0);
            double size = 1;
            var textColor4F = CoreObjectFromSdkObjectFactory.CreateColor4F(color);
            // Filled text selects the tessellated mode, and unfilled text selects the line mode.
            var mode = fill ? TextGeneratorMode.Tessellated3D : TextGeneratorMode.Lines3D;

            var tessellatedString = TextGenerator.BuildText(text: text, fontName: fontName,
                textPosition: localPosition,
                xVector: localAlignment, yVector: localOrientation,
                height: size, textAlignment: alignment,
                color: textColor4F, mode: mode,
                verticalAlignment: verticalAlignment);
            var groups = SdkObjectFromCoreFrameworkObjectFactory.CreateSdk2DGeometryGroups(tessellatedString, 
                layer: layer);
            return new SdkAnnotationGeometry(groups);
        }
    }
}
