using Autodesk.AutoCAD.Colors;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Drawing colours as the framework's colours.
    /// </summary>
    static class AutoCadColors
    {
        public static Color4f GetColor(Color color)
        {
            return new Color4f(color.ColorValue);
        }
    }
}
