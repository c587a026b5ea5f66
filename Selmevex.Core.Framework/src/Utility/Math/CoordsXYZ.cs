/*
 * Base for three-component double coordinates, with exact and tolerance-based comparison, text and
 * list conversion, rounding and a finiteness check. The three fields are mutable and every member
 * reads or writes them. GetHashCode depends on them, so an instance used as a dictionary key must
 * not change afterwards. Space-separated ToString output parses back with FromString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
    [Serializable]
    public abstract class CoordsXYZ
    {
        double x;

        public double X
        {
            get { return x; }
            set { x = value; }
        }
        double y;

        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        double z;

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        public override bool Equals(Object obj)
        {
            CoordsXYZ objAsCoords = obj as CoordsXYZ;
            if (objAsCoords == null)
            {
                return false;
            }
            // Exact comparison; NaN never equals NaN, so a coordinate holding NaN is unequal even
            // to itself.
            return ((x == objAsCoords.x) && (y == objAsCoords.y) && (z == objAsCoords.z));
        }

        public bool CoordsAreDifferent (CoordsXYZ p2, double tolerance)
        {
            // Returns true as soon as any axis differs by more than the tolerance; for example,
            // (0,0,0) against (0,0,0.002) with tolerance 0.001 counts as different.
            if (System.Math.Abs(x - p2.x) > tolerance) return true;
            if (System.Math.Abs(y - p2.y) > tolerance) return true;
            if (System.Math.Abs(z - p2.z) > tolerance) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // XOR does not depend on order, so (1,2,3) and (3,2,1) get the same hash.
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public void Set(double inX, double inY, double inZ)
        {
            x = inX;
            y = inY;
            z = inZ;
        }

        private static double ZeroNearZero(double inValue)
        {
            // Values under 1e-12 in magnitude print as 0, so rounding noise such as 3e-17 shows as
            // 0 instead of 3E-17.
            const double epsilon = 1e-12;
            if (System.Math.Abs(inValue) < epsilon)
                return 0.0;
            return inValue;
        }

        public override string ToString()
        {
            return ZeroNearZero(x).ToString(CultureInfo.InvariantCulture) + " "
                   + ZeroNearZero(y).ToString(CultureInfo.InvariantCulture) + " "
                   + ZeroNearZero(z).ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(int inDecimalPlaces)
        {
            // Math.Round uses banker's rounding by default, so 2.5 at zero places gives 2.
            return System.Math.Round(x, inDecimalPlaces).ToString(CultureInfo.InvariantCulture) + " "
                   + System.Math.Round(y, inDecimalPlaces).ToString(CultureInfo.InvariantCulture) + " "
                   + System.Math.Round(z, inDecimalPlaces).ToString(CultureInfo.InvariantCulture);
        }

        public string ToCommaSeparatedString()
        {
            return x.ToString(CultureInfo.InvariantCulture) + ","
                   + y.ToString(CultureInfo.InvariantCulture) + ","
                   + z.ToString(CultureInfo.InvariantCulture);
        }

        public string ToCommaSeparatedStringOfFloats()
        {
            // The float cast keeps only about seven significant digits, so this text is shorter
            // and less exact than ToCommaSeparatedString.
            return ((float)x).ToString(CultureInfo.InvariantCulture) + ","
                   + ((float)y).ToString(CultureInfo.InvariantCulture) + ","
                   + ((float)z).ToString(CultureInfo.InvariantCulture);
        }


        public void FromString(string inString)
        {
            // Splits on single spaces, so "1  2" gives three items with an empty middle one, and
            // Convert then throws FormatException.
            string[] items = inString.Split(new char[] { ' ' });
            if (items.Length != 3)
            {
                throw new ArgumentException("Expected 3 doubles");
            }
            // Fields are assigned one at a time, so a parse failure on y or z leaves x already
            // changed.
            x = Convert.ToDouble(items[0], CultureInfo.InvariantCulture);
            y = Convert.ToDouble(items[1], CultureInfo.InvariantCulture);
            z = Convert.ToDouble(items[2], CultureInfo.InvariantCulture);
        }

        public List<double> ToDoubles()
        {
            List<double> rtnValues = new List<double>();
            rtnValues.Add(x);
            rtnValues.Add(y);
            rtnValues.Add(z);
            return rtnValues;
        }

        public void FromDoubles(List<double> inValues)
        {
            if (inValues.Count != 3)
            {
                throw new ArgumentException("Expected 3 doubles");
            }
            x = inValues[0];
            y = inValues[1];
            z = inValues[2];
        }

        public void RoundOff(int inDigits)
        {
            X = System.Math.Round(X, inDigits);
            Y = System.Math.Round(Y, inDigits);
            Z = System.Math.Round(Z, inDigits);
        }

        public bool IsWellBehaved()
        {
            if (double.IsNaN(X) || double.IsInfinity(X) ||
                double.IsNaN(Y) || double.IsInfinity(Y) ||
                double.IsNaN(Z) || double.IsInfinity(Z))
            {
                return false;
            }
            return true;
        }
    }
}
