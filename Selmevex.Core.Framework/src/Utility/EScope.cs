namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// How far an operation reaches: only the top level, everything, or nothing.
    /// </summary>
    public enum EScope
    {
        TopLevel,
        All,
        None,
        // Appended for the Creo format: graphics only, no data (its STEP pass), and attributes of
        // imported features.
        GraphicsOnly,
        Import
    }
}
