using System.Windows.Input;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// What the main window shows beside its panels: the document structure and table viewer
    /// panels' models, the render style buttons, and whether recipe actions may be edited.
    /// </summary>
    public class MainWindowViewModel : PropertyChangedNotifier
    {
        private bool canClearActions = true;
        private bool canEditAttributes = true;
        private bool renderStyleSolidButtonIsChecked;

        public DocumentStructureViewModel DocumentStructureViewModel { get; } = new DocumentStructureViewModel();

        public TableViewerModel TableViewerModel { get; } = new TableViewerModel();

        /// <summary>
        /// Whether the user may clear the actions of the recipe.
        /// </summary>
        public bool CanClearActions
        {
            get => canClearActions;
            set => Set(ref canClearActions, value);
        }

        /// <summary>
        /// Whether the user may add and change the recipe's attributes (data connectors).
        /// </summary>
        public bool CanEditAttributes
        {
            get => canEditAttributes;
            set => Set(ref canEditAttributes, value);
        }

        /// <summary>
        /// The 3D view draws shaded solids; the 3D view's controller gives the command.
        /// </summary>
        public ICommand RenderModeSolidCommand { get; set; }

        public bool RenderStyleSolidButtonIsChecked
        {
            get => renderStyleSolidButtonIsChecked;
            set => Set(ref renderStyleSolidButtonIsChecked, value);
        }
    }
}
