using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// What the process planning tab shows and runs: the steps of the process plan (as a tree and
    /// as text while the table is edited), where the plan comes from, the view filters, the
    /// animation sequences of the selected step, and the hooks through which the tab tells of
    /// presses and clicks.
    /// </summary>
    public class ProcessPlanningViewModel : PropertyChangedNotifier
    {
        private ProcessStep selectedProcessStep;
        private string selectedViewFilter;
        private int expandedLevel;
        private string processPlanDataSource;
        private int processPlanItemsCount;
        private bool isEditMode;
        private string tableText = "";
        private bool isReadOnly = true;
        private bool isDescriptionReadOnly = true;
        private bool isOrphanedStepAssignmentsEnabled;
        private bool canAssignAdditive;
        private bool canAssignSubtractive;
        private bool canAssignCurrentPartVisibility;
        private bool canAddAnimations;
        private bool isPlaying;
        private string visibilityLabelText;
        private AnimationSequenceFrameInfo selectedAnimationFrameInfo = new AnimationSequenceFrameInfo(null, null);
        private Color selectedOccurrenceColor;

        /// <summary>
        /// The top steps of the plan; the others are their children.
        /// </summary>
        public BindingList<ProcessStep> ProcessPlan { get; } = new BindingList<ProcessStep>();

        public ProcessStep SelectedProcessStep { get => selectedProcessStep; set => Set(ref selectedProcessStep, value); }

        /// <summary>
        /// The number of rows, the unbound animations row included.
        /// </summary>
        public int ProcessPlanItemsCount { get => processPlanItemsCount; set => Set(ref processPlanItemsCount, value); }

        /// <summary>
        /// Steps down to this depth (from 0) are expanded.
        /// </summary>
        public int ExpandedLevel { get => expandedLevel; set => Set(ref expandedLevel, value); }

        public ObservableCollection<string> ProcessPlanDataSources { get; } = new ObservableCollection<string>();
        public string ProcessPlanDataSource { get => processPlanDataSource; set => Set(ref processPlanDataSource, value); }

        public ObservableCollection<string> ViewFilters { get; } = new ObservableCollection<string>();
        public string SelectedViewFilter { get => selectedViewFilter; set => Set(ref selectedViewFilter, value); }
        public string VisibilityLabelText { get => visibilityLabelText; set => Set(ref visibilityLabelText, value); }

        /// <summary>
        /// The table is edited as text (TableText), one step a line.
        /// </summary>
        public bool IsEditMode { get => isEditMode; set => Set(ref isEditMode, value); }
        public string TableText { get => tableText; set => Set(ref tableText, value); }

        /// <summary>
        /// The plan comes from a table of the workspace, which the tab does not edit.
        /// </summary>
        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                Set(ref isReadOnly, value);
                OnPropertyChanged(nameof(IsUserDefinedDataSource));
            }
        }

        /// <summary>
        /// The plan is the table made in the tab.
        /// </summary>
        public bool IsUserDefinedDataSource => !IsReadOnly;

        public bool IsDescriptionReadOnly { get => isDescriptionReadOnly; set => Set(ref isDescriptionReadOnly, value); }

        /// <summary>
        /// Names of steps that have assignments but are not in the table.
        /// </summary>
        public ObservableCollection<LinkingText> OrphanedStepAssignments { get; } = new ObservableCollection<LinkingText>();
        public bool IsOrphanedStepAssignmentsEnabled { get => isOrphanedStepAssignmentsEnabled; set => Set(ref isOrphanedStepAssignmentsEnabled, value); }

        public bool CanAssignAdditive { get => canAssignAdditive; set => Set(ref canAssignAdditive, value); }
        public bool CanAssignSubtractive { get => canAssignSubtractive; set => Set(ref canAssignSubtractive, value); }
        public bool CanAssignCurrentPartVisibility { get => canAssignCurrentPartVisibility; set => Set(ref canAssignCurrentPartVisibility, value); }

        /// <summary>
        /// The colour the selected part occurrences are shown in.
        /// </summary>
        public Color SelectedOccurrenceColor { get => selectedOccurrenceColor; set => Set(ref selectedOccurrenceColor, value); }

        /// <summary>
        /// The animation sequences of the selected step.
        /// </summary>
        public ObservableCollection<IAnimationSequence> AnimationSequences { get; } = new ObservableCollection<IAnimationSequence>();
        public AnimationSequenceFrameInfo SelectedAnimationFrameInfo { get => selectedAnimationFrameInfo; set => Set(ref selectedAnimationFrameInfo, value); }
        public bool CanAddAnimations { get => canAddAnimations; set => Set(ref canAddAnimations, value); }
        public bool IsPlaying { get => isPlaying; set => Set(ref isPlaying, value); }

        /// <summary>
        /// The script whose commands the tab's buttons run.
        /// </summary>
        public IScriptDocument CommandContainer { get; set; }

        public Action AssignToSelectedStepAdditive { get; set; }
        public Action AssignToSelectedStepSubtractive { get; set; }
        public Action AssignCurrentPartVisibilityToSelectedStep { get; set; }
        public Action ToggleEditing { get; set; }

        /// <summary>
        /// Whether the Down key may move the selection to the next row shown.
        /// </summary>
        public Func<bool> IsOkToMoveSelectionWithDownArrow { get; set; }

        public Action<IAnimationSequence> NullItemPressed { get; set; }
        public Action<IAnimationSequence, IAnimationFrame> RemoveFrame { get; set; }
        public Action<IAnimationSequence> PlayButtonPressed { get; set; }
        public Action StopButtonPressed { get; set; }
        public Action<IAnimationSequence> RemoveSequencePressed { get; set; }
        public Action<IAnimationSequence> WorkInstructionBrowsePressed { get; set; }
        public Action AddSequencePressed { get; set; }
        public Action<AnimationSequenceFrameInfo> AnimationFrameClicked { get; set; }
        public Action<AnimationSequenceFrameInfo> AnimationFrameDoubleClicked { get; set; }
        public Action<AnimationSequenceFrameInfo> AnimationFrameUpdatePressed { get; set; }

        /// <summary>
        /// The frame a context menu was opened on.
        /// </summary>
        public Action<AnimationSequenceFrameInfo> AnimationContextItemSet { get; set; }

        public ICommand ExpandMoreCommand { get; set; }
        public ICommand ExpandLessCommand { get; set; }
        public ICommand SelectOrphanedAssignmentCommand { get; set; }
        public ICommand SelectOccurrencesAddedCommand { get; set; }
        public ICommand SelectOccurrencesRemovedCommand { get; set; }
        public ICommand SelectOccurrencesNotInBuildoutCommand { get; set; }
        public ICommand RenameStepCommand { get; set; }
        public ICommand RefreshFilterCommand { get; set; }
        public ICommand FixAssignmentsCommand { get; set; }
        public ICommand HighlightStepsWhereOccurrencesAreAddedOrRemovedCommand { get; set; }
        public ICommand InsertDuplicateAnimationFrameCommand { get; set; }
        public ICommand GotoCameraCommand { get; set; }
        public ICommand SelectMoversCommand { get; set; }
        public ICommand SelectShowersCommand { get; set; }
        public ICommand SelectHidersCommand { get; set; }
        public ICommand ResetViewCommand { get; set; }
        public ICommand MakeVisibleInSequenceCommand { get; set; }
        public ICommand MakeHiddenInSequenceCommand { get; set; }
        public ICommand MoveAnimationDownCommand { get; set; }
        public ICommand MoveAnimationUpCommand { get; set; }
        public ICommand SetPlacementToEndCommand { get; set; }
    }
}
