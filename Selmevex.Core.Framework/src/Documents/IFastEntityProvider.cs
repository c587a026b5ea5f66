/*
 * Looks up a CAD entity by its integer entity id.
 */
namespace Selmevex.Core.Framework.Documents
{
    public interface IFastEntityProvider
    {
        ICadEntity EntityById(int entityId); 
    }
}
