// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet.ConditionalFormatting
{
    /// <summary>
    /// The conditional formatting rules of one worksheet.
    /// </summary>
    public sealed class ConditionalFormattingRuleCollection : IEnumerable<ConditionalFormattingRule>
    {
        private readonly IXLWorksheet worksheet;

        internal ConditionalFormattingRuleCollection(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public IEnumerator<ConditionalFormattingRule> GetEnumerator()
        {
            return worksheet.ConditionalFormats.ToList().Select(format => new ConditionalFormattingRule(worksheet, format)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ConditionalFormattingRule
    {
        private readonly IXLWorksheet worksheet;
        private readonly IXLConditionalFormat format;

        internal ConditionalFormattingRule(IXLWorksheet worksheet, IXLConditionalFormat format)
        {
            this.worksheet = worksheet;
            this.format = format;
        }

        /// <summary>
        /// The cells the rule covers, such as "A2:A9", several ranges parted by spaces.
        /// </summary>
        public string AppliesTo
        {
            get => string.Join(" ", format.Ranges.Select(range => range.RangeAddress.ToStringRelative()));
            set
            {
                format.Ranges.RemoveAll();
                foreach (var part in value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    format.Ranges.Add(worksheet.Range(part));
                }
            }
        }
    }
}
