/*
 * Adds a name and an optional entity id to the fingerprint base. Plain equality and hashing use
 * the name only, while FullEquals also needs the same entity id. The id is resolved by looking the
 * fingerprint up in a product, and only an exact match counts; subclasses add their own data
 * through the two hooks.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public abstract class EntityFingerprint : CoreFingerprint
    {
        protected EntityFingerprint(int? entityId, string name)
        {
            EntityId = entityId;
            Name = name;
        }

        protected abstract void OnFixEntityId(ICadEntity entity);
        protected abstract void OnAddMissingFingerprintInformation(ICadProduct cadProduct);

        public string Name { get; private set; }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so reference fields such as a signature or trail list
        /// stay shared with the original; only Name differs.
        /// </summary>
        public ICoreFingerprint ShallowCopyWithNewName(string newName)
        {
            var copy = (EntityFingerprint)MemberwiseClone();
            copy.Name = newName;
            return copy;
        }

        // Accessors
        public int? EntityId { get; private set; }

        // Equality
        public override bool Equals(object obj)
        {
            var other = obj as EntityFingerprint;
            if (other == null)
            {
                return false;
            }
            return Name == other.Name;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var other = obj as EntityFingerprint;
            if (other == null)
            {
                return false;
            }
            return Name == other.Name && EntityId == other.EntityId;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Clears the id first, so a null product, a failed search or a match that is not exact
        /// leaves it null. The subclass hook runs only on an exact match.
        /// </summary>
        public void FixEntityId(ICadProduct cadProduct)
        {
            EntityId = null;
            if (cadProduct != null)
            {
                EFingerprintMatchCodes matchCode;
                ICadEntity entity = cadProduct.FindEntityByFingerprint(this, out matchCode);
                if (entity != null && matchCode == EFingerprintMatchCodes.ExactMatch)
                {
                    EntityId = entity.Id;
                    OnFixEntityId(entity);
                }
            }
        }

        /// <summary>
        /// Searches only when no id is set and, unlike FixEntityId, calls the product without a
        /// null check. The subclass hook runs in every case.
        /// </summary>
        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct cadProduct)
        {
            if (!EntityId.HasValue)
            {
                EFingerprintMatchCodes matchCode;
                ICadEntity entity = cadProduct.FindEntityByFingerprint(this, out matchCode);
                if (entity != null && matchCode == EFingerprintMatchCodes.ExactMatch)
                {
                    EntityId = entity.Id;
                }
            }
            OnAddMissingFingerprintInformation(cadProduct);
            return this;
        }

        public override string GetTargetName()
        {
            return Name;
        }
    }
}
