using System.Collections.ObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A named view in the Views panel.
    /// </summary>
    public class ViewItem : PropertyChangedNotifier
    {
        private string viewName;
        private bool isDefault;
        private bool isDirty;
        private bool isContextItem;

        public ViewItem(ViewId viewId, string viewName, bool isDefault, bool isDirty, ViewsViewModel viewModel)
        {
            ViewId = viewId;
            this.viewName = viewName;
            this.isDefault = isDefault;
            this.isDirty = isDirty;
            ViewModel = viewModel;
        }

        public ViewId ViewId { get; }

        public ViewsViewModel ViewModel { get; }

        public string ViewName
        {
            get => viewName;
            set => Set(ref viewName, value);
        }

        public bool IsDefault
        {
            get => isDefault;
            set => Set(ref isDefault, value);
        }

        /// <summary>
        /// The 3D view has been changed since this view was shown.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            set => Set(ref isDirty, value);
        }

        /// <summary>
        /// The item the context menu was opened on.
        /// </summary>
        public bool IsContextItem
        {
            get => isContextItem;
            set => Set(ref isContextItem, value);
        }

        public ObservableCollection<ViewQueryItem> QueryList { get; } = new ObservableCollection<ViewQueryItem>();
    }
}
