// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs. The CSV text is read here; the values go
// into a ClosedXML worksheet, which does the rest of the work.

using System;
using System.Globalization;
using System.IO;
using System.Text;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Reads a CSV file into a worksheet, one record per row from row 0. An empty line gives an
    /// empty row, and an empty unquoted value leaves its cell empty; a quoted empty value ("")
    /// is kept as empty text.
    /// </summary>
    internal static class CsvReader
    {
        public static void Read(string path, CsvLoadOptions options, IXLWorksheet worksheet)
        {
            char delimiter;
            switch (options.CsvType)
            {
                case CsvType.CommaDelimited:
                    delimiter = ',';
                    break;
                case CsvType.SemicolonDelimited:
                    delimiter = ';';
                    break;
                case CsvType.TabDelimited:
                    delimiter = '\t';
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(options), options.CsvType, null);
            }

            var text = File.ReadAllText(path);
            var value = new StringBuilder();
            var position = 0;
            var row = 1;
            while (position < text.Length)
            {
                var column = 1;
                while (true)
                {
                    value.Clear();
                    var quoted = options.HasQuotedValues && position < text.Length && text[position] == '"';
                    if (quoted)
                    {
                        position++;
                        while (position < text.Length)
                        {
                            var c = text[position];
                            if (c == '"')
                            {
                                if (position + 1 < text.Length && text[position + 1] == '"')
                                {
                                    value.Append('"');
                                    position += 2;
                                    continue;
                                }
                                position++;
                                break;
                            }
                            if (IsLineEnd(c) && !options.AllowNewLineInQuotes)
                            {
                                break;
                            }
                            value.Append(c);
                            position++;
                        }
                    }
                    // Unquoted text, or text after a closing quote, runs to the next delimiter or line end.
                    while (position < text.Length && text[position] != delimiter && !IsLineEnd(text[position]))
                    {
                        value.Append(text[position++]);
                    }

                    if (quoted || value.Length > 0)
                    {
                        var cell = worksheet.Cell(row, column);
                        if (!quoted && options.ParseNumbers &&
                            double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                        {
                            cell.Value = number;
                        }
                        else
                        {
                            cell.Value = value.ToString();
                        }
                    }

                    if (position < text.Length && text[position] == delimiter)
                    {
                        position++;
                        column++;
                        continue;
                    }
                    break;
                }

                // The record ends at \r\n, \n, \r or the end of the text.
                if (position < text.Length && text[position] == '\r')
                {
                    position++;
                }
                if (position < text.Length && text[position] == '\n')
                {
                    position++;
                }
                row++;
            }
        }

        private static bool IsLineEnd(char c)
        {
            return c == '\r' || c == '\n';
        }
    }
}
