// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        /// <summary>
        /// Does nothing: the stand-in has no licence logic, and ClosedXML, which does the work,
        /// needs no key.
        /// </summary>
        public static void SetLicense(string serialKey)
        {
        }
    }
}
