namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// The type of "Vertex" (point) needed to support 3D transformations.
    /// </summary>
    public interface ISdkMatrix4X4
    {
        /// <summary>
        /// Element names give row then column, so M21 is row 2, column 1.
        /// </summary>
        double M11 { get; }
        double M12 { get; }
        double M13 { get; }
        double M14 { get; }
        double M21 { get; }
        double M22 { get; }
        double M23 { get; }
        double M24 { get; }
        double M31 { get; }
        double M32 { get; }
        double M33 { get; }
        double M34 { get; }
        double M41 { get; }
        double M42 { get; }
        double M43 { get; }
        double M44 { get; }

        /// <summary>
        /// Returns the values as a flat array of doubles, essentially
        /// doing all the index calculations for the consuming side.
        /// The layout of the returned array uses the same convention
        /// (transposed vs. non-transposed) as is used for index access
        /// into the matrix, that is, for example double[6] = M21, etc.
        /// </summary>
        double[] ToDoubles();

        /// <summary>
        /// Translates the current matrix with the translation values provided,
        /// The new matrix is composed in the standard manner with the current
        /// matrix (this) being first, translated by the displacement values.
        /// </summary>
        /// <param name="translationX">Translation value</param>
        /// <param name="translationY">Translation value</param>
        /// <param name="translationZ">Translation value</param>
        /// <returns>The resulting, translated matrix.</returns>
        ISdkMatrix4X4 AddTranslation(double translationX, double translationY, double translationZ);
    }
}
