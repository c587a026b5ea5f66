/*
 * Axis-aligned 3D bounding box held as two corner vectors that the box keeps for itself. Setters,
 * Set and the value constructor copy coordinates into those vectors rather than storing the
 * caller's. An empty box is encoded as min greater than max on some axis: SetEmpty produces this
 * state and IsEmpty detects it. Add grows the box, and the first point added to an empty box
 * becomes both corners. Encloses, Intersects and PointIsWithinBox return false whenever a box
 * involved is empty. The text form is six invariant-culture numbers, min then max, separated by
 * single spaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Selmevex.Core.Framework.Utility.Math
{
  [Serializable]
  public class BBox
  {
    private Vector3d min; // 3D doubles
    private Vector3d max;

    public Vector3d Min
    {
      get => this.min;
      // Writes through Set on the existing vector instead of replacing the field.
      set => min.Set(value);
    }

    public Vector3d Max
    {
      get => this.max;
      set => max.Set(value);
    }

    public double DiagonalSize => this.Size();

    public BBox(Vector3d inMin, Vector3d inMax)
    {
      min = new Vector3d(inMin.X, inMin.Y, inMin.Z);
      max = new Vector3d(inMax.X, inMax.Y, inMax.Z);
    }

    public BBox()
    {
      min = new Vector3d();
      max = new Vector3d();
      // A new box starts empty (min 1,1,1 and max -1,-1,-1), not as a zero-size box at the origin.
      SetEmpty();
    }

    public void Set(BBox inOther)
    {
      min.Set(inOther.Min);
      max.Set(inOther.Max);
    }

    public void SetEmpty()
    {
      // Any axis with min > max marks the box empty; 1 and -1 simply satisfy this on every axis at
      // once.
      min.Set(1, 1, 1);
      max.Set(-1, -1, -1);
    }

    public bool IsEmpty()
    {
      return min.X > max.X || min.Y > max.Y || min.Z > max.Z;
    }

    public void Add(Vector3d inPoint)
    {
      if (IsEmpty())
      {
        min.Set(inPoint.X, inPoint.Y, inPoint.Z);
        max.Set(inPoint.X, inPoint.Y, inPoint.Z);
        return;
      }

      // The else-if is enough because min <= max on a non-empty box, so one coordinate cannot be
      // both below min and above max. For example, with x in 0..2, adding x = -1 lowers min.X and
      // adding x = 3 raises max.X.
      if (min.X > inPoint.X)
        min.X = inPoint.X;
      else if (max.X < inPoint.X)
        max.X = inPoint.X;

      if (min.Y > inPoint.Y)
        min.Y = inPoint.Y;
      else if (max.Y < inPoint.Y)
        max.Y = inPoint.Y;

      if (min.Z > inPoint.Z)
        min.Z = inPoint.Z;
      else if (max.Z < inPoint.Z)
        max.Z = inPoint.Z;
    }

    /// <summary>
    /// Float counterpart of the point overload, with the same empty-box and per-axis rules;
    /// AddTransformed feeds it.
    /// </summary>
    public void Add(float X, float Y, float Z)
    {
      if (IsEmpty())
      {
        min.Set(X, Y, Z);
        max.Set(X, Y, Z);
        return;
      }

      if (min.X > X)
        min.X = X;
      else if (max.X < X)
        max.X = X;

      if (min.Y > Y)
        min.Y = Y;
      else if (max.Y < Y)
        max.Y = Y;

      if (min.Z > Z)
        min.Z = Z;
      else if (max.Z < Z)
        max.Z = Z;
    }

    public void Add(BBox inBox)
    {
      if (inBox.IsEmpty())
        return;

      // Because both boxes are axis-aligned, adding the two opposite corners covers the whole
      // other box.
      this.Add(inBox.Min);
      this.Add(inBox.Max);
    }

    public void AddTransformed(double x, double y, double z, Matrix4x4 transform)
    {
      transform.TransformPosition(x, y, z, out var xOut, out var yOut, out var zOut);
      // The transformed coordinates are narrowed to float here, so detail beyond single precision
      // is lost.
      Add((float)xOut, (float)yOut, (float)zOut);
    }

    public void Transform(Matrix4x4 inMatrix)
    {
      if (this.IsEmpty())
        return;

      // The result is gathered in a fresh box that starts empty, so the first transformed corner
      // seeds both of its corners. Taking the bounds of all eight corners means a rotated box
      // generally comes back larger than the original.
      var pBox = new BBox();
      Vector3d[] points = GetEightCorners();
      for (int i = 0; i < 8; ++i)
      {
        pBox.Add(inMatrix.TransformPosition(points[i]));
      }

      min.Set(pBox.Min);
      max.Set(pBox.Max);
    }

    public List<double> ToDoubles()
    {
      return new List<double>()
      {
        min.X, min.Y, min.Z, max.X, max.Y, max.Z
      };
    }

    public void FromDoubles(List<double> inValues)
    {
      // Anything other than exactly six values throws and leaves the box unchanged. The order of
      // the values is not checked, so min values above max values simply give an empty box.
      if (inValues.Count != 6)
        throw new ArgumentException("Expected 6 doubles");

      min.X = inValues[0];
      min.Y = inValues[1];
      min.Z = inValues[2];
      max.X = inValues[3];
      max.Y = inValues[4];
      max.Z = inValues[5];
    }

    public string ToString(int inDecimalPlaces)
    {
      StringBuilder sBuilder = new StringBuilder();
      foreach (var doubleValue in this.ToDoubles())
      {
        sBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} ", System.Math.Round(doubleValue, inDecimalPlaces));
      }

      sBuilder.Remove(sBuilder.Length - 1, 1);
      return sBuilder.ToString();
    }

    public override string ToString()
    {
      StringBuilder sBuilder = new StringBuilder();
      foreach (var doubleValue in this.ToDoubles())
      {
        sBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} ", doubleValue.ToString(CultureInfo.InvariantCulture));
      }

      sBuilder.Remove(sBuilder.Length - 1, 1);
      return sBuilder.ToString();
    }

    public void FromString(string inString)
    {
      var values = new List<double>();
      foreach (var s in inString.Split(' '))
      {
        values.Add(Convert.ToDouble(s, CultureInfo.InvariantCulture));
      }

      this.FromDoubles(values);
    }

    public double Size()
    {
      // Returns the length of the diagonal max − min. On a box left empty by SetEmpty, min and max
      // are still (1,1,1) and (-1,-1,-1), so the result is not zero.
      return this.max.Subtract(this.min).Length();
    }

    public Vector3d Center()
    {
      var delta = new Vector3d(this.min, this.max); // inC = inMax - inMin;
      // Adds half of the min-to-max delta to min. For example, min (0,0,0) and max (4,2,0) give
      // (2,1,0).
      return min.ScaleAndAdd(delta, 0.5);
    }

    public bool Encloses(BBox otherBbox)
    {
      return Encloses(otherBbox, 0.000001);
    }

      /// <summary>
      /// tol lets the other box stick out by up to tol on each side and still count as enclosed.
      /// For example, with the default 0.000001, a box whose min.X is 0 encloses one whose min.X is
      /// -0.0000005.
      /// </summary>
      public bool Encloses(BBox otherBbox, double tol)
    {
      if (IsEmpty() || otherBbox.IsEmpty())
        return false;

      if (Min.X > otherBbox.Min.X + tol)
        return false;

      if (Min.Y > otherBbox.Min.Y + tol)
        return false;

      if (Min.Z > otherBbox.Min.Z + tol)
        return false;

      if (Max.X < otherBbox.Max.X - tol)
        return false;

      if (Max.Y < otherBbox.Max.Y - tol)
        return false;

      if (Max.Z < otherBbox.Max.Z - tol)
        return false;

      return true;
    }

    public bool PointIsWithinBox(Vector3d point)
    {
      // Bounds are inclusive, so a point lying exactly on a face counts as inside.
      if (IsEmpty())
        return false;
      if (point.X < Min.X || point.X > Max.X)
        return false;
      if (point.Y < Min.Y || point.Y > Max.Y)
        return false;
      if (point.Z < Min.Z || point.Z > Max.Z)
        return false;
      return true;
    }

    private Vector3d[] GetEightCorners()
    {
      var corners = new Vector3d[8];
      for (int i = 0; i < 8; i++)
      {
        corners[i] = new Vector3d();
      }

      // The index bits choose the corner: bit 0 picks max.Z, bit 1 picks max.Y and bit 2 picks
      // max.X. For example, corner 5 (binary 101) is (max.X, min.Y, max.Z).
      corners[0].Set(min.X, min.Y, min.Z);
      corners[1].Set(min.X, min.Y, max.Z);
      corners[2].Set(min.X, max.Y, min.Z);
      corners[3].Set(min.X, max.Y, max.Z);
      corners[4].Set(max.X, min.Y, min.Z);
      corners[5].Set(max.X, min.Y, max.Z);
      corners[6].Set(max.X, max.Y, min.Z);
      corners[7].Set(max.X, max.Y, max.Z);
      return corners;
    }

    public bool Intersects(BBox otherBbox)
    {
      if (IsEmpty() || otherBbox.IsEmpty())
        return false;

      // Overlap is tested per axis with inclusive comparisons, so boxes that only touch at a face,
      // edge or corner count as intersecting.
      return min.X <= otherBbox.max.X && otherBbox.min.X <= max.X &&
             min.Y <= otherBbox.max.Y && otherBbox.min.Y <= max.Y &&
             min.Z <= otherBbox.max.Z && otherBbox.min.Z <= max.Z;
    }
  }
}
