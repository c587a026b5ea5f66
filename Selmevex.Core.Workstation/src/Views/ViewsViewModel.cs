using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// What the Views panel shows and runs: the named views, the view queries they can use, the
    /// commands on them, and the hooks through which the panel tells of clicks, drops and edits.
    /// </summary>
    public class ViewsViewModel : PropertyChangedNotifier
    {
        private ViewItem selectedItem;
        private ViewItem renamingItem;
        private bool isNumericCameraEditorOpen;
        private ICameraSettings numericCameraSettings;

        public ViewsViewModel()
        {
            InvokeRenameViewCommand = new DumbCommandWithParameter(item => RenamingItem = (ViewItem)item);
        }

        public ObservableCollection<ViewItem> ViewItems { get; } = new ObservableCollection<ViewItem>();

        public ObservableCollection<AvailableViewQueryItem> AvailableViewQueries { get; } = new ObservableCollection<AvailableViewQueryItem>();

        public ViewItem SelectedItem
        {
            get => selectedItem;
            set => Set(ref selectedItem, value);
        }

        /// <summary>
        /// The item whose name the panel is letting the user edit.
        /// </summary>
        public ViewItem RenamingItem
        {
            get => renamingItem;
            set => Set(ref renamingItem, value);
        }

        /// <summary>
        /// True while the list is rebuilt from the document, when selection changes are not the
        /// user's.
        /// </summary>
        public bool Updating { get; set; }

        /// <summary>
        /// True while a command started from the panel runs.
        /// </summary>
        public bool CommandExecuting { get; set; }

        public ICoreRenderer RenderView { get; set; }

        /// <summary>
        /// The camera the numeric camera editor shows; the editor applies it through
        /// Edit3DViewCommand.
        /// </summary>
        public ICameraSettings NumericCameraSettings
        {
            get => numericCameraSettings;
            set => Set(ref numericCameraSettings, value);
        }

        public bool IsNumericCameraEditorOpen
        {
            get => isNumericCameraEditorOpen;
            set => Set(ref isNumericCameraEditorOpen, value);
        }

        #region Hooks the panel calls

        public Action<ViewItem> ClickedSelected { get; set; }
        public Action<ViewItem, ViewItem> Reorder { get; set; }
        public Action Update { get; set; }
        public Action CleanupContextItemsAction { get; set; }

        #endregion

        #region Commands

        public ICommand AddCommand { get; set; }
        public ICommand CaptureCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand SetAsDefaultCommand { get; set; }
        public ICommand RenameCommand { get; set; }
        public ICommand InvokeRenameViewCommand { get; }
        public ICommand GoToCameraPositionCommand { get; set; }
        public ICommand SelectPlacedOccurrencesCommand { get; set; }
        public ICommand SelectHiddenOccurrencesCommand { get; set; }
        public ICommand ResetViewCommand { get; set; }
        public ICommand ShowNumericCameraEditorCommand { get; set; }
        public ICommand Edit3DViewCommand { get; set; }
        public ICommand AddQueryToViewCommand { get; set; }
        public ICommand RemoveQueryFromViewCommand { get; set; }

        #endregion

        /// <summary>
        /// The views of another document replace these: the list starts empty.
        /// </summary>
        public void OnDocumentReplaced(object sender, EventArgs e)
        {
            SelectedItem = null;
            RenamingItem = null;
            ViewItems.Clear();
        }
    }
}
