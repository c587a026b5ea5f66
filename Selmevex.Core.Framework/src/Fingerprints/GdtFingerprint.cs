/*
 * Fingerprints a GD&T annotation by an optional id, its GdtType, name, geometric signature,
 * signature index and the fingerprint of its owning component. It is built either from values or
 * from the text that ToString writes. In that text the "pmi" part holds the attributes, and the
 * part after the semicolon is a catalog key that the catalog turns back into the component
 * fingerprint. Equality and ordering look at the id first. Ids that both carry the SDK prefix are
 * treated as equal in ordering, so type and signature decide. GetHashCode is constant, so every
 * instance falls into the same hash bucket.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class GdtFingerprint : EntityFingerprint
    {
        #region Readonly & Static Fields

        private readonly CadGeometricSignature signature;
        private readonly string id;
        private readonly int signatureIndex;

        /// <summary>
        /// An id with this prefix marks an SDK annotation. The prefix test is case-sensitive and
        /// uses the invariant culture.
        /// </summary>
        public const string SdkPrefix = "SDK:";

        #endregion

        #region Constructors

        public GdtFingerprint(int? entityId, string id, GdtType gdtType, string name, CadGeometricSignature signature, ICoreFingerprint componentFingerprint, int index)
            : base(entityId, name)
        {
            this.id = id;
            GdtType = gdtType;
            this.signature = signature;
            ComponentFingerprint = componentFingerprint;
            this.signatureIndex = index;
        }

        /// <summary>
        /// The base constructor needs the name before the body runs, so the serialized text is
        /// split once for the base call and again in the body. The second part of the split goes to
        /// the catalog.
        /// </summary>
        public GdtFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
            : base(null, ExtractName(SplitDualFingerprint(serializedFingerprint)[0]))
        {
            var spltFP = SplitDualFingerprint(serializedFingerprint);
            var inFingerprint = spltFP[0];
            this.id = ExtractGdtId(inFingerprint);
            this.GdtType = ExtractGdtType(inFingerprint);
            this.signature = CadGeometricSignature.ExtractSignature(inFingerprint);
            this.signatureIndex = ExtractSignatureIndex(inFingerprint);
            ComponentFingerprint = fingerprintCatalog.GetFingerprint(spltFP[1]);
        }

        #endregion

        #region Methods

        public GdtFingerprint DeepCopy()
        {
            // The cast throws InvalidCastException if the component fingerprint is not a
            // ComponentFingerprint.
            return new GdtFingerprint(EntityId, id, GdtType, Name, new CadGeometricSignature(signature), ((ComponentFingerprint)ComponentFingerprint).DeepCopy(), signatureIndex);
        }

        #endregion

        #region Properties

        public ICoreFingerprint ComponentFingerprint { get; }

        public GdtType GdtType { get; }

        /// <summary>
        /// This is false for a null id, because the null-conditional call yields null and null ==
        /// true is false.
        /// </summary>
        public bool IsSdkAnnotation => id?.StartsWith(SdkPrefix, false, CultureInfo.InvariantCulture) == true;
        #endregion

        #region private methods

        private static GdtType ExtractGdtType(string inFingerprint)
        {
            // Only the first "type=" is split on. The value is the text between the first and
            // second double quote after it: for 'type="3" signature=...' the second piece is '"3"
            // signature=...', and Split('"')[1] gives "3".
            var splitFp = inFingerprint.Split(new string[] { "type=" }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (splitFp.Length == 2)
            {
                return GdtTypeHelpers.ConvertFromNumber(splitFp[1].Split('"')[1].Trim('"'));
            }
            else
            {
                throw new Exception("fingerprint GdtType is missing");
            }
        }

        private static string ExtractGdtId(string inFingerprint)
        {
            // This uses the same quote rule as the type. Without "id=" the result is null, and
            // ToString then leaves out the id attribute, so the id stays absent after a round
            // trip.
            var splitFp = inFingerprint.Split(new string[] { "id=" }, 2, StringSplitOptions.RemoveEmptyEntries);

            return splitFp.Length == 2 ? splitFp[1].Split('"')[1].Trim('"') : null;
        }

        #endregion

        /// <summary>
        /// Equal non-null ids settle equality at once, whatever the type or signature. Different
        /// ids, or a null id, fall through, so two annotations with different ids are still equal
        /// when index, type and signature all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var fingerprint = obj as GdtFingerprint;
            if (fingerprint == null) return false;

            //if the ids are provided and are the same then they are the SAME
            if ( id != null && id == fingerprint.id)
            {
                return true;
            }

            //The Id's are NOT provided or aren't the same so continue to other checks.
            if(fingerprint.signatureIndex != signatureIndex)
            {
                return false;
            }

            return GdtType == fingerprint.GdtType && signature.Equals(fingerprint.signature);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            // The base check runs first. After it, every field must match, including the id and
            // the component.
            if(base.FullEquals(obj) == false)
            {
                return false;
            }

            var gdtFingerprint = obj as GdtFingerprint;
            if (gdtFingerprint == null) return false;

            return GdtType == gdtFingerprint.GdtType
                && signature.Equals(gdtFingerprint.signature)
                && ComponentFingerprint.FullEquals(gdtFingerprint.ComponentFingerprint)
                && id == gdtFingerprint.id 
                && signatureIndex == gdtFingerprint.signatureIndex;
        }

        /// <summary>
        /// Checks to see if a temporary gdt fingerprint has a match with this fingerprint
        /// </summary>
        /// <param name="temporaryGdtFingerprint"></param>
        /// <returns></returns>
        public bool MatchesTemporaryFingerprint(TemporaryGdtFingerprint temporaryGdtFingerprint)
        {
            // When this fingerprint has an id, only the ids decide, so a temporary fingerprint
            // whose GdtId is null never matches. Type and signature are used only when this id is
            // null.
            if (id != null)
            {
                return id == temporaryGdtFingerprint.GdtId;
            }
            return GdtType == temporaryGdtFingerprint.GdtType
                   && signature.Equals(temporaryGdtFingerprint.Signature);
        }

        /// <summary>
        /// Order is id, then type, then signature. For "SDK:1" against "SDK:2", CompareId returns
        /// 0, the types tie, and the signatures decide. For "A" against "A" the result is 0 without
        /// looking at the signature. For two null ids the signature decides.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var gdt = (GdtFingerprint)fingerprint;
            int retVal = CompareId(gdt.id);
            if ( retVal != 0)
            {
                return retVal;
            }

            retVal = GdtType.CompareTo(gdt.GdtType);
            if (retVal != 0) return retVal;

            // In an SDK model, we have to do geometric comparisons for our SDK annotations, but we can
            // enforce unique names for the other annotations.
            if (IsSdkAnnotation && id != gdt.id)
                return signature.CompareWith(gdt.signature);

            if (id == null || gdt.id == null)
                return signature.CompareWith(gdt.signature);
            else
                return 0;
        }
        
        /// <summary>
        /// This follows the same steps as CompareWith but uses the signature's tolerant comparison.
        /// </summary>
        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var gdt = (GdtFingerprint)fingerprint;
            int retVal = CompareId(gdt.id);
            if (retVal != 0)
            {
                return retVal;
            }

            retVal = GdtType.CompareTo(gdt.GdtType);
            if (retVal != 0) return retVal;

            if (IsSdkAnnotation && id != gdt.id)
                return signature.CompareWithTolerance(gdt.signature);

            if (id == null || gdt.id == null)
                return signature.CompareWithTolerance(gdt.signature);
            else
                return 0;
        }

        /// <summary>
        /// A null id sorts before any non-null id. Two non-null ids are compared by invariant
        /// culture.
        /// </summary>
        private int CompareId(string otherId)
        {
            int result;

            if (otherId != null && id != null)
            {
                result = string.Compare(id, otherId, StringComparison.InvariantCulture);
            }
            else if (otherId == null && id == null)
            {
                result = 0;
            }
            else if (id == null)
            {
                result = -1;
            }
            else
            {
                result = 1;
            }

            // If the IDs are different but they each have the SDK prefix then it is fine.  We want to check the rest of the attributes.
            if (result != 0 && otherId != null && otherId.StartsWith(SdkPrefix, false, CultureInfo.InvariantCulture) && IsSdkAnnotation)
                result = 0;

            return result;
        }

        public override int GetHashCode()
        {
            // Equals can match on the id alone or on type, signature and index alone, so no field
            // can take part in the hash without equal fingerprints hashing differently.
            return 0;
        }

        /// <summary>
        /// Both the plain and the automatic balloon types count as balloons.
        /// </summary>
        public override bool IsBalloon => GdtType == GdtType.Balloon || GdtType == GdtType.AutoBalloon;

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The type is written as its integer value, which is the form ExtractGdtType reads
            // back. The id attribute is written only when the id is set. The text after the
            // semicolon is whatever the catalog returns for the component.
            if (id == null)
                return FormattableString.Invariant($"pmi name=\"{Name}\" type=\"{(int)GdtType}\" signature=\"{signature}\" signatureIndex=\"{signatureIndex}\" ;{fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint)}");
            else
                return FormattableString.Invariant($"pmi name=\"{Name}\" type=\"{(int)GdtType}\" signature=\"{signature}\" signatureIndex=\"{signatureIndex}\" id=\"{id}\" ;{fingerprintCatalog.AddToOrUpdateCatalog(ComponentFingerprint)}");
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // The work is done on a deep copy, so this fingerprint is left unchanged. The
            // component's entity id is fixed before the copy's own entity id.
            var copyFingerprint = DeepCopy();
            ((EntityFingerprint) copyFingerprint.ComponentFingerprint).FixEntityId(product);
            copyFingerprint.FixEntityId(product);
            return copyFingerprint;
        }

        protected override void OnFixEntityId(ICadEntity entity)
        {
        }

        protected override void OnAddMissingFingerprintInformation(ICadProduct cadProduct)
        {
        }
    }
}
