/*
 * Names an annotation and builds its geometry from a supplied text renderer.
 */
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkAnnotation
    {
        string Name { get; }

        ISdkAnnotationGeometry GetGeometry(ISdkTextRenderer textRenderer);
    }
}
