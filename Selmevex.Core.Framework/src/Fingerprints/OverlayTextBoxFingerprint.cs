/*
 * Identifies an overlay text box on a component by an optional id, a geometric signature with an
 * index, and the fingerprint of the owning component. The text box is rebuilt from a serialized
 * string in which the first part carries its own fields and the second part is a catalog key for
 * the component; ToString writes that same layout. Ids that start with "SDK:" get special
 * handling: two such ids never decide a comparison on their own, and the signature settles it
 * instead. Equality and comparison fall back to the signature whenever an id is missing.
 */
#region

using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    [System.Serializable]
    public class OverlayTextBoxFingerprint : EntityFingerprint
    {
        public ICoreFingerprint ComponentFingerprint { get; }

        private readonly CadGeometricSignature signature;
        private readonly string id;
        private readonly int signatureIndex;

        public OverlayTextBoxFingerprint(int? entityId, string id, string name, CadGeometricSignature signature, ICoreFingerprint componentFingerprint, int index)
            : base(entityId, name)
        {
            this.id = id;
            this.signature = signature;
            this.ComponentFingerprint = componentFingerprint;
            this.signatureIndex = index;
        }

        /// <summary>
        /// The base receives no entity id and a name parsed from the first part; the component is
        /// resolved through the catalog from the second part.
        /// </summary>
        public OverlayTextBoxFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
            : base(null, ExtractName(SplitDualFingerprint(serializedFingerprint)[0]))
        {
            var dataParts = SplitDualFingerprint(serializedFingerprint);
            var inFingerprint = dataParts[0];
            this.id = ExtractOverlayTextBoxId(inFingerprint);
            this.signature = CadGeometricSignature.ExtractSignature(inFingerprint);
            this.signatureIndex = ExtractSignatureIndex(inFingerprint);
            this.ComponentFingerprint = fingerprintCatalog.GetFingerprint(dataParts[1]);
        }

        public OverlayTextBoxFingerprint DeepCopy()
        {
            // Throws InvalidCastException if the component is not a ComponentFingerprint.
            return new OverlayTextBoxFingerprint(EntityId, id, Name, new CadGeometricSignature(signature), ((ComponentFingerprint)ComponentFingerprint).DeepCopy(), signatureIndex);
        }

        /// <summary>
        /// The prefix check is case-sensitive, and a null id is never an SDK annotation.
        /// </summary>
        public bool IsSdkAnnotation => id?.StartsWith("SDK:", false, CultureInfo.InvariantCulture) ?? false;

        public const string SdkPrefix = "SDK:";

        /// <summary>
        /// Returns the quoted value after the first "id=". For example, "... id=\"SDK:7\" " gives
        /// "SDK:7", and a string without "id=" gives null.
        /// </summary>
        private static string ExtractOverlayTextBoxId(string inFingerprint)
        {
            var idParts = inFingerprint.Split(new string[] { "id=" }, 2, System.StringSplitOptions.RemoveEmptyEntries);

            if (idParts.Length == 2)
            {
                return idParts[1].Split('\"')[1].Trim('\"');
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            var fingerprint = obj as OverlayTextBoxFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            // Matching non-null ids decide equality on their own. Otherwise, including when the
            // ids differ, equality needs the same signatureIndex and equal signatures. The
            // component is not compared.
            if (id != null && id == fingerprint.id)
            {
                return true;
            }

            if (fingerprint.signatureIndex != signatureIndex)
            {
                return false;
            }

            return signature.Equals(fingerprint.signature);
        }

        /// <summary>
        /// Unlike Equals, requires every field to match, including the component and the id.
        /// </summary>
        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (!base.FullEquals(obj))
            {
                return false;
            }

            var fingerprint = obj as OverlayTextBoxFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            return
                signature.Equals(fingerprint.signature)
                && ComponentFingerprint.FullEquals(fingerprint.ComponentFingerprint)
                && id == fingerprint.id
                && signatureIndex == fingerprint.signatureIndex;
        }

        /// <summary>
        /// Only the id is compared when this text box has one; otherwise only the signature is
        /// compared, and signatureIndex is ignored.
        /// </summary>
        public bool MatchesTemporaryFingerprint(TemporaryOverlayTextBoxFingerprint temporaryOverlayTextBoxFingerprint)
        {
            if (id != null)
            {
                return id == temporaryOverlayTextBoxFingerprint.GdtId;
            }
            return signature.Equals(temporaryOverlayTextBoxFingerprint.Signature);
        }

        /// <summary>
        /// When CompareId returns 0, three cases remain: both ids are SDK ids that differ, both ids
        /// are null, or the ids are equal. The first two cases are ordered by signature, and equal
        /// ids give 0.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var otherAnnotation = (OverlayTextBoxFingerprint)fingerprint;

            // Compare id's first because this is the most definitive method for comparison
            var idComparison = CompareId(otherAnnotation.id);
            if (idComparison != 0)
            {
                return idComparison;
            }

            // Reached for two different SDK ids, for example "SDK:1" and "SDK:2", because
            // CompareId reports 0 for them.
            if (IsSdkAnnotation && id != otherAnnotation.id)
            {
                return signature.CompareWith(otherAnnotation.signature);
            }

            if (id == null || otherAnnotation.id == null)
            {
                return signature.CompareWith(otherAnnotation.signature);
            }

            return 0;
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var otherAnnotation = (OverlayTextBoxFingerprint)fingerprint;

            // Compare id's first because this is the most definitive method for comparison
            var idComparison = CompareId(otherAnnotation.id);
            if (idComparison != 0)
            {
                return idComparison;
            }

            if (IsSdkAnnotation && id != otherAnnotation.id)
            {
                return signature.CompareWithTolerance(otherAnnotation.signature);
            }

            if (id == null || otherAnnotation.id == null)
            {
                return signature.CompareWithTolerance(otherAnnotation.signature);
            }

            return 0;
        }

        /// <summary>
        /// A null id sorts before any non-null id, and non-null ids use culture-invariant
        /// comparison. When both ids carry the "SDK:" prefix, any difference between them is
        /// reported as 0.
        /// </summary>
        private int CompareId(string otherId)
        {
            int comparison;
            if (otherId != null && id != null)
            {
                comparison = string.Compare(id, otherId, System.StringComparison.InvariantCulture);
            }
            else
            {
                if (otherId == null && id == null)
                {
                    comparison = 0;
                }
                else
                {
                    if (id == null)
                    {
                        comparison = -1;
                    }
                    else
                    {
                        comparison = 1;
                    }
                }
            }

            if (comparison != 0 && otherId != null && otherId.StartsWith("SDK:", false, CultureInfo.InvariantCulture) && IsSdkAnnotation)
            {
                return 0;
            }

            return comparison;
        }

        public override int GetHashCode()
        {
            // No field is hashed, because Equals can match on id alone or on signature alone.
            // All text boxes share one hash code so that equal text boxes always hash alike.
            return 397;
        }

        /// <summary>
        /// The id field is written only when present. The component key is always written last
        /// after ";", and producing it registers the component in the catalog.
        /// </summary>
        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            if (id == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "overlaytextbox name=\"{0}\" signature=\"{1}\" signatureIndex=\"{2}\" ;{3}",
                    Name, signature, signatureIndex, fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint));
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "overlaytextbox name=\"{0}\" signature=\"{1}\" signatureIndex=\"{2}\" id=\"{4}\" ;{3}", 
                    Name, signature, signatureIndex, fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint), id);
            }
        }

        /// <summary>
        /// Works on a copy and fixes the entity ids of both the copied component and the copied
        /// text box, leaving this instance unchanged; throws if the component is not an
        /// EntityFingerprint.
        /// </summary>
        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            var copy = DeepCopy();
            ((EntityFingerprint)copy.ComponentFingerprint).FixEntityId(product);
            copy.FixEntityId(product);
            return copy;

        }

        /// <summary>
        /// No action is taken for this type.
        /// </summary>
        protected override void OnFixEntityId(ICadEntity entity)
        {
        }

        protected override void OnAddMissingFingerprintInformation(ICadProduct cadProduct)
        {
        }
    }
}
