using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The document structure panel: the documents of the CAD document with their pages. Items
    /// found by a query or a search are highlighted in the query highlight colour.
    /// </summary>
    public class DocumentStructureViewModel : PropertyChangedNotifier
    {
        // A System.Windows.Media.Color, kept as an object so that the model loads where
        // PresentationCore is missing.
        private object highlightColor;

        public ObservableCollection<DocumentStructureItem> Documents { get; } = new ObservableCollection<DocumentStructureItem>();

        public System.Windows.Media.Color HighlightColor
        {
            get => highlightColor is System.Windows.Media.Color color ? color : default;
            set
            {
                highlightColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the items again from the document (the controller's hook); true to rebuild
        /// them even when the documents are the same.
        /// </summary>
        public Action<bool> Rebuild { get; set; }

        public void Update(bool force) => Rebuild?.Invoke(force);

        /// <summary>
        /// Selects the document or page given as the parameter (a DocumentStructureItem).
        /// </summary>
        public System.Windows.Input.ICommand SelectCommand { get; set; }

        /// <summary>
        /// Marks the items of these entities as highlighted, and only those.
        /// </summary>
        public void Highlight(ICollection<int> entityIds)
        {
            foreach (var document in Documents)
            {
                document.IsHighlighted = entityIds.Contains(document.EntityId);
                foreach (var page in document.Pages)
                    page.IsHighlighted = entityIds.Contains(page.EntityId);
            }
        }
    }

    /// <summary>
    /// A document or a page of it in the document structure panel.
    /// </summary>
    public class DocumentStructureItem : PropertyChangedNotifier
    {
        private bool isSelected;
        private bool isHighlighted;

        public DocumentStructureItem(int entityId, string name)
        {
            EntityId = entityId;
            Name = name;
        }

        public int EntityId { get; }
        public string Name { get; }
        public ObservableCollection<DocumentStructureItem> Pages { get; } = new ObservableCollection<DocumentStructureItem>();

        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }

        public bool IsHighlighted
        {
            get => isHighlighted;
            set => Set(ref isHighlighted, value);
        }
    }
}
