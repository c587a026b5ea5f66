namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// How far an operation reaches: only the top level, everything, or nothing.
    /// </summary>
    public enum EScope
    {
        TopLevel,
        All,
        None
    }
}
