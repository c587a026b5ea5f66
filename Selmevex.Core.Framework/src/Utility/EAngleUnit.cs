/*
 * Unit an angle is given in: Degree is 0, Radian 1.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum EAngleUnit
    {
        Degree,
        Radian
    }
}
