using System.Collections.ObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A row of the process planning tab: one step of the process plan table, with the steps
    /// nested under it. Its name (Process), description and UseThisCamera are edited in the
    /// list; the tab writes them back to the table.
    /// </summary>
    public class ProcessStep : PropertyChangedNotifier
    {
        private LinkingText process;
        private LinkingText description;
        private bool useThisCamera;
        private int actualLevel;
        private bool hasAnimation;
        private bool hasAnimationProblem;
        private bool hasBadAssignment;
        private bool isBadName;
        private bool isExpanded;
        private bool isHighlighted;

        /// <param name="viewModel">The tab's view model.</param>
        /// <param name="process">The step's name, from the table's first column.</param>
        /// <param name="userSpecifiedLevel">The level the table gives.</param>
        /// <param name="index">The place of the step in the tab's flat list of steps.</param>
        /// <param name="hasAssignments">Occurrences are assigned to the step.</param>
        /// <param name="sourceColumnName">The table column the name is from.</param>
        /// <param name="description">The step's description.</param>
        /// <param name="hasSceneInfo">A scene (camera, shown occurrences) is kept for the step.</param>
        public ProcessStep(ProcessPlanningViewModel viewModel, LinkingText process, int userSpecifiedLevel, int index, bool hasAssignments,
                           string sourceColumnName, LinkingText description, bool hasSceneInfo)
        {
            ViewModel = viewModel;
            this.process = process;
            UserSpecifiedLevel = userSpecifiedLevel;
            Index = index;
            HasAssignments = hasAssignments;
            SourceColumnName = sourceColumnName;
            this.description = description;
            useThisCamera = hasSceneInfo;
        }

        public ProcessPlanningViewModel ViewModel { get; }
        public int UserSpecifiedLevel { get; }
        public int Index { get; }
        public bool HasAssignments { get; }
        public string SourceColumnName { get; }

        public ObservableCollection<ProcessStep> Children { get; } = new ObservableCollection<ProcessStep>();

        public void AddChild(ProcessStep child) => Children.Add(child);

        public LinkingText Process { get => process; set => Set(ref process, value); }
        public LinkingText Description { get => description; set => Set(ref description, value); }

        /// <summary>
        /// The step keeps the scene of the 3D view (camera, shown occurrences, placements).
        /// </summary>
        public bool UseThisCamera { get => useThisCamera; set => Set(ref useThisCamera, value); }

        /// <summary>
        /// The depth of the step in the tree, from 1.
        /// </summary>
        public int ActualLevel { get => actualLevel; set => Set(ref actualLevel, value); }

        public bool HasAnimation { get => hasAnimation; set => Set(ref hasAnimation, value); }
        public bool HasAnimationProblem { get => hasAnimationProblem; set => Set(ref hasAnimationProblem, value); }

        /// <summary>
        /// A step with sub-steps has assignments of its own.
        /// </summary>
        public bool HasBadAssignment { get => hasBadAssignment; set => Set(ref hasBadAssignment, value); }

        /// <summary>
        /// The name typed repeats another step's.
        /// </summary>
        public bool IsBadName { get => isBadName; set => Set(ref isBadName, value); }

        public bool IsExpanded { get => isExpanded; set => Set(ref isExpanded, value); }
        public bool IsHighlighted { get => isHighlighted; set => Set(ref isHighlighted, value); }
    }

    /// <summary>
    /// The row put first in the process planning tab when some animation sequences are bound to
    /// no step of the table, so that they can still be reached.
    /// </summary>
    public class UnboundAnimationsProcessStep : ProcessStep
    {
        public const string Name = "(Animations without a process step)";

        public UnboundAnimationsProcessStep(ProcessPlanningViewModel viewModel)
            : base(viewModel, new LinkingText(Name), 1, 0, false, null, new LinkingText(""), false)
        {
        }
    }
}
