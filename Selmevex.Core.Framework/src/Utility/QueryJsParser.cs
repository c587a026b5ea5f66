using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// A fault in template text, at the index of the source where it was found.
    /// </summary>
    [Serializable]
    public class QueryJsException : Exception
    {
        public QueryJsException(string message, int sourceIndex) : base(message)
        {
            SourceIndex = sourceIndex;
        }

        public int SourceIndex { get; }
    }

    /// <summary>
    /// Parses template text: plain text with expressions between QueryJsTokens.Start and End, as
    /// in "Hole {{{ 'Ø' + [Nominal Value] }}}". An expression is a sum (+) of terms: a string in
    /// single or double quotes, a number, a name, or an expression in parentheses. A name is
    /// letters, digits, '_' and '.', or any text in square brackets; it is an attribute of the
    /// object the template is read on, or one of the special variables. Two numbers add up, else
    /// the parts are joined as text.
    /// </summary>
    public class QueryJsParser
    {
        private readonly IDynamicObjectType objectType;
        private readonly LateBindingAttributeIdResolver resolver = new LateBindingAttributeIdResolver();
        private string source;
        private int position;

        /// <param name="objectType">The type of the objects the template is read on: a name that
        /// is no attribute of it is a fault found while parsing. Null leaves names unchecked.</param>
        public QueryJsParser(IDynamicObjectType objectType)
        {
            this.objectType = objectType;
        }

        /// <exception cref="QueryJsException">The text is no template.</exception>
        public QueryJsTemplate Parse(string text)
        {
            source = text ?? "";
            position = 0;
            var parts = new List<Func<Func<string, object>, object>>();
            while (position < source.Length)
            {
                int start = source.IndexOf(QueryJsTokens.Start, position, StringComparison.Ordinal);
                if (start < 0)
                    start = source.Length;
                if (start > position)
                {
                    string literal = source.Substring(position, start - position);
                    parts.Add(_ => literal);
                }

                position = start;
                if (position == source.Length)
                    break;
                position += QueryJsTokens.Start.Length;
                parts.Add(ParseSum());
                SkipSpaces();
                if (string.CompareOrdinal(source, position, QueryJsTokens.End, 0, QueryJsTokens.End.Length) != 0)
                    throw new QueryJsException(position < source.Length ? "Unexpected '" + source[position] + "'" : "Missing '" + QueryJsTokens.End + "'", position);
                position += QueryJsTokens.End.Length;
            }

            return new QueryJsTemplate(parts);
        }

        /// <summary>
        /// The line of the source that holds the index, and under it a caret at the index.
        /// </summary>
        public static string FormatErrorAtSourceIndex(string source, int sourceIndex)
        {
            source = source ?? "";
            sourceIndex = System.Math.Max(0, System.Math.Min(sourceIndex, source.Length));
            int lineStart = source.LastIndexOf('\n', System.Math.Max(0, sourceIndex - 1)) + 1;
            if (sourceIndex == 0)
                lineStart = 0;
            int lineEnd = source.IndexOf('\n', sourceIndex);
            string line = source.Substring(lineStart, (lineEnd < 0 ? source.Length : lineEnd) - lineStart).TrimEnd('\r');
            return line + "\n" + new string(' ', sourceIndex - lineStart) + "^";
        }

        private void SkipSpaces()
        {
            while (position < source.Length && char.IsWhiteSpace(source[position]))
                position++;
        }

        private bool Next(char c)
        {
            SkipSpaces();
            if (position < source.Length && source[position] == c)
            {
                position++;
                return true;
            }

            return false;
        }

        private Func<Func<string, object>, object> ParseSum()
        {
            var terms = new List<Func<Func<string, object>, object>> { ParseTerm() };
            while (Next('+'))
                terms.Add(ParseTerm());
            if (terms.Count == 1)
                return terms[0];
            return values => terms.Select(t => t(values)).Aggregate(Add);
        }

        private static object Add(object a, object b)
        {
            if (a is double x && b is double y)
                return x + y;
            return QueryJsTemplate.AsText(a) + QueryJsTemplate.AsText(b);
        }

        private Func<Func<string, object>, object> ParseTerm()
        {
            SkipSpaces();
            if (position >= source.Length)
                throw new QueryJsException("Missing expression", position);
            char c = source[position];
            int start = position;
            if (c == '(')
            {
                position++;
                var inner = ParseSum();
                if (!Next(')'))
                    throw new QueryJsException("Missing ')'", position);
                return inner;
            }

            if (c == '\'' || c == '"')
            {
                int end = source.IndexOf(c, position + 1);
                if (end < 0)
                    throw new QueryJsException("Unterminated string", start);
                string text = source.Substring(position + 1, end - position - 1);
                position = end + 1;
                return _ => text;
            }

            if (char.IsDigit(c))
            {
                while (position < source.Length && (char.IsDigit(source[position]) || source[position] == '.'))
                    position++;
                if (!double.TryParse(source.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    throw new QueryJsException("Bad number", start);
                return _ => number;
            }

            string name;
            if (c == '[')
            {
                int end = source.IndexOf(']', position + 1);
                if (end < 0)
                    throw new QueryJsException("Missing ']'", start);
                name = source.Substring(position + 1, end - position - 1).Trim();
                position = end + 1;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (position < source.Length && (char.IsLetterOrDigit(source[position]) || source[position] == '_' || source[position] == '.'))
                    position++;
                name = source.Substring(start, position - start);
            }
            else
            {
                throw new QueryJsException("Unexpected '" + c + "'", start);
            }

            if (objectType != null && !QueryJsTokens.SpecialVariableNames.Contains(name) &&
                resolver.GetAttributeId(objectType, LateBindingAttributeIdResolver.CreateLateBindingAttributeId(objectType.Id, name)) == DynamicAttributeId.InvalidId)
                throw new QueryJsException("Unknown name '" + name + "'", start);
            return values => values(name);
        }
    }

    /// <summary>
    /// A parsed template, read by giving the value of each name it uses.
    /// </summary>
    public class QueryJsTemplate
    {
        private readonly List<Func<Func<string, object>, object>> parts;

        internal QueryJsTemplate(List<Func<Func<string, object>, object>> parts)
        {
            this.parts = parts;
        }

        /// <param name="valueOf">The value of a name; null reads as empty text.</param>
        public string Evaluate(Func<string, object> valueOf)
        {
            var text = new StringBuilder();
            foreach (var part in parts)
                text.Append(AsText(part(valueOf)));
            return text.ToString();
        }

        internal static string AsText(object value) =>
            value is double number ? number.ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }
}
