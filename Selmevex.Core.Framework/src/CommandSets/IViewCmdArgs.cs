/*
 * Declares the arguments for the view action: one INamedView, plus two calls that take the
 * ICadProduct and correct or complete the fingerprint data against it.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The external API for arguments passed to the ViewAction.
    /// </summary>
    public interface IViewCmdArgs : ICadCommandArgs, IActionIdAuthority
    {
        INamedView View { get; set; }

        void FixFingerprintEntityIds(ICadProduct product);
        void AddMissingFingerprintInformation(ICadProduct product);
    }
}
