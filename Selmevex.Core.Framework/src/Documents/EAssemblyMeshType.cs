namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Represents the mesh types of an assembly (either User Defined, System Valid, Mixed or Unknown mesh types)
    /// </summary>
    public enum EAssemblyMeshType
    {
        /// <summary>
        /// Summarizes the mesh origin across an assembly; Mixed is used when both kinds occur.
        /// </summary>
        AllUserDefined,
        AllSystemDefined,
        Mixed,
        Unknown
    }
}
