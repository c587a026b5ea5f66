// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System;
using System.Drawing;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// The style of one cell, or (made with new) a free style that only carries borders.
    /// </summary>
    public sealed class CellStyle
    {
        private readonly IXLCell cell;
        private CellBorders borders;

        public CellStyle(ExcelFile workbook)
        {
        }

        internal CellStyle(IXLCell cell)
        {
            this.cell = cell;
        }

        /// <summary>
        /// A copy of the borders. Setting it applies the given borders to the cell.
        /// </summary>
        public CellBorders Borders
        {
            get => cell == null ? borders : new CellBorders(cell.Style.Border);
            set
            {
                if (cell == null)
                {
                    borders = value;
                }
                else
                {
                    value.ApplyTo(cell.Style.Border);
                }
            }
        }

        public ExcelFont Font
        {
            get
            {
                if (cell == null)
                {
                    throw new InvalidOperationException("This style is not bound to a cell and carries only borders.");
                }
                return new ExcelFont(cell.Style.Font);
            }
        }

        internal void CopyTo(IXLCell target)
        {
            if (cell != null)
            {
                target.Style = cell.Style;
            }
            else if (borders != null)
            {
                borders.ApplyTo(target.Style.Border);
            }
        }
    }

    /// <summary>
    /// A copy of a cell's four side borders and diagonal: line style and colour of each.
    /// </summary>
    public sealed class CellBorders
    {
        private readonly XLBorderStyleValues left, right, top, bottom, diagonal;
        private readonly XLColor leftColor, rightColor, topColor, bottomColor, diagonalColor;
        private readonly bool diagonalUp, diagonalDown;

        internal CellBorders(IXLBorder border)
        {
            left = border.LeftBorder;
            leftColor = border.LeftBorderColor;
            right = border.RightBorder;
            rightColor = border.RightBorderColor;
            top = border.TopBorder;
            topColor = border.TopBorderColor;
            bottom = border.BottomBorder;
            bottomColor = border.BottomBorderColor;
            diagonal = border.DiagonalBorder;
            diagonalColor = border.DiagonalBorderColor;
            diagonalUp = border.DiagonalUp;
            diagonalDown = border.DiagonalDown;
        }

        internal void ApplyTo(IXLBorder border)
        {
            border.LeftBorder = left;
            border.LeftBorderColor = leftColor;
            border.RightBorder = right;
            border.RightBorderColor = rightColor;
            border.TopBorder = top;
            border.TopBorderColor = topColor;
            border.BottomBorder = bottom;
            border.BottomBorderColor = bottomColor;
            border.DiagonalBorder = diagonal;
            border.DiagonalBorderColor = diagonalColor;
            border.DiagonalUp = diagonalUp;
            border.DiagonalDown = diagonalDown;
        }
    }

    public enum UnderlineStyle
    {
        Single
    }

    public enum ColorName
    {
        Blue
    }

    public struct SpreadsheetColor
    {
        private SpreadsheetColor(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }

        public static SpreadsheetColor FromName(ColorName name)
        {
            return new SpreadsheetColor(Color.FromName(name.ToString()));
        }
    }

    /// <summary>
    /// The font of one cell. The callers only set its properties.
    /// </summary>
    public sealed class ExcelFont
    {
        private readonly IXLFont font;

        internal ExcelFont(IXLFont font)
        {
            this.font = font;
        }

        public UnderlineStyle UnderlineStyle
        {
            set
            {
                switch (value)
                {
                    case UnderlineStyle.Single:
                        font.Underline = XLFontUnderlineValues.Single;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        public SpreadsheetColor Color
        {
            set => font.FontColor = XLColor.FromColor(value.Color);
        }
    }
}
