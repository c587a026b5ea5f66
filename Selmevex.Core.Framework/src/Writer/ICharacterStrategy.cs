/*
 * Handles one character while JSON is pretty-printed; ForWhichCharacter tells which character that
 * is.
 */
namespace Selmevex.Core.Framework.Writer
{
    public interface ICharacterStrategy
    {
        void ExecutePrintyPrint(JsonPPStrategyContext context);

        char ForWhichCharacter { get; }
    }
}
