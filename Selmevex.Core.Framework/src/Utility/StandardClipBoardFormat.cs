/*
 * The ids match the Win32 clipboard format constants; CF_NONE, 0, marks no format.
 */
namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// standard clipboard formats
    /// </summary>
    internal enum StandardClipBoardFormat
    {
        CF_BITMAP = 2,
        CF_METAFILEPICT = 3,
        CF_DIB = 8,
        CF_ENHMETAFILE = 14,
        CF_NONE = 0,
    }
}
