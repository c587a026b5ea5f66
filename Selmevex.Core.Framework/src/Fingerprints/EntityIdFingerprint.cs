/*
 * Fingerprint that wraps a CoreEntityId directly. FromString sends text beginning with
 * "entityType" here, and parsing and writing are delegated to CoreEntityId.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class EntityIdFingerprint : CoreFingerprint
    {
        public EntityIdFingerprint(CoreEntityId ceid)
        {
            EntityId = ceid;
        }

        public EntityIdFingerprint(string serializedFingerprint)
        {
            EntityId = CoreEntityId.FromString(serializedFingerprint);
        }

        public CoreEntityId EntityId { get; }

        public override bool Equals(object obj)
        {
            var other = obj as EntityIdFingerprint;
            if (other == null)
            {
                return false;
            }
            return EntityId.Equals(other.EntityId);
        }

        /// <summary>
        /// Non-EntityIdFingerprint input becomes null after the cast, and Equals then returns
        /// false.
        /// </summary>
        public override bool FullEquals(ICoreFingerprint obj)
        {
            var other = obj as EntityIdFingerprint;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            return EntityId.GetHashCode();
        }

        public override string GetTargetName()
        {
            // Double quotes in the id text are replaced with single quotes.
            return "CoreEntityId " + EntityId.ToString().Replace("\"", "'");
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return Equals(fingerprint) ? 0 : 1;
        }

        /// <summary>
        /// Returns 0 when equal and 1 otherwise, so there is no ordering between different ids.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            return Equals(fingerprint) ? 0 : 1;
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return EntityId.ToString();
        }
    }
}
