/*
 * Keeps one shared QueryViewModel, used by up to three query panels, in step with the recipe's
 * queries. The view model's commands and delegates call the private edit methods; each edit
 * changes the recipe and then calls QueriesChanged, which refreshes the queries and either raises
 * QueriesChanged through the recipe's event broker or rebuilds the lists directly. Update rebuilds
 * both lists from the recipe: it counts each query's results with ProductSearcher and turns its
 * action types into indexes of the image list. Selection changes and brokered project, model and
 * query events also keep the lists and the chosen query current.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Interfaces;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The recipe's queries, in the query inspector and the Queries and View Queries panels: adds,
    /// changes, reorders and deletes them in the recipe (the document is given the queries again,
    /// and the other panels are told), selects what a query finds, and takes off a query the
    /// actions it carries when the main window allows it. Each query shows how much it finds and
    /// the kinds of its actions, by the images of the tree's column image list.
    /// </summary>
    public class QueryController
    {
        /// <summary>
        /// Several command types share one image. Types not listed here get no image, so a query
        /// whose actions are all of unlisted types shows none.
        /// </summary>
        private static readonly Dictionary<ECadCommandType, string> ActionImageKeys = new Dictionary<ECadCommandType, string>
        {
            { ECadCommandType.RestructureProduct, "reorganize.png" },
            { ECadCommandType.Delete, "reorganize.png" },
            { ECadCommandType.AddAttributes, "change-attributes.png" },
            { ECadCommandType.ChangeAttributes, "change-attributes.png" },
            { ECadCommandType.Tessellate, "tessellate.png" },
            { ECadCommandType.AddAnnotations, "annotate.bmp" },
            { ECadCommandType.QueryRecipe, "inspectionplanning.png" },
            { ECadCommandType.InspectionPlanning, "inspectionplanning.png" }
        };

        private readonly ICadBaseController appController;
        private readonly ImageList actionImages;
        private readonly IBasicSelection selection;
        private readonly DocumentStructureViewModel documentStructure;
        private readonly MainWindowViewModel mainWindowViewModel;

        /// <summary>
        /// Each command uses its parameter when it is a QueryItem; otherwise it falls back to the
        /// query chosen in the view model.
        /// </summary>
        public QueryController(IQueryView inspectorQueryView, IQueryView queriesView, IQueryView viewQueriesView, ICadBaseController appController,
            ImageList actionImages, IBasicSelection selection, ObjectTypeFilter filter, DocumentStructureViewModel documentStructure,
            MainWindowViewModel mainWindowViewModel)
        {
            this.appController = appController;
            this.actionImages = actionImages;
            this.selection = selection;
            this.documentStructure = documentStructure;
            this.mainWindowViewModel = mainWindowViewModel;
            // A parameter that is not a QueryCategory, such as null, adds a Recipe query.
            ViewModel.AddQueryCommand = new DumbCommandWithParameter(category => AddQuery(category as QueryCategory? ?? QueryCategory.Recipe));
            ViewModel.DeleteQueryCommand = new DumbCommandWithParameter(item => DeleteQuery(item as QueryItem ?? ViewModel.SelectedQuery));
            ViewModel.SelectResultsCommand = new DumbCommandWithParameter(item => SelectResults(item as QueryItem ?? ViewModel.SelectedQuery));
            ViewModel.ClearActionsCommand = new DumbCommandWithParameter(item => ClearActions(item as QueryItem ?? ViewModel.SelectedQuery));
            ViewModel.UpdateQuery = UpdateQuery;
            ViewModel.Reorder = Reorder;
            foreach (var objectType in filter.ObjectTypes)
                ViewModel.ObjectTypes.Add(objectType);
            // All the views given get the same view model, so a change made in one panel shows in
            // the others; a null view is skipped.
            foreach (var view in new[] { inspectorQueryView, queriesView, viewQueriesView }.Where(v => v != null))
                view.ViewModel = ViewModel;
            appController.BrokeredEvent += AppController_BrokeredEvent;
            selection.SelectionChanged += (sender, e) =>
            {
                // When the selected query's id is not in either list, the query chosen before
                // stays chosen.
                if (selection.IsAnyQuerySelected)
                    ViewModel.SelectedQuery = Items.FirstOrDefault(q => q.Id == selection.SelectedQueryId) ?? ViewModel.SelectedQuery;
            };
            // Fills the lists once at the start; after this, brokered events and edits keep them
            // current.
            Update();
        }

        public QueryViewModel ViewModel { get; } = new QueryViewModel();

        /// <summary>
        /// Regular queries first, then view queries; every lookup by id searches both lists.
        /// </summary>
        private IEnumerable<QueryItem> Items => ViewModel.Queries.Concat(ViewModel.ViewQueries);

        private ICadScriptDocument Recipe => appController.CadScriptDocument;

        private void AppController_BrokeredEvent(object sender, BrokeredEventArgs e)
        {
            switch (e.EventType)
            {
                // These events can change the recipe's queries, their results or their actions, so
                // each one rebuilds the lists; any other event type is ignored.
                case BrokeredEventType.NewDocument:
                case BrokeredEventType.ProjectLoad:
                case BrokeredEventType.ModelLoad:
                case BrokeredEventType.QueriesChanged:
                case BrokeredEventType.QueryChanged:
                case BrokeredEventType.ActiveQueryActionTypeChanged:
                case BrokeredEventType.QueryWithActionsWasRemoved:
                    Update();
                    break;
            }
        }

        /// <summary>
        /// The lists are made again from the recipe; the query chosen stays chosen.
        /// </summary>
        public void Update()
        {
            // The choice is kept by id because the items are rebuilt as new objects; -1 stands for
            // no choice.
            int chosen = ViewModel.SelectedQuery?.Id ?? -1;
            ViewModel.Queries.Clear();
            ViewModel.ViewQueries.Clear();
            ICadDocument document = appController.CadDocument;
            foreach (IQueryCmdArgs query in Recipe?.Queries ?? Enumerable.Empty<IQueryCmdArgs>())
            {
                // The search runs again for every query on every Update; without a loaded product
                // each count is 0.
                int found = document?.GetProduct() == null ? 0 : new ProductSearcher(document, false, true).Search(query.Query, null).Count;
                // IndexOfKey gives -1 when the image list lacks the key, and those are dropped.
                // Example: actions AddAttributes, ChangeAttributes and Tessellate give two
                // distinct indexes, for change-attributes.png and tessellate.png.
                var images = query.Actions.Select(a => ActionImageKeys.TryGetValue(a.CadCommandType, out var key) ? actionImages.Images.IndexOfKey(key) : -1)
                    .Where(index => index >= 0).Distinct().ToList();
                var item = new QueryItem(query.ActionId, query.Name, query.Category, query.Query, found, images);
                (query.Category == QueryCategory.View ? ViewModel.ViewQueries : ViewModel.Queries).Add(item);
            }

            // Null when the query chosen before is gone, for example after it was deleted.
            ViewModel.SelectedQuery = Items.FirstOrDefault(q => q.Id == chosen);
        }

        private void AddQuery(QueryCategory category)
        {
            if (!ViewModel.CanEdit || Recipe == null)
                return;
            // The recipe generates the name; the category decides which list the new query appears
            // in after the rebuild.
            var query = new QueryCmdArgs(CadCommandNames.QueryCmd) { Name = Recipe.GenerateNextQueryName(), Category = category, Query = new QueryExpression() };
            Recipe.AddCommandArg(query);
            QueriesChanged();
            // Looked up after QueriesChanged has rebuilt the lists, so the new query becomes the
            // one chosen.
            ViewModel.SelectedQuery = Items.FirstOrDefault(q => q.Id == query.ActionId);
        }

        private void UpdateQuery(QueryItem item, string name, QueryExpression expression)
        {
            if (!ViewModel.CanEdit || item == null)
                return;
            Recipe.UpdateQuery(item.Id, name, expression, appController.CadProduct, new ProgressTracker());
            QueriesChanged();
        }

        private void DeleteQuery(QueryItem item)
        {
            if (!ViewModel.CanEdit || item == null)
                return;
            Recipe.RemoveQuery(item.Id, appController.CadProduct, new ProgressTracker());
            QueriesChanged();
        }

        private void Reorder(QueryItem source, QueryItem target)
        {
            if (!ViewModel.CanEdit || source == null || target == null)
                return;
            Recipe.ReorderQueries(source.Id, target.Id, appController.CadProduct, new ProgressTracker());
            QueriesChanged();
        }

        private void ClearActions(QueryItem item)
        {
            // A null item compares its null id with each ActionId and matches none, so nothing
            // happens.
            IQueryCmdArgs query = Recipe?.Queries.FirstOrDefault(q => q.ActionId == item?.Id);
            if (query == null || !mainWindowViewModel.CanClearActions)
                return;
            // Each distinct action type is reverted once. Example: actions Tessellate, Tessellate
            // and Delete give two calls. The types are collected into a list before the first
            // call.
            foreach (ECadCommandType actionType in query.Actions.Select(a => a.CadCommandType).Distinct().ToList())
                Recipe.RevertContainedQueryActions(query.ActionId, appController.CadProduct, actionType, new ProgressTracker());
            QueriesChanged();
        }

        /// <summary>
        /// The document is given the recipe's queries, and the panels are told.
        /// </summary>
        private void QueriesChanged()
        {
            Recipe.RefreshQueries(appController.CadProduct, new ProgressTracker());
            // With a broker, the QueriesChanged event is one that AppController_BrokeredEvent
            // handles with Update; without a broker, Update is called here so the panels still
            // change.
            if (Recipe.EventBroker != null)
                Recipe.EventBroker.ReceiveEvent(BrokeredEventType.QueriesChanged, null);
            else
                Update();
        }

        private void SelectResults(QueryItem item)
        {
            IQueryCmdArgs query = Recipe?.Queries.FirstOrDefault(q => q.ActionId == item?.Id);
            ICadDocument document = appController.CadDocument;
            if (query == null || document?.GetProduct() == null)
                return;
            // Searched again here instead of reusing the count from Update, because the selection
            // needs the entities themselves.
            List<ICadEntity> found = new ProductSearcher(document, false, true).Search(query.Query, null);
            // Duplicates are removed when the selection is replaced, so an entity found more than
            // once is selected once.
            selection.MakeCurrentSelectionAndEliminateDuplicates(found.Select(RichSelection.MakeSelectedItemFromEntity).ToList());
            // The document structure panel highlights the same entities by id.
            documentStructure.Highlight(new HashSet<int>(found.Select(e => e.Id)));
        }
    }
}
