// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// What to leave out while extracting; None keeps every row of the range, empty ones too.
    /// </summary>
    public enum ExtractDataOptions
    {
        None
    }

    /// <summary>
    /// How a DataTable column's type is chosen from the values in it.
    /// </summary>
    public enum ColumnTypeResolution
    {
        /// <summary>
        /// The values' type when they all share one; string (each value as text) when they mix.
        /// </summary>
        AutoPreferStringIfMixedTypes,

        /// <summary>
        /// The type of the column's first value; when another value can't be converted to it,
        /// the column becomes string.
        /// </summary>
        AutoPreferFirstCell
    }

    /// <summary>
    /// The zero-based first row and column and the number of rows and columns to extract. With
    /// ColumnHeaders the first of those rows names the columns and the rest are data.
    /// </summary>
    public sealed class CreateDataTableOptions
    {
        public CreateDataTableOptions(int startRow, int startColumn, int numberOfRows, int numberOfColumns)
        {
            StartRow = startRow;
            StartColumn = startColumn;
            NumberOfRows = numberOfRows;
            NumberOfColumns = numberOfColumns;
        }

        public int StartRow { get; }

        public int StartColumn { get; }

        public int NumberOfRows { get; }

        public int NumberOfColumns { get; }

        public bool ColumnHeaders { get; set; }

        public ExtractDataOptions ExtractDataOptions { get; set; }

        public ColumnTypeResolution Resolution { get; set; }
    }
}
