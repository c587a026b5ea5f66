/*
 * Represents the workspace as a single identity: every WorkspaceFingerprint equals every other,
 * hashes to one constant and serializes to the fixed text workspace, ignoring the catalog.
 */
using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{

    /// <summary>
    /// Models a workspace fingerprint.
    /// </summary>
    [Serializable]
    public class WorkspaceFingerprint : CoreFingerprint
    {
        #region Constructors

        /// <seealso cref="CoreFingerprint" />
        public WorkspaceFingerprint()
        {
        }
        #endregion Constructors

        #region Methods

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return "workspace";
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return this.CompareWith(fingerprint);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            // Returns 0 for any workspace fingerprint and 1 for anything else, including null,
            // since the is test fails on null.
            if (fingerprint is WorkspaceFingerprint)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public override bool Equals(object obj)
        {
            return (obj is WorkspaceFingerprint);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return this.Equals(obj);
        }

        public override int GetHashCode()
        {
            // A constant hash matches Equals, which treats all instances as equal.
            return "workspace".GetHashCode();
        }

        #endregion
    }
}
