/*
 * Win32 STATFLAG values for Stat calls: default, no name, no open, with uint as the native
 * underlying type.
 */
namespace Selmevex.Core.Framework.Utility
{
    internal enum STATFLAG : uint
    {
        STATFLAG_DEFAULT = 0,
        STATFLAG_NONAME = 1,
        STATFLAG_NOOPEN = 2
    }
}
