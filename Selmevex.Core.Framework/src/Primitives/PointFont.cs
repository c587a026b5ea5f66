/*
 * Point marker styles stored as a byte; MaxPointFont, 5, equals their count.
 */
namespace Selmevex.Core.Framework.Primitives
{
   public enum PointFont : byte
   {
      DefaultPoint,
      CrossHairOutline,
      StarburstOutline,
      BoxOutline,
      DiamondOutline,
      MaxPointFont,
   }
}
