/*
 * Handles a double quote in JSON pretty printing. It toggles the double-quoted-string flag unless
 * a single-quoted string is open or the quote is escaped, then always appends the quote.
 */
namespace Selmevex.Core.Framework.Writer
{
    public class DoubleQuoteStrategy : ICharacterStrategy
    {
        public void ExecutePrintyPrint(JsonPPStrategyContext context)
        {
            if (!context.IsProcessingSingleQuoteInitiatedString && !context.IsCurrentCharacterEscaped)
            {
                context.IsProcessingDoubleQuoteInitiatedString = !context.IsProcessingDoubleQuoteInitiatedString;
            }

            context.AppendCurrentChar();
        }

        public char ForWhichCharacter => '"';
    }
}
