/*
 * Handles a single quote in JSON pretty printing. It toggles the single-quoted-string flag unless
 * a double-quoted string is open or the quote is escaped, then always appends the quote.
 */
namespace Selmevex.Core.Framework.Writer
{
    public class SingleQuoteStrategy : ICharacterStrategy
    {

        public void ExecutePrintyPrint(JsonPPStrategyContext context)
        {
            if (!context.IsProcessingDoubleQuoteInitiatedString && !context.IsCurrentCharacterEscaped)
            {
                context.IsProcessingSingleQuoteInitiatedString = !context.IsProcessingSingleQuoteInitiatedString;
            }

            context.AppendCurrentChar();
        }

        public char ForWhichCharacter => '\'';
    }
}
