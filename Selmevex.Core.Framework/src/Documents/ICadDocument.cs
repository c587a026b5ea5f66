/*
 * Top-level CAD document contract that re-declares IDocument's GetProduct, Version and Id with
 * new, and adds change notification, id allocation, attached documents and files, import/export
 * reports and brokered events. New ids come from AllocateNewId. HighestAllocatedId and
 * SetHighestAllocatedId track the ceiling, and AppendAssemblyToProduct takes that ceiling as an
 * argument. Data reports include HasAnyData, Has3DData, HasNon3DData and HasPdfData, and attribute
 * data can be gathered per entity id for chosen entity types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDocument : IDocument, IDisposable
  {
    /// <summary>
    /// DocModifyNotification takes the same sender and DocUpdateArgs pair as this event's handler
    /// signature.
    /// </summary>
    event EventHandler<DocUpdateArgs> DocumentModified;

    new ICadProduct GetProduct();
    new Version Version { get; }
    new int Id { get; }

    void Clear();
    void NotifyObservers();
    void AppendAssemblyToProduct(ICadAssembly cadAssembly, int highestAllocatedId);
    void DocModifyNotification(object sender, DocUpdateArgs args);
    void FlushOccurrenceAttributeBuffer();
    void AppendOccurrencesToProduct(ICadAssemblyOccurrence rootOccurrence);

    int HighestAllocatedId { get; }
    IEnumerable<ImportExportReport> ImportExportReports { get; }
    ICadDocument OriginalCadDocument { get; }
    IEventBroker EventBroker { get; set; }

    #region Documents
    IEnumerable<ICadDocDocument> Documents { get; }
    IEnumerable<ICadDocDocument> DocumentsNotDeleted { get; }
    IEnumerable<ICadDocDocumentPage> DocumentPages { get; }
    int DocumentCount { get; }
    void AddDocument(ICadDocDocument document);
    ICadDocDocument GetDocument(int entityId);
    ICadDocDocumentPage GetDocumentPage(int id);
    #endregion Documents

    bool HasAnyData { get; }
    bool Has3DData { get; }
    bool HasNon3DData { get; }
    bool HasPdfData { get; }
    ICadEntity Workspace { get; }

    #region Files
    int FileCount { get; }
    IEnumerable<ICadDocFile> Files { get; }
    void AddFile(ICadDocFile file);
    #endregion Files

    int AllocateNewId();
    void SetHighestAllocatedId(int id);
    IDictionary<int, IList<AttributeData>> GetAttributeData(EntityType entityTypes);
    /// <summary>
    /// Shelve takes and Unshelve returns a plain object, so callers cast the unshelved value back
    /// to the type they shelved.
    /// </summary>
    void ShelveTemporaryData(object data);
    object UnshelveTemporaryData();

    #region Import Export Reports
    void AddImportExportReport(ImportExportReport report);
    bool RemoveImportExportReport(ImportExportReport report);
    ImportExportReport GetImportExportReport(int actionId);
    /// <summary>
    /// Unlike GetImportExportReport, this variant is for callers that need a report for the action
    /// id to exist afterwards.
    /// </summary>
    ImportExportReport GetOrCreateImportExportReport(int actionId);
    #endregion Import Export Reports

    void AssignDefaultView(List<INamedView> viewsToChooseFrom);
    void SendBrokeredEvent(BrokeredEventType eventType, IEnumerable data);
    void SetColorForMultipleEntities(List<int> entityIds);
  }
}
