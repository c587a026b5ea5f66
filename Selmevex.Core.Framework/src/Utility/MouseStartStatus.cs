/*
 * Lists start statuses with explicit values: zero for an existing annotation being selected, and
 * negative values down to -6 for the rest.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum MouseStartStatus
    {
        ExistingAnnotationSelected = 0,
        NewAnnotation = -1,
        NotNewAnnotationOrSelectedAnnotation = -2,
        PlacementWidget = -3,
        ClippingPlane = -4,
        ClippingPlanePlacementWidget = -5,
        NothingSelected = -6
    };
}
