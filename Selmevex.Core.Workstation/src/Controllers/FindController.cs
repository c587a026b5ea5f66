using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Interfaces;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The Find panel: finds the entities of the project's document (and its workspace) whose
    /// name, or any attribute value when asked, holds the text searched for, ignoring case; only
    /// entities of the object type chosen, or of the types the filter offers, and none deleted.
    /// What is found is highlighted in the document structure and can be selected.
    /// </summary>
    public class FindController
    {
        private readonly ICadBaseController appController;
        private readonly IBasicSelection selection;
        private readonly ObjectTypeFilter filter;
        private readonly DocumentStructureViewModel documentStructure;

        public FindController(IFindView findView, ICadBaseController appController, IBasicSelection selection, FindViewModel viewModel,
            ObjectTypeFilter filter, DocumentStructureViewModel documentStructure)
        {
            this.appController = appController;
            this.selection = selection;
            this.filter = filter;
            this.documentStructure = documentStructure;
            ViewModel = viewModel;
            viewModel.FindCommand = new DumbCommand(Find);
            viewModel.SelectResultsCommand = new DumbCommandWithParameter(SelectResults);
            foreach (var objectType in filter.ObjectTypes)
                viewModel.ObjectTypes.Add(objectType);
            findView.ViewModel = viewModel;
            appController.BrokeredEvent += AppController_BrokeredEvent;
        }

        public FindViewModel ViewModel { get; }

        private void AppController_BrokeredEvent(object sender, BrokeredEventArgs e)
        {
            if (e.EventType == BrokeredEventType.NewDocument || e.EventType == BrokeredEventType.ProjectLoad || e.EventType == BrokeredEventType.ModelLoad)
                ViewModel.Results.Clear();
        }

        public void Find()
        {
            ViewModel.Results.Clear();
            string text = ViewModel.SearchText?.Trim();
            ICadDocument document = appController.CadDocument;
            ICadProduct product = document?.GetProduct();
            if (string.IsNullOrEmpty(text) || product == null)
                return;

            var types = new HashSet<DynamicObjectTypeId>((ViewModel.SelectedObjectType == null ? filter.ObjectTypes : new[] { ViewModel.SelectedObjectType }).Select(t => t.Id));
            var candidates = new[] { document.Workspace }.Concat(product.AllEntities).Where(e => e != null && types.Contains(e.ObjectType.Id) && !IsDeleted(e));
            foreach (ICadEntity entity in candidates.Distinct())
            {
                if (Holds(entity.Name, text) || (ViewModel.SearchAttributeValues && entity.ObjectType.Attributes.Any(a => entity.HasAttribute(a.Id) && Holds(entity.GetAttributeValueAsText(a.Id), text))))
                    ViewModel.Results.Add(new FindResultItem(entity));
            }

            documentStructure.Highlight(new HashSet<int>(ViewModel.Results.Select(r => r.EntityId)));
        }

        private static bool Holds(string value, string text) => value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        private static bool IsDeleted(ICadEntity entity) =>
            (entity as ICadOccurrence)?.IsDeleted ?? (entity as ICadInstance)?.IsDeleted ?? (entity as ICadDisplayableChild)?.IsDeleted ?? false;

        /// <summary>
        /// Selects the result given (a FindResultItem or a list of them), or all the results.
        /// </summary>
        private void SelectResults(object results)
        {
            IEnumerable<FindResultItem> chosen = results as IEnumerable<FindResultItem>
                                                 ?? (results is FindResultItem one ? new[] { one } : ViewModel.Results.ToArray());
            selection.MakeCurrentSelectionAndEliminateDuplicates(chosen.Select(r => RichSelection.MakeSelectedItemFromEntity(r.Entity)).ToList());
        }
    }
}
