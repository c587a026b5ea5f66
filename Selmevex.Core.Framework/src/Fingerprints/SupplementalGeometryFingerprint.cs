/*
 * Identifies a piece of extra geometry inside a component so that stored references can be
 * matched, ordered and serialized. A fingerprint holds an optional id, a type, a geometric
 * signature, a signature index and its component's fingerprint; the serialized form lists these as
 * key="value" pairs, then ';' and the component's catalog key. Equals and GetHashCode both demand
 * an equal signature index and then accept an equal id or an equal type and signature. Ordering
 * walks id, index, type and finally signature, and id fixing works on a deep copy.
 */
#region

using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Identifies extra geometry within a component by id, or else by type, signature and signature
    /// index. Unlike text boxes, the signature index must always match, even when ids match.
    /// </summary>
    [System.Serializable]
    public class SupplementalGeometryFingerprint : EntityFingerprint
    {
        /// <summary>
        /// Read from the catalog by the key after ';' when parsing; Equals, hashing and ordering
        /// never look at it, only FullEquals, ToString and id fixing.
        /// </summary>
        public ICoreFingerprint ComponentFingerprint { get; }
        /// <summary>
        /// This uses a culture-sensitive StartsWith and throws if Name is null.
        /// </summary>
        public bool IsGeneratedCap => Name.StartsWith("Selmevex_Cap");

        /// <summary>
        /// Serialized as its integer value and read back with int.Parse, so renumbering the enum
        /// changes what stored fingerprints mean.
        /// </summary>
        private readonly SupplementalGeometryType supplementalGeometryType;
        private readonly CadGeometricSignature signature;
        private readonly string id;
        /// <summary>
        /// Equals, hashing and ordering all require this to be equal, even when ids match.
        /// </summary>
        private readonly int signatureIndex;
        
        /// <summary>
        /// Written first by ToString; the parsing constructor reads fields by their key names and
        /// does not check it.
        /// </summary>
        public const string FingerprintHeader = "supplementalGeometry";

        /// <summary>
        /// No argument is checked; a null signature makes Equals throw once the ids do not settle
        /// the match.
        /// </summary>
        public SupplementalGeometryFingerprint(int? entityId, string id, SupplementalGeometryType supplementalGeometryType, string name, CadGeometricSignature signature, ICoreFingerprint componentFingerprint, int index)
            : base(entityId, name)
        {
            this.id = id;
            this.supplementalGeometryType = supplementalGeometryType;
            this.signature = signature;
            this.ComponentFingerprint = componentFingerprint;
            this.signatureIndex = index;
        }

        public SupplementalGeometryFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
            : base(null, ExtractName(SplitDualFingerprint(serializedFingerprint)[0]))
        {
            // SplitDualFingerprint runs twice, once in the base call for the name and again here.
            // A missing type= key throws, while a missing id= key leaves id null.
            var dataParts = SplitDualFingerprint(serializedFingerprint);
            var inFingerprint = dataParts[0];
            id = ExtractSupplementalGeometryId(inFingerprint);
            supplementalGeometryType = ExtractSupplementalGeometryType(inFingerprint);
            this.signature = CadGeometricSignature.ExtractSignature(inFingerprint);
            this.signatureIndex = ExtractSignatureIndex(inFingerprint);
            this.ComponentFingerprint = fingerprintCatalog.GetFingerprint(dataParts[1]);
        }

        public SupplementalGeometryFingerprint DeepCopy()
        {
            // The cast throws InvalidCastException if the component fingerprint is of another
            // kind.
            return new SupplementalGeometryFingerprint(EntityId, id, supplementalGeometryType, Name, new CadGeometricSignature(signature), ((ComponentFingerprint)ComponentFingerprint).DeepCopy(), signatureIndex);
        }

        private static SupplementalGeometryType ExtractSupplementalGeometryType(string inFingerprint)
        {
            var splitRegex = new[] { "type=" };
            var idParts = inFingerprint.Split(splitRegex, 2, System.StringSplitOptions.RemoveEmptyEntries);

            // Example: for type="3" signature=..., the text after type= begins with a quote, so
            // Split('"')[1] is "3" and the result is enum value 3.
            if (idParts.Length == 2)
            {
                // The type is stored as its integer value; a missing or unparsable value throws
                // rather than using a default.
                return (SupplementalGeometryType) int.Parse(idParts[1].Split('"')[1].Trim('"'), CultureInfo.InvariantCulture);
            }

            throw new System.Exception("fingerprint SupplementalGeometryType is missing");
        }

        private static string ExtractSupplementalGeometryId(string inFingerprint)
        {
            var IdParts = inFingerprint.Split(new string[] { "id=" }, 2, System.StringSplitOptions.RemoveEmptyEntries);

            // Same quoting rule as the type; a fingerprint written without an id has no id= key,
            // so null comes back.
            if (IdParts.Length == 2)
            {
                return IdParts[1].Split('\"')[1].Trim('\"');
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            var fingerprint = obj as SupplementalGeometryFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            // Checked before the id, so equal ids with different indices are still unequal.
            if (fingerprint.signatureIndex != signatureIndex)
            {
                return false;
            }

            // Equal non-null ids then skip the type and signature check.
            if (id != null && id == fingerprint.id)
            {
                return true;
            }

            // Reached when an id is null or the ids differ, so pieces with different ids but equal
            // type and signature still count as equal.
            return supplementalGeometryType == fingerprint.supplementalGeometryType && signature.Equals(fingerprint.signature);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (!base.FullEquals(obj))
            {
                return false;
            }

            var fingerprint = obj as SupplementalGeometryFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            // Every field must match here, including the component and the exact ids.
            return supplementalGeometryType == fingerprint.supplementalGeometryType
                   && signature.Equals(fingerprint.signature)
                   && ComponentFingerprint.FullEquals(fingerprint.ComponentFingerprint)
                   && id == fingerprint.id
                   && signatureIndex == fingerprint.signatureIndex;
        }

        public bool MatchesTemporaryFingerprint(TemporarySupplementalGeometryFingerprint temporarySupplementalGeometryFingerprint)
        {
            // With an id, only the temporary fingerprint's id decides, so a null
            // SupplementalGeometryId yields false.
            if (id != null)
            {
                return id == temporarySupplementalGeometryFingerprint.SupplementalGeometryId;
            }

            // Without an id, the name also has to match, which CompareWith never checks.
            return Name == temporarySupplementalGeometryFingerprint.Name
                   && supplementalGeometryType == temporarySupplementalGeometryFingerprint.SupplementalGeometryType
                   && signature.Equals(temporarySupplementalGeometryFingerprint.Signature);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var otherSupplementalGeometry = (SupplementalGeometryFingerprint)fingerprint;

            // Keys in order: id, signature index, type, then signature only when at least one id
            // is null. Example: ids both "A" with indices 1 and 2 give -1 from the index step;
            // equal non-null ids with equal index and type return 0 without the signature. Unlike
            // in Equals, a matching id does not override a differing type here.
            var idComparison = CompareId(otherSupplementalGeometry.id);
            if (idComparison != 0)
            {
                return idComparison;
            }

            idComparison = signatureIndex.CompareTo(otherSupplementalGeometry.signatureIndex);
            if (idComparison != 0)
            {
                return idComparison;
            }

            idComparison = supplementalGeometryType.CompareTo(otherSupplementalGeometry.supplementalGeometryType);
            if (idComparison != 0)
            {
                return idComparison;
            }

            if (id == null || otherSupplementalGeometry.id == null)
            {
                return signature.CompareWith(otherSupplementalGeometry.signature);
            }
            return 0;
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var otherSupplementalGeometry = (SupplementalGeometryFingerprint)fingerprint;

            // Same order as CompareWith; only the final signature step uses the tolerant
            // comparison.
            var idComparison = CompareId(otherSupplementalGeometry.id);
            if (idComparison != 0)
            {
                return idComparison;
            }

            idComparison = signatureIndex.CompareTo(otherSupplementalGeometry.signatureIndex);
            if (idComparison != 0)
            {
                return idComparison;
            }

            idComparison = supplementalGeometryType.CompareTo(otherSupplementalGeometry.supplementalGeometryType);
            if (idComparison != 0)
            {
                return idComparison;
            }

            if (id == null || otherSupplementalGeometry.id == null)
            {
                return signature.CompareWithTolerance(otherSupplementalGeometry.signature);
            }

            return 0;
        }

        private int CompareId(string otherId)
        {
            // A null id sorts before any non-null id: null against "X" gives -1, "X" against null
            // gives 1. Unlike the text box comparison, no id prefix makes differing ids count as
            // equal.
            if (otherId != null)
            {
                if (id != null)
                {
                    // Culture-sensitive CompareTo, which can order differently from an ordinal
                    // comparison.
                    return id.CompareTo(otherId);
                }
                return -1;
            }

            if (id == null)
            {
                // Ids are both null
                return 0;
            }
            return 1;
        }

        public override int GetHashCode()
        {
            // Only the signature index is hashed, because Equals can match on id alone or on type
            // and signature alone, but always requires equal indices.
            return signatureIndex.GetHashCode();
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            if (id == null)
            {
                // Produces supplementalGeometry name="N" type="3" signature="S" signatureIndex="0"
                // ;K, with K the key returned by AddToOrUpdateCatalog.
                return string.Format(CultureInfo.InvariantCulture, "{0} name=\"{1}\" type=\"{2}\" signature=\"{3}\" signatureIndex=\"{4}\" ;{5}",
                    FingerprintHeader, Name, (int)supplementalGeometryType, signature, signatureIndex, fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint));
            }
            else
            {
                // {6} is the id and {5} the catalog key, which stays last after ';' for
                // SplitDualFingerprint.
                return string.Format(CultureInfo.InvariantCulture, "{0} name=\"{1}\" type=\"{2}\" signature=\"{3}\" signatureIndex=\"{4}\" id=\"{6}\" ;{5}",
                    FingerprintHeader, Name, (int)supplementalGeometryType, signature, signatureIndex, fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint), id);
            }
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // The copy's component is fixed before the geometry itself, and only the copy is
            // returned, so this instance's fields are not reassigned.
            var copy = DeepCopy();
            ((EntityFingerprint)copy.ComponentFingerprint).FixEntityId(product);
            copy.FixEntityId(product);
            return copy;
        }

        /// <summary>
        /// Left empty, so fixing the entity id changes no field declared in this class.
        /// </summary>
        protected override void OnFixEntityId(ICadEntity entity)
        {
        }

        protected override void OnAddMissingFingerprintInformation(ICadProduct cadProduct)
        {
        }

    }
}
