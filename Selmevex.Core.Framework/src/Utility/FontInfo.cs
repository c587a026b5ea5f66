/*
 * Holds a font's height, width scale and kerning as plain settable floats.
 */
namespace Selmevex.Core.Framework.Utility
{

    public interface IFontInfo
    {
        float Height { get; set; }
        float WidthScale { get; set; }
        float Kerning { get; set; }
    }

    public class FontInfo : IFontInfo
    {
        /// <summary>
        /// These 1.0 defaults are always overwritten, because the only constructor sets all three
        /// properties.
        /// </summary>
        private float height = 1.0F;

        private float widthScale = 1.0F;

        private float kerning = 1.0F;

        /// <summary>
        /// The second argument, named withScale, sets WidthScale.
        /// </summary>
        public FontInfo(float height, float withScale, float kerning)
        {
            Height = height;
            WidthScale = withScale;
            Kerning = kerning;
        }
        
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public float WidthScale
        {
            get { return widthScale; }
            set { widthScale = value; }
        }

        public float Kerning
        {
            get { return kerning; }
            set { kerning = value; }
        }
    }
}
