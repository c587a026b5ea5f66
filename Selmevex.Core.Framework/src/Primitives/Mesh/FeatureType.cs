/*
 * Kinds of mesh feature: four hole variants and a protrusion.
 */
namespace Selmevex.Core.Framework.Primitives.Mesh
{
   public enum FeatureType
   {
      BlindHole,
      ThruHole,
      PerforatedHole,
      SheetHole,
      Protrusion
   }
}
