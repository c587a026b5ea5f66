/*
 * Win32 storage element kinds as reported by a Stat call, numbered 1 to 4.
 */
namespace Selmevex.Core.Framework.Utility
{
    internal enum STGTY
    {
        STGTY_STORAGE = 1,
        STGTY_STREAM = 2,
        STGTY_LOCKBYTES = 3,
        STGTY_PROPERTY = 4
    }
}
