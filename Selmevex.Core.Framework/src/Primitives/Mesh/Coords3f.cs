using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// Represents a point in 3D space.
  /// </summary>
  [Serializable]
  public struct Coords3f : IEquatable<Coords3f> {
    /// <summary>
    /// Tolerance for Equals only; CompareWith and the Comparer use exact float comparison.
    /// </summary>
    private const double DefaultFloatDeltaForCoordinateEquality = 1e-06;

    public float x;
    public float y;
    public float z;

    public Coords3f(float inX, float inY, float inZ) {
      this.x = inX;
      this.y = inY;
      this.z = inZ;
    }

    public Coords3f(Vector3d pt) {
      this.x = (float)pt.X;
      this.y = (float)pt.Y;
      this.z = (float)pt.Z;
    }

    public static implicit operator Coords3f(ImmutableCoords<float> pt) {
      return new Coords3f(pt.X, pt.Y, pt.Z);
    }

    /// <returns>
    /// <c>true</c> if the vertices match within 1e-6, <c>false</c> otherwise.
    /// </returns>
    public bool Equals(Coords3f other) {
      // Written as not-greater-than so a difference of exactly 1e-6 still counts as a match.
      bool xMatch = !(Math.Abs(other.x - this.x) > DefaultFloatDeltaForCoordinateEquality);
      bool yMatch = !(Math.Abs(other.y - this.y) > DefaultFloatDeltaForCoordinateEquality);
      bool zMatch = !(Math.Abs(other.z - this.z) > DefaultFloatDeltaForCoordinateEquality);
      return xMatch && yMatch && zMatch;
    }

    /// <returns>
    /// <c>true</c> if the vertices match within 1e-6, <c>false</c> otherwise.
    /// </returns>
    public override bool Equals(object obj) {
      // A boxed Coords3f is required; any other type, including ImmutableCoords, returns false.
      if (!(obj is Coords3f)) {
        return false;
      }
      return this.Equals((Coords3f)obj);
    }

    public override int GetHashCode() {
      // Equals is tolerant and not transitive, so only a hash shared by all points is
      // consistent with it; hashed collections fall back to Equals for every lookup.
      return 0;
    }

    public override string ToString() {
      return String.Format(CultureInfo.InvariantCulture, "Coords3f: {0},{1},{2}", this.x, this.y, this.z);
    }
    public string ToString(int decimalPlaces) {
      return String.Format(CultureInfo.InvariantCulture, "Coords3f: {0},{1},{2}", Math.Round(this.x, decimalPlaces), Math.Round(this.y, decimalPlaces), Math.Round(this.z, decimalPlaces));
    }

    /// <summary>
    /// Compare to another Coordinate. Comparison is done [x,y,z]
    /// </summary>
    /// <param name="inCoord"></param>
    /// <returns>-1 if this is "before" the argument. 0 if they are _exactly_ the same. 1 if this is "after" the argument</returns>
    public int CompareWith(Coords3f inCoord) {
      // Exact equality, unlike Equals; two points 1e-7 apart are ordered here, not treated as the
      // same.
      if (this.x == inCoord.x && this.y == inCoord.y && this.z == inCoord.z) {
        return 0;
      }
      if (this.x < inCoord.x) {
        return -1;
      }
      else if (this.x > inCoord.x) {
        return 1;
      }
      if (this.y < inCoord.y) {
        return -1;
      }
      else if (this.y > inCoord.y) {
        return 1;
      }
      // Reached only when x and y are equal and z differs, so anything not less is after.
      if (this.z < inCoord.z) {
        return -1;
      }
      else {
        return 1;
      }
    }

    /// <summary>
    /// Compares coordinates [x,y,z].
    /// </summary>
    public class Comparer : IComparer<Coords3f> {
      /// <summary>
      /// Sorts lexicographically by x, then y, then z using CompareWith.
      /// </summary>
      public int Compare(Coords3f x, Coords3f y) {
        return x.CompareWith(y);
      }
    }

    /// <summary>
    /// Make a 3d vector with the same x,y,z values as this point. Useful for vector math.
    /// </summary>
    /// <returns>a new vector with same values.</returns>
    public Vector3d ToPoint3D() {
      return new Vector3d(this.x, this.y, this.z);
    }

    /// <summary>
    /// Treat the values of this point a vector, and convert them to a 3d vector.
    /// </summary>
    /// <returns>new vector with same values.</returns>
    public Vector3d ToVector3D() {
      return new Vector3d(this.x, this.y, this.z);
    }
  }
}
