/*
 * Fingerprint for the root assembly, built from and serialized as the fixed text "assembly
 * name=\"root\"". It is equal to any fingerprint whose IsRoot is true, including a
 * RootOccurrenceFingerprint, and its hash code comes from that fixed text.
 */
#region

using System;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class RootAssemblyFingerprint : AssemblyFingerprint
    {
        public RootAssemblyFingerprint()
            : base("assembly name=\"root\"")
        {
        }

        public override IDagEntityFingerprint DeepCopy()
        {
            // Every instance carries the same fixed data, so the copy is simply a new root.
            return new RootAssemblyFingerprint();
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return "assembly name=\"root\"";
        }

        public override bool IsRoot => true;

        /// <summary>
        /// Matches on IsRoot alone and ignores the other fingerprint's type and content.
        /// </summary>
        public override bool Equals(object obj)
        {
            var fingerprint = obj as ICoreFingerprint;
            if (fingerprint == null)
            {
                return false;
            }
            return fingerprint.IsRoot;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return Equals(obj);
        }

        public override int GetHashCode()
        {
            return "assembly name=\"root\"".GetHashCode();
        }
    }
}
