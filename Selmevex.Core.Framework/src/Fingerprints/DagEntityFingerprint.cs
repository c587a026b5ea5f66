/*
 * Adds a geometric signature, a name index and an action id to the named entity fingerprint. These
 * fields take part in equality, hashing and full equality, and an action id of -1 is later filled
 * from the entity found in a product. Helpers read and write source trails as one ';'-separated
 * parameter and read the name index from the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public abstract class DagEntityFingerprint : EntityFingerprint, IDagEntityFingerprint, ICoreFingerprint
    {
        private int nameIndex;
        /// <summary>
        /// -1 means not yet known. Both entity hooks below replace only that value.
        /// </summary>
        private int actionId = -1;

        public abstract IDagEntityFingerprint DeepCopy();

        protected DagEntityFingerprint(int? entityId, string name, CadGeometricSignature signature, int inNameIndex, int inActionId) : base(entityId, name)
        {
            Signature = signature;
            nameIndex = inNameIndex;
            actionId = inActionId;
        }

        public CadGeometricSignature Signature { get; }

        // Accessors
        public int NameIndex
        {
            get { return nameIndex; }
            set { nameIndex = value; }
        }

        public int ActionId
        {
            get { return actionId; }
            set { actionId = value; }
        }

        // Equality
        public override bool Equals(object obj)
        {
            var other = obj as DagEntityFingerprint;
            if (other == null)
            {
                return false;
            }
            // The entity id is left out of the comparison here; FullEquals adds it through the
            // base call.
            return base.Equals(obj) && Signature.Equals(other.Signature) && nameIndex.Equals(other.nameIndex) && actionId == other.actionId;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (!base.FullEquals(obj))
            {
                return false;
            }
            var other = obj as DagEntityFingerprint;
            if (other == null)
            {
                return false;
            }
            // Static object.Equals treats two null signatures as equal instead of throwing.
            return Equals(Signature, other.Signature) && nameIndex == other.nameIndex && actionId == other.actionId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Builds on the name hash from the base class; ComponentFingerprint replaces this
                // with a coarser hash.
                return ((((base.GetHashCode() * 397) ^ Signature.GetHashCode()) * 397 ^ nameIndex) * 397) ^ actionId;
            }
        }

        /// <summary>
        /// Runs only after an exact match, and keeps an action id that was already set.
        /// </summary>
        protected override void OnFixEntityId(ICadEntity entity)
        {
            if (actionId == -1)
            {
                actionId = entity.ActionId;
            }
        }

        /// <summary>
        /// Searches the product again and takes the action id only on an exact match.
        /// </summary>
        protected override void OnAddMissingFingerprintInformation(ICadProduct cadProduct)
        {
            if (actionId == -1)
            {
                EFingerprintMatchCodes matchCode;
                ICadEntity entity = cadProduct.FindEntityByFingerprint(this, out matchCode);
                if (entity != null && matchCode == EFingerprintMatchCodes.ExactMatch)
                {
                    actionId = entity.ActionId;
                }
            }
        }

        protected List<SourceCadIdTrail> ExtractTrails(string serializedFingerprint, string parameterName)
        {
            string trailsText = ExtractFingerprintParameter(serializedFingerprint, parameterName);
            if (trailsText == null)
            {
                return null;
            }
            // StringSplitOptions.None keeps empty pieces. For example, "a;b" gives two trails,
            // "a;" gives a second trail built from empty text, and "" gives a single trail.
            string[] trailTexts = trailsText.Split(new[] { ';' }, StringSplitOptions.None);
            var trails = new List<SourceCadIdTrail>(trailTexts.Length);
            foreach (string trailText in trailTexts)
            {
                trails.Add(new SourceCadIdTrail(trailText));
            }
            return trails;
        }

        /// <summary>
        /// Writes the form that ExtractTrails reads back, with a leading space so it can be
        /// appended. Two trails t1 and t2 give  trails="t1;t2". A null list writes nothing, so
        /// reading back gives null.
        /// </summary>
        protected string GetTrailsText(List<SourceCadIdTrail> trails, string parameterName)
        {
            if (trails == null)
            {
                return "";
            }
            string text = string.Format(" {0}=\"", parameterName);
            for (int i = 0; i < trails.Count; i++)
            {
                text += trails[i].ToString();
                if (i + 1 < trails.Count)
                {
                    text += ";";
                }
            }
            text += "\"";
            return text;
        }

        /// <summary>
        /// Returns 0 when "nameIndex=" is absent; a value that is not numeric throws.
        /// </summary>
        protected static int ExtractNameIndex(string inFingerprint)
        {
            string[] parts = inFingerprint.Split(new[] { "nameIndex=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                return 0;
            }
            string value = parts[1].Split('"')[1].Trim('"');
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
