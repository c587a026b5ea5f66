namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Defines entities that need special behavior
    /// </summary>
    public static class SpecialEntities
    {
        /// <summary>
        /// Fingerprint texts that mark the root. They must match the paired constants letter for
        /// letter, quotes included.
        /// </summary>
        public const string RootOccurrenceFingerprint = @"occurrence name=""root""";  // paired with: SelmevexAssemblies.Core.Cad.Definition/Constants.cs
        public const string RootAssemblyFingerprint = @"assembly name=""root""";  // paired with: SelmevexAssemblies.Core.Cad.Definition/Constants.cs
        /// <summary>
        /// Workspace fingerprint.
        /// </summary>
        public const string WorkspaceFingerprint = @"workspace";  // paired with: SelmevexAssemblies.Core.Cad.Definition/Constants.cs
    }
}
