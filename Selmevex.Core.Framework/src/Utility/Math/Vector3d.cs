/*
 * Mutable three-component double vector used both as a point and as a direction. Most operations
 * come in pairs: an InPlace form that changes this instance and returns it for chaining, and a
 * form that returns a new Vector3d. Equality allows a small difference per component, and parsing
 * and printing use the invariant culture with space-separated values. The static helpers
 * interpolate, measure angles in degrees and average points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
    [Serializable]
    public class Vector3d
    {
        private double x;
        private double y;
        private double z;

        public double X
        {
            get => x;
            set => x = value;
        }

        public double Y
        {
            get => y;
            set => y = value;
        }

        public double Z
        {
            get => z;
            set => z = value;
        }

        /// <summary>
        /// Each access builds a new instance, so a caller may mutate the result without changing
        /// the value others get.
        /// </summary>
        public static Vector3d UnitX => new Vector3d(1, 0, 0);
        public static Vector3d UnitY => new Vector3d(0, 1, 0);
        public static Vector3d UnitZ => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);

        
        /// <summary>
        /// Used as a per-component tolerance by Equals and as a relative tolerance by the parallel
        /// tests.
        /// </summary>
        public const double Epsilon = 1e-6;
        private const double DegreesPerRadian = 180 / System.Math.PI;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d()
        {
            Y = Z = X = 0;
        }


        /// <summary>
        /// Points (1,2,3) and (4,6,8) give (3,4,5).
        /// </summary>
        public Vector3d(Vector3d p1, Vector3d p2)
        {
            // Constructs a vector as the difference of two points: (p2 - p1).
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
            Z = p2.Z - p1.Z;
        }

        public Vector3d(Vector3d other)
        {
            Set(other);
        }

        public Vector3d(string serializedVector)
        {
            FromString(serializedVector);
        }

        // Add a Vector3d(doubles[]) constructor for HOOPS when returning point and vector doubles in csharp calls
        public Vector3d(double[] doubles)
        {
            // Reads the first three elements; extra elements are ignored, and fewer than three
            // throw IndexOutOfRangeException.
            x = doubles[0];
            y = doubles[1];
            z = doubles[2];
        }

        public void Set(double inX, double inY, double inZ)
        {
            x = inX;
            y = inY;
            z = inZ;
        }

        public void Set(Vector3d other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
        }

        public Vector3d AddInPlace(Vector3d other)
        {
            X += other.X;
            Y += other.Y;
            Z += other.Z;
            return this;
        }

        public Vector3d ScaleAndAddInPlace(Vector3d other, double scale)
        {
            X += (other.X * scale);
            Y += (other.Y * scale);
            Z += (other.Z * scale);
            return this;
        }

        public bool CoordsAreDifferent(Vector3d p2, double tolerance)
        {
            // Checks each axis on its own and returns true as soon as one component differs by
            // more than tolerance. So (0,0,0) and (0.6,0.6,0.6) with tolerance 1 count as the
            // same, even though their distance is about 1.04.
            if (System.Math.Abs(x - p2.x) > tolerance)
            {
                return true;
            }
            if (System.Math.Abs(y - p2.y) > tolerance)
            {
                return true;
            }
            if (System.Math.Abs(z - p2.z) > tolerance)
            {
                return true;
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as Vector3d);
        }

        public bool Equals(Vector3d other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Each component must differ by less than Epsilon; null is never equal, and the same
            // reference is always equal.
            return System.Math.Abs(X - other.X) < Epsilon && System.Math.Abs(Y - other.Y) < Epsilon &&
                   System.Math.Abs(Z - other.Z) < Epsilon;
        }


        public override int GetHashCode()
        {
            unchecked
            {
                // Rounds each component to three decimals before hashing, then mixes them with
                // multiply-by-397 and XOR; unchecked lets the overflow wrap.
                int hashCode = System.Math.Round(X, 3).GetHashCode();
                hashCode = (hashCode * 397) ^ System.Math.Round(Y, 3).GetHashCode();
                hashCode = (hashCode * 397) ^ System.Math.Round(Z, 3).GetHashCode();
                return hashCode;
            }
        }

        public Vector3d Add(Vector3d other)
        {
            return new Vector3d(X + other.X, Y + other.Y, Z + other.Z);
        }

        public Vector3d ScaleAndAdd(Vector3d other, double scale)
        {
            return new Vector3d(X + (other.X * scale), Y + (other.Y * scale), Z + (other.Z * scale));
        }

        public Vector3d SubtractInPlace(Vector3d other)
        {
            X -= other.X;
            Y -= other.Y;
            Z -= other.Z;
            return this;
        }

        public Vector3d Subtract(Vector3d other)
        {
            return new Vector3d(X - other.X, Y - other.Y, Z - other.Z);
        }

        public Vector3d ScaleInPlace(double factor)
        {
            X *= factor;
            Y *= factor;
            Z *= factor;
            return this;
        }

        public Vector3d Scale(double factor)
        {
            return new Vector3d(X * factor, Y * factor, Z * factor);
        }

        public double LengthSquared()
        {
            return (X * X) + (Y * Y) + (Z * Z);
        }

        public double Length()
        {
            return System.Math.Sqrt(LengthSquared());
        }

        /// <summary>
        /// A zero-length vector divides by zero here: 1.0/0 is infinity, and multiplying 0 by it
        /// makes the components NaN.
        /// </summary>
        public Vector3d NormalizeInPlace()
        {
            // Changes the vector's components such that the vector length will become one.
            ScaleInPlace(1.0 / Length());
            return this;
        }

        public Vector3d Normalize()
        {
            // Normalizes a copy, leaving this vector unchanged.
            return new Vector3d(X, Y, Z).NormalizeInPlace();
        }

        public Vector3d Cross(Vector3d other)
        {
            // Cross product of two vectors.
            var x = (this.Y * other.Z) - (other.Y * this.Z);
            var y = (this.Z * other.X) - (other.Z * this.X);
            var z = (this.X * other.Y) - (other.X * this.Y);
            return new Vector3d(x, y, z);
        }

        public double Dot(Vector3d other)
        {
            // Dot product of two vectors.
            return (this.X * other.X) + (this.Y * other.Y) + (this.Z * other.Z);
        }

        /// <summary>
        /// Used by ToString so that floating-point residue such as 1e-15 prints as 0.
        /// </summary>
        private static double ZeroNearZero(double inValue)
        {
            if (System.Math.Abs(inValue) < 1e-12)
                return 0;

            return inValue;
        }

        public static double Clamp(double inputValue, double lowerBound, double upperBound)
        {
            if (inputValue < lowerBound) return lowerBound;
            if (inputValue > upperBound) return upperBound;
            return inputValue;
        }

        public bool IsParallel(Vector3d other)
        {
            // Check if other vector is exactly parallel.  Tolerance is on the angle between the vectors.
            var dot = this.Dot(other);
            var dot2 = dot * dot;
            // By Cauchy–Schwarz, (a·b)² equals |a|²|b|² only for parallel or anti-parallel
            // vectors; the tolerance is relative to (a·b)², and dot > 0 keeps only the same
            // direction. For (1,0,0) and (2,0,0) both sides are 4, while (-2,0,0) returns false. A
            // zero vector gives 0 < 0, so it is never parallel.
            return System.Math.Abs(dot2 - (this.LengthSquared() * other.LengthSquared())) < dot2 * Epsilon && dot > 0;
        }

        public bool IsParallelOrAntiParallel(Vector3d other)
        {
            // Check if other vector is exactly parallel or anti-parallel.  Tolerance is on the angle between the vectors.
            var dot = this.Dot(other);
            var dot2 = dot * dot;
            // Same test without the sign check, so (1,0,0) and (-2,0,0) pass.
            return System.Math.Abs(dot2 - (this.LengthSquared() * other.LengthSquared())) < dot2 * Epsilon;
        }

        public Vector3d AnyOrthogonalVector()
        {
            // Returns any orthogonal vector.

            var xAxis = new Vector3d(1, 0, 0);
            // The x axis is swapped for y when this vector lies along x, where the cross product
            // would vanish. The result is not normalized, and a zero vector gives zero.
            if (IsParallelOrAntiParallel(xAxis))
            {
                // pointing down the x axis... we won't have any of that now!
                xAxis.Set(0, 1, 0);
            }
            return Cross(xAxis);
        }

        /// <summary>
        /// Performs an *in-place* rotation by theta radians around the specified vector axis, using the Rodrigues formula.
        /// </summary>
        /// <param name="theta">Delta angle of the rotation in radians.</param>
        /// <param name="axis">Axis of the rotation.</param>
        public void RotateAboutAxisInPlace(double theta, Vector3d axis)
        {
            double xx = 0;
            double yy = 0;
            double zz = 0;

            // Normalizes the caller's axis object in place, so the argument is changed by this
            // call.
            axis.NormalizeInPlace();

            var cos = System.Math.Cos(theta);
            var sin = System.Math.Sin(theta);

            // Rows of the Rodrigues rotation matrix built from cos, sin and the unit axis. Results
            // accumulate in xx, yy and zz so that every row reads the original X, Y and Z.
            // Rotating (1,0,0) by π/2 about (0,0,1) gives (0,1,0).
            xx += (cos + (1 - cos) * (axis.X * axis.X)) * X;
            xx += (((1 - cos) * axis.X * axis.Y) - (axis.Z * sin)) * Y;
            xx += (((1 - cos) * axis.X * axis.Z) + (axis.Y * sin)) * Z;

            yy += (((1 - cos) * axis.X * axis.Y) + (axis.Z * sin)) * X;
            yy += (cos + ((1 - cos) * axis.Y * axis.Y)) * Y;
            yy += (((1 - cos) * axis.Y * axis.Z) - (axis.X * sin)) * Z;

            zz += (((1 - cos) * axis.X * axis.Z) - (axis.Y * sin)) * X;
            zz += (((1 - cos) * axis.Y * axis.Z) + (axis.X * sin)) * Y;
            zz += (cos + ((1 - cos) * axis.Z * axis.Z)) * Z;

            Set(xx, yy, zz);
        }


        public static Vector3d LerpVerser(Vector3d start, Vector3d end, double time)
        {
            double angle;
            var axis = FindPerpendicularAxisAndAngle(start, end, out angle);
            // Above 0.01 radians, start is rotated toward end by angle·time, so the result keeps
            // start's length; below it the result is the plain linear blend. For example, start
            // (1,0,0), end (0,1,0) and time 0.5 rotate by π/4 to about (0.707, 0.707, 0).
            if (System.Math.Abs(angle) > 0.01)
            {
                var rotTime = angle * time;
                var c2 = new Vector3d(start);
                c2.RotateAboutAxisInPlace(rotTime, axis);
                return c2;
            }

            return LerpPoint(start, end, time);
        }

        public static Vector3d LerpPoint(Vector3d start, Vector3d end, double time)
        {
            var diff = new Vector3d();
            diff.X = (end.X - start.X);
            diff.Y = (end.Y - start.Y);
            diff.Z = (end.Z - start.Z);
            // Computes start + (end - start)·time. Time is not clamped: 0 gives start, 1 gives
            // end, and values outside that range extrapolate.
            return new Vector3d(start.X + (diff.X * time), start.Y + (diff.Y * time), start.Z + (diff.Z * time));
        }

        private static Vector3d FindPerpendicularAxisAndAngle(Vector3d thisVector, Vector3d nextVector, out double angle)
        {
            // Normalize returns copies, so the caller's vectors are not changed.
            thisVector = thisVector.Normalize();
            nextVector = nextVector.Normalize();

            Vector3d perp = thisVector.Cross(nextVector);

            // exactly parallel; find any axis not parallel to the start vector
            if (perp.LengthSquared() < 1e-5)
            {
                // The cross product of unit vectors has squared length sin²θ, so the 1e-5 bound
                // catches angles within about 0.18° of 0 or 180°.
                perp = thisVector.Cross(new Vector3d(1, 0, 0));
                if (perp.LengthSquared() < 1e-5)
                {
                    perp = thisVector.Cross(new Vector3d(0, 1, 0));
                }
            }

            var cosAngle = thisVector.Dot(nextVector);

            // Clamped to [-1, 1] because rounding can push the dot product of unit vectors just
            // outside, where Acos returns NaN.
            cosAngle = System.Math.Min(cosAngle, 1);
            cosAngle = System.Math.Max(cosAngle, -1);

            angle = System.Math.Acos(cosAngle);
            return perp;
        }

        /// <summary>
        /// Find the point that is the closest to this vector, that is on the same axis as the 'onto' vector.
        /// </summary>
        public Vector3d ProjectOnto(Vector3d onto)
        {
            // get dot product of u with v; dot with self of v
            var vv1 = X * onto.X + Y * onto.Y + Z * onto.Z;
            // Computes (v·u / u·u)·u; projecting (3,4,0) onto (2,0,0) gives n1 = 6/4 = 1.5 and the
            // point (3,0,0).
            var vv2 = onto.X * onto.X + onto.Y * onto.Y + onto.Z * onto.Z;

            // divide both out, and multiply the new data vector by the divisor

            var n1 = vv1 / vv2;

            return new Vector3d(onto.X * n1, onto.Y * n1, onto.Z * n1);
        }

        /// <summary>
        /// Compute the Euclidean distance between this vector and another.
        /// </summary>
        public double DistanceBetween(Vector3d other)
        {
            double dx2 = other.X - X;
            double dy2 = other.Y - Y;
            double dz2 = other.Z - Z;

            return System.Math.Sqrt(dx2 * dx2 + dy2 * dy2 + dz2 * dz2);
        }

        public Vector3d MidPoint(Vector3d other)
        {
            // 0.5f converts exactly to 0.5, so each component is the plain average.
            return new Vector3d((X + other.X) * 0.5f, (Y + other.Y) * 0.5f, (Z + other.Z) * 0.5f);
        }

        public Vector3d ProjectOntoLine(Vector3d linePt, Vector3d lineDir)
        {
            lineDir = lineDir.Normalize();
            // Signed distance along the unit direction from linePt to this point; (3,4,0) against
            // a line through the origin along (2,0,0) gives 3 and the foot (3,0,0).
            var straightLineToPoint = Subtract(linePt);
            var distanceAlongLine = lineDir.Dot(straightLineToPoint);
            return linePt.ScaleAndAdd(lineDir, distanceAlongLine);
        }

        public override string ToString()
        {
            // Components with magnitude below 1e-12 print as 0, and the single-space layout is
            // what FromString reads back.
            return ZeroNearZero(x).ToString(CultureInfo.InvariantCulture) + " " +
                   ZeroNearZero(y).ToString(CultureInfo.InvariantCulture) + " " +
                   ZeroNearZero(z).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the vector to a string, rounding to the given number of decimal places.
        /// </summary>
        public string ToString(int inDecimalPlaces)
        {
            return System.Math.Round(x, inDecimalPlaces).ToString(CultureInfo.InvariantCulture) + " " +
                   System.Math.Round(y, inDecimalPlaces).ToString(CultureInfo.InvariantCulture) + " " +
                   System.Math.Round(z, inDecimalPlaces).ToString(CultureInfo.InvariantCulture);
        }

        public string ToCommaSeparatedString()
        {
            return x.ToString(CultureInfo.InvariantCulture) + "," +
                   y.ToString(CultureInfo.InvariantCulture) + "," +
                   z.ToString(CultureInfo.InvariantCulture);
        }


        public string ToCommaSeparatedStringOfFloats()
        {
            // Casts to float first, so digits beyond float precision are dropped from the text.
            return ((float)x).ToString(CultureInfo.InvariantCulture) + "," +
                   ((float)y).ToString(CultureInfo.InvariantCulture) + "," +
                   ((float)z).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initializes this vector from a string containing three whitespace-delimited double literals.
        /// </summary>
        /// <param name="inString">The string to parse in this format: "1.235 234.3 9232.2"</param>
        public void FromString(string inString)
        {
            string[] subStrings = inString.Split(' ');
            if (subStrings.Length != 3)
                throw new ArgumentException("Expected 3 doubles");

            x = Convert.ToDouble(subStrings[0], CultureInfo.InvariantCulture);
            y = Convert.ToDouble(subStrings[1], CultureInfo.InvariantCulture);
            z = Convert.ToDouble(subStrings[2], CultureInfo.InvariantCulture);
        }

        public List<double> ToDoubles()
        {
            return new List<double> { x, y, z };
        }

        public void FromDoubles(List<double> inValues)
        {
            if (inValues.Count != 3)
                throw new ArgumentException("Expected 3 doubles");

            x = inValues[0];
            y = inValues[1];
            z = inValues[2];
        }

        public void RoundOff(int inDigits)
        {
            // Rounds in place using Math.Round's default midpoint rule, which goes to the even
            // digit.
            X = System.Math.Round(X, inDigits);
            Y = System.Math.Round(Y, inDigits);
            Z = System.Math.Round(Z, inDigits);
        }

        /// <summary>
        /// Returns false if this vector is undefined.  Checks for NaN and Infinity values.
        /// </summary>
        public bool IsWellBehaved()
        {
            if (double.IsNaN(X) ||
                double.IsInfinity(X) ||
                double.IsNaN(Y) ||
                double.IsInfinity(Y) ||
                double.IsNaN(Z) ||
                double.IsInfinity(Z)
               )
            {
                return false;
            }

            return true;
        }

        public static double Angle(Vector3d a, Vector3d b)
        {
            var lengthA = System.Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
            var lengthB = System.Math.Sqrt(b.x * b.x + b.y * b.y + b.z * b.z);

            // A zero-length vector has no direction, so the angle is reported as 0 degrees.
            if (lengthA == 0 || lengthB == 0)
            {
                return 0;
            }

            var costheta = (a.x * b.x + a.y * b.y + a.z * b.z) / (lengthA * lengthB);

            // Values within 1e-8 of ±1 snap to ±1 so Acos stays in its domain; (1,0,0) and (0,1,0)
            // give 90 degrees.
            if (costheta > 0.99999999)
            {
                costheta = 1;
            }

            if (costheta < -0.99999999)
            {
                costheta = -1;
            }

            return System.Math.Acos(costheta) * DegreesPerRadian;
        }

        public static double Angle(Vector3d p0, Vector3d p1, Vector3d p2)
        {
            // Angle at vertex p1 between the arms toward p0 and p2, in degrees.
            var a = new Vector3d(p0.x - p1.x, p0.y - p1.y, p0.Z - p1.z);
            var b = new Vector3d(p2.x - p1.x, p2.y - p1.y, p2.Z - p1.z);

            return Angle(a, b);
        }

        public Vector3d Negative()
        {
            return new Vector3d(-x, -y, -z);
        }

        public static Vector3d Average(params Vector3d[] points)
        {
            // Forwards the params array to the IEnumerable overload.
            return Average((IEnumerable<Vector3d>)points);
        }

        public static Vector3d Average(IEnumerable<Vector3d> points)
        {
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;
            int count = 0;
            foreach (var pt in points)
            {
                sumX += pt.x;
                sumY += pt.y;
                sumZ += pt.z;
                count++;
            }

            // An empty sequence leaves count at 0, so each component is 0/0, which is NaN; no
            // exception is thrown.
            return new Vector3d(sumX / count, sumY / count, sumZ / count);
        }

    }
}
