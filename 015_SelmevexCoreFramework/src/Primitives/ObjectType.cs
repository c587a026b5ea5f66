namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// The kind of object a primitive group represents.
   /// </summary>
   public enum ObjectType
   {
      General,
      DatumPoint,
      DatumLine,
      DatumPlane,
      CoordinateSystem,
      SupplementalGeometry,
      SectionCap,
   }
}
