using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The Find panel: the text searched for, in the names (and, if asked, the attribute values)
    /// of the entities of one object type or of all the types offered, and what was found.
    /// </summary>
    public class FindViewModel : PropertyChangedNotifier
    {
        private string searchText = "";
        private bool searchAttributeValues;
        private IDynamicObjectType selectedObjectType;

        public string SearchText
        {
            get => searchText;
            set => Set(ref searchText, value);
        }

        public bool SearchAttributeValues
        {
            get => searchAttributeValues;
            set => Set(ref searchAttributeValues, value);
        }

        /// <summary>
        /// The object types that can be searched.
        /// </summary>
        public ObservableCollection<IDynamicObjectType> ObjectTypes { get; } = new ObservableCollection<IDynamicObjectType>();

        /// <summary>
        /// The type searched; null for all of ObjectTypes.
        /// </summary>
        public IDynamicObjectType SelectedObjectType
        {
            get => selectedObjectType;
            set => Set(ref selectedObjectType, value);
        }

        public ObservableCollection<FindResultItem> Results { get; } = new ObservableCollection<FindResultItem>();

        public ICommand FindCommand { get; set; }

        /// <summary>
        /// Selects the results given as the parameter (a FindResultItem or a list of them), or all
        /// of them.
        /// </summary>
        public ICommand SelectResultsCommand { get; set; }
    }

    /// <summary>
    /// An entity found.
    /// </summary>
    public class FindResultItem
    {
        public FindResultItem(ICadEntity entity)
        {
            Entity = entity;
        }

        public ICadEntity Entity { get; }
        public int EntityId => Entity.Id;
        public string Name => Entity.Name;
        public string TypeName => Entity.ObjectType.DisplayName;
    }
}
