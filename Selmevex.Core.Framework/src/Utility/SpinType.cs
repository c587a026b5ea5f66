/*
 * Spin kinds: Idle is 0, then Cpu, Memory and Disk in order.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum SpinType
    {
        Idle = 0,
        Cpu,
        Memory,
        Disk
    }
}
