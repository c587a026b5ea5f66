/*
 * Describes a pick by its PickType plus three settable integer ids.
 */
namespace Selmevex.Core.Framework
{
    public class PickInfo
    {
        public PickType Type { get; set; }

        public int Pid { get; set; }

        public int OwnerId { get; set; }

        public int ObjectId { get; set; }
    }
}
