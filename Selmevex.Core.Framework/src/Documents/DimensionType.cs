/*
 * Enumerates dimension kinds. Unknown comes first, so it takes value 0 and is what an unset field
 * holds.
 */
namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The type of a dimension.
    /// </summary>
    public enum DimensionType
    {
        Unknown,
        Angular,
        Ordinate,
        Linear,
        ArcLength,
        Radial,
        Diameter,
        HorizontalOrdinate,
        VerticalOrdinate,
        ZAxis,
        Chamfer,
        HorizontalLinear,
        VerticalLinear,
        Scalar
    }
}
