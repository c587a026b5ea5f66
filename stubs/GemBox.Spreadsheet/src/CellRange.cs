// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System.Linq;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// A rectangle of cells on a worksheet, by zero-based first and last row and column. Its
    /// indexer takes worksheet indexes, as the callers loop from FirstRowIndex to LastRowIndex.
    /// </summary>
    public sealed class CellRange
    {
        private readonly IXLWorksheet worksheet;

        internal CellRange(IXLWorksheet worksheet, int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
        {
            this.worksheet = worksheet;
            FirstRowIndex = firstRowIndex;
            FirstColumnIndex = firstColumnIndex;
            LastRowIndex = lastRowIndex;
            LastColumnIndex = lastColumnIndex;
        }

        internal CellRange(IXLWorksheet worksheet, IXLRangeAddress address)
            : this(worksheet, address.FirstAddress.RowNumber - 1, address.FirstAddress.ColumnNumber - 1,
                address.LastAddress.RowNumber - 1, address.LastAddress.ColumnNumber - 1)
        {
        }

        public int FirstRowIndex { get; }

        public int FirstColumnIndex { get; }

        public int LastRowIndex { get; }

        public int LastColumnIndex { get; }

        /// <summary>
        /// The name of the top-left cell, such as "A1".
        /// </summary>
        public string StartPosition => ExcelCell.GetName(FirstRowIndex, FirstColumnIndex);

        /// <summary>
        /// The name of the bottom-right cell.
        /// </summary>
        public string EndPosition => ExcelCell.GetName(LastRowIndex, LastColumnIndex);

        public ExcelCell this[int rowIndex, int columnIndex] => new ExcelCell(worksheet.Cell(rowIndex + 1, columnIndex + 1));

        /// <summary>
        /// The cell with that name, such as "B3".
        /// </summary>
        public ExcelCell this[string name] => new ExcelCell(worksheet.Cell(name));

        /// <summary>
        /// The range from the first named cell to the last, such as ("A1", "C4").
        /// </summary>
        public CellRange GetSubrange(string firstCellName, string lastCellName)
        {
            return new CellRange(worksheet, worksheet.Range(firstCellName, lastCellName).RangeAddress);
        }

        /// <summary>
        /// Whether the range is one merged area. Setting true merges it; setting false undoes the
        /// merge.
        /// </summary>
        public bool Merged
        {
            get => worksheet.MergedRanges.Any(merged =>
                merged.RangeAddress.FirstAddress.RowNumber == FirstRowIndex + 1 &&
                merged.RangeAddress.FirstAddress.ColumnNumber == FirstColumnIndex + 1 &&
                merged.RangeAddress.LastAddress.RowNumber == LastRowIndex + 1 &&
                merged.RangeAddress.LastAddress.ColumnNumber == LastColumnIndex + 1);
            set
            {
                var range = worksheet.Range(FirstRowIndex + 1, FirstColumnIndex + 1, LastRowIndex + 1, LastColumnIndex + 1);
                if (value)
                {
                    range.Merge();
                }
                else
                {
                    range.Unmerge();
                }
            }
        }
    }
}
