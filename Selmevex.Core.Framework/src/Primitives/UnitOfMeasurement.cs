/*
 * Length units stored as a byte: Meters is 0, Feet is 5.
 */
namespace Selmevex.Core.Framework.Primitives
{
   public enum UnitOfMeasurement : byte
   {
      Meters,
      Centimeters,
      Millimeters,
      Micrometers, 
      Inches,
      Feet,
   }
}
