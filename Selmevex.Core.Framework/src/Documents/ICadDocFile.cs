/*
 * Minimal record of a file attached to a document: entity and action ids, a path, and XML writing
 * through a fingerprint catalog.
 */
using Selmevex.Core.Framework.Utility;
using System.Xml;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDocFile
  {
    int EntityId { get; }
    int ActionId { get; }
    string FilePath { get; }
    void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog);
  }
}
