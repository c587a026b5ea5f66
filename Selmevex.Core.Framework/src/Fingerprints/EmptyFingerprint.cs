/*
 * Placeholder fingerprint whose whole text is "empty". All instances are equal to one another and
 * hash to one constant value.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class EmptyFingerprint : CoreFingerprint
    {
        public const string FingerprintHeader = "empty";

        public EmptyFingerprint() {}

        /// <summary>
        /// Only the exact header text is accepted; anything else throws ArgumentException.
        /// </summary>
        public EmptyFingerprint(string serializedFingerprint)
        {
            if (serializedFingerprint != FingerprintHeader)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not an empty fingerprint!", serializedFingerprint), nameof(serializedFingerprint));
            }
        }

        public override int GetHashCode()
        {
            return 3141592;
        }

        public override bool Equals(object obj)
        {
            return obj is EmptyFingerprint;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return obj is EmptyFingerprint;
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return FingerprintHeader;
        }

        /// <summary>
        /// Both comparisons return 0 for another empty fingerprint and 1 for anything else in
        /// either direction, so they test equality but give no ordering.
        /// </summary>
        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return Equals(fingerprint) ? 0 : 1;
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            return Equals(fingerprint) ? 0 : 1;
        }
    }
}
