/*
 * Excel layouts: raw table, mapped by key, both, or name-value pairs.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum ExcelDataFormat
    {
        RawTable,
        MappedByKey,
        RawTableAndMappedByKey,
        NameValuePairs
    }
}
