/*
 * Holds a plane point for SDK 2D geometry; X and Y are set once in the constructor and only read
 * afterwards.
 */
namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// An immutable 2D vertex.
    /// </summary>
    public class SdkVertex2D : ISdkVertex2D
    {
        /// <summary>
        /// Any double, including NaN or infinity, is stored as given.
        /// </summary>
        public SdkVertex2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }
}
