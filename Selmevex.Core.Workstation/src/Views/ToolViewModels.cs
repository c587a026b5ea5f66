using System.Windows.Input;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using ICommand = System.Windows.Input.ICommand;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A reorganize tool (the inspector's reorganize and simplify tools, and the context menu's
    /// delete): the reorganize chosen, how a delete deletes, and the command that applies them to
    /// what is selected.
    /// </summary>
    public class ReorganizeToolViewModel : PropertyChangedNotifier
    {
        private bool canEdit = true;
        private bool legacyControlsVisible;
        private RestructureType restructureType;
        private EPartDeletionMode deleteAction = EPartDeletionMode.DELETE;
        private double sizeThreshold;

        /// <summary>
        /// Whether the user may change the settings and apply them.
        /// </summary>
        public bool CanEdit
        {
            get => canEdit;
            set => Set(ref canEdit, value);
        }

        /// <summary>
        /// Whether the older reorganize controls (restructure by drag and drop) are shown.
        /// </summary>
        public bool LegacyControlsVisible
        {
            get => legacyControlsVisible;
            set => Set(ref legacyControlsVisible, value);
        }

        public RestructureType RestructureType
        {
            get => restructureType;
            set => Set(ref restructureType, value);
        }

        public EPartDeletionMode DeleteAction
        {
            get => deleteAction;
            set => Set(ref deleteAction, value);
        }

        /// <summary>
        /// The size (bounding box diagonal, in metres) a size-based delete compares with.
        /// </summary>
        public double SizeThreshold
        {
            get => sizeThreshold;
            set => Set(ref sizeThreshold, value);
        }

        public ICommand ApplyCommand { get; set; }
    }

    /// <summary>
    /// The annotation tools: what a new annotation looks like, and the commands that start
    /// placing a text box or an arrow in the 3D view.
    /// </summary>
    public class AnnotationToolViewModel : PropertyChangedNotifier
    {
        private float textHeight = 0.005f;
        private bool canPlace;

        /// <summary>
        /// The height of a new annotation's text, in metres.
        /// </summary>
        public float TextHeight
        {
            get => textHeight;
            set => Set(ref textHeight, value);
        }

        /// <summary>
        /// Whether there is something to annotate: a document with parts.
        /// </summary>
        public bool CanPlace
        {
            get => canPlace;
            set => Set(ref canPlace, value);
        }

        public ICommand PlaceOverlayTextBoxCommand { get; set; }
        public ICommand PlaceArrowCommand { get; set; }
    }
}
