/*
 * Up is 0 and Down 1, so a default value means Up.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum VerticalDirection
    {
        Up,
        Down
    }
}
