/*
 * Root of the fingerprint hierarchy, which turns text back into fingerprint objects. FromString
 * picks the concrete type from the text's leading keyword; dual forms are split at their last ';'
 * and the second half is resolved through the catalog. Protected helpers read key="value"
 * parameters that subclasses use when parsing. Other fingerprints are written into the text
 * through an IFingerprintCatalog, and plain ToString uses a catalog that writes them inline.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public abstract class CoreFingerprint : ICoreFingerprint
    {
        protected CoreFingerprint()
        {
        }

        public abstract string ToString(IFingerprintCatalog fingerprintCatalog);
        public abstract int CompareWithTolerance(ICoreFingerprint fingerprint);
        public abstract int CompareWith(ICoreFingerprint fingerprint);
        public abstract bool FullEquals(ICoreFingerprint obj);

        /// <summary>
        /// The first matching prefix wins. Prefixes with no trailing space, such as "part",
        /// "assembly", "instance", "occurrence", "entityType" and "bodyoccurrence", also match any
        /// longer word that begins with them, so a new header must not start with one of these. A
        /// null input throws when StartsWith is called on it.
        /// </summary>
        public static ICoreFingerprint FromString(string fingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            if (fingerprint.StartsWith("part", StringComparison.Ordinal))
                return new PartFingerprint(fingerprint);
            if (fingerprint.StartsWith("assembly", StringComparison.Ordinal))
                return ParseAssemblyFingerprint(fingerprint);
            if (fingerprint.StartsWith("instance", StringComparison.Ordinal))
                return ParseInstanceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("occurrence", StringComparison.Ordinal))
                return ParseOccurrenceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("gdtoccurrence ", StringComparison.Ordinal))
                return new GdtOccurrenceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("face ", StringComparison.Ordinal))
                return ParseFaceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("pmi ", StringComparison.Ordinal))
                return new GdtFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("overlaytextbox ", StringComparison.Ordinal))
                return new OverlayTextBoxFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("overlaytextboxoccurrence ", StringComparison.Ordinal))
                return new OverlayTextBoxOccurrenceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("supplementalGeometry ", StringComparison.Ordinal))
                return new SupplementalGeometryFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("supplementalGeometryOccurrence ", StringComparison.Ordinal))
                return new SupplementalGeometryOccurrenceFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("view ", StringComparison.Ordinal))
                return new ViewFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint.StartsWith("viewoccurrence ", StringComparison.Ordinal))
                return new ViewOccurrenceFingerprint(fingerprint, fingerprintCatalog);
            // Unlike most cases this needs an exact match, as does "workspace", so extra text
            // after the header falls through to the exception.
            if (fingerprint.Equals(EmptyFingerprint.FingerprintHeader, StringComparison.Ordinal))
                return new EmptyFingerprint(fingerprint);
            if (fingerprint.StartsWith("entityType", StringComparison.Ordinal))
                return new EntityIdFingerprint(fingerprint);
            if (fingerprint.StartsWith("bodyoccurrence", StringComparison.Ordinal))
                return new BodyOccurrenceCaxFingerprint(fingerprint, fingerprintCatalog);
            if (fingerprint == "workspace")
                return new WorkspaceFingerprint();
            if (fingerprint.StartsWith("doc ", StringComparison.Ordinal))
                return new DocumentFingerprint(fingerprint);
            if (fingerprint.StartsWith("docP", StringComparison.Ordinal))
                return new DocumentPageFingerprint(fingerprint);

            // Any text whose header matches no branch ends here.
            throw new Exception("FromString: unexpected entity type: " + fingerprint);
        }

        /// <summary>
        /// Only the exact root text becomes RootOccurrenceFingerprint. Assembly roots are matched
        /// by prefix instead.
        /// </summary>
        private static ICoreFingerprint ParseOccurrenceFingerprint(string fingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            if (fingerprint == "occurrence name=\"root\"")
                return new RootOccurrenceFingerprint();
            return new OccurrenceFingerprint(fingerprint, fingerprintCatalog);
        }

        private static ICoreFingerprint ParseInstanceFingerprint(string fingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            string[] parts = SplitDualFingerprint(fingerprint);
            string instanceText = parts[0];
            string referenceText = parts[1];
            return new InstanceFingerprint(instanceText, referenceText, fingerprintCatalog);
        }

        /// <summary>
        /// Splits at the last ';', so the first part may itself contain ';' and the second part
        /// cannot. For example, "a;b;c" gives "a;b" and "c". No ';' at all (index -1), or a ';'
        /// only at position 0, throws BadDualFingerprintException.
        /// </summary>
        public static string[] SplitDualFingerprint(string inFingerprint)
        {
            // With a trailing ';' the second part is an empty string.
            int separatorIndex = inFingerprint.LastIndexOf(';');
            if (separatorIndex > 0)
            {
                return new[] { inFingerprint.Substring(0, separatorIndex), inFingerprint.Substring(separatorIndex + 1) };
            }
            throw new BadDualFingerprintException(inFingerprint);
        }

        private static ICoreFingerprint ParseAssemblyFingerprint(string fingerprint)
        {
            if (fingerprint.StartsWith("assembly name=\"root\"", StringComparison.Ordinal))
                return new RootAssemblyFingerprint();
            return new AssemblyFingerprint(fingerprint);
        }

        /// <summary>
        /// The owner half is resolved through the catalog, and the signature and pid come from the
        /// face half.
        /// </summary>
        private static ICoreFingerprint ParseFaceFingerprint(string fingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            string[] parts = SplitDualFingerprint(fingerprint);
            string faceText = parts[0];
            ICoreFingerprint ownerFingerprint = fingerprintCatalog.GetFingerprint(parts[1]);
            CadGeometricSignature signature = CadGeometricSignature.ExtractSignature(faceText);
            int pid = ExtractPid(faceText);
            // The presence of "brepVariant=" selects BrepFaceFingerprint; its value is the text
            // between the first pair of quotes, so brepVariant="3" gives 3. Without it the result
            // is a VizFaceFingerprint.
            string[] variantParts = faceText.Split(new[] { "brepVariant=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (variantParts.Length == 2)
            {
                int brepVariant = int.Parse(variantParts[1].Split('"')[1].Trim('"'), CultureInfo.InvariantCulture);
                return new BrepFaceFingerprint(signature, pid, ownerFingerprint, brepVariant);
            }
            return new VizFaceFingerprint(signature, pid, ownerFingerprint);
        }

        /// <summary>
        /// Reads the quoted integer after "pid=" and throws when the key is absent. A value that is
        /// not numeric throws from int.Parse.
        /// </summary>
        private static int ExtractPid(string inFingerprint)
        {
            string[] parts = inFingerprint.Split(new[] { "pid=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                return int.Parse(parts[1].Split('"')[1].Trim('"'), CultureInfo.InvariantCulture);
            }
            throw new Exception("fingerprint pid is missing");
        }

        /// <summary>
        /// Defaults are overridden by subclasses that represent roots or balloons.
        /// </summary>
        public virtual bool IsRoot
        {
            get { return false; }
        }

        public virtual bool IsBalloon
        {
            get { return false; }
        }

        /// <summary>
        /// DoNothingFingerprintCatalog writes any referenced fingerprint inline as its own text
        /// instead of a catalog index.
        /// </summary>
        public override string ToString()
        {
            return ToString(new DoNothingFingerprintCatalog());
        }

        public virtual string GetTargetName()
        {
            return "<Unknown>";
        }

        /// <summary>
        /// Uses the first place where parameterName followed by '=' appears and returns the text
        /// between the next pair of quotes. For example, key importIndex in doc actionId="7"
        /// importIndex="2" gives "2". It returns null when the key is absent, and throws
        /// IndexOutOfRangeException when no quote follows the key.
        /// </summary>
        protected static string ExtractFingerprintParameter(string serializedFingerprint, string parameterName)
        {
            string[] parts = serializedFingerprint.Split(new[] { parameterName + "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                // Splitting on '"' puts the quoted value at index 1. Index 0 is the empty text
                // before the opening quote.
                return parts[1].Split('"')[1].Trim('"');
            }
            return null;
        }

        public static string ExtractName(string serializedFingerprint)
        {
            string name = ExtractFingerprintParameter(serializedFingerprint, "name");
            if (name == null)
            {
                throw new Exception("fingerprint name is missing");
            }
            return name;
        }

        /// <summary>
        /// -1 marks an unknown action id, which DagEntityFingerprint fills in later from a matched
        /// entity.
        /// </summary>
        protected static int ExtractActionId(string serializedFingerprint)
        {
            return ExtractIntegerFingerprintParameter(serializedFingerprint, "actionId", -1);
        }

        /// <summary>
        /// Returns defaultValue only when the key is absent. A present value that is not numeric or
        /// lies outside the Int32 range throws from Convert.ToInt32.
        /// </summary>
        protected static int ExtractIntegerFingerprintParameter(string serializedFingerprint, string parameterName, int defaultValue)
        {
            string value = ExtractFingerprintParameter(serializedFingerprint, parameterName);
            if (value == null)
            {
                return defaultValue;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Defaults to 0 when the parameter is absent.
        /// </summary>
        protected static int ExtractSignatureIndex(string serializedFingerprint)
        {
            string value = ExtractFingerprintParameter(serializedFingerprint, "signatureIndex");
            if (value == null)
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Both hooks return the fingerprint unchanged here. EntityFingerprint overrides
        /// AddMissingFingerprintInformation to look up the entity.
        /// </summary>
        public virtual ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            return this;
        }

        public virtual ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            return this;
        }
    }
}
