/*
 * Declares fingerprint-based command arguments that carry a single Matrix4x4 Transform on top of
 * what the inherited interfaces supply.
 */
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface ISetInitialPositionCmdArgs : IFingerprintBasedArgs, IActionIdAuthority, IFingerprintable
    {
        Matrix4x4 Transform { get; set; }
    }
}
