/*
 * Linearly blends two floats by a double weight, computed in double precision.
 */
namespace Selmevex.Core.Framework.Utility.Math
{
    public static class LerpHelpers
    {
        public static float LerpScalar(float start, float end, double time)
        {
            // Time isn't clamped: start 2, end 4, time 0.5 gives 3.
            return (float)((1.0 - time) * start + (time * end));
        }
    }
}
