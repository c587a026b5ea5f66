/*
 * Hands out a fresh integer action id on each call.
 */
namespace Selmevex.Core.Framework.Interfaces
{
    public interface IActionIdAuthority
    {
        int AllocateNewActionId();
    }
}
