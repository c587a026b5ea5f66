namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// Unknown is the first member and so the default value.
    /// </summary>
    public enum PartMeshType
    {
          Unknown,
          Solid,
          Shell,
          // Appended for the Creo format: faces of triangle strips.
          TRISTRIP_MESH,
    }
}
