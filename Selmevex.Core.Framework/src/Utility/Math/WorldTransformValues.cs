/*
 * Holds a placement as an origin plus roll, pitch and yaw in degrees, and converts between that
 * and a Matrix4x4. getTransform builds the rotation as yaw about Z, then pitch about Y, then roll
 * about X, and puts the origin in the translation. PlacementTransformToWorldValues reads the
 * origin and angles back from a matrix, overwrites this instance's public fields and returns the
 * same instance.
 */
using System;
using System.Dynamic;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
  public class WorldTransformValues
  {
    public Vector3d origin;
    public double yaw;
    public double pitch;
    public double roll;

    private const double radiansToDegrees = 180.0 / System.Math.PI;
    /// <summary>
    /// Math.Round accepts at most 15 digits; a larger value would throw.
    /// </summary>
    private const int decimalPlaces = 15; // 15 is Max
    /// <summary>
    /// Tolerance for treating |M31| as 1, which is the ±90° pitch case.
    /// </summary>
    private const double eps = 1.0E-8;
    public WorldTransformValues()
    {
      origin = new Vector3d();
      roll = 0;
      pitch = 0;
      yaw = 0;
    }

    public void Set(Vector3d originWCS, double rollWCS = 0, double pitchWCS = 0, double yawWCS = 0)
    {
      origin.Set(originWCS.X, originWCS.Y, originWCS.Z);
      this.roll = rollWCS;
      this.pitch = pitchWCS;
      this.yaw = yawWCS;
    }

    // https://www.geometrictools.com/Documentation/EulerAngles.pdf
    public WorldTransformValues PlacementTransformToWorldValues(Matrix4x4 placementTransform)
    {
      origin = placementTransform.GetTranslate();
      
      // Near ±90° pitch, roll and yaw rotate about the same axis and cannot be separated. The
      // current yaw is kept, converted to radians, and roll absorbs the rest of the angle read
      // from M12 and M13.
      if (System.Math.Abs(placementTransform.M31) > 1d - eps)
      {
        yaw /= radiansToDegrees;
        if (placementTransform.M31 < 0)
        {
          // M31 = -sin(pitch), so a negative M31 means pitch is +90°.
          pitch = System.Math.PI / 2;
          roll = System.Math.Atan2(placementTransform.M12, placementTransform.M13) + yaw;
        }
        else
        {
          pitch = -System.Math.PI / 2;
          roll = System.Math.Atan2(-placementTransform.M12, -placementTransform.M13) - yaw;
        }
      }
      else
      {
        // Here pitch lies in (-90°, 90°), so cosPitch is positive and dividing by it keeps the
        // signs of the atan2 arguments. For example, the identity matrix gives roll, pitch and yaw
        // all 0.
        pitch = -System.Math.Asin(placementTransform.M31);
        var cosPitch = System.Math.Cos(pitch);
        roll = System.Math.Atan2(placementTransform.M32 / cosPitch, placementTransform.M33 / cosPitch);
        yaw = System.Math.Atan2(placementTransform.M21/ cosPitch, placementTransform.M11 / cosPitch);
      }
      // Stored in degrees, the unit getTransform expects.
      roll *= radiansToDegrees;
      pitch *= radiansToDegrees;
      yaw *= radiansToDegrees;
      return this;
    }

    public Matrix4x4 getTransform()
    {
      var rollRadians = roll / radiansToDegrees;
      var pitchRadians = pitch / radiansToDegrees;
      var yawRadians = yaw / radiansToDegrees;
      var transform = new Matrix4x4()
        {
          // Yaw..., Pitch..., Roll...
          M11 = System.Math.Cos(pitchRadians) * System.Math.Cos(yawRadians),
          M12 = System.Math.Sin(rollRadians) * System.Math.Sin(pitchRadians) * System.Math.Cos(yawRadians) - System.Math.Cos(rollRadians) * System.Math.Sin(yawRadians),
          M13 = System.Math.Cos(rollRadians) * System.Math.Sin(pitchRadians) * System.Math.Cos(yawRadians) + System.Math.Sin(rollRadians) * System.Math.Sin(yawRadians),

          M21 = System.Math.Cos(pitchRadians) * System.Math.Sin(yawRadians),
          M22 = System.Math.Sin(rollRadians) * System.Math.Sin(pitchRadians) * System.Math.Sin(yawRadians) + System.Math.Cos(rollRadians) * System.Math.Cos(yawRadians),
          M23 = System.Math.Cos(rollRadians) * System.Math.Sin(pitchRadians) * System.Math.Sin(yawRadians) - System.Math.Sin(rollRadians) * System.Math.Cos(yawRadians),

          M31 = -System.Math.Sin(pitchRadians),
          M32 = System.Math.Sin(rollRadians) * System.Math.Cos(pitchRadians),
          M33 = System.Math.Cos(rollRadians) * System.Math.Cos(pitchRadians),
        };
      // The rotation entries above do not depend on the origin, so the translation is set last.
      transform.SetTranslate(origin);
      return transform;
    }

    public override string ToString()
    {
      // The origin is printed to 7 decimal places, and the angles are rounded to 15.
      return "Origin: (" + origin.ToString(7) + ")"
        + "\nRoll:  " + System.Math.Round(roll, decimalPlaces).ToString(CultureInfo.InvariantCulture)
        + "\nPitch: " + System.Math.Round(pitch, decimalPlaces).ToString(CultureInfo.InvariantCulture)
        + "\nYaw:   " + System.Math.Round(yaw, decimalPlaces).ToString(CultureInfo.InvariantCulture) + "\n";
    }
  }
}
