using System.Text;

namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// State shared by the character strategies while JSON text is pretty-printed one character at
    /// a time: the output so far, the current character and whether it lies inside a quoted string.
    /// </summary>
    public class JsonPPStrategyContext
    {
        private readonly StringBuilder output;
        private char previousCharacter;
        private bool previousCharacterWasEscaped;

        public JsonPPStrategyContext(StringBuilder output)
        {
            this.output = output;
        }

        /// <summary>
        /// The character being printed; set it before running a strategy for it.
        /// </summary>
        public char CurrentCharacter
        {
            get => currentCharacter;
            set
            {
                previousCharacterWasEscaped = IsCurrentCharacterEscaped;
                previousCharacter = currentCharacter;
                currentCharacter = value;
            }
        }

        private char currentCharacter;

        public bool IsProcessingDoubleQuoteInitiatedString { get; set; }

        public bool IsProcessingSingleQuoteInitiatedString { get; set; }

        /// <summary>
        /// True when the current character follows a backslash that is not itself escaped.
        /// </summary>
        public bool IsCurrentCharacterEscaped => previousCharacter == '\\' && !previousCharacterWasEscaped;

        public void AppendCurrentChar()
        {
            output.Append(currentCharacter);
        }
    }
}
