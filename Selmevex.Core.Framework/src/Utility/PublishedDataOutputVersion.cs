/*
 * Versions are numbered from 1, so a default value of 0 matches no member.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PublishedDataOutputVersion
    {
        Original = 1,
        NewAnimationFormat = 2,
        Efficient = 3
    }
}
