using System;
using System.Globalization;
using System.Linq;

namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A mutable 4x4 double matrix in the row-vector convention: a point is transformed as
    /// p' = p * M, so rows 1 to 3 hold the X, Y and Z axes and row 4 holds the translation.
    /// A.Multiply(B) applies A first, then B.
    /// </summary>
    [Serializable]
    public class Matrix4x4
    {
        /// <summary>
        /// Tolerance used for equality and for the identity test.
        /// </summary>
        public const double Epsilon = 1e-9;

        /// <summary>
        /// The text form of the identity matrix; FromString also accepts the 16 values.
        /// </summary>
        public const string IdentityString = "I";

        public double M11 { get; set; } = 1;
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; } = 1;
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; } = 1;
        public double M34 { get; set; }
        public double M41 { get; set; }
        public double M42 { get; set; }
        public double M43 { get; set; }
        public double M44 { get; set; } = 1;

        /// <summary>
        /// Creates the identity matrix.
        /// </summary>
        public Matrix4x4()
        {
        }

        public Matrix4x4(Matrix4x4 other)
        {
            Set(other);
        }

        /// <summary>
        /// Takes the 16 values row by row: M11, M12, M13, M14, M21, ... M44.
        /// </summary>
        public Matrix4x4(double[] values)
        {
            FromDoubles(values);
        }

        public void Set(Matrix4x4 other)
        {
            FromDoubles(other.ToDoubles());
        }

        /// <summary>
        /// The 16 values row by row.
        /// </summary>
        public double[] ToDoubles()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        public void FromDoubles(double[] values)
        {
            if (values == null || values.Length != 16)
                throw new ArgumentException("Expected 16 doubles");

            M11 = values[0]; M12 = values[1]; M13 = values[2]; M14 = values[3];
            M21 = values[4]; M22 = values[5]; M23 = values[6]; M24 = values[7];
            M31 = values[8]; M32 = values[9]; M33 = values[10]; M34 = values[11];
            M41 = values[12]; M42 = values[13]; M43 = values[14]; M44 = values[15];
        }

        public bool IsIdentity()
        {
            return Equals(new Matrix4x4());
        }

        public Vector3d GetTranslate()
        {
            return new Vector3d(M41, M42, M43);
        }

        public void SetTranslate(Vector3d translation)
        {
            M41 = translation.X;
            M42 = translation.Y;
            M43 = translation.Z;
        }

        /// <summary>The X axis of the rotation part (row 1).</summary>
        public Vector3d GetXRotation()
        {
            return new Vector3d(M11, M12, M13);
        }

        /// <summary>The Y axis of the rotation part (row 2).</summary>
        public Vector3d GetYRotation()
        {
            return new Vector3d(M21, M22, M23);
        }

        /// <summary>The Z axis of the rotation part (row 3).</summary>
        public Vector3d GetZRotation()
        {
            return new Vector3d(M31, M32, M33);
        }

        /// <summary>
        /// Sets the rotation part from an X and a Y axis; the Z axis is their cross product.
        /// </summary>
        public void SetRotations(Vector3d xAxis, Vector3d yAxis)
        {
            Vector3d zAxis = xAxis.Cross(yAxis);
            M11 = xAxis.X; M12 = xAxis.Y; M13 = xAxis.Z;
            M21 = yAxis.X; M22 = yAxis.Y; M23 = yAxis.Z;
            M31 = zAxis.X; M32 = zAxis.Y; M33 = zAxis.Z;
        }

        public Vector3d TransformPosition(Vector3d position)
        {
            TransformPosition(position.X, position.Y, position.Z, out double x, out double y, out double z);
            return new Vector3d(x, y, z);
        }

        public void TransformPosition(double x, double y, double z, out double xOut, out double yOut, out double zOut)
        {
            xOut = x * M11 + y * M21 + z * M31 + M41;
            yOut = x * M12 + y * M22 + z * M32 + M42;
            zOut = x * M13 + y * M23 + z * M33 + M43;
            double w = x * M14 + y * M24 + z * M34 + M44;
            if (w != 1 && w != 0)
            {
                xOut /= w;
                yOut /= w;
                zOut /= w;
            }
        }

        /// <summary>
        /// Applies the rotation and scale part only; the translation does not move a direction.
        /// </summary>
        public Vector3d TransformNormal(Vector3d normal)
        {
            return new Vector3d(
                normal.X * M11 + normal.Y * M21 + normal.Z * M31,
                normal.X * M12 + normal.Y * M22 + normal.Z * M32,
                normal.X * M13 + normal.Y * M23 + normal.Z * M33);
        }

        /// <summary>
        /// Returns this * other as a new matrix: this transform first, then other.
        /// </summary>
        public Matrix4x4 Multiply(Matrix4x4 other)
        {
            double[] a = ToDoubles();
            double[] b = other.ToDoubles();
            var product = new double[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += a[row * 4 + k] * b[k * 4 + column];
                    product[row * 4 + column] = sum;
                }
            }

            return new Matrix4x4(product);
        }

        /// <summary>
        /// Returns the inverse as a new matrix (Gauss-Jordan with partial pivoting).
        /// </summary>
        /// <exception cref="InvalidOperationException">The matrix is singular.</exception>
        public Matrix4x4 Inverse()
        {
            double[] m = ToDoubles();
            double[] inverse = new Matrix4x4().ToDoubles();
            for (int column = 0; column < 4; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < 4; row++)
                {
                    if (System.Math.Abs(m[row * 4 + column]) > System.Math.Abs(m[pivot * 4 + column]))
                        pivot = row;
                }

                if (System.Math.Abs(m[pivot * 4 + column]) < 1e-15)
                    throw new InvalidOperationException("The matrix cannot be inverted.");

                SwapRows(m, column, pivot);
                SwapRows(inverse, column, pivot);

                double scale = 1.0 / m[column * 4 + column];
                for (int k = 0; k < 4; k++)
                {
                    m[column * 4 + k] *= scale;
                    inverse[column * 4 + k] *= scale;
                }

                for (int row = 0; row < 4; row++)
                {
                    if (row == column)
                        continue;
                    double factor = m[row * 4 + column];
                    for (int k = 0; k < 4; k++)
                    {
                        m[row * 4 + k] -= factor * m[column * 4 + k];
                        inverse[row * 4 + k] -= factor * inverse[column * 4 + k];
                    }
                }
            }

            return new Matrix4x4(inverse);
        }

        private static void SwapRows(double[] values, int rowA, int rowB)
        {
            if (rowA == rowB)
                return;
            for (int k = 0; k < 4; k++)
            {
                double swap = values[rowA * 4 + k];
                values[rowA * 4 + k] = values[rowB * 4 + k];
                values[rowB * 4 + k] = swap;
            }
        }

        /// <summary>
        /// "I" for the identity, otherwise the 16 values row by row, space separated and culture
        /// invariant ("R" format, so FromString reads back the same doubles).
        /// </summary>
        public override string ToString()
        {
            if (IsIdentity())
                return IdentityString;
            return string.Join(" ", ToDoubles().Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
        }

        public void FromString(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            text = text.Trim();
            if (text == IdentityString)
            {
                Set(new Matrix4x4());
                return;
            }

            string[] parts = text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            FromDoubles(parts.Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Matrix4x4);
        }

        public bool Equals(Matrix4x4 other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            double[] a = ToDoubles();
            double[] b = other.ToDoubles();
            for (int i = 0; i < 16; i++)
            {
                if (System.Math.Abs(a[i] - b[i]) > Epsilon)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Rounded like Vector3d's hash, so matrices that differ only by noise usually hash alike.
                int hash = 17;
                foreach (double value in ToDoubles())
                    hash = (hash * 397) ^ System.Math.Round(value, 6).GetHashCode();
                return hash;
            }
        }
    }
}
