/*
 * Names the sorting choices for rendering: none, by depth, or by state.
 */
namespace Selmevex.Core.Framework
{
    public enum ESortingTechnique
    {
        None,
        Depth,
        State,
    }
}
