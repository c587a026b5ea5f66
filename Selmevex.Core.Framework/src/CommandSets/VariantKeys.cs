/*
 * A mutable pair of source and target slot numbers, both zero by default.
 */
namespace Selmevex.Core.Framework.CommandSets
{
    public struct VariantKeys
    {
        public int SourceSlot { get; set; }
        public int TargetSlot { get; set; }
    }
}
