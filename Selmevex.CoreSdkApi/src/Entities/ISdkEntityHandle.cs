/*
 * Identifies an entity by an untyped primary id, such as an int or a Guid.
 */
namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkEntityHandle
    {
        object PrimaryId { get; }
    }
}
