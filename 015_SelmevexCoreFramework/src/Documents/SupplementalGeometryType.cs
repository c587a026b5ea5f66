namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Starts at 300, and each following member counts up by one from there.
    /// </summary>
    public enum SupplementalGeometryType
    {
        ReferenceGeometry = 300,

        ReferencePlane,
        ReferenceAxis,
        ReferencePoint,
        CoordSystem,
        BrepCurve,
        Surface,
        SectionCap,
        Unknown
    }
}
