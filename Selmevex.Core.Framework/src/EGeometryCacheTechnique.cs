/*
 * Names the geometry caching choices: none, display list or vertex buffer.
 */
namespace Selmevex.Core.Framework
{
    public enum EGeometryCacheTechnique
    {
        None,
        DisplayList,
        VertexBuffer,
    }
}
