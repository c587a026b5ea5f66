using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The recipe's queries, as the Queries and View Queries panels and the query inspector show
    /// them: the recipe queries and the view queries, the one chosen, and the commands on them.
    /// </summary>
    public class QueryViewModel : PropertyChangedNotifier
    {
        private bool canEdit = true;
        private QueryItem selectedQuery;

        public ObservableCollection<QueryItem> Queries { get; } = new ObservableCollection<QueryItem>();

        public ObservableCollection<QueryItem> ViewQueries { get; } = new ObservableCollection<QueryItem>();

        public QueryItem SelectedQuery
        {
            get => selectedQuery;
            set => Set(ref selectedQuery, value);
        }

        /// <summary>
        /// Whether the user may add, change and delete queries.
        /// </summary>
        public bool CanEdit
        {
            get => canEdit;
            set => Set(ref canEdit, value);
        }

        /// <summary>
        /// Adds a query of the category given as the parameter (a QueryCategory; Recipe when none).
        /// </summary>
        public ICommand AddQueryCommand { get; set; }

        /// <summary>
        /// Deletes the query given as the parameter, or the one chosen.
        /// </summary>
        public ICommand DeleteQueryCommand { get; set; }

        /// <summary>
        /// Takes off the query given as the parameter, or the one chosen, the actions it carries.
        /// </summary>
        public ICommand ClearActionsCommand { get; set; }

        /// <summary>
        /// The object types the query editor offers.
        /// </summary>
        public ObservableCollection<IDynamicObjectType> ObjectTypes { get; } = new ObservableCollection<IDynamicObjectType>();

        /// <summary>
        /// Selects what the query given as the parameter, or the one chosen, finds.
        /// </summary>
        public ICommand SelectResultsCommand { get; set; }

        /// <summary>
        /// The query editor's hook: gives the query its new name and expression.
        /// </summary>
        public Action<QueryItem, string, QueryExpression> UpdateQuery { get; set; }

        /// <summary>
        /// The panel's hook for a drag: the first query takes the place of the second.
        /// </summary>
        public Action<QueryItem, QueryItem> Reorder { get; set; }
    }

    /// <summary>
    /// A query of the recipe, with what it finds in the document and the kinds of action it
    /// carries (as indexes into the panel's image list).
    /// </summary>
    public class QueryItem : PropertyChangedNotifier
    {
        public QueryItem(int id, string name, QueryCategory category, QueryExpression expression, int resultCount, IList<int> actionImageIndexes)
        {
            Id = id;
            Name = name;
            Category = category;
            Expression = expression;
            ResultCount = resultCount;
            ActionImageIndexes = actionImageIndexes;
        }

        /// <summary>
        /// The query's action id in the recipe.
        /// </summary>
        public int Id { get; }
        public string Name { get; }
        public QueryCategory Category { get; }
        public QueryExpression Expression { get; }
        public int ResultCount { get; }
        public IList<int> ActionImageIndexes { get; }
        public string ExpressionText => Expression?.ToString() ?? "";
    }
}
