// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System.Globalization;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelCell
    {
        private readonly IXLCell cell;

        internal ExcelCell(IXLCell cell)
        {
            this.cell = cell;
        }

        /// <summary>
        /// The value: null for an empty cell, otherwise a string, double, bool, DateTime or
        /// TimeSpan; an error shows as its text, such as "#DIV/0!". A formula cell gives its
        /// calculated value. Setting a value removes a formula.
        /// </summary>
        public object Value
        {
            get => ToObject(cell.Value);
            set => cell.Value = value == null ? Blank.Value : XLCellValue.FromObject(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The formula with its leading "=", or null when the cell has none. Setting null removes
        /// the formula.
        /// </summary>
        public string Formula
        {
            get => cell.HasFormula ? "=" + cell.FormulaA1 : null;
            set => cell.FormulaA1 = value != null && value.StartsWith("=") ? value.Substring(1) : value;
        }

        /// <summary>
        /// The cell's name, such as "B3".
        /// </summary>
        public string Name => cell.Address.ToStringRelative();

        public ExcelRow Row => new ExcelRow(cell.WorksheetRow());

        public ExcelColumn Column => new ExcelColumn(cell.WorksheetColumn());

        /// <summary>
        /// The merged area this cell belongs to, or null.
        /// </summary>
        public CellRange MergedRange
        {
            get
            {
                var merged = cell.MergedRange();
                return merged == null ? null : new CellRange(cell.Worksheet, merged.RangeAddress);
            }
        }

        /// <summary>
        /// The cell's style. Setting it copies the given style onto this cell.
        /// </summary>
        public CellStyle Style
        {
            get => new CellStyle(cell);
            set => value.CopyTo(cell);
        }

        /// <summary>
        /// A copy of the cell's comment, or null. Setting it replaces the comment (null removes it).
        /// </summary>
        public ExcelComment Comment
        {
            get => cell.HasComment ? new ExcelComment(cell.GetComment().Text, cell.GetComment().Author) : null;
            set
            {
                if (cell.HasComment)
                {
                    cell.GetComment().Delete();
                }
                if (value != null)
                {
                    var comment = cell.CreateComment();
                    comment.Author = value.Author;
                    comment.AddText(value.Text);
                }
            }
        }

        /// <summary>
        /// The cell's hyperlink. Setting it copies the given hyperlink onto this cell.
        /// </summary>
        public SpreadsheetHyperlink Hyperlink
        {
            get => new SpreadsheetHyperlink(cell);
            set => new SpreadsheetHyperlink(cell).Set(value.Location, value.IsExternal);
        }

        internal static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank:
                    return null;
                case XLDataType.Boolean:
                    return value.GetBoolean();
                case XLDataType.Number:
                    return value.GetNumber();
                case XLDataType.Text:
                    return value.GetText();
                case XLDataType.DateTime:
                    return value.GetDateTime();
                case XLDataType.TimeSpan:
                    return value.GetTimeSpan();
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The name of a cell from zero-based indexes: (2, 1) gives "B3".
        /// </summary>
        internal static string GetName(int rowIndex, int columnIndex)
        {
            return XLHelper.GetColumnLetterFromNumber(columnIndex + 1) + (rowIndex + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A copy of a cell comment's text and author.
    /// </summary>
    public sealed class ExcelComment
    {
        internal ExcelComment(string text, string author)
        {
            Text = text;
            Author = author;
        }

        internal string Text { get; }

        internal string Author { get; }
    }

    /// <summary>
    /// The hyperlink of one cell; Location is null when the cell has none.
    /// </summary>
    public sealed class SpreadsheetHyperlink
    {
        private readonly IXLCell cell;

        internal SpreadsheetHyperlink(IXLCell cell)
        {
            this.cell = cell;
        }

        /// <summary>
        /// The target: a URL or file path when external, a place in the workbook (such as
        /// "Sheet2!A1") otherwise. Setting null removes the hyperlink.
        /// </summary>
        public string Location
        {
            get
            {
                if (!cell.HasHyperlink)
                {
                    return null;
                }
                var hyperlink = cell.GetHyperlink();
                return hyperlink.IsExternal ? hyperlink.ExternalAddress.OriginalString : hyperlink.InternalAddress;
            }
            set => Set(value, IsExternal);
        }

        public bool IsExternal
        {
            get => cell.HasHyperlink && cell.GetHyperlink().IsExternal;
            set => Set(Location, value);
        }

        internal void Set(string location, bool isExternal)
        {
            if (cell.HasHyperlink)
            {
                cell.Worksheet.Hyperlinks.Delete(cell.Address);
            }
            if (!string.IsNullOrEmpty(location))
            {
                cell.SetHyperlink(isExternal
                    ? new XLHyperlink(new System.Uri(location, System.UriKind.RelativeOrAbsolute))
                    : new XLHyperlink(location));
            }
        }
    }
}
