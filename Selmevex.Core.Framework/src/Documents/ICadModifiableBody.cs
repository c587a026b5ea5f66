/*
 * Contract for a part's body whose versions are keyed by tool index. GetSourceBody and
 * GetProcessKey read per-index data, UpdateBody supplies a new body with a process key, and
 * TryToReuseExistingBody reports as a bool whether an existing body can be reused. Revert takes an
 * index, and XML read and write persist the state.
 */
using System.Xml;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadModifiableBody
    {
        ICadBody GetBody();
        ICadBody GetSourceBody(int toolIndex);
        bool TryToReuseExistingBody(int toolIndex, string processKey);
        void UpdateBody(ICadBody newBody, int toolIndex, string processKey);
        void Revert(int toolIndex);
        ICadPart OwnerPart { get; set; }
        void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog,
                      System.Collections.Generic.Dictionary<DynamicAttributeId, int> idToIndexMap);
        void ReadXml(XmlReader reader, System.Version documentVersion,
                     IFingerprintCatalog fingerprintCatalog, AttributeIdAndType[] attributeIds);
        string GetProcessKey(int toolIndex);
    }
}
