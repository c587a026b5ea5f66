using System.Collections.Generic;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    /// <summary>
    /// The reorganize a command applies to what is chosen.
    /// </summary>
    public class ReorganizeSettings : IReorganizeSettings
    {
        public RestructureType RestructureType { get; set; }
    }

    /// <summary>
    /// How a delete started from the UI deletes: all that is chosen, or only parts smaller or
    /// larger than the threshold.
    /// </summary>
    public class DeleteSettings
    {
        public EPartDeletionMode DeleteAction { get; set; }

        /// <summary>
        /// The size (bounding box diagonal, in metres) a size-based delete compares with.
        /// </summary>
        public double SizeThreshold { get; set; }
    }

    /// <summary>
    /// A reorganize command made for a menu or tool, with the settings it runs with.
    /// </summary>
    public class ReorganizeCommandInfo
    {
        public ReorganizeCommandInfo(ReorganizeSettings settings, ICommand command)
        {
            Settings = settings;
            Command = command;
        }

        public ReorganizeSettings Settings { get; }
        public ICommand Command { get; }
    }

    /// <summary>
    /// What the product-structure tree copied or cut, to be pasted: the entities by fingerprint.
    /// </summary>
    public class CadTransformerClipboardInfo
    {
        public List<ICoreFingerprint> Entities { get; } = new List<ICoreFingerprint>();

        /// <summary>
        /// True when the entities were cut: a paste moves them instead of copying them.
        /// </summary>
        public bool IsCut { get; set; }

        public bool IsEmpty => Entities.Count == 0;
    }
}
