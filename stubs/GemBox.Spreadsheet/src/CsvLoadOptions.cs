// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

namespace GemBox.Spreadsheet
{
    public enum CsvType
    {
        CommaDelimited,
        SemicolonDelimited,
        TabDelimited
    }

    public sealed class CsvLoadOptions
    {
        public CsvLoadOptions(CsvType csvType)
        {
            CsvType = csvType;
        }

        public CsvType CsvType { get; }

        /// <summary>
        /// A quoted value may hold line breaks; otherwise the end of the line ends the value.
        /// </summary>
        public bool AllowNewLineInQuotes { get; set; }

        /// <summary>
        /// Values may be enclosed in double quotes ("" inside stands for one quote); otherwise
        /// quotes are plain text.
        /// </summary>
        public bool HasQuotedValues { get; set; }

        /// <summary>
        /// Unquoted values that read as numbers (invariant culture) are stored as numbers;
        /// otherwise every value stays text.
        /// </summary>
        public bool ParseNumbers { get; set; }
    }
}
