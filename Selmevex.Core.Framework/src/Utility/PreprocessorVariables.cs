namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Defines the non-replaceable variables in the CADStandard object
    /// </summary>
    public static class PreprocessorVariables
    {
        /// <summary>
        /// Lowercase key for the project root. It cannot be replaced.
        /// </summary>
        public const string ProjectRoot = "projectroot";
    }
}
