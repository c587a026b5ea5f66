using System;
using System.Drawing;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
  [Serializable]
  public class Color4f
  {

    public Color4f(float r, float g, float b)
    {
      this.R = r;
      this.G = g;
      this.B = b;
    }

    public Color4f(float r, float g, float b, float a)
    {
      this.R = r;
      this.G = g;
      this.B = b;
      this.A = a;
    }

    public Color4f(double r, double g, double b)
    {
      this.R = (float)r;
      this.G = (float)g;
      this.B = (float)b;
    }

    public Color4f(double r, double g, double b, double a)
    {
      this.R = (float)r;
      this.G = (float)g;
      this.B = (float)b;
      this.A = (float)a;
    }

    /// <summary>
    /// An alpha byte of 0 is treated as fully opaque. This lets 0xRRGGBB values without an alpha
    /// byte map to visible colours. For example, 0x00FF0000 gives opaque red, and a truly
    /// transparent colour cannot be encoded this way.
    /// </summary>
    public Color4f(uint argbMask)
    {
      var a = (argbMask >> 24 & byte.MaxValue);
      var r = (argbMask >> 16 & byte.MaxValue);
      var g = (argbMask >> 8 & byte.MaxValue);
      var b = (argbMask & byte.MaxValue);
      if (a == 0)
        a = 255;
      this.A = (float)a / byte.MaxValue;
      this.R = (float)r / byte.MaxValue;
      this.G = (float)g / byte.MaxValue;
      this.B = (float)b / byte.MaxValue;
    }

    public Color4f(Color color)
    {
      R = color.R / 255.0F;
      G = color.G / 255.0F;
      B = color.B / 255.0F;
      A = color.A / 255.0F;
    }

    public float R { get; }
    public float G { get; }
    public float B { get; }
    public float A { get; } = 1.0F;

    public Color ToDotNet
    {
      get
      {
        // Truncates instead of rounding, and (byte) wraps values outside 0–1. ToUint32 rounds, so
        // the two methods can differ by one step.
        return Color.FromArgb(
            (byte)(A * 255F),
            (byte)(R * 255F),
            (byte)(G * 255F),
            (byte)(B * 255F)
        );
      }
    }

    // Change to not need fixing if "f" format proves unreliable on the browser client
    private static float ZeroNearZero(float value)
    {
      if (System.Math.Abs(value) < 0.000001f)
        return 0.0f;
      return value;
    }

    [NonSerialized]
    public readonly static Color4f Red = new Color4f(1.0f, 0.0f, 0.0f);
    [NonSerialized]
    public readonly static Color4f Green = new Color4f(0.0f, 1.0f, 0.0f);
    [NonSerialized]
    public readonly static Color4f Blue = new Color4f(0.0f, 0.0f, 1.0f);
    [NonSerialized]
    public readonly static Color4f White = new Color4f(1.0f, 1.0f, 1.0f);
    [NonSerialized]
    public readonly static Color4f Black = new Color4f(0.0f, 0.0f, 0.0f);
    [NonSerialized]
    public readonly static Color4f GunMetalGray = new Color4f(0.6f, 0.6f, 0.7f);
    [NonSerialized]
    public readonly static Color4f DefaultColor = Color4f.White;

    public override string ToString()
    {
      // Alpha is written out only when the colour is not exactly opaque, so the text holds three
      // or four numbers.
      if (A == 1.0f)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", ZeroNearZero(R), ZeroNearZero(G), ZeroNearZero(B));
      return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", ZeroNearZero(R), ZeroNearZero(G), ZeroNearZero(B), ZeroNearZero(A));
    }

    /// <summary>
    /// Rounds each channel to the nearest 8-bit value. For example, 0.5 × 255 + 0.5 = 128.
    /// </summary>
    public uint ToUint32()
    {
      var a = (uint)(this.A * 255.0F + 0.5);
      var r = (uint)(this.R * 255.0F + 0.5);
      var g = (uint)(this.G * 255.0F + 0.5);
      var b = (uint)(this.B * 255.0F + 0.5);
      return a << 24 |
          r << 16 |
          g << 8 |
          b;
    }

    /// <summary>
    /// Equality compares the rounded 8-bit values, and GetHashCode uses the same values. Two colours
    /// that are equal therefore have the same hash.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!(obj is Color4f)) return false;
      var other = (Color4f)obj;
      return this.ToUint32() == other.ToUint32();
    }

    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      return ToUint32().GetHashCode();
    }

    public static Color4f Interpolate(Color4f a, Color4f b, double t)
    {
      var s = (1.0 - t);
      return new Color4f(
          a.R * s + b.R * t,
          a.G * s + b.G * t,
          a.B * s + b.B * t,
          a.A * s + b.A * t);
    }

    /// <summary>
    /// interpolate using HSL space (between two colors = the linear arc between them) (hopefully that is what this does, it's how I understood it)
    /// </summary>
    /// <param name="a">The Color at t=0.0</param>
    /// <param name="b">The color at t=1.0</param>
    /// <param name="t">Interpolation parameter</param>
    /// <returns>The color at t</returns>
    /// <remarks>Because of the technique, white and black are considered identical and will not interpolate a-la RGB</remarks>
    public static Color4f InterpolateHSLA(Color4f a, Color4f b, double t)
    {
      var ah = a.ToHSLA();
      var bh = b.ToHSLA();
      // Hue lies on a circle from 0 to 1. When the two hues are more than half a turn apart, the
      // smaller one is shifted by +1 so the blend takes the shorter way around. For example, hues
      // 0.9 and 0.1 become 0.9 and 1.1, and at t=0.5 the result is 1.0 % 1 = 0.
      if (ah[0] - bh[0] > 0.5)  //we have to take if a is left of b
        bh[0]++; //re-map for linear interpolation
      else if (bh[0] - ah[0] > 0.5)  //we have to take if b is left of a
        ah[0]++; //re-map for linear interpolation

      // This check runs after the remap, so a grey colour takes the other colour's hue, which may
      // already be shifted.
      if (ah[1] <= 1.0 / 256.0) //we have a white/black or desaturated color, in which the hue is irrelevant and would disturb interpolation
        ah[0] = bh[0]; //make it the same as the other hue
      if (bh[1] <= 1.0 / 256.0) //we have a white/black or desaturated color, in which the hue is irrelevant and would disturb interpolation
        bh[0] = ah[0]; //make it the same as the other hue

      var s = (1.0 - t);
      return FromHSLA(new double[]
      {
                ((ah[0] * s) + (bh[0] * t)) % 1.0,
                ((ah[1] * s) + (bh[1] * t)),
                ((ah[2] * s) + (bh[2] * t)),
                ((ah[3] * s) + (bh[3] * t)),
      });
    }

    /// <summary>
    /// Conversion to HSLA
    /// </summary>
    /// <returns>An array with Hue Saturation Lightness Alpha in order</returns>
    public double[] ToHSLA()
    {
      double h = 0.0; //0 to 1
      double s = 0.0; //0 to 1
      double l = 0.0; //0 to 1
      double r = this.R;
      double g = this.G;
      double b = this.B;

      double value_max = System.Math.Max(System.Math.Max(r, g), b);
      double value_min = System.Math.Min(System.Math.Min(r, g), b);

      if (value_max == value_min)
        h = 0.0;
      else if (value_max == r)
        h = (((g - b) / (value_max - value_min)) / 6.0);
      else if (value_max == g)
        h = ((2.0 / 6.0) + (((b - r) / (value_max - value_min)) / 6.0));
      else if (value_max == b)
        h = ((4.0 / 6.0) + (((r - g) / (value_max - value_min)) / 6.0));

      if (h < 0.0)
        h = h + 1.0;

      l = (value_max + value_min) / 2.0;

      // Pure black and pure white have saturation 0. This also avoids dividing by zero when l is 0
      // or 1.
      if (value_max == 0 || value_min == 1.0)
        s = 0;
      else
        s = (value_max - l) / System.Math.Min(l, 1.0 - l);

      return new double[] { h, s, l, this.A };
    }

    /// <summary>
    /// Conversion from HSLA
    /// </summary>
    /// <param name="hsla">An array with Hue Saturation Lightness Alpha in order</param>
    /// <returns>The converted Color4f</returns>
    public static Color4f FromHSLA(double[] hsla)
    {
      double h = hsla.Length < 1 ? 0.0 : hsla[0];
      double s = hsla.Length < 2 ? 0.0 : hsla[1];
      double l = hsla.Length < 3 ? 0.0 : hsla[2];
      double A = hsla.Length < 4 ? 1.0 : hsla[3];
      return FromHSLA(h, s, l, A);
    }

    /// <summary>
    /// Conversion from HSL
    /// </summary>
    /// <param name="h">Hue (ordering like color space going around a wheel clockwise)</param>
    /// <param name="s">Saturation</param>
    /// <param name="l">Lightness</param>
    /// <returns>The converted Color4f</returns>
    public static Color4f FromHSLA(double h, double s, double l, double alpha)
    {
      double c = (1.0 - System.Math.Abs((2.0 * l) - 1.0)) * s;
      // hp is in the range [0, 6]. Case 6 is hue exactly 1.0 and is treated like the red sector 5.
      // Values outside this range match no case and come out grey.
      double hp = h * 6.0;
      double x = c * (1.0 - System.Math.Abs((hp % 2.0) - 1.0));

      double m1 = 0.0;
      double m2 = 0.0;
      double m3 = 0.0;

      switch ((int)System.Math.Floor(hp))
      {
        case 0:
          m1 = c;
          m2 = x;
          m3 = 0.0;
          break;
        case 1:
          m1 = x;
          m2 = c;
          m3 = 0.0;
          break;
        case 2:
          m1 = 0.0;
          m2 = c;
          m3 = x;
          break;
        case 3:
          m1 = 0.0;
          m2 = x;
          m3 = c;
          break;
        case 4:
          m1 = x;
          m2 = 0.0;
          m3 = c;
          break;
        case 5:
        case 6:
          m1 = c;
          m2 = 0.0;
          m3 = x;
          break;
      }

      // m lifts all three channels so that the lightness matches l.
      var m = l - (c / 2.0);
      return new Color4f(m1 + m, m2 + m, m3 + m, alpha);
    }

    public static implicit operator Color4f (Color v)
    {
      return new Color4f(v);
    }
  }
}
