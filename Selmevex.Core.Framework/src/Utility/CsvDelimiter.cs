/*
 * The three field separators a CSV setting can pick from.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum CsvDelimiter
    {
        Comma,
        Semicolon,
        Tab
    }
}
