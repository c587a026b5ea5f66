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
        Unknown,
        // Appended for the Creo format: the PMI kinds it gives type codes, and Any, which matches
        // every type in its look-ups.
        DATUM_TARGET,
        WELD_SYMBOL,
        SPOT_WELD_SYMBOL,
        SURFACE_FINISH,
        Any,
        // Appended for the NX format: a group of curves, and of B-rep edges, made one geometry.
        CurveGroup,
        BrepEdgeGroup
    }
}
