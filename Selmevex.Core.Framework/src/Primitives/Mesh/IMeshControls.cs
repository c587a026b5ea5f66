/*
 * Holder of the MeshControls settings that IKernelPart.Tessellate takes.
 */
namespace Selmevex.Core.Framework.Primitives.Mesh
{
   public interface IMeshControls
   {
      void SetMeshControls(MeshControls meshSettings);
      MeshControls GetMeshControls();
   }
}
