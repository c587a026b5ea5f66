using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The Workspace panel: the data connectors the recipe deploys on the workspace and its
    /// components, and the workspace's attributes.
    /// </summary>
    public class WorkspaceViewModel : PropertyChangedNotifier
    {
        private bool canEditSettings = true;
        private bool canRemoveItems = true;
        private WorkspaceItem selectedItem;

        public ObservableCollection<WorkspaceItem> Items { get; } = new ObservableCollection<WorkspaceItem>();

        /// <summary>
        /// The workspace's attributes: name and value as text.
        /// </summary>
        public ObservableCollection<WorkspaceAttribute> Attributes { get; } = new ObservableCollection<WorkspaceAttribute>();

        public WorkspaceItem SelectedItem
        {
            get => selectedItem;
            set => Set(ref selectedItem, value);
        }

        /// <summary>
        /// Whether the user may change the settings of the items.
        /// </summary>
        public bool CanEditSettings
        {
            get => canEditSettings;
            set => Set(ref canEditSettings, value);
        }

        /// <summary>
        /// Whether the user may remove items from the recipe.
        /// </summary>
        public bool CanRemoveItems
        {
            get => canRemoveItems;
            set => Set(ref canRemoveItems, value);
        }

        /// <summary>
        /// Removes the chosen data connector from the recipe.
        /// </summary>
        public ICommand RemoveItemCommand { get; set; }

        /// <summary>
        /// Opens the attribute editor to add a data connector.
        /// </summary>
        public ICommand AddAttributesCommand { get; set; }
    }

    /// <summary>
    /// A data connector action of the recipe, with the number of attributes it adds.
    /// </summary>
    public class WorkspaceItem
    {
        public WorkspaceItem(int actionId, string connectorName, int attributeCount)
        {
            ActionId = actionId;
            ConnectorName = connectorName;
            AttributeCount = attributeCount;
        }

        public int ActionId { get; }
        public string ConnectorName { get; }
        public int AttributeCount { get; }
    }

    public class WorkspaceAttribute
    {
        public WorkspaceAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
