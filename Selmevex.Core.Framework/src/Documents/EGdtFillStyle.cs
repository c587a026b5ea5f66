/*
 * Fill style choices: fill only, outline only, or both.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum EGdtFillStyle
    {
        Fill, Outline, FillAndOutline
    }
}
