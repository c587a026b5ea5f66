// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System.Data;
using ClosedXML.Excel;
using GemBox.Spreadsheet.ConditionalFormatting;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// A worksheet held by a ClosedXML <see cref="IXLWorksheet"/>. Row and column indexes are
    /// zero-based here and one-based in ClosedXML.
    /// </summary>
    public sealed class ExcelWorksheet
    {
        private readonly IXLWorksheet worksheet;

        internal ExcelWorksheet(ExcelFile parent, IXLWorksheet worksheet)
        {
            Parent = parent;
            this.worksheet = worksheet;
            Rows = new ExcelRowCollection(worksheet);
            Columns = new ExcelColumnCollection(worksheet);
            Cells = new CellRange(worksheet, 0, 0, XLHelper.MaxRowNumber - 1, XLHelper.MaxColumnNumber - 1);
            Pictures = new ExcelPictureCollection(worksheet);
            ConditionalFormatting = new ConditionalFormattingRuleCollection(worksheet);
        }

        public string Name => worksheet.Name;

        public ExcelFile Parent { get; }

        public ExcelRowCollection Rows { get; }

        public ExcelColumnCollection Columns { get; }

        /// <summary>
        /// All cells of the worksheet.
        /// </summary>
        public CellRange Cells { get; }

        public ExcelPictureCollection Pictures { get; }

        public ConditionalFormattingRuleCollection ConditionalFormatting { get; }

        /// <summary>
        /// The number of columns up to and including the last one with a value or formula.
        /// </summary>
        public int CalculateMaxUsedColumns()
        {
            return worksheet.LastColumnUsed(XLCellsUsedOptions.Contents)?.ColumnNumber() ?? 0;
        }

        /// <summary>
        /// The smallest range holding every used cell, or null for a worksheet with none. With
        /// ignoreCellsWithoutValue a cell counts only for a value or formula; without it, a cell's
        /// formatting, comment or merge counts too.
        /// </summary>
        public CellRange GetUsedCellRange(bool ignoreCellsWithoutValue)
        {
            var options = ignoreCellsWithoutValue
                ? XLCellsUsedOptions.Contents
                : XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats | XLCellsUsedOptions.Comments | XLCellsUsedOptions.MergedRanges;
            var used = worksheet.RangeUsed(options);
            return used == null ? null : new CellRange(worksheet, used.RangeAddress);
        }

        /// <summary>
        /// Recalculates the worksheet's formulas with ClosedXML's engine.
        /// </summary>
        public void Calculate()
        {
            worksheet.RecalculateAllFormulas();
        }

        public DataTable CreateDataTable(CreateDataTableOptions options)
        {
            return DataTableBuilder.Build(worksheet, options);
        }
    }

    public sealed class ExcelRowCollection
    {
        private readonly IXLWorksheet worksheet;

        internal ExcelRowCollection(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <summary>
        /// The number of rows up to and including the last one with a value or formula.
        /// </summary>
        public int Count => worksheet.LastRowUsed(XLCellsUsedOptions.Contents)?.RowNumber() ?? 0;

        public ExcelRow this[int index] => new ExcelRow(worksheet.Row(index + 1));

        /// <summary>
        /// Deletes the row; the rows below move up by one.
        /// </summary>
        public void Remove(int index)
        {
            worksheet.Row(index + 1).Delete();
        }
    }

    public sealed class ExcelColumnCollection
    {
        private readonly IXLWorksheet worksheet;

        internal ExcelColumnCollection(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public ExcelColumn this[int index] => new ExcelColumn(worksheet.Column(index + 1));
    }
}
