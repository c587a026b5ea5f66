using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The document structure panel: the documents of the project's CAD document with their
    /// pages, made again when the project or its documents change. Choosing a document or page
    /// selects it and opens the document viewer; the items of what is selected are marked.
    /// </summary>
    public class DocumentStructureController
    {
        private const string DocumentViewerWindowName = "DocumentViewer";

        private readonly DocumentStructureViewModel viewModel;
        private readonly ICadBaseController appController;
        private readonly IBasicSelection selection;
        private readonly ICoreWindowManager windowManager;

        public DocumentStructureController(DocumentStructureViewModel viewModel, ICadBaseController appController, IBasicSelection selection, ICoreWindowManager windowManager)
        {
            this.viewModel = viewModel;
            this.appController = appController;
            this.selection = selection;
            this.windowManager = windowManager;
            viewModel.Rebuild = Rebuild;
            viewModel.SelectCommand = new DumbCommandWithParameter(item => Select(item as DocumentStructureItem));
            selection.SelectionChanged += (sender, e) => MarkSelection();
            appController.BrokeredEvent += AppController_BrokeredEvent;
            Rebuild(true);
        }

        private void AppController_BrokeredEvent(object sender, BrokeredEventArgs e)
        {
            switch (e.EventType)
            {
                case BrokeredEventType.NewDocument:
                case BrokeredEventType.ProjectLoad:
                case BrokeredEventType.ModelLoad:
                case BrokeredEventType.DocumentAdded:
                case BrokeredEventType.DocumentRemoved:
                    Rebuild(true);
                    break;
            }
        }

        private void Rebuild(bool force)
        {
            List<ICadDocDocument> documents = appController.CadDocument?.DocumentsNotDeleted.ToList() ?? new List<ICadDocDocument>();
            if (!force && documents.Select(d => d.Id).SequenceEqual(viewModel.Documents.Select(d => d.EntityId)))
                return;
            viewModel.Documents.Clear();
            foreach (ICadDocDocument document in documents)
            {
                var item = new DocumentStructureItem(document.Id, document.Name);
                foreach (ICadDocDocumentPage page in document.Pages)
                    item.Pages.Add(new DocumentStructureItem(page.Id, page.Name));
                viewModel.Documents.Add(item);
            }

            MarkSelection();
        }

        private void Select(DocumentStructureItem item)
        {
            ICadEntity entity = item == null ? null : appController.CadDocument?.DocumentsNotDeleted.SelectMany(d => new ICadEntity[] { d }.Concat(d.Pages)).FirstOrDefault(e => e.Id == item.EntityId);
            if (entity == null)
                return;
            selection.MakeCurrentSelection(RichSelection.MakeSelectedItemFromEntity(entity));
            if (windowManager.IsWindowHidden(DocumentViewerWindowName))
                windowManager.ShowWindow(DocumentViewerWindowName);
        }

        private void MarkSelection()
        {
            foreach (var document in viewModel.Documents)
            {
                document.IsSelected = selection.ContainsItemWithEntityId(document.EntityId);
                foreach (var page in document.Pages)
                    page.IsSelected = selection.ContainsItemWithEntityId(page.EntityId);
            }
        }
    }
}
