// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace GemBox.Spreadsheet
{
    public enum ExcelPictureFormat
    {
        Png
    }

    /// <summary>
    /// A point in a cell: the cell's column and row, and an offset from its top-left corner.
    /// </summary>
    public sealed class AnchorCell
    {
        public AnchorCell(ExcelColumn column, ExcelRow row, int columnOffset, int rowOffset, LengthUnit unit)
        {
            Column = column;
            Row = row;
            ColumnOffset = columnOffset;
            RowOffset = rowOffset;
        }

        internal ExcelColumn Column { get; }

        internal ExcelRow Row { get; }

        /// <summary>
        /// Offsets in pixels (the only unit the callers use).
        /// </summary>
        internal int ColumnOffset { get; }

        internal int RowOffset { get; }

        internal IXLCell GetCell(IXLWorksheet worksheet)
        {
            return worksheet.Cell(Row.Row.RowNumber(), Column.Column.ColumnNumber());
        }
    }

    public sealed class ExcelPictureCollection : IEnumerable<ExcelPicture>
    {
        private readonly IXLWorksheet worksheet;

        internal ExcelPictureCollection(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <summary>
        /// Adds the whole image in the stream (read from its start), placed between the two anchors.
        /// </summary>
        public ExcelPicture Add(Stream stream, ExcelPictureFormat format, AnchorCell topLeftCell, AnchorCell bottomRightCell)
        {
            XLPictureFormat pictureFormat;
            switch (format)
            {
                case ExcelPictureFormat.Png:
                    pictureFormat = XLPictureFormat.Png;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            var picture = worksheet.Pictures.Add(stream, pictureFormat);
            picture.MoveTo(topLeftCell.GetCell(worksheet), topLeftCell.ColumnOffset, topLeftCell.RowOffset,
                bottomRightCell.GetCell(worksheet), bottomRightCell.ColumnOffset, bottomRightCell.RowOffset);
            return new ExcelPicture(picture);
        }

        public IEnumerator<ExcelPicture> GetEnumerator()
        {
            return worksheet.Pictures.Select(picture => new ExcelPicture(picture)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ExcelPicture
    {
        private readonly IXLPicture picture;

        internal ExcelPicture(IXLPicture picture)
        {
            this.picture = picture;
        }

        /// <summary>
        /// The picture's image, decoded by System.Drawing.
        /// </summary>
        public Image ToImage()
        {
            return Image.FromStream(new MemoryStream(picture.ImageStream.ToArray()));
        }
    }
}
