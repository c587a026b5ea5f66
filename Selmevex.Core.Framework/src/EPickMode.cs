/*
 * Pick granularities whose values are zero or powers of two, so they combine bitwise.
 */
namespace Selmevex.Core.Framework
{
    public enum EPickMode
    {
        None = 0,
        Face = 1,
        Part = 2,
        Assembly = 4
    }
}
