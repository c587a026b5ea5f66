namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A face of a part's visualisation mesh, as opposed to a face of its exact geometry.
    /// </summary>
    public interface ICadVizFace : ICadFace
    {
    }
}
