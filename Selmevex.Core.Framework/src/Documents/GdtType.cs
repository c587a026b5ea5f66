namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Geometric Dimensioning and Tolerancing (GD&amp;T) type enumeration
    /// </summary>
    public enum GdtType
    {
        // These are the indexes for Note, Dimension, FeatureControlFrame.
        // They match the old gd&t type with 300 added just to try to avoid collisions with the still used TModelGDTType.
        // Although the TModelGDTType was used in more than the TModelEditor, too, so hopefully this won’t be a problem
        Note = 300,
        /// <summary>
        /// Values are kept explicit and sequential from 300; gaps such as 307 to 311 are left
        /// unused.
        /// </summary>
        Dimension = 301,
        FeatureControlFrame = 302,
        DatumTarget = 303,
        LineWeld = 304,
        SpotWeld = 305,
        SurfaceFinish = 306,
        /// <summary>
        /// Kept only so stored value 312 still maps; do not use for new data.
        /// </summary>
        OBSOLETE_DO_NOT_USE_GeometricTolerance = 312,
        SymbolInstance = 313,
        DatumFeatureSymbol = 314,
        CosmeticThread = 315,
        Table = 316,
        Annotation3d = 317,
        Balloon = 318,
        AutoBalloon = 319,
        Composite = 320,
        Region = 321,
        Crosshatch = 322,
        CenterLine = 323,
        CenterMark = 324,
        BalloonNote = 325,
        CustomSymbol = 326,
        Locator = 327,
        // Appended for the Creo format: a flat-to-view tolerance.
        PRO_GTOL_FLAT = 328,
        // Appended for the NX format: the plain annotation its composite PMI are made as.
        GdtNormal = 329,
        // Another name the SDK uses for the datum feature symbol.
        Datum = DatumFeatureSymbol,

        /// <summary>
        /// Unknown sits far outside the used range so it never collides with a real type.
        /// </summary>
        Unknown = 666
    }
}
