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
      // Appended for the NX format: curves kept one group each (their line strips are not joined).
      CurveCoordinates,
   }
}
