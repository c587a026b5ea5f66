/*
 * Arguments for adding an overlay text box, with a fingerprint from which the entity ids can be
 * repaired.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IAddOverlayTextBoxCmdArgs : IFingerprintBasedArgs
    {
        IOverlayTextBox OverlayTextBox { get; set; }
    }
}
