/*
 * Mutable 2D point of doubles. Its text form is the two values in invariant culture separated by a
 * single space, and FromString accepts only that exact shape.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
  [Serializable]
  public class Vector2d
  {
    private double x;
    private double y;

    public double X
    {
      get => this.x;
      set => this.x = value;
    }

    public double Y
    {
      get => this.y;
      set => this.y = value;
    }

    public Vector2d(double x, double y)
    {
      X = x;
      Y = y;
    }

    public Vector2d()
    {
      X = Y = 0;
    }

    public Vector2d(string serializedVector)
    {
      FromString(serializedVector);
    }

    public override string ToString()
    {
      return x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture);
    }

    public void FromString(string inString)
    {
      var splitString = inString.Split(' ');
      if (splitString.Length != 2)
        throw new ArgumentException("Expected 2 doubles");

      x = Convert.ToDouble(splitString[0], CultureInfo.InvariantCulture);
      y = Convert.ToDouble(splitString[1], CultureInfo.InvariantCulture);
    }
  }
}
