using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A CAD document: the product, the workspace entity, the documents and files brought in,
    /// the import and export reports, and the allocator of entity ids. Formats fill it through
    /// the product's Create methods, or by appending the root assembly of another document.
    /// </summary>
    [Serializable]
    public class CadDocument : CoreDocument, ICadDocument
    {
        private readonly CadProduct product;
        private readonly CadDocWorkspace workspace;
        private readonly List<ImportExportReport> importExportReports = new List<ImportExportReport>();
        private readonly List<ICadDocDocument> documents = new List<ICadDocDocument>();
        private readonly List<ICadDocFile> files = new List<ICadDocFile>();
        private object shelvedData;

        public CadDocument()
        {
            product = new CadProduct(this);
            // Id 0 is never handed out by AllocateNewId, so it stays the workspace's own.
            workspace = new CadDocWorkspace(this, 0);
        }

        public event EventHandler<DocUpdateArgs> DocumentModified;

        public override ICadProduct GetProduct() => product;

        public ICadEntity Workspace => workspace;

        public ICadDocument OriginalCadDocument { get; internal set; }

        public IEventBroker EventBroker { get; set; }

        #region Ids

        public int HighestAllocatedId { get; private set; }

        public int AllocateNewId()
        {
            return ++HighestAllocatedId;
        }

        public void SetHighestAllocatedId(int id)
        {
            HighestAllocatedId = id;
        }

        #endregion Ids

        #region Notifications

        public void NotifyObservers()
        {
            DocumentModified?.Invoke(this, new DocUpdateArgs(new List<int>(), DocUpdateType.Unspecified));
        }

        public void DocModifyNotification(object sender, DocUpdateArgs args)
        {
            DocumentModified?.Invoke(sender, args);
        }

        public void SendBrokeredEvent(BrokeredEventType eventType, IEnumerable data)
        {
            EventBroker?.ReceiveEvent(eventType, data);
        }

        /// <summary>
        /// Tells the observers that the colour of the entities changed.
        /// </summary>
        public void SetColorForMultipleEntities(List<int> entityIds)
        {
            DocModifyNotification(this, new DocUpdateArgs(entityIds, DocUpdateType.ColorChanged));
        }

        #endregion Notifications

        #region Appending

        /// <summary>
        /// Brings the assembly of another document, and everything below it, into this product.
        /// Without a root assembly here it becomes the root; otherwise its instances and children
        /// join this root. Allocation then continues above both documents' ids.
        /// </summary>
        public void AppendAssemblyToProduct(ICadAssembly cadAssembly, int highestAllocatedId)
        {
            var root = product.RootAssembly;
            if (root == null || ReferenceEquals(root, cadAssembly))
            {
                Adopt(cadAssembly, new HashSet<ICadDagComponent>());
                product.RootAssembly = cadAssembly;
            }
            else
            {
                foreach (var instance in cadAssembly.Instances.ToList())
                {
                    AdoptInstance(instance, new HashSet<ICadDagComponent>());
                    root.AddInstance(instance);
                }
                foreach (var gdt in cadAssembly.GdtAnnotations.ToList())
                {
                    gdt.SetOwnerCadDocNoUpdate(this);
                    root.AddGdt(gdt);
                }
                foreach (var sup in cadAssembly.SupplementalGeometry.ToList())
                {
                    sup.SetOwnerCadDocNoUpdate(this);
                    root.AddGeometry(sup);
                }
                foreach (var view in cadAssembly.Views.ToList())
                {
                    view.SetOwnerCadDocNoUpdate(this);
                    root.AddView(view);
                }
            }
            SetHighestAllocatedId(Math.Max(HighestAllocatedId, highestAllocatedId));
        }

        public void AppendOccurrencesToProduct(ICadAssemblyOccurrence rootOccurrence)
        {
            AppendAssemblyToProduct(rootOccurrence.ReferencedAssembly, HighestAllocatedId);
        }

        private void Adopt(ICadDagComponent component, HashSet<ICadDagComponent> adopted)
        {
            if (component == null || !adopted.Add(component))
                return;

            component.SetOwnerCadDocNoUpdate(this);
            foreach (var child in component.GdtAnnotations.Cast<ICadEntity>().Concat(component.SupplementalGeometry).Concat(component.OverlayTextBoxes).Concat(component.Views))
                child.SetOwnerCadDocNoUpdate(this);

            if (component is ICadPart part)
            {
                foreach (var body in part.Bodies)
                    body.SetOwnerCadDocNoUpdate(this);
                product.AddPart(part);
            }
            else if (component is ICadAssembly assembly)
            {
                product.AddAssembly(assembly);
                foreach (var instance in assembly.Instances)
                    AdoptInstance(instance, adopted);
            }
        }

        private void AdoptInstance(ICadInstance instance, HashSet<ICadDagComponent> adopted)
        {
            product.AddInstance(instance);
            Adopt(instance.ReferencedEntity, adopted);
        }

        #endregion Appending

        #region Temporary data

        public void ShelveTemporaryData(object data)
        {
            shelvedData = data;
        }

        /// <summary>
        /// Returns the shelved object and empties the shelf.
        /// </summary>
        public object UnshelveTemporaryData()
        {
            var data = shelvedData;
            shelvedData = null;
            return data;
        }

        /// <summary>
        /// Occurrence attributes are set on the occurrences directly, so there is no buffer.
        /// </summary>
        public void FlushOccurrenceAttributeBuffer()
        {
        }

        #endregion Temporary data

        #region Import export reports

        public IEnumerable<ImportExportReport> ImportExportReports => importExportReports;

        public void AddImportExportReport(ImportExportReport report)
        {
            if (report != null && !importExportReports.Contains(report))
                importExportReports.Add(report);
        }

        public bool RemoveImportExportReport(ImportExportReport report) => importExportReports.Remove(report);

        public ImportExportReport GetImportExportReport(int actionId) => importExportReports.FirstOrDefault(r => r.ActionId == actionId);

        public ImportExportReport GetOrCreateImportExportReport(int actionId)
        {
            var report = GetImportExportReport(actionId);
            if (report == null)
            {
                report = new ImportExportReport { ActionId = actionId };
                importExportReports.Add(report);
            }
            return report;
        }

        #endregion Import export reports

        #region Documents and files

        public IEnumerable<ICadDocDocument> Documents => documents;

        /// <summary>
        /// Documents carry no deleted flag, so this is every document.
        /// </summary>
        public IEnumerable<ICadDocDocument> DocumentsNotDeleted => documents.ToList();

        public IEnumerable<ICadDocDocumentPage> DocumentPages => documents.SelectMany(d => d.Pages).ToList();

        public int DocumentCount => documents.Count;

        public void AddDocument(ICadDocDocument document)
        {
            if (!documents.Contains(document))
                documents.Add(document);
        }

        public ICadDocDocument GetDocument(int entityId) => documents.FirstOrDefault(d => d.Id == entityId);

        public ICadDocDocumentPage GetDocumentPage(int id) => DocumentPages.FirstOrDefault(p => p.Id == id);

        public int FileCount => files.Count;

        public IEnumerable<ICadDocFile> Files => files;

        public void AddFile(ICadDocFile file)
        {
            if (!files.Contains(file))
                files.Add(file);
        }

        #endregion Documents and files

        #region Content

        public bool HasAnyData => product.HasAnyData || documents.Count > 0 || files.Count > 0;

        public bool Has3DData => product.PartCount > 0 || product.GdtAnnotations.Any() || product.SupplementalGeometry.Any();

        public bool HasNon3DData => documents.Count > 0;

        public bool HasPdfData => documents.Any(d => !string.IsNullOrEmpty(d.PathToPdfFile));

        /// <summary>
        /// For every entity of the given kinds (the workspace included), the value of each of its
        /// attributes that is not deleted.
        /// </summary>
        public IDictionary<int, IList<AttributeData>> GetAttributeData(EntityType entityTypes)
        {
            var result = new Dictionary<int, IList<AttributeData>>();
            foreach (var entity in new[] { workspace }.Concat(product.AllEntities).Where(e => (e.TypeOfEntity & entityTypes) != 0))
            {
                var data = new List<AttributeData>();
                foreach (var attribute in entity.AttributesNotDeleted)
                {
                    object value = entity.GetAttributeValue(attribute.Id);
                    data.Add(new AttributeData(attribute.DisplayName, AttributeXmlHelpers.GetOptimizedTypeString(attribute.DataType),
                                               attribute.IsSystemAttribute, value, attribute.ConvertValueToText(entity, value)));
                }
                result[entity.Id] = data;
            }
            return result;
        }

        /// <summary>
        /// Makes the first candidate that is already the default, or else the first one not
        /// deleted, the default view; the other candidates stop being the default.
        /// </summary>
        public void AssignDefaultView(List<INamedView> viewsToChooseFrom)
        {
            var chosen = viewsToChooseFrom.FirstOrDefault(v => v.IsDefault && !v.IsDeleted) ?? viewsToChooseFrom.FirstOrDefault(v => !v.IsDeleted);
            if (chosen == null)
                return;
            foreach (var view in product.Views.Concat(viewsToChooseFrom))
                view.IsDefault = ReferenceEquals(view, chosen);
        }

        #endregion Content

        /// <summary>
        /// Empties the product, the reports, documents and files and the workspace attributes.
        /// </summary>
        public void Clear()
        {
            product.Clear();
            importExportReports.Clear();
            documents.Clear();
            files.Clear();
            workspace.ClearImportedAttributes();
            shelvedData = null;
            NotifyObservers();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var part in product.Parts)
                    part.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
