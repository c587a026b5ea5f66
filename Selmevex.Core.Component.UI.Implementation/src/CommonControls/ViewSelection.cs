using System.ComponentModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// Which view the 3D view shows: a view of the Views panel, a view picked in the tree or the
    /// view of an animation frame, which of them was chosen last, and whether the 3D view has
    /// been changed since. Shared through the script variable "ViewSelection".
    /// </summary>
    public class ViewSelection : INotifyPropertyChanged
    {
        public enum SelectionType
        {
            None,
            View,
            Tree,
            AnimationFrame,
            Viewport
        }

        private ViewId viewId = ViewId.InvalidId;
        private bool isViewDirty;
        private bool isAnimationFrameDirty;
        private SelectionType latestSelectionType;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The view chosen in the Views panel (or in the tree). A newly chosen view is shown as it
        /// was saved, so it starts clean.
        /// </summary>
        public ViewId ViewId
        {
            get => viewId;
            set
            {
                viewId = value;
                LatestSelectionType = SelectionType.View;
                IsViewDirty = false;
                OnPropertyChanged(nameof(ViewId));
            }
        }

        /// <summary>
        /// The occurrence that holds the view picked in the tree; -1 when the view was not picked
        /// there.
        /// </summary>
        public int TreeViewParentOccurrenceId { get; private set; } = -1;

        public void SetTreeViewId(ViewId treeViewId, int parentOccurrenceId)
        {
            TreeViewParentOccurrenceId = parentOccurrenceId;
            ViewId = treeViewId;
            LatestSelectionType = SelectionType.Tree;
        }

        public bool IsViewDirty
        {
            get => isViewDirty;
            set
            {
                if (isViewDirty == value)
                    return;
                isViewDirty = value;
                OnPropertyChanged(nameof(IsViewDirty));
            }
        }

        public AnimationSequenceId AnimationSequenceId { get; private set; } = AnimationSequenceId.InvalidId;

        public ViewId AnimationFrameContainedViewId { get; private set; } = ViewId.InvalidId;

        public void SetSelectedAnimationFrame(AnimationSequenceId sequenceId, ViewId frameContainedViewId)
        {
            AnimationSequenceId = sequenceId;
            AnimationFrameContainedViewId = frameContainedViewId;
            LatestSelectionType = SelectionType.AnimationFrame;
            OnPropertyChanged(nameof(AnimationFrameContainedViewId));
        }

        public bool IsAnimationFrameDirty
        {
            get => isAnimationFrameDirty;
            set
            {
                if (isAnimationFrameDirty == value)
                    return;
                isAnimationFrameDirty = value;
                OnPropertyChanged(nameof(IsAnimationFrameDirty));
            }
        }

        /// <summary>
        /// What chose the view shown last; Viewport when the 3D view itself was worked in since.
        /// </summary>
        public SelectionType LatestSelectionType
        {
            get => latestSelectionType;
            set
            {
                if (latestSelectionType == value)
                    return;
                latestSelectionType = value;
                OnPropertyChanged(nameof(LatestSelectionType));
            }
        }
    }
}
