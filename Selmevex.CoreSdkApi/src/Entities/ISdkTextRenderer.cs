/*
 * Declares conversion of a string into 2D annotation geometry, with options for font, color, fill,
 * alignment and layer; the color defaults to null.
 */
using System.Drawing;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkTextRenderer
    {
        ISdkAnnotationGeometry GetGeometry(
            string text, 
            string fontName = "Arial",
            SdkColor4F color = null,
            bool fill = true,
            StringAlignment alignment = StringAlignment.Near, 
            StringAlignment verticalAlignment = StringAlignment.Center,
            int layer = 1);
    }
}
