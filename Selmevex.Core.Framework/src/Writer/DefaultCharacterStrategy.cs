/*
 * Fallback strategy for the JSON pretty printer that appends the current character unchanged. It
 * has no character of its own, so reading ForWhichCharacter throws InvalidOperationException.
 */
namespace Selmevex.Core.Framework.Writer
{
    using System;

    public class DefaultCharacterStrategy : ICharacterStrategy
    {

        public void ExecutePrintyPrint(JsonPPStrategyContext context)
        {
            context.AppendCurrentChar();
        }

        public char ForWhichCharacter =>
            throw new InvalidOperationException(
                "This strategy was not intended for any particular character, so it has no one character");
    }
}
