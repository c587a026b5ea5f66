using System;

namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// An immutable 4x4 transform, laid out as the framework's Matrix4x4: a point is transformed
    /// as a row vector, and the translation is in row 4 (M41, M42, M43).
    /// </summary>
    public class SdkMatrix4X4 : ISdkMatrix4X4
    {
        private readonly double[] values;

        /// <summary>
        /// Takes the 16 values row by row: M11, M12, M13, M14, M21, ... M44.
        /// </summary>
        public SdkMatrix4X4(double[] values)
        {
            if (values == null || values.Length != 16)
                throw new ArgumentException("Expected 16 doubles", nameof(values));
            this.values = (double[])values.Clone();
        }

        public double M11 => values[0];
        public double M12 => values[1];
        public double M13 => values[2];
        public double M14 => values[3];
        public double M21 => values[4];
        public double M22 => values[5];
        public double M23 => values[6];
        public double M24 => values[7];
        public double M31 => values[8];
        public double M32 => values[9];
        public double M33 => values[10];
        public double M34 => values[11];
        public double M41 => values[12];
        public double M42 => values[13];
        public double M43 => values[14];
        public double M44 => values[15];

        public double[] ToDoubles()
        {
            return (double[])values.Clone();
        }

        /// <summary>
        /// The same transform followed by a move by the given amounts, as a new matrix.
        /// </summary>
        public ISdkMatrix4X4 AddTranslation(double translationX, double translationY, double translationZ)
        {
            double[] moved = ToDoubles();
            moved[12] += translationX * moved[15];
            moved[13] += translationY * moved[15];
            moved[14] += translationZ * moved[15];
            return new SdkMatrix4X4(moved);
        }
    }
}
