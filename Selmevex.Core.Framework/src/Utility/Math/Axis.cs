/*
 * Represents a line in 3D through two Vector3d points, stored as text as six invariant-culture
 * numbers separated by spaces. ProjectPointOntoAxis drops a point perpendicularly onto the
 * infinite line through both points. CalculateBoxSpreadOnAxis uses that projection to measure how
 * far a BBox extends along the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
  [Serializable]
  public class Axis
  {
    public Axis()
    {
    }

    public Axis(Vector3d startPoint, Vector3d endPoint)
    {
      StartPoint = startPoint;
      EndPoint = endPoint;
    }

    public Axis(Axis inOther)
    {
      StartPoint = inOther.StartPoint;
      EndPoint = inOther.EndPoint;
    }

    public Axis(string inString)
    {
      FromString(inString);
    }

    public Vector3d StartPoint { get; set; }
    public Vector3d EndPoint { get; set; }

    public override bool Equals(object obj)
    {
      if (!(obj is Axis other)) return false;
      return StartPoint.Equals(other.StartPoint) && EndPoint.Equals(other.EndPoint);
    }

    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      return StartPoint.GetHashCode() ^ EndPoint.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0} {1}", StartPoint, EndPoint);
    }

    public void FromString(string inString)
    {
      var splitSpace = inString.Split(' ');
      var values = splitSpace.Select(d => Convert.ToDouble(d, CultureInfo.InvariantCulture)).ToArray();

      if (values.Length < 6)
        return;

      StartPoint = new Vector3d(values[0], values[1], values[2]);
      EndPoint = new Vector3d(values[3], values[4], values[5]);
    }

    public Vector3d ProjectPointOntoAxis(Vector3d point)
    {
      var axisDirection = new Vector3d(this.StartPoint, this.EndPoint).Normalize();
      var pointFromStartPoint = point.Subtract(this.StartPoint);
      // Computes Start + dir * (dir · (point − Start)), the foot of the perpendicular. For
      // example, axis (0,0,0)→(2,0,0) and point (1,5,0) give (1,0,0).
      return this.StartPoint.ScaleAndAdd(axisDirection, axisDirection.Dot(pointFromStartPoint));
    }

    public double CalculateBoxSpreadOnAxis(BBox bbox)
    {
      var maxX = bbox.Max.X;
      var minX = bbox.Min.X;
      var maxY = bbox.Max.Y;
      var minY = bbox.Min.Y;
      var minZ = bbox.Min.Z;
      var maxZ = bbox.Max.Z;

      // Returns projection of the 8 corners of the box onto the axis.
      var corners = new List<Vector3d>
      {
        new Vector3d(minX, minY, minZ),
        new Vector3d(maxX, minY, minZ),
        new Vector3d(minX, maxY, minZ),
        new Vector3d(minX, minY, maxZ),
        new Vector3d(maxX, maxY, minZ),
        new Vector3d(minX, maxY, maxZ),
        new Vector3d(maxX, minY, maxZ),
        new Vector3d(maxX, maxY, maxZ)
      }.Select(this.ProjectPointOntoAxis).ToList();

      // Keeps the largest pairwise distance among the projected corners, which is the length of
      // the box's shadow on the axis. All 64 ordered pairs are compared, including each corner
      // with itself. For example, a unit cube on an x-parallel axis gives 1.
      double yValue = 0;

      foreach (var corner in corners)
      {
        foreach (var otherCorner in corners)
        {
          var distance = corner.DistanceBetween(otherCorner);

          if (yValue < distance)
            yValue = distance;
        }
      }

      return yValue;
    }
  }
}
