/*
 * Fingerprints an assembly by name, geometric signature, name index, action id and source CAD id
 * trails, leaving construction and parsing to ComponentFingerprint and adding only an
 * invariant-culture text form and a deep copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class AssemblyFingerprint : ComponentFingerprint
    {
        /// <summary>
        /// The base takes nameIndex first, so the arguments are reordered on the way down.
        /// </summary>
        public AssemblyFingerprint(int? assemblyId, string assemblyName, CadGeometricSignature assemblySignature, int assemblyActionId, int nameIndex, IList<SourceCadIdTrail> assemblyTrails)
            : base(nameIndex, assemblyId, assemblyName, assemblySignature, assemblyActionId, assemblyTrails)
        {
        }

        /// <summary>
        /// Same as the next constructor called with a null entity id.
        /// </summary>
        public AssemblyFingerprint(string serializedFingerprint)
            : base(serializedFingerprint, null)
        {
        }

        public AssemblyFingerprint(string serializedFingerprint, int? entityId)
            : base(serializedFingerprint, entityId)
        {
        }

        public AssemblyFingerprint(string guidName, CadGeometricSignature signature, int inActionId)
            : base(guidName, signature, inActionId)
        {
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // Invariant culture keeps NameIndex and ActionId formatted alike under any locale; the
            // trails text is appended right after the closing quote.
            return string.Format(CultureInfo.InvariantCulture, "assembly name=\"{0}\" signature=\"{1}\" nameIndex=\"{2}\" actionId=\"{3}\"{4}",
                                 Name, Signature, NameIndex, ActionId, GetTrailsText(sourceCadIdTrails, "trails"));
        }

        /// <summary>
        /// The signature and trails are copied, so the copy does not share them with this instance.
        /// </summary>
        public override IDagEntityFingerprint DeepCopy()
        {
            // EntityId fills the assemblyId slot, so the copy keeps this instance's entity id.
            return new AssemblyFingerprint(EntityId, Name, new CadGeometricSignature(Signature), ActionId, NameIndex, DeepCopySourceCadIdTrails());
        }
    }
}
