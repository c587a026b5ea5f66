/*
 * Pairs a governing ICommandArgs with an execute mode, both fixed after construction. It carries
 * two mutable flags, IsDirty and IsVisited, which start false for callers to set.
 */
namespace Selmevex.Core.Framework.CommandSets
{
    public class EntityStickerCoverage
    {
        public EntityStickerCoverage(ICommandArgs governingSticker, EExecuteType executeMode)
        {
            GoverningSticker = governingSticker;
            ExecuteMode = executeMode;
            IsDirty = false;
            IsVisited = false;
        }

        public ICommandArgs GoverningSticker { get; private set; }
        public bool IsDirty { get; set; }
        public EExecuteType ExecuteMode { get; private set; }
        public bool IsVisited { get; set; }
    }
}
