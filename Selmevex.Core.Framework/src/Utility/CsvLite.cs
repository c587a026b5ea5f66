using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// These methods are basic forms of those already present in the Selmevex.Core.Framework.Utility.Csv class.  The reason for them being rewritten is that the Csv functions depend upon a library provided by Gemsoft.  These particular functions can easily be implimented
    /// via existing methods in the .NET api so we are rewritting them to reduce dependance upon thrid party libraries.  Any cases not fufilled by the CsvLite class should still default to using the Csv class
    /// </summary>
    public static class CsvLite
    {
        private const string Quote = "\"";
        private const string EscapedQuote = "\"\"";

        // Standards: http://www.creativyst.com/Doc/Articles/CSV/CSV01.htm#EmbedBRs
        private static readonly char[] CharactersThatMustBeQuoted = {',', '"', '\n'};

        /// <summary>
        /// Embedded quotes are doubled first, then the whole value is quoted if it has a comma,
        /// quote or newline. For example, a"b becomes "a""b". A carriage return or tab alone does
        /// not cause quoting.
        /// </summary>
        public static string Escape(string s)
        {
            if (s.Contains(Quote))
                s = s.Replace(Quote, EscapedQuote);

            if (s.IndexOfAny(CharactersThatMustBeQuoted) > -1)
                s = Quote + s + Quote;

            return s;
        }

        /// <summary>
        /// Parses a string into an array of fields, accounting for fields enclosed in ".
        /// </summary>
        /// <param name="line">a line of text in Commma Seperated Values format.</param>
        /// <returns>an array of strings containing the fields.</returns>
        public static string[] ParseLine(string line)
        {
            var fields = new string[0];
            UseParser(new TextFieldParser(new StringReader(line)), parser => fields = parser.ReadFields() ?? new string[0]);

            // Empty fields become null. Formula markup is never removed on this path.
            CleanupFieldData(fields, false);

            return fields;
        }

        /// <summary>
        /// The delimiter is always a comma. The parser, and the reader it wraps, is disposed once
        /// func returns.
        /// </summary>
        private static void UseParser(TextFieldParser tfp, System.Action<TextFieldParser> func)
        {
            using (tfp)
            {
                tfp.SetDelimiters(",");
                tfp.HasFieldsEnclosedInQuotes = true;
                func(tfp);
            }
        }

        private static void CleanupFieldData(string[] fieldData, bool removeExcelFormulaMarkup)
        {
            for (var col = 0; col < fieldData.Length; ++col)
            {
                if (fieldData[col] == "")
                {
                    fieldData[col] = null;
                }
                else if (removeExcelFormulaMarkup)
                {
                    if (fieldData[col] != null && fieldData[col].StartsWith("=\"") && fieldData[col].EndsWith("\""))
                    {
                        fieldData[col] = fieldData[col].Substring(2, fieldData[col].Length - 3);
                    }
                }
            }
        }
    }
}
