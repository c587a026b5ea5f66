/*
 * Root entity contract for the document model, combining variant, fingerprint and dynamic-object
 * roles with an id, a name, an owning ICadDocument, an action id and imported attribute storage.
 * Attributes are added with AddImportedAttributeValue and closed out by FinishAttributeImport,
 * which takes a creating action id and a list of strings to suppress. Action ids also drive later
 * queries and removal of imported attributes. Offline and original attribute values are read and
 * written as XML, and ReadXml and WriteXml serialize the whole entity with a fingerprint catalog.
 */
using System.Xml;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an entity, a component that is composed of a definition + instance occurrence.
  /// </summary>
  public interface ICadEntity : ICadVariant, IFingerprintable, IDynamicObject
  {
    #region Get Members

    int Id { get; }
    string Name { get; set; }
    bool MatchesName(string value);
    EntityType TypeOfEntity { get; }
    void ForceSetNameToBeRoot();
    void ForceSetIdAndNameToBeRoot(int id);

    /// <summary>
    /// ownerId is nullable, so a notification can be raised with no owner id.
    /// </summary>
    void NotifyObservers(int? ownerId, DocUpdateType docUpdateType);
    #endregion Get Members

    #region Owner Doc Related Members

    ICadDocument OwnerCadDoc
    {
      get;
      set;
    }

    void SetOwnerCadDocNoUpdate(ICadDocument cadDoc);

    int ActionId
    {
      get;
      set;
    }
    #endregion Owner Doc Related Members

    #region IDynamicObject Members

    bool OfflineAttributesHaveBeenLoaded { get; }

    void ReadOfflineAttributeValues(XmlReader reader, AttributeIdAndType[] attributeIds);

    /// <summary>
    /// Writers take a DynamicAttributeId-to-index dictionary, while the matching readers take an
    /// AttributeIdAndType array instead.
    /// </summary>
    void WriteOfflineAttributeValues(XmlWriter writer,
                                     System.Collections.Generic.Dictionary<DynamicAttributeId, int> idToIndexMap);

    void ReadOriginalAttributeValues(XmlReader reader, AttributeIdAndType[] attributeIds);

    void WriteOriginalAttributeValues(XmlWriter writer, System.Collections.Generic.Dictionary<DynamicAttributeId, int> idToIndexMap);

    void AddImportedAttributeValue(string attributeName, object attributeValue);
    void AddImportedAttributeValue(string attributeName, object attributeValue, int creatingActionId);

    /// <summary>
    /// force defaults to false, so callers that omit it get the non-forced path.
    /// </summary>
    void FinishAttributeImport(int creatingActionId, System.Collections.Generic.IList<string> suppressedAttributes, bool force = false);

    int ImportedAttributeCount
    {
      get;
    }
    #endregion

    #region New Members to support cloning

    bool IsNew
    {
      get;
      set;
    }
    RefreshStatus RefreshStatusCode
    {
      get;
      set;
    }
    string RefreshStatusMsg
    {
      get;
      set;
    }

    #endregion New Members to support cloning

    #region IDynamicObject Members

    System.Collections.Generic.IEnumerable<DynamicAttributeId> GetImportedAttributeIds();
    System.Collections.Generic.IEnumerable<DynamicAttributeId> GetImportedAttributeIdsWithActionId(int searchActionId);
    object GetImportedAttributeValue(DynamicAttributeId attributeId);


    void ClearImportedAttributes();

    void ClearUndesiredImportedAttributes(bool cleanControlCharactersFromAttributes);

    bool RemoveImportedAttribute(DynamicAttributeId attributeId);

    /// <summary>
    /// Takes the same kind of action id as AddImportedAttributeValue and FinishAttributeImport.
    /// </summary>
    void RemoveImportedAttributesWithActionId(int actionId);

    #endregion IDynamicObject Members

    #region Fingerprint Members

    ICoreFingerprint CgxFingerprint
    {
      get;
    }

    #endregion Fingerprint Members
    void ReadXml(XmlReader reader, System.Version documentVersion, IFingerprintCatalog fingerprintCatalog, AttributeIdAndType[] attributeIds);

    void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog,
                  System.Collections.Generic.Dictionary<DynamicAttributeId, int> idToIndexMap);

    void ProcessOfflineAttributeValues(System.Collections.Generic.IEnumerable<OfflineAttributeValue> buffer);

    void ExcuseFingerprintModification();
  }
}
