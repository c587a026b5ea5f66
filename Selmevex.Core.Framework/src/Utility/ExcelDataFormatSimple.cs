/*
 * Three Excel layout choices: table, mapping as CAD attributes, or name-value pairs.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum ExcelDataFormatSimple
    {
        Table,
        MapAsCADAttributes,
        NameValuePairs
    }
}
