/*
 * Fingerprint for a part component. It passes every way of building one through to
 * ComponentFingerprint and adds only the "part" serialization format and a typed deep copy. The
 * serialized text lists name, signature, name index and action id in quotes, followed by any
 * source CAD id trails under the "trails" label.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class PartFingerprint : ComponentFingerprint
    {
        /// <summary>
        /// Suppresses the code-analysis rule against calling overridable methods from a constructor
        /// for this overload.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public PartFingerprint(int? partId, string partName, CadGeometricSignature partSignature, int partActionId, int nameIndex, IList<SourceCadIdTrail> partTrails)
            : base(nameIndex, partId, partName, partSignature, partActionId, partTrails)
        {
        }

        /// <summary>
        /// Passes null as the int? argument to the base parser.
        /// </summary>
        public PartFingerprint(string serializedFingerprint)
            : base(serializedFingerprint, default(int?))
        {
        }

        public PartFingerprint(string guidName, CadGeometricSignature signature, int inActionId)
            : base(guidName, signature, inActionId)
        {
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "part name=\"{0}\" signature=\"{1}\" nameIndex=\"{2}\" actionId=\"{3}\"{4}",
                Name,
                Signature,
                NameIndex,
                ActionId,
                GetTrailsText(sourceCadIdTrails, "trails"));
        }

        /// <summary>
        /// The signature and trails are copied rather than shared, so changing the copy does not
        /// affect this fingerprint.
        /// </summary>
        public override IDagEntityFingerprint DeepCopy()
        {
            return new PartFingerprint(EntityId, Name, new CadGeometricSignature(Signature), ActionId, NameIndex, DeepCopySourceCadIdTrails());
        }
    }
}
