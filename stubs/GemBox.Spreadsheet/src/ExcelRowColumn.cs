// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    public enum LengthUnit
    {
        Pixel
    }

    public sealed class ExcelRow
    {
        internal ExcelRow(IXLRow row)
        {
            Row = row;
        }

        internal IXLRow Row { get; }

        public int Index => Row.RowNumber() - 1;

        /// <summary>
        /// The row height in points.
        /// </summary>
        public double Height
        {
            get => Row.Height;
            set => Row.Height = value;
        }

        public void AutoFit()
        {
            Row.AdjustToContents();
        }

        /// <summary>
        /// The height in pixels at 96 dpi (ClosedXML keeps points).
        /// </summary>
        public double GetHeight(LengthUnit unit)
        {
            return Row.Height * 96.0 / 72.0;
        }

        public void SetHeight(double value, LengthUnit unit)
        {
            Row.Height = value * 72.0 / 96.0;
        }
    }

    public sealed class ExcelColumn
    {
        // Pixels per character of ClosedXML's column width (the digit width of the default
        // 11-point font), and the padding Excel adds to a column.
        private const double PixelsPerCharacter = 7.0;
        private const double PaddingPixels = 5.0;

        internal ExcelColumn(IXLColumn column)
        {
            Column = column;
        }

        internal IXLColumn Column { get; }

        public int Index => Column.ColumnNumber() - 1;

        public void AutoFit()
        {
            Column.AdjustToContents();
        }

        /// <summary>
        /// The width in pixels (ClosedXML keeps characters).
        /// </summary>
        public double GetWidth(LengthUnit unit)
        {
            return Column.Width * PixelsPerCharacter + PaddingPixels;
        }

        public void SetWidth(double value, LengthUnit unit)
        {
            Column.Width = (value - PaddingPixels) / PixelsPerCharacter;
        }
    }
}
