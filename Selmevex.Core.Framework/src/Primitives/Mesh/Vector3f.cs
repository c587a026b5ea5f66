using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// Static methods for common vector math operations
  /// </summary>
  public static class Vector3f {

    /// <returns>Cross product of A and B</returns>
    public static Coords3f Cross(Coords3f inVectorA, Coords3f inVectorB) {
      // Results are passed to the constructor as cx, cz, cy, so the second component of the result
      // is cz and the third is cy.
      float cx = inVectorA.y * inVectorB.z - inVectorB.y * inVectorA.z;
      float cz = inVectorA.z * inVectorB.x - inVectorB.z * inVectorA.x;
      float cy = inVectorA.x * inVectorB.y - inVectorB.x * inVectorA.y;
      return new Coords3f(cx, cz, cy);
    }

    /// <returns>dot product of A and B</returns>
    public static float Dot(Coords3f inVectorA, Coords3f inVectorB) {
      return inVectorA.x * inVectorB.x + inVectorA.y * inVectorB.y + inVectorA.z * inVectorB.z;
    }

    /// <returns>length squared</returns>
    public static float LengthSquared(Coords3f inVectorA) {
      return inVectorA.x * inVectorA.x + inVectorA.y * inVectorA.y + inVectorA.z * inVectorA.z;
    }

    /// <returns>length</returns>
    public static float Length(Coords3f inVectorA) {
      return (float)Math.Sqrt(Vector3f.LengthSquared(inVectorA));
    }

    /// <returns>result = b0*p0 + b1*p1</returns>
    public static Coords3f LinearInterpolate(float b0, Coords3f p0, float b1, Coords3f p1) {
      // b0 and b1 are not normalized; for a midpoint pass 0.5 and 0.5.
      float rx = b0 * p0.x + b1 * p1.x;
      float ry = b0 * p0.y + b1 * p1.y;
      float rz = b0 * p0.z + b1 * p1.z;
      return new Coords3f(rx, ry, rz);
    }

    /// <returns>A-B</returns>
    public static Coords3f Minus(Coords3f inVectorA, Coords3f inVectorB) {
      return new Coords3f(inVectorA.x - inVectorB.x, inVectorA.y - inVectorB.y, inVectorA.z - inVectorB.z);
    }

    /// <summary>
    /// Perform result = A-B
    /// </summary>
    public static void SubtractIntoResult(Coords3f inVectorA, Coords3f inVectorB, out Coords3f result) {
      result.x = inVectorA.x - inVectorB.x;
      result.y = inVectorA.y - inVectorB.y;
      result.z = inVectorA.z - inVectorB.z;
    }

    /// <returns>A+B</returns>
    public static Coords3f Plus(Coords3f inVectorA, Coords3f inVectorB) {
      return new Coords3f(inVectorA.x + inVectorB.x, inVectorA.y + inVectorB.y, inVectorA.z + inVectorB.z);
    }

    /// <summary>
    /// Perform result = A + B
    /// </summary>
    public static void AddIntoResult(Coords3f inVectorA, Coords3f inVectorB, out Coords3f result) {
      result.x = inVectorA.x + inVectorB.x;
      result.y = inVectorA.y + inVectorB.y;
      result.z = inVectorA.z + inVectorB.z;
    }

    /// <returns>A*ScaleValue</returns>
    public static Coords3f Scale(Coords3f inVectorA, float inScaleFactor) {
      return new Coords3f(inVectorA.x * inScaleFactor, inVectorA.y * inScaleFactor, inVectorA.z * inScaleFactor);
    }

    /// <returns>A*AnisotropicScaleValue</returns>
    public static Coords3f Scale(Coords3f inVectorA, Coords3f inScaleFactor) {
      return new Coords3f(inVectorA.x * inScaleFactor.x, inVectorA.y * inScaleFactor.y, inVectorA.z * inScaleFactor.z);
    }

    /// <returns>A*AnisotropicScaleValue + Offset</returns>
    public static Coords3f ScaleAndAdd(Coords3f coord, Coords3f scale, Coords3f offset) {
      return new Coords3f(( coord.x * scale.x) + offset.x, ( coord.y * scale.y) + offset.y, ( coord.z * scale.z) + offset.z);
    }

    /// <summary>
    /// Destructive scale. Apply scale factor to toScale parameter without making a copy.
    /// </summary>
    public static void ScaleInPlace(ref Coords3f toScale, float scaleFactor) {
      toScale.x *= scaleFactor;
      toScale.y *= scaleFactor;
      toScale.z *= scaleFactor;
    }

    /// <summary>
    /// Warning: This method is expensive and should only be used in cases of null-resolution. That is, to rescue a zero.
    /// </summary>
    /// <param name="vector">The vector for which we want another perpendicular vector.</param>
    /// <returns></returns>
    public static Coords3f AnyPerpendicular(Coords3f vector) {
      var x = Math.Abs(vector.x);
      var y = Math.Abs(vector.y);
      var z = Math.Abs(vector.z);

      // Crosses with the axis of the smallest absolute component; e.g. (5,1,3) uses (0,1,0).
      if (x < y && x < z) return Cross(vector, new Coords3f(1, 0, 0));
      if (y < x && y < z) return Cross(vector, new Coords3f(0, 1, 0));
      // Also the fallback for ties, such as (1,1,1) or the zero vector, which returns zero.
      return Cross(vector, new Coords3f(0, 0, 1));
    }

    public static Coords3f Normalize(Coords3f vector) {
      var normal = new Coords3f(vector.x, vector.y, vector.z);
      var length = Length(vector);

      // Vectors shorter than 1e-10 come back unscaled rather than divided by a near-zero length.
      if (length < 1e-10) return normal;

      normal.x *= 1 / length;
      normal.y *= 1 / length;
      normal.z *= 1 / length;
      return normal;
    }

    public static bool SameCoords(Coords3f p1, Coords3f p2, float tol) {
      // Per-axis tolerance, inclusive: a difference equal to tol still matches.
      if (Math.Abs(p1.x - p2.x) > tol) return false;
      if (Math.Abs(p1.y - p2.y) > tol) return false;
      if (Math.Abs(p1.z - p2.z) > tol) return false;

      return true;
    }
  }
}
