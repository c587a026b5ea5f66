/*
 * Drives the process-planning tab. It turns a process-plan DataTable (the script's own
 * user-defined table or a DataTable workspace attribute) into a tree of ProcessStep objects held
 * in processStepTable and processStepNamesToProcessSteps. It lets the user assign selected
 * component occurrences to a step as additions or removals, and switches what the 3D view and tree
 * show through named view filters. It also binds animation sequences to steps through their
 * work-instruction bindings and flags frames whose visible parts no longer match a step's
 * buildout. Most edits follow one order: change assignments or table rows, call
 * ExecuteProcessPlanningCommand, rebuild with CreateProcessStepTable, then refresh filters and
 * button states. Several boolean fields guard against handlers re-entering while the controller
 * itself writes view-model properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation.Interfaces;
using Selmevex.Core.Workstation.LegacyCommands;
using DevExpress.Data.Extensions;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// Product, CurrentSelection, Selection, appController and commandContainer are not declared in
    /// this class, so they come from TransformationInspectorTabController. TabCommandType ties the
    /// tab to ECadCommandType.ProcessPlanning.
    /// </summary>
    public class ProcessPlanningTabController : TransformationInspectorTabController
    {
        /// <summary>
        /// Step name to step, rebuilt from scratch by every CreateProcessStepTable. It detects
        /// duplicate names, turns an assignment's step name into a table index, and tells whether
        /// an assignment names a step that exists in the current table. It also holds the
        /// unbound-animations pseudo-step under that step's Process key.
        /// </summary>
        private readonly Dictionary<LinkingText, ProcessStep> processStepNamesToProcessSteps = new Dictionary<LinkingText, ProcessStep>();
        /// <summary>
        /// Flat list of steps in table order, with the unbound-animations pseudo-step first when it
        /// exists. Each step's Index is its position in this list, because
        /// CreateProcessStepsForTable hands out indices in the same order it adds steps here. The
        /// ListChanged handler writes in-grid edits back to the DataTable.
        /// </summary>
        private readonly BindingList<ProcessStep> processStepTable = new BindingList<ProcessStep>();
        private readonly ISelmevexTreeControlObsolete treeControlObsolete;
        private readonly ISelmevexTreeControl treeControl;
        private readonly IUserInputService userInputService;
        private readonly RenderController renderController;
        private readonly ICoreRenderer renderView;
        /// <summary>
        /// Recomputed at each CreateProcessStepTable and passed to the buildout and scene-info
        /// queries. Those queries therefore reflect the table as it was at the last rebuild.
        /// </summary>
        private LateBoundProcessPlanInformation lateBoundProcessPlanInformation;
        private readonly ITreeObjectProvider treeObjectProvider;
        /// <summary>
        /// While true, SelectedProcessStepChanged returns at once. The controller sets this around
        /// its own writes to SelectedProcessStep so that a rebuild does not re-run filtering,
        /// selection and animation refresh for a step the user did not pick.
        /// </summary>
        private bool settingViewFilterProgrammatically;
        /// <summary>
        /// Deepest stack count reached in AddChildStepIfPossible during the last rebuild, reset to
        /// 0 at the start of each one. ExpandedLevelChanged clamps ExpandedLevel to at most this
        /// value minus one.
        /// </summary>
        private int processStepTreeDepth;
        /// <summary>
        /// Set in AnimationEngine_StartedPlaying and cleared in AnimationEngine_FinishedPlaying.
        /// While it is non-null, SelectedAnimationFrameInfoChanged does nothing, so frames selected
        /// by PlayingFrame during playback do not re-apply views and cameras.
        /// </summary>
        private IAnimationSequence playingAnimationSequence;
        private readonly ICommand animationUpdateFrameCommand;
        /// <summary>
        /// Per-frame snapshot of visible component occurrences, keyed by the frame's view id, used
        /// by FrameHasProblem. An entry is replaced when the view's VisibilityUpdateCount changes.
        /// The whole cache is cleared on project open, apply and the project-level commands in
        /// CommandExecuted.
        /// </summary>
        private readonly Dictionary<ViewId, AnimationFrameVisibilityData> processStepAnimationFrameOccurrenceVisibilityCache = new Dictionary<ViewId, AnimationFrameVisibilityData>();
        /// <summary>
        /// Set when Trans_OpenProject starts executing and cleared after the project-level commands
        /// finish in CommandExecuted. While set, UpdateAnimationSequences returns without touching
        /// the sequence list.
        /// </summary>
        private bool changingWhichAnimationIsSelected;
        private readonly IAnimationEngine animationEngine;
        /// <summary>
        /// Re-entrancy guard for CreateProcessStepTable. It also makes ProcessPlanDataSourceChanged
        /// return while the rebuild rewrites ProcessPlanDataSource in
        /// GetSelectedProcessPlanAttributeId, so that write does not re-target the plan table or
        /// start another rebuild.
        /// </summary>
        private bool animationPreventer;
        /// <summary>
        /// Set when the renderer reports dirty placement or the selected view or frame id changes.
        /// ResetPlacementIfChanged consumes it, but only while the Preview filter is active.
        /// </summary>
        private bool couldBeChangingPlacement;
        /// <summary>
        /// Set only while a frame's HasAnimationProblem is being written. SequenceDefinitionChanged
        /// ignores change events while it is set, so flagging a frame does not start another
        /// validation pass.
        /// </summary>
        private bool settingAnimationProblemFlags;
        private readonly ProcessPlanningViewModel viewModel = new ProcessPlanningViewModel();

        /// <summary>
        /// Bit mask ANDed with a tree item's CadEntityType in FilterTreeForIds. Any item whose type
        /// shares a bit with it passes the tree filter whatever the id set holds.
        /// </summary>
        private const int AlwaysVisibleEntityTypes = 201384960;

        [Obfuscation(Exclude = true)]
        private class AnimationFrameVisibilityData
        {
            private readonly ICadComponentOccurrence[] shown;

            public AnimationFrameVisibilityData(ICadComponentOccurrence[] shown, int visibilityUpdateCount, int shownCollectionCount)
            {
                this.shown = shown;
                VisibilityUpdateCount = visibilityUpdateCount;
                ShownCollectionCount = shownCollectionCount;
            }

            public IEnumerable<ICadComponentOccurrence> Shown
            {
                get { return shown; }
            }

            /// <summary>
            /// Compared with the live view's VisibilityUpdateCount in FrameHasProblem; any
            /// difference makes the snapshot stale and it is rebuilt.
            /// </summary>
            public int VisibilityUpdateCount { get; }
            /// <summary>
            /// Count of entities the view lists to show, not the length of Shown.
            /// EntityVisibilityBufferHasProblem treats zero as no problem without looking at Shown.
            /// </summary>
            public int ShownCollectionCount { get; }
        }

        private readonly ViewFactory viewFactory = new ViewFactory();
        /// <summary>
        /// These display strings fill ViewModel.ViewFilters and are the case labels in
        /// ViewFilterChanged. Any other SelectedViewFilter value makes that method throw
        /// NotImplementedException.
        /// </summary>
        public const string FilterDoNothing = "No Filter";
        public const string FilterShowAvailable = "Available";
        public const string FilterShowInUse = "In Use";
        public const string FilterShowSelectedStep = "Selected Step";
        public const string FilterShowSelectedStepPlusAvailable = "Selected Step + Available";
        public const string FilterShowPreview = "Preview";
        /// <summary>
        /// Stores the services, registers commands in the script document's command container, and
        /// wires every view-model action to a private method. It then subscribes to selection,
        /// view-selection, animation-engine, renderer and broker events and hands the view model to
        /// the inspector view. The tab stays empty until a project command reaches CommandExecuted
        /// and builds the step table.
        /// </summary>
        public ProcessPlanningTabController(IBasicSelection selection, ICadBaseController appController, IScriptDocument commandContainer,
            ITransformationInspectorView transformationInspectorView,
            ISelmevexTreeControlObsolete treeControlObsolete, ISelmevexTreeControl treeControl, IUserInputService userInputService, ICoreRenderer renderView, RenderController renderController,
            IAnimationEngine animationEngine)
            : base(selection, appController, commandContainer)
        {
            this.animationEngine = animationEngine;
            this.treeControlObsolete = treeControlObsolete;
            this.treeControl = treeControl;
            this.userInputService = userInputService;
            this.renderController = renderController;
            this.renderView = renderView;
            // The cast throws if the container holds something other than an ITreeObjectProvider
            // under this name.
            treeObjectProvider = (ITreeObjectProvider)commandContainer.GetVariable("TreeObjectProvider");

            // The command's CanExecute is watched through PropertyChanged;
            // AnimationUpdateFrameCommand_PropertyChanged copies it into the frame dirty flags.
            animationUpdateFrameCommand = commandContainer.AddCommand("Trans_UpdateAnimationFrame", new UpdateAnimationFrameCommand());
            ((INotifyPropertyChanged)animationUpdateFrameCommand).PropertyChanged += AnimationUpdateFrameCommand_PropertyChanged;

            ViewModel.VisibilityLabelText = "";
            // Both assign actions go through ExecuteAssignCommand: true records the selection as
            // added at the selected step, false as removed.
            ViewModel.AssignToSelectedStepAdditive = delegate
                {
                    ExecuteAssignCommand(true);
                };
            ViewModel.AssignToSelectedStepSubtractive = delegate
                {
                    ExecuteAssignCommand(false);
                };
            ViewModel.AssignCurrentPartVisibilityToSelectedStep = delegate
                {
                    AssignCurrentPartVisibilityToSelectedProcess();
                };
            ViewModel.ExpandMoreCommand = new DumbCommand(delegate { ExpandMore(); });
            ViewModel.ExpandLessCommand = new DumbCommand(delegate { ExpandLess(); });
            ViewModel.ToggleEditing = delegate { ToggleEditing(); };
            ViewModel.SelectOrphanedAssignmentCommand = new DumbCommandWithParameter(
                delegate (object parameter)
                {
                    // The parameter is an orphaned step name, a name that has assignments but no
                    // row in the current table. Its assigned occurrences become the selection,
                    // whatever their add or remove flag, and the view zooms to them.
                    var selectedStep = LinkingText.From(parameter);
                    CurrentSelection.MakeCurrentSelection(Product.ProcessPlanning.GetStepAssignments(selectedStep).Select(o => o.Item1));
                    renderView.ZoomToSelectionExtents();
                });
            ViewModel.SelectOccurrencesAddedCommand = new DumbCommandWithParameter(
                delegate (object parameter)
                {
                    // The cast runs before the type test, so the parameter must be a ProcessStep.
                    // The unbound-animations pseudo-step has no assignments and is ignored. In
                    // each assignment tuple Item2 is true for an addition, so this command selects
                    // what the step adds and the next one selects what it removes.
                    var step = (ProcessStep)parameter;
                    if (parameter is UnboundAnimationsProcessStep)
                    {
                        return;
                    }

                    CurrentSelection.MakeCurrentSelection(Product.ProcessPlanning
                        .GetStepAssignments(step.Process)
                        .Where(t => t.Item2).Select(t => t.Item1));
                });

            ViewModel.SelectOccurrencesRemovedCommand = new DumbCommandWithParameter(
                delegate (object parameter)
                {
                    var step = (ProcessStep)parameter;
                    if (parameter is UnboundAnimationsProcessStep)
                    {
                        return;
                    }

                    CurrentSelection.MakeCurrentSelection(Product.ProcessPlanning
                        .GetStepAssignments(step.Process)
                        .Where(t => !t.Item2).Select(t => t.Item1));
                });

            // Rename is enabled through ColumnCanHaveAnimationBinding, which returns true only
            // while the plan's data source is user-defined.
            ViewModel.RenameStepCommand = new SmartCommand<ProcessPlanningViewModel>(this.ViewModel, ColumnCanHaveAnimationBinding, parameter =>
            {
                var step = (ProcessStep) parameter;
                if (parameter is UnboundAnimationsProcessStep)
                {
                    return;
                }
                var oldName = step.Process;
                var product = Product;
                bool hasAnimation = step.HasAnimation;

                // Assignments are read under the old name before anything changes, because after
                // the table text is saved they must be moved one by one from the old name to the
                // new one.
                var assignments = product.ProcessPlanning.GetStepAssignments(oldName).ToArray();
                var newName = LinkingText.From(userInputService.GetNewName("Rename Process Step", "Name:", oldName.ToString(), newValue =>
                {
                    // The dialog refuses any name that is already a key in
                    // processStepNamesToProcessSteps, which includes the current name itself.
                    if (processStepNamesToProcessSteps.ContainsKey(LinkingText.From(newValue)))
                    {
                        return "Duplicate name";
                    }
                    return null;
                }));
                if (newName == null) // user clicked cancel
                {
                    return;
                }

                // The table is written out as text with every cell equal to the old name replaced.
                // For example, renaming "Weld" to "Join" turns each "Weld" cell into "Join".
                // TrySaveTableText then parses the text back into the table's rows.
                var newTableText = ProcessPlanningTableTextConverter.ConvertToText(UserDefinedTable,
                    s => s == oldName ? newName : s);
                if (TrySaveTableText(newTableText))
                {
                    if (hasAnimation)
                    {
                        // Only sequences whose binding key equals the old name are re-bound; the
                        // column name in the binding is kept.
                        foreach (var sequence in CadScriptDocument.Animations)
                        {
                            var visualWorkInstruction = sequence.WorkInstructionBinding;
                            if (Equals(visualWorkInstruction.KeyValue, oldName))
                            {
                                sequence.WorkInstructionBinding=new KeyCellBinding(visualWorkInstruction.ColumnName, newName);
                            }
                        }
                    }
                    foreach (var assignment in assignments)
                    {
                        // Each assignment is moved with its add or remove flag kept as it was.
                        CadScriptDocument.UnassignFromProcessStep(oldName, assignment.Item1, product);
                        CadScriptDocument.AssignToProcessStep(newName, assignment.Item1, assignment.Item2);
                    }
                    // Scene info is copied to the new name here. The entry under the old name is
                    // cleared by CreateProcessStepTable, which drops scene info for any name not
                    // present in the rebuilt table.
                    ProcessStepEvaluatedAdditionalSceneInfo sceneInfo = product.ProcessPlanning.GetAdditionalSceneInfo(oldName);
                    if (sceneInfo != null)
                    {
                        CadScriptDocument.ChangeProcessStepSceneInfo(newName, sceneInfo);
                    }
                    CadScriptDocument.ExecuteProcessPlanningCommand();
                    CreateProcessStepTable();
                    if(hasAnimation)
                    {
                        // Re-syncs the sequence list because the re-bound sequences now match the
                        // renamed step.
                        UpdateAnimationSequences();
                    }
                    ReportCommandExecuted();
                }
            });
            ViewModel.RefreshFilterCommand = new DumbCommand(delegate { ViewFilterChanged(); });
            ViewModel.FixAssignmentsCommand = new DumbCommandWithParameter(
                delegate (object parameter)
                {
                    // The confirmation defaults to no. On yes, every assignment of the step, added
                    // or removed, is dropped, the plan is re-executed and the table rebuilt;
                    // HasBadAssignment marks such steps during that rebuild.
                    var step = (ProcessStep)parameter;
                    if (parameter is UnboundAnimationsProcessStep)
                    {
                        return;
                    }

                    if (userInputService.AskYesNoQuestion("The process step contains sub-steps, and is not recommended to make assignments to parent steps. Choose yes to clear these assignments.",
                        $"Remove Assignments from '{step.Process}'?", false))
                    {
                        foreach (var assignment in Product.ProcessPlanning.GetStepAssignments(step.Process))
                        {
                            CadScriptDocument.UnassignFromProcessStep(step.Process, assignment.Item1, Product);
                        }
                        CadScriptDocument.ExecuteProcessPlanningCommand();
                        CreateProcessStepTable();
                        ReportCommandExecuted();
                    }
                });
            ViewModel.HighlightStepsWhereOccurrencesAreAddedOrRemovedCommand = new DumbCommand(
                delegate
                {
                    // Marks each step whose assignments, added or removed, include any selected
                    // component occurrence by id. ClearHighlights resets the marks when the
                    // selected step changes.
                    var currentlySelectedOccurrenceIds =
                        new HashSet<int>(CurrentSelection.GetEntityIds(EntityType.ComponentOccurrence));
                    var product = Product;
                    foreach (var processStep in processStepTable)
                    {
                        var stepAssignments = product.ProcessPlanning.GetStepAssignments(processStep.Process);
                        processStep.IsHighlighted = stepAssignments.Any(t => currentlySelectedOccurrenceIds.Contains(t.Item1.Id));
                    }
                });

            // List order is the order shown to the user. The default is No Filter, which leaves
            // the render visibility untouched.
            ViewModel.ViewFilters.Add(FilterDoNothing);
            ViewModel.ViewFilters.Add(FilterShowAvailable);
            ViewModel.ViewFilters.Add(FilterShowInUse);
            ViewModel.ViewFilters.Add(FilterShowSelectedStep);
            ViewModel.ViewFilters.Add(FilterShowSelectedStepPlusAvailable);
            ViewModel.ViewFilters.Add(FilterShowPreview);
            ViewModel.SelectedViewFilter = FilterDoNothing;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.CommandContainer = commandContainer;
            // Each command is registered once in the container under its instance name and wrapped
            // so the view can bind to it.
            ViewModel.InsertDuplicateAnimationFrameCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_InsertDuplicateAnimationFrame", new InsertDuplicateAnimationFrameCommand()), null, null);
            ViewModel.GotoCameraCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_GoToAnimationFrameCamera", new GoToAnimationFrameCameraCommand()), null, null);
            ViewModel.SelectMoversCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_SelectAnimationFrameMovers", new SelectAnimationFrameMoversCommand()), null, null);
            ViewModel.SelectShowersCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_SelectAnimationFrameShowers", new SelectAnimationFrameShowersCommand()), null, null);
            ViewModel.SelectHidersCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_SelectAnimationFrameHiders", new SelectAnimationFrameHidersCommand()), null, null);
            ViewModel.ResetViewCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_ResetAnimationFrameView", new ResetViewCommand()), null, null);
            ViewModel.MakeVisibleInSequenceCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("MakeVisibleInAnimationSequence", new MakeVisibleInAnimationSequence()), null, null);
            ViewModel.MakeHiddenInSequenceCommand = new CoreCommandWrapper(commandContainer, commandContainer.AddCommand("Trans_MakeHiddenInAnimationSequence", new MakeHiddenInAnimationSequence()), null, null);
            ViewModel.SelectOccurrencesNotInBuildoutCommand = new DumbCommand(SelectComponentsNotInBuildout);
            // +1 moves the context sequence one place later in the tab's list and -1 one place
            // earlier; AdjustAnimationOrder ignores a move past either end.
            ViewModel.MoveAnimationDownCommand = new DumbCommand(delegate { AdjustAnimationOrder(1); });
            ViewModel.MoveAnimationUpCommand = new DumbCommand(delegate { AdjustAnimationOrder(-1); });
            ViewModel.SetPlacementToEndCommand = new DumbCommand(delegate { SetPlacementToEnd(); });
            ViewModel.NullItemPressed = delegate (IAnimationSequence sequence)
                                            {
                                                AddAnimationFrame(sequence);
                                            };
            // After the frame is removed, the selected step's frames are re-checked with a fresh,
            // empty visibility map.
            ViewModel.RemoveFrame = delegate (IAnimationSequence sequence, IAnimationFrame frame)
            {
                sequence.Frames.Remove(frame);
                UpdateAnimationSequence(ViewModel.SelectedProcessStep, new Dictionary<int, ICadOccurrence[]>());
            };

            ViewModel.PlayButtonPressed = delegate (IAnimationSequence sequence)
                                              {
                                                  PlaySequence(sequence);
                                              };
            ViewModel.StopButtonPressed = delegate
                                              {
                                                  StopSequence();
                                              };
            ViewModel.RemoveSequencePressed = delegate (IAnimationSequence sequence)
                                                  {
                                                      TryToDeleteAnimation(sequence);
                                                  };
            ViewModel.WorkInstructionBrowsePressed = delegate (IAnimationSequence sequence)
                                                         {
                                                             BrowseForWorkInstructionColumn(sequence);
                                                         };
            ViewModel.AddSequencePressed = delegate
                                               {
                                                   NewProcessStepAnimation();
                                               };
            ViewModel.AnimationFrameClicked = delegate (AnimationSequenceFrameInfo info)
                                                  {
                                                      FrameClicked(info);
                                                  };
            ViewModel.AnimationFrameDoubleClicked = delegate (AnimationSequenceFrameInfo info)
                                                        {
                                                            FrameDoubleClicked(info);
                                                        };
            ViewModel.AnimationFrameUpdatePressed = delegate (AnimationSequenceFrameInfo info)
                                                        {
                                                            HandleFrameUpdatePressed(info);
                                                        };
            ViewModel.AnimationContextItemSet = delegate (AnimationSequenceFrameInfo info)
                                                    {
                                                        HandleAnimationContextItemSet(info);
                                                    };
            // The grid asks this before letting the down arrow move the selection past the current
            // row.
            ViewModel.IsOkToMoveSelectionWithDownArrow = CanMoveProcessPlanDownWithArrowKey;
            // Stays false until a project-level command in CommandExecuted finds a product with
            // parts.
            ViewModel.CanAddAnimations = false;
            processStepTable.ListChanged += ProcessStepListChanged;
            // CommandExecuting clears the sequence list before a project opens; CommandExecuted
            // rebuilds state after the commands listed there.
            commandContainer.CommandExecuting += this.CommandExecuting;
            commandContainer.CommandExecuted += this.CommandExecuted;

            // currentViewId reads this variable and casts it to ViewId, so it must always hold a
            // ViewId; HandleAnimationContextItemSet keeps it up to date.
            commandContainer.SetVariable("ContextAnimationFrame", ViewId.InvalidId);

            selection.SelectionChanged += OnSelectionChanged;

            transformationInspectorView.ProcessPlanningViewModel = ViewModel;

            ViewSelection.PropertyChanged += ViewSelection_PropertyChanged;

            animationEngine.StartedPlaying += AnimationEngine_StartedPlaying;
            animationEngine.FinishedPlaying += AnimationEngine_FinishedPlaying;
            animationEngine.PlayingFrame += AnimationEngine_PlayingFrame;

            // Placement changes only set a flag; any reset of placement waits for
            // ResetPlacementIfChanged.
            renderView.PlacementDirty += RenderView_PlacementDirty;

            appController.BrokeredEvent += AppController_OnBrokeredEvent;
        }

        public ProcessPlanningViewModel ViewModel
        {
            get { return viewModel; }
        }

        public override ECadCommandType TabCommandType
        {
            get { return ECadCommandType.ProcessPlanning; }
        }

        /// <summary>
        /// Clearing the cache forces FrameHasProblem to rebuild every frame snapshot after a
        /// project opens or an apply completes.
        /// </summary>
        private void AppController_OnBrokeredEvent(object s, BrokeredEventArgs t)
        {
            BrokeredEventType eventType = t.EventType;
            if (eventType == BrokeredEventType.ProjectOpened || eventType == BrokeredEventType.ApplyCompleted)
            {
                processStepAnimationFrameOccurrenceVisibilityCache.Clear();
            }
        }

        private void RenderView_PlacementDirty(object sender, EventArgs e)
        {
            couldBeChangingPlacement = true;
        }

        /// <summary>
        /// Copies the current placement of the selected occurrences into the context frame and
        /// every later real frame of its sequence. An entry is first removed by fingerprint and
        /// re-added only when the placement or coordinate system is not identity, so an identity
        /// placement just clears the override. The collapsed-assembly check runs before anything is
        /// changed.
        /// </summary>
        private void SetPlacementToEnd()
        {
            if (viewFactory.CheckIfCurrentViewCanBeCaptured(renderController.MvcView, treeObjectProvider, appController.CadDocument, CadScriptDocument) ==
                ViewFactory.Error.CannotTargetEntitiesUnderCollapsedAssembly)
            {
                userInputService.ShowErrorMessage("Entities under collapsed assemblies cannot be used in views or animations. If you un-collapse the assembly, you will be able to target those entities individually.", "Cannot use entities under collapsed assemblies");
                return;
            }

            var placements = ViewFactory.GetPlacementInfo(Product, renderView, CurrentSelection.GetComponentOccurrences(), true);
            var viewId = currentViewId;
            var animationSequence = CadScriptDocument.GetAnimationByStepId(viewId);
            if (animationSequence == null)
            {
                userInputService.ShowErrorMessage("No animation frame selected.");
                return;
            }

            // The loop stops before the last slot of Frames, which holds the null placeholder
            // every sequence carries. Example: 4 real frames plus the placeholder gives Count 5;
            // with the context frame at index 1, frames 1, 2 and 3 are updated.
            for (int frameIndex = animationSequence.GetFrameIndex(viewId); frameIndex < animationSequence.Frames.Count - 1; frameIndex++)
            {
                var frame = animationSequence.Frames[frameIndex];
                foreach (var placement in placements)
                {
                    var fingerprint = ((IFingerprintable)placement.Key).Fingerprint;
                    frame.ContainedView.RemovePlacedOccurrenceAndCoordinateSystem(fingerprint);
                    if (!placement.Value.Placement.IsIdentity() || !placement.Value.CoordinateSystem.IsIdentity())
                    {
                        frame.ContainedView.AddPlacement(fingerprint, placement.Value);
                    }
                }
            }
            // Bumps the sequence's update counter and regenerates the animation part of the script
            // so the new placements are written out.
            animationSequence.IncrementUpdateCounter();
            CadScriptDocument.RegenerateScript(ECadCommandType.Animation, ECadCommandType.Animation, new ProgressTracker());
        }

        /// <summary>
        /// Leaving edit mode saves the text. If the save fails, TrySaveTableText returns before
        /// ExitEditMode, so the editor stays open with the user's text. Entering edit mode fills
        /// the editor from the current table. Description read-only state is refreshed either way.
        /// </summary>
        private void ToggleEditing()
        {
            if (ViewModel.IsEditMode)
            {
                if (TrySaveTableText(ViewModel.TableText))
                {
                    CadScriptDocument.ExecuteProcessPlanningCommand();
                    CreateProcessStepTable();
                    ReportCommandExecuted();
                }
            }
            else
            {
                ViewModel.TableText = ProcessPlanningTableTextConverter.ConvertToText(UserDefinedTable, null);
                ViewModel.IsEditMode = true;
            }
            AdjustIsDescriptionReadOnlyProperty();
        }

        /// <summary>
        /// Replaces all rows of the user-defined table with rows parsed from the text, copying only
        /// the Step, Level and Description columns. A duplicate step name makes Rows.Add throw
        /// ConstraintException, which is caught per row so every duplicate is reported. On failure
        /// the method returns false and the table keeps the rows that were accepted.
        /// </summary>
        private bool TrySaveTableText(string tableText)
        {
            UserDefinedTable.Rows.Clear();
            var parsedTable = ProcessPlanningTableTextConverter.ConvertToTable(tableText);
            string errors = "";
            foreach (DataRow parsedRow in parsedTable.Rows)
            {
                var newRow = UserDefinedTable.NewRow();
                newRow["Step"] = parsedRow["Step"];
                newRow["Level"] = parsedRow["Level"];
                newRow["Description"] = parsedRow["Description"];
                try
                {
                    UserDefinedTable.Rows.Add(newRow);
                }
                catch (ConstraintException)
                {
                    // Builds 1-based row numbers for every parsed row with the same step name.
                    // Example: "Weld" at parsed rows 1 and 4 (0-based) gives "Process step 'Weld'
                    // occurs at row 2 and row 5." With three copies, the second and third each
                    // fail and the line appears twice.
                    var duplicateRowIndices = new List<int>();
                    for (int i = 0; i < parsedTable.Rows.Count; i++)
                    {
                        if (LinkingText.From(parsedTable.Rows[i]["Step"]).Equals(LinkingText.From(parsedRow["Step"])))
                        {
                            duplicateRowIndices.Add(i);
                        }
                    }

                    string rows = "";
                    for (int i = 0; i < duplicateRowIndices.Count; i++)
                    {
                        rows = rows + "row " + (duplicateRowIndices[i] + 1);
                        if (i + 1 < duplicateRowIndices.Count)
                        {
                            rows += " and ";
                        }
                    }
                    errors = errors + "Process step '" + parsedRow["Step"] + "' occurs at " + rows + ".\r\n";
                }
            }

            if (errors.Length > 0)
            {
                userInputService.ShowErrorMessage(errors + "Please make the process step names unique.", "Process step names must be unique.");
                return false;
            }
            ExitEditMode();
            return true;
        }

        /// <summary>
        /// Leaves edit mode and empties the editor text without saving it.
        /// </summary>
        private void ExitEditMode()
        {
            ViewModel.IsEditMode = false;
            ViewModel.TableText = "";
        }

        /// <summary>
        /// Allows the down arrow only if a row exists after the selected step's visible block. An
        /// expanded step moves to the next row; a collapsed one skips all descendants. Example: a
        /// collapsed step at Index 3 with two children, one of which has a child, gives 3 + 3 + 1 =
        /// 7, so a table of 7 rows refuses the move.
        /// </summary>
        private bool CanMoveProcessPlanDownWithArrowKey()
        {
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep == null)
            {
                return true;
            }

            var nextIndex = selectedStep.IsExpanded
                ? selectedStep.Index + 1
                : selectedStep.Index + CountDescendants(selectedStep) + 1;
            if (nextIndex >= processStepTable.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recursive count of all descendants: direct children plus each child's own descendants.
        /// </summary>
        private static int CountDescendants(ProcessStep step)
        {
            return step.Children.Count + step.Children.Sum(CountDescendants);
        }

        /// <summary>
        /// Maps a step to its DataTable row by Index. When the unbound-animations pseudo-step
        /// occupies list position 0, every real step's Index is one ahead of its row, so one is
        /// subtracted.
        /// </summary>
        private DataRow GetTableRowForStep(ProcessStep step)
        {
            int rowIndex = step.Index;
            if (processStepTable[0] is UnboundAnimationsProcessStep)
            {
                rowIndex--;
            }
            return UserDefinedTable.Rows[rowIndex];
        }

        /// <summary>
        /// Writes in-grid edits of Process, Description or UseThisCamera back to the plan and
        /// re-executes it. A rename that breaks the table's unique Step constraint sets IsBadName
        /// instead of throwing. Ticking UseThisCamera captures the camera, the visible child
        /// occurrences and the placement of every occurrence, with no colours; clearing it stores
        /// null scene info. If placement capture fails because of a collapsed assembly, the error
        /// is shown and null is stored as well.
        /// </summary>
        private void ProcessStepListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType != ListChangedType.ItemChanged)
            {
                return;
            }

            bool processChanged = e.PropertyDescriptor.Name == "Process";
            bool descriptionChanged = e.PropertyDescriptor.Name == "Description";
            bool cameraChanged = e.PropertyDescriptor.Name == "UseThisCamera";
            if (!(processChanged || descriptionChanged || cameraChanged))
            {
                return;
            }

            // NewIndex is the position in processStepTable, so it may point at the pseudo-step,
            // which has no table row and is skipped.
            var step = processStepTable[e.NewIndex];
            if (step is UnboundAnimationsProcessStep)
            {
                return;
            }

            var row = GetTableRowForStep(step);
            if (processChanged)
            {
                try
                {
                    row["Step"] = step.Process;
                    step.IsBadName = false;
                }
                catch (ConstraintException)
                {
                    step.IsBadName = true;
                }
            }
            else if (descriptionChanged)
            {
                row["Description"] = step.Description;
            }
            else
            {
                ProcessStepEvaluatedAdditionalSceneInfo sceneInfo = null;
                if (step.UseThisCamera)
                {
                    var cameraSettings = renderView.CameraSettings;
                    var visibleChildOccurrences = treeObjectProvider.GetVisibleChildOccurrences().ToArray();
                    var colorInfo = new KeyValuePair<ICadPartOccurrence, Color4f>[0];
                    try
                    {
                        var placementInfo = ViewFactory.GetPlacementInfo(Product, renderView, Product.Occurrences, false);
                        sceneInfo = new ProcessStepEvaluatedAdditionalSceneInfo(cameraSettings, visibleChildOccurrences, placementInfo, colorInfo);
                    }
                    catch (CannotTargetEntitiesUnderCollapsedAssemblyException)
                    {
                        userInputService.ShowErrorMessage("Cannot capture current placement. Parts under collapsed assemblies cannot be placed independently of the collapsed assembly. The current placement will not be captured as part of the process step (you can correct the placement and re-capture).");
                    }
                }
                CadScriptDocument.ChangeProcessStepSceneInfo(step.Process, sceneInfo);
            }
            CadScriptDocument.ExecuteProcessPlanningCommand();
            ReportCommandExecuted();
        }

        /// <summary>
        /// Captures the current part visibility into the selected step. Visible occurrences that
        /// are not yet built become additions, and hidden occurrences that are in the cumulative
        /// buildout become removals. Occurrences under a collapsed assembly are replaced by that
        /// assembly first, and the capture is refused if any such assembly has mixed visibility.
        /// UpdateAssignmentState disables this action for parent steps, since it has no parent
        /// check of its own.
        /// </summary>
        private void AssignCurrentPartVisibilityToSelectedProcess()
        {
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep == null || selectedStep is UnboundAnimationsProcessStep)
            {
                return;
            }

            int stepIndex = selectedStep.Index;
            var currentProcess = selectedStep.Process;
            bool hasOrphanedAssignments = ViewModel.OrphanedStepAssignments.Count > 0;
            var visibilities = treeObjectProvider.GetPartOccurrenceVisibility()
                .Select(ReplaceOccurrenceCoveredByCollapsedAssembly)
                .ToArray();

            if (visibilities.Select(t => t.Item1).OfType<ICadAssemblyOccurrence>().Any(a => !HasUniformVisibility(a)))
            {
                userInputService.ShowErrorMessage("The visibility state that you are trying to capture is not valid due to one or more collapsed assemblies. When an assembly is collapsed, the visibility of the parts under that assembly cannot be independently controlled.");
                return;
            }

            var availableIds = GetIdsNotInStepBuildout(selectedStep);
            var inUseIds = new HashSet<int>(EnumerableOfIdsInBuildout(selectedStep, true));
            var product = Product;
            foreach (var visibility in visibilities)
            {
                var occurrence = visibility.Item1;
                bool isVisible = visibility.Item2 != EHideFlag.Hidden;
                var candidateIds = isVisible ? availableIds : inUseIds;
                TryAssignToProcessStep(isVisible, candidateIds, occurrence, currentProcess, stepIndex, hasOrphanedAssignments, product);
            }
            ExecuteAndRefreshAssignments();
            ReportCommandExecuted();
        }

        /// <summary>
        /// Leaves the tuple unchanged unless the occurrence is covered by a collapsed assembly; in
        /// that case the occurrence is swapped for the collapsed assembly and its hide flag kept.
        /// </summary>
        private Tuple<ICadComponentOccurrence, EHideFlag> ReplaceOccurrenceCoveredByCollapsedAssembly(Tuple<ICadComponentOccurrence, EHideFlag> visibility)
        {
            var occurrence = visibility.Item1;
            if (!occurrence.IsCoveredByCollapseAssembly)
            {
                return visibility;
            }
            return new Tuple<ICadComponentOccurrence, EHideFlag>((ICadComponentOccurrence)FindCollapsedAssemblyOccurrence(occurrence), visibility.Item2);
        }

        /// <summary>
        /// Partial is used as the unset starting value; the first occurrence sets the common
        /// visibility. Any later difference, or any Partial occurrence, returns false. Examples:
        /// Visible, Visible gives true; Visible, Hidden gives false; a single Partial gives false;
        /// an empty subtree gives true.
        /// </summary>
        private bool HasUniformVisibility(ICadAssemblyOccurrence assemblyOccurrence)
        {
            var commonVisibility = EHideFlag.Partial;
            foreach (var occurrence in assemblyOccurrence.GetSubtreeComponentOccurrences())
            {
                var visibility = treeObjectProvider.GetTreeObject(occurrence.Id).Visibility;
                if (commonVisibility == EHideFlag.Partial)
                {
                    commonVisibility = visibility;
                }
                else if (commonVisibility != visibility)
                {
                    return false;
                }

                if (visibility == EHideFlag.Partial)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks up from the occurrence and returns the first ancestor whose referenced assembly
        /// collapses on export and whose own parent is not covered by a collapsed assembly, which
        /// is the outermost collapsed assembly on the path. It returns null once it passes the root
        /// without a match.
        /// </summary>
        private ICadAssemblyOccurrence FindCollapsedAssemblyOccurrence(ICadComponentOccurrence occurrence)
        {
            var parent = (ICadAssemblyOccurrence)occurrence.Parent;
            if (parent == null)
            {
                return null;
            }
            if ((parent.Parent == null || !parent.Parent.IsCoveredByCollapseAssembly) && parent.ReferencedAssembly.CollapseOnExport)
            {
                return parent;
            }
            return FindCollapsedAssemblyOccurrence((ICadComponentOccurrence)parent);
        }

        /// <summary>
        /// Applies the Add or Remove button to each selected occurrence, with non-collapsed
        /// assemblies expanded to their parts. Parent steps are refused. Failures are collected by
        /// published name and shown in one message. Afterwards the plan is re-executed and the
        /// table, filter and button states are refreshed.
        /// </summary>
        private void ExecuteAssignCommand(bool additive)
        {
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep == null || selectedStep is UnboundAnimationsProcessStep)
            {
                return;
            }

            int stepIndex = selectedStep.Index;
            if (selectedStep.Children.Count > 0)
            {
                userInputService.ShowErrorMessage("Cannot assign to a parent step.");
                return;
            }

            var removedIds = new List<int>();
            // Additions may only target occurrences outside the cumulative buildout; removals only
            // occurrences inside it.
            var candidateIds = additive ? GetIdsNotInStepBuildout(selectedStep) : new HashSet<int>(EnumerableOfIdsInBuildout(selectedStep, true));
            string failures = "";
            var currentProcess = selectedStep.Process;
            bool hasOrphanedAssignments = ViewModel.OrphanedStepAssignments.Count > 0;
            var previousStepIds = new HashSet<int>();
            var product = Product;
            int previousStepIndex = stepIndex - 1;
            if (previousStepIndex >= 0)
            {
                // Ids in the non-cumulative buildout of the row just above, which may be the
                // pseudo-step and then gives an empty set.
                previousStepIds = new HashSet<int>(EnumerableOfIdsInBuildout(processStepTable[previousStepIndex], false));
            }

            bool assignedAdditive = false;
            foreach (var occurrence in EnumerableOfCadComponentOccurrencesUsed())
            {
                bool inPreviousSteps = previousStepIds.Contains(occurrence.Id);
                // If a removal targets an occurrence the previous step did not build, or an
                // addition targets one it did, and the occurrence already has an assignment to
                // this step, that assignment is dropped instead of a new one being recorded. Later
                // assignments with the same add or remove flag are dropped too.
                if (((!additive && !inPreviousSteps) || (additive && inPreviousSteps)) &&
                    product.ProcessPlanning.GetProcessStepAssignment(currentProcess, occurrence, ref assignedAdditive))
                {
                    CadScriptDocument.UnassignFromProcessStep(currentProcess, occurrence, product);
                    UnassignFromLaterSteps(additive, occurrence, stepIndex, product);
                }
                else if (!TryAssignToProcessStep(additive, candidateIds, occurrence, currentProcess, stepIndex, hasOrphanedAssignments, product))
                {
                    failures = string.Concat(failures, occurrence.DagComponent.PublishedName, Environment.NewLine);
                }

                // Every removal target is collected even when it failed; when the Available filter
                // is active they are shown again afterwards.
                if (!additive)
                {
                    removedIds.Add(occurrence.Id);
                }
            }

            if (failures != "")
            {
                string reason = additive ? "they were not available for use" : "they were not in use";
                string kind = additive ? "additions" : "removals";
                failures = "The following " + kind + " could not be made because " + reason + ":\r\n" + failures;
                string title = additive ? "Unable to add all selected occurrences" : "Unable to remove all selected occurrences";
                userInputService.ShowErrorMessage(failures, title);
            }
            ExecuteAndRefreshAssignments();
            if (!additive && ViewModel.SelectedViewFilter == FilterShowAvailable)
            {
                renderView.ShowOrHideObjects(removedIds, EHideShowMode.Show, false);
            }
            UpdateAssignmentState();
            ReportCommandExecuted();
        }

        /// <summary>
        /// Expands each selected assembly whose referenced assembly is not collapsed into the part
        /// occurrences of its subtree. Parts and collapsed assemblies are kept as they are, so the
        /// result only ever holds parts and collapsed assemblies.
        /// </summary>
        private List<ICadComponentOccurrence> EnumerableOfCadComponentOccurrencesUsed()
        {
            var selectedOccurrences = CurrentSelection.GetComponentOccurrences();
            var result = new List<ICadComponentOccurrence>();
            foreach (var occurrence in selectedOccurrences)
            {
                var assemblyOccurrence = occurrence as ICadAssemblyOccurrence;
                if (assemblyOccurrence != null && !assemblyOccurrence.ReferencedAssembly.CollapseOnExport)
                {
                    result.AddRange(assemblyOccurrence.GetSubtreeComponentOccurrences().OfType<ICadPartOccurrence>());
                }
                else
                {
                    result.Add(occurrence);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false without changing anything when the occurrence is not in candidateIds.
        /// Otherwise it records the assignment, drops later assignments made redundant by it, and,
        /// if orphaned names exist, drops the occurrence's assignments to those names.
        /// </summary>
        private bool TryAssignToProcessStep(bool additive, HashSet<int> candidateIds, ICadComponentOccurrence occurrence, LinkingText process, int stepIndex, bool hasOrphanedAssignments, ICadProduct product)
        {
            if (!candidateIds.Contains(occurrence.Id))
            {
                return false;
            }
            CadScriptDocument.AssignToProcessStep(process, occurrence, additive);
            UnassignFromLaterSteps(additive, occurrence, stepIndex, product);
            if (hasOrphanedAssignments)
            {
                RemoveOrphanedAssignments(occurrence);
            }
            return true;
        }

        /// <summary>
        /// Drops the occurrence's assignments to steps after stepIndex, in table order, until the
        /// first one whose add or remove flag differs. Example: stepIndex 2 and assignments at 3
        /// (add), 5 (add), 7 (remove), 9 (add); an addition drops 3 and 5 and keeps 7 and 9. Names
        /// not in the table get index -1 and are never touched.
        /// </summary>
        private void UnassignFromLaterSteps(bool additive, ICadComponentOccurrence occurrence, int stepIndex, ICadProduct product)
        {
            // ToArray takes a snapshot of the assignments before the loop below starts
            // unassigning.
            var laterAssignments = product.ProcessPlanning.GetProcessStepAssignments(occurrence).ToArray()
                .Select(assignment =>
                {
                    ProcessStep step;
                    return new
                    {
                        Assignment = assignment,
                        Index = processStepNamesToProcessSteps.TryGetValue(assignment.Item1, out step) ? step.Index : -1
                    };
                })
                .Where(t => t.Index > stepIndex)
                .OrderBy(t => t.Index)
                .Select(t => t.Assignment);

            foreach (var assignment in laterAssignments)
            {
                var stepName = assignment.Item1;
                if (assignment.Item2 != additive)
                {
                    return;
                }
                CadScriptDocument.UnassignFromProcessStep(stepName, occurrence, product);
            }
        }

        /// <summary>
        /// Order matters: the plan must be executed before the table and its buildout data are
        /// rebuilt, and the filter and button states depend on the rebuilt table.
        /// </summary>
        private void ExecuteAndRefreshAssignments()
        {
            CadScriptDocument.ExecuteProcessPlanningCommand();
            CreateProcessStepTable();
            ViewFilterChanged();
            UpdateAssignmentState();
        }

        /// <summary>
        /// Drops only the occurrence's assignments whose step name is listed in
        /// ViewModel.OrphanedStepAssignments.
        /// </summary>
        private void RemoveOrphanedAssignments(ICadComponentOccurrence occurrence)
        {
            foreach (var assignment in Product.ProcessPlanning.GetProcessStepAssignments(occurrence)
                         .Where(a => ViewModel.OrphanedStepAssignments.Contains(a.Item1)))
            {
                var stepName = assignment.Item1;
                CadScriptDocument.UnassignFromProcessStep(stepName, occurrence, Product);
            }
        }

        /// <summary>
        /// If the last selection came from the viewport, the current frame is re-selected in
        /// ViewSelection. The frame's camera is applied and the update-frame command then writes
        /// the current view into the frame.
        /// </summary>
        private void HandleFrameUpdatePressed(AnimationSequenceFrameInfo animationInfo)
        {
            if (ViewSelection.LatestSelectionType == ViewSelection.SelectionType.Viewport)
            {
                ViewSelection.SetSelectedAnimationFrame(ViewSelection.AnimationSequenceId, ViewSelection.AnimationFrameContainedViewId);
            }

            SetViewAndCameraForFrameAndSequence(ViewSelection.AnimationSequenceId, ViewSelection.AnimationFrameContainedViewId);
            commandContainer.ExecuteCommand("Trans_UpdateAnimationFrame", null);
        }

        /// <summary>
        /// A null frame stores InvalidId, so currentViewId never holds a stale frame after the
        /// context item is cleared.
        /// </summary>
        private void HandleAnimationContextItemSet(AnimationSequenceFrameInfo contextFrameInfo)
        {
            ViewId contextFrameViewId = ViewId.InvalidId;
            if (contextFrameInfo.Frame != null)
            {
                contextFrameViewId = contextFrameInfo.Frame.ContainedView.ViewId;
            }
            commandContainer.SetVariable("ContextAnimationFrame", contextFrameViewId);
        }

        /// <summary>
        /// Any ViewSelection change re-derives the frame dirty flags. Only a change of the selected
        /// view or frame id marks placement as possibly changed.
        /// </summary>
        private void ViewSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetFrameDirtyStates(null);

            if(e.PropertyName=="ViewId" || e.PropertyName=="AnimationFrameContainedViewId")
            {
                couldBeChangingPlacement = true;
            }
        }

        /// <summary>
        /// Resumes tree updates paused in AnimationEngine_StartedPlaying. A completed run selects
        /// the last real frame, at Count - 2 because the last slot is the null placeholder; with no
        /// real frames the frame is null and an invalid view id is selected. A stopped run
        /// re-selects the frame that was showing. All sequences then return to Stopped.
        /// </summary>
        private void AnimationEngine_FinishedPlaying(object sender, AnimationSequenceFinishedEventArgs e)
        {
            treeControlObsolete.ResumeUpdates();

            if (e.Completed)
            {
                IAnimationFrame lastFrameInSequence = null;
                if (playingAnimationSequence.Frames.Count > 1)
                {
                    var lastFrameIndex = playingAnimationSequence.Frames.Count - 2;
                    lastFrameInSequence = playingAnimationSequence.Frames[lastFrameIndex];
                }

                SetFrame(true, playingAnimationSequence, lastFrameInSequence);
            }
            else
            {
                var frameThatWasPlaying = ViewModel.SelectedAnimationFrameInfo.Frame;

                if (frameThatWasPlaying != null)
                {
                    SetFrame(true, playingAnimationSequence, frameThatWasPlaying);
                }
            }

            ViewModel.IsPlaying = false;
            foreach (var sequence in ViewModel.AnimationSequences)
            {
                sequence.PlayState = PlayState.Stopped;
            }
            SetFrameDirtyStates(null);
            playingAnimationSequence = null;
        }

        /// <summary>
        /// FrameIndex indexes playingAnimationSequence.Frames. SelectedAnimationFrameInfoChanged
        /// returns early during playback, so this only moves the highlight.
        /// </summary>
        private void AnimationEngine_PlayingFrame(object sender, AnimationFrameEventArgs e)
        {
            var actualFrame = playingAnimationSequence.Frames[e.FrameIndex];

            ViewModel.SelectedAnimationFrameInfo = new AnimationSequenceFrameInfo(playingAnimationSequence, actualFrame);
        }

        /// <summary>
        /// Resolves the playing sequence from the script by id when none is recorded. That sequence
        /// shows Playing and every other one Disabled; dirty flags are cleared and tree updates
        /// paused until the run finishes.
        /// </summary>
        private void AnimationEngine_StartedPlaying(object sender, AnimationSequenceEventArgs e)
        {
            if (playingAnimationSequence == null)
            {
                playingAnimationSequence = CadScriptDocument.GetAnimationById(e.AnimationSequence.Id);
            }

            foreach (var sequence in ViewModel.AnimationSequences)
            {
                sequence.PlayState = sequence == playingAnimationSequence ? PlayState.Playing : PlayState.Disabled;
            }

            SetFrameDirtyStates(false);
            ViewModel.IsPlaying = true;
            treeControlObsolete.PauseUpdates();
        }

        /// <summary>
        /// Double-clicking the null placeholder does nothing; any real frame is fully selected,
        /// with its view and camera applied.
        /// </summary>
        private void FrameDoubleClicked(AnimationSequenceFrameInfo info)
        {
            if (info.Frame == null)
            {
                return;
            }
            SetFrame(true, info.Sequence, info.Frame);
        }

        /// <summary>
        /// A click after a viewport selection, or on a different frame, fully selects that frame. A
        /// click on the frame already selected only re-applies its camera when it is dirty, leaving
        /// the dirty flag and pending edits in place.
        /// </summary>
        private void FrameClicked(AnimationSequenceFrameInfo info)
        {
            if (info.Frame != null)
            {
                if (ViewSelection.LatestSelectionType == ViewSelection.SelectionType.Viewport || info.Frame.ContainedView.ViewId != ViewSelection.AnimationFrameContainedViewId)
                {
                    SetFrame(true, info.Sequence, info.Frame);
                }
                else if (ViewSelection.IsAnimationFrameDirty)
                {
                    SetFrameState(info.Sequence, info.Frame);
                }
            }
        }

        /// <summary>
        /// Creates an empty sequence bound to the selected step through the table's first column.
        /// Example: step "Weld" with two matching sequences gives a name based on "Weld Sequence
        /// 3", made unique by GenerateNextName. The frame list starts with just the null
        /// placeholder. With no step selected the name is empty and the binding key is null.
        /// </summary>
        private void NewProcessStepAnimation()
        {
            var step = ViewModel.SelectedProcessStep;
            string sourceColumnName = null;
            var table = UserDefinedTable;
            if (table != null)
            {
                sourceColumnName = table.Columns[0].ColumnName;
            }
            var existingSequences = EnumerableOfExistingSequences(step).ToArray();
            var nextSequenceName = "";
            if (step != null)
            {
                nextSequenceName = NameHelpers.GenerateNextName(existingSequences.Select(o => o.Name),
                    $"{step.Process} Sequence {existingSequences.Length + 1}", false, ' ');
            }
            var animationSequence = new Selmevex.Core.Framework.Documents.Animation.AnimationSequence(AnimationSequenceId.NewId(), nextSequenceName, new ObservableCollection<IAnimationFrame> { null },
                                                                                    new KeyCellBinding(sourceColumnName, step?.Process));

            CadScriptDocument.AddAnimationSequence(animationSequence, Product);
            commandContainer.SetVariable("IsProjectSaved", false);

            CreateProcessStepTable();
            UpdateAnimationSequences();
        }

        /// <summary>
        /// Turns the chosen display string back into an attribute id: the user-defined id for
        /// "Create Process Steps Here", the id of the workspace attribute with that display name,
        /// or InvalidId for the empty entry or an unknown name.
        /// </summary>
        private DynamicAttributeId SelectedProcessPlanAttributeId()
        {
            if (ViewModel.ProcessPlanDataSource == "Create Process Steps Here")
            {
                return ProcessPlanningInfo.UserDefinedProcessPlanId;
            }

            var matchingType = StandardDynamicObjectTypes.WorkspaceType.Attributes.FirstOrDefault(
                t => t.DisplayName == ViewModel.ProcessPlanDataSource);
            return matchingType?.Id ?? DynamicAttributeId.InvalidId;
        }

        /// <summary>
        /// Grab the table, if it exists
        /// </summary>
        private DataTable UserDefinedTable
        {
            get
            {
                // Returns null without a script document, without a valid plan id, or when the
                // product or its workspace attribute is missing. For the user-defined id it
                // returns the script's own table; otherwise it returns the workspace attribute's
                // value when that value is a DataTable.
                if (CadScriptDocument == null)
                {
                    return null;
                }
                var currentAttrId = CadScriptDocument.ProcessPlanAttributeId;
                if (currentAttrId == DynamicAttributeId.InvalidId) 
                {
                    return null;
                }
                if (currentAttrId == ProcessPlanningInfo.UserDefinedProcessPlanId)
                {
                    return CadScriptDocument.ProcessPlanningUserDefinedTable;
                }
                if (Product == null)
                {
                    return null;
                }
                if (!Product.Workspace.HasAttribute(currentAttrId))
                {
                    return null;
                }
                return Product.Workspace.GetAttributeValue(currentAttrId) as DataTable;
            }
        }

        private ICadScriptDocument CadScriptDocument => appController.CadScriptDocument;

        /// <summary>
        /// The cast throws if the container's "ViewSelection" variable holds another type.
        /// </summary>
        private ViewSelection ViewSelection => (ViewSelection)appController.CommandContainer.GetVariable("ViewSelection");

        /// <summary>
        /// Null whenever no step is selected; CreateProcessStepTable uses it to re-select a step by
        /// name after a rebuild.
        /// </summary>
        private LinkingText selectedProcess => ViewModel.SelectedProcessStep?.Process;

        /// <summary>
        /// Marks the project as unsaved; every path that changes plan data calls it or sets the
        /// same variable.
        /// </summary>
        private void ReportCommandExecuted()
        {
            commandContainer.SetVariable("IsProjectSaved", false);
        }

        /// <summary>
        /// Asks for confirmation only when the sequence has at least one real frame, that is Count
        /// &gt; 1 with the placeholder counted. An empty sequence is removed straight away.
        /// </summary>
        private void TryToDeleteAnimation(IAnimationSequence animationSequence)
        {
            bool result = true;
            if (animationSequence.Frames.Count > 1)
            {
                result = userInputService.AskYesNoQuestion("Are you sure you want to delete this animation sequence?",
                                                    "Delete?", false);
            }

            if (result)
            {
                CadScriptDocument.RemoveAnimationSequence(animationSequence.Id, Product);
                commandContainer.SetVariable("IsProjectSaved", false);

                CreateProcessStepTable();
                UpdateAnimationSequences();
            }
        }

        /// <summary>
        /// Remove clears the binding to null column and key, which leaves the sequence unbound. A
        /// commit binds to the table's first column and the first cell of the picked row; with no
        /// row picked, or no columns, the key is null. Both paths rebuild the table and the
        /// sequence list.
        /// </summary>
        private void BrowseForWorkInstructionColumn(IAnimationSequence sequence)
        {
            var table = UserDefinedTable;
            var form = new DataTableAndRowPicker();
            form.InitializeData(sequence.WorkInstructionBinding, table);
            form.ShowDialog();

            if (form.Remove)
            {
                sequence.WorkInstructionBinding = new KeyCellBinding(null, null);
                CreateProcessStepTable();
                UpdateAnimationSequences();
            }
            else if (form.CommitChanges)
            {
                string columnName = null;
                object value = null;
                if (table!=null && table.Columns.Count > 0)
                {
                    columnName = table.Columns[0].ColumnName;
                    var row = form.SelectedRow;
                    if (row != null)
                    {
                        value = row[0];
                    }
                }
                sequence.WorkInstructionBinding = new KeyCellBinding(columnName, LinkingText.From(value));
                CreateProcessStepTable();
                UpdateAnimationSequences();
            }
        }

        /// <summary>
        /// Does nothing when the product has no parts. When the sequence has real frames, frame 0
        /// is switched to its own camera so playback starts from a stored view. The engine plays
        /// the product-side animation with the same id.
        /// </summary>
        private void PlaySequence(IAnimationSequence sequence)
        {
            if (Product.PartCount == 0)
            {
                return;
            }

            if ((sequence.Frames.Count > 1) && (!sequence.Frames[0].UseThisCamera))
            {
                // convert animation frame 0 view to use the current camera settings
                sequence.Frames[0].UseThisCamera = true;
            }
            animationEngine.Play(Product.GetAnimation(sequence.Id));
        }

        private void StopSequence()
        {
            if (animationEngine.IsPlaying)
            {
                animationEngine.Pause();
            }
        }

        /// <summary>
        /// Captures the current view as a new frame with its own camera and inserts it just before
        /// the trailing null placeholder. Example: Count 3 (two frames plus placeholder) inserts at
        /// index 2. View-selection updates are switched off while the new frame is selected, and
        /// the step's frames are re-checked afterwards.
        /// </summary>
        private void AddAnimationFrame(IAnimationSequence animationSequence)
        {
            // Animations do not support capturing views through collapsed assemblies. Check to make sure that the current view does not contain entities under collapsed assemblies.
            if (viewFactory.CheckIfCurrentViewCanBeCaptured(renderController.MvcView, treeObjectProvider, appController.CadDocument, CadScriptDocument) ==
                ViewFactory.Error.CannotTargetEntitiesUnderCollapsedAssembly)
            {
                userInputService.ShowErrorMessage("Entities under collapsed assemblies cannot be used in views or animations. If you un-collapse the assembly, you will be able to target those entities individually.", "Cannot use entities under collapsed assemblies");
                return;
            }

            var frameName = CadScriptDocument.GenerateNextAnimationFrameName();
            var newFrame = new Selmevex.Core.Framework.Documents.Animation.AnimationFrame(viewFactory.CreateNewView(frameName, appController.CadDocument, renderController.MvcView, treeObjectProvider, true, Selection, true, false, false, true, CadScriptDocument))
                                                                                    {
                                                                                        UseThisCamera = true
                                                                                    };
            int insertIndex = animationSequence.Frames.Count - 1;
            animationSequence.Frames.Insert(insertIndex, newFrame);

            renderController.DisableViewSelectionUpdate();
            SetFrame(false, animationSequence, newFrame);
            renderController.EnableViewSelectionUpdate();

            UpdateAnimationSequence(ViewModel.SelectedProcessStep, new Dictionary<int, ICadOccurrence[]>());
            // Cleared after the frame has been captured, selected and validated.
            renderController.MvcView.ChangingView = false;
        }

        #region Property Handlers

        /// <summary>
        /// Routes view-model property changes by name. Only the six names listed trigger work; any
        /// other property change is ignored here.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedViewFilter":
                    ViewFilterChanged();
                    UpdateAssignmentState();
                    break;
                case "SelectedProcessStep":
                    SelectedProcessStepChanged();
                    break;
                case "ExpandedLevel":
                    ExpandedLevelChanged();
                    break;
                case "SelectedAnimationFrameInfo":
                    SelectedAnimationFrameInfoChanged();
                    break;
                case "ProcessPlanDataSource":
                    ProcessPlanDataSourceChanged();
                    break;
                case "SelectedOccurrenceColor":
                    SelectedOccurrenceColorChanged();
                    break;
            }
        }

        /// <summary>
        /// Scales 0–255 channels to 0–1, for example R = 128 becomes about 0.502. The colour is
        /// applied as a view override to the selected part occurrences only, and observers are told
        /// that the colour changed.
        /// </summary>
        private void SelectedOccurrenceColorChanged()
        {
            var selectedColor = ViewModel.SelectedOccurrenceColor;
            var color = new Color4f(selectedColor.R / 255d, selectedColor.G / 255d, selectedColor.B / 255d, selectedColor.A / 255d);
            foreach (var partOccurrence in CurrentSelection.GetComponentOccurrences().OfType<ICadPartOccurrence>())
            {
                partOccurrence.ViewOverrideColor = color;
                partOccurrence.NotifyObservers(null, DocUpdateType.ColorChanged);
            }
        }

        /// <summary>
        /// Points the script at the newly chosen table and clears the step selection. A
        /// user-defined plan with no rows opens the text editor straight away; any other source
        /// leaves edit mode. The rebuild at the end uses the new table.
        /// </summary>
        private void ProcessPlanDataSourceChanged()
        {
            if (animationPreventer)
            {
                return;
            }

            var attributeId = SelectedProcessPlanAttributeId();
            CadScriptDocument.SetProcessPlanTableId(attributeId, true);
            ReportCommandExecuted();
            ViewModel.SelectedProcessStep = null;
            if (attributeId == ProcessPlanningInfo.UserDefinedProcessPlanId)
            {
                if (!ViewModel.IsEditMode && CadScriptDocument.ProcessPlanningUserDefinedTable.Rows.Count == 0)
                {
                    ToggleEditing();
                }
            }
            else if (ViewModel.IsEditMode)
            {
                ExitEditMode();
            }
            CreateProcessStepTable();
        }

        /// <summary>
        /// Runs in this order: reset preview placement if needed, clear the frame selection,
        /// re-apply the view filter, and select the step's assigned occurrences unless Shift is
        /// held, so Shift keeps the current selection. It then refreshes button states and the
        /// sequence list, the description lock and highlights.
        /// </summary>
        private void SelectedProcessStepChanged()
        {
            if (settingViewFilterProgrammatically)
            {
                return;
            }

            ResetPlacementIfChanged();
            ViewSelection.SetSelectedAnimationFrame(AnimationSequenceId.InvalidId, ViewId.InvalidId);
            ViewFilterChanged();
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep != null && !(selectedStep is UnboundAnimationsProcessStep) &&
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != System.Windows.Input.ModifierKeys.Shift)
            {
                CurrentSelection.MakeCurrentSelection(Product.ProcessPlanning.GetStepAssignments(selectedStep.Process)
                    .Select(t => t.Item1).ToList());
            }
            UpdateAssignmentState();
            UpdateAnimationSequences();
            if (ViewModel.SelectedViewFilter != FilterShowPreview)
            {
                SetStepPreviewStateForFrameInSequence(selectedStep);
            }
            AdjustIsDescriptionReadOnlyProperty();
            ClearHighlights();
        }

        private void ClearHighlights()
        {
            foreach (var processStep in processStepTable)
            {
                processStep.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Runs the reset-all-placement command at most once per placement change, and only under
        /// the Preview filter.
        /// </summary>
        private void ResetPlacementIfChanged()
        {
            if (couldBeChangingPlacement && ViewModel.SelectedViewFilter == FilterShowPreview)
            {
                commandContainer.ExecuteCommand("Trans_ResetAllPlacement", null);
                couldBeChangingPlacement = false;
            }
        }

        /// <summary>
        /// Applies a step's stored scene to the view: its camera, a show-only of its visible child
        /// occurrences when there are any, per-id placements and coordinate systems including
        /// animation ones, and part colour overrides. The four matrix lists are built in the same
        /// order as ids, so each list entry matches the id at that position. It returns the visible
        /// child occurrences, or an empty array when the step is missing, the pseudo-step or the
        /// filter is not Preview.
        /// </summary>
        private ICadChildOccurrence[] SetStepPreviewStateForFrameInSequence(ProcessStep step)
        {
            if (step is UnboundAnimationsProcessStep)
            {
                return new ICadChildOccurrence[0];
            }

            var visibleChildOccurrences = new ICadChildOccurrence[0];
            if (step == null || ViewModel.SelectedViewFilter != FilterShowPreview)
            {
                return visibleChildOccurrences;
            }

            var sceneInfo = Product.ProcessPlanning.GetEffectiveAdditionalSceneInfo(lateBoundProcessPlanInformation, step.Process);
            if (sceneInfo != null)
            {
                renderView.CameraSettings = sceneInfo.CameraSettings;
                visibleChildOccurrences = sceneInfo.VisibleChildOccurrences;
                if (visibleChildOccurrences.Length != 0)
                {
                    renderView.ShowOrHideObjects(visibleChildOccurrences.Select(o => o.Id).ToList(), EHideShowMode.ShowOnly, false);
                }

                var ids = new List<int>();
                var placements = new List<Matrix4x4>();
                var coordinateSystems = new List<Matrix4x4>();
                var animationPlacements = new List<Matrix4x4>();
                var animationCoordinateSystems = new List<Matrix4x4>();
                foreach (var placementInfo in sceneInfo.PlacementInfo)
                {
                    ids.Add(placementInfo.Key.Id);
                    placements.Add(placementInfo.Value.Placement);
                    coordinateSystems.Add(placementInfo.Value.CoordinateSystem);
                    animationPlacements.Add(placementInfo.Value.AnimationPlacement);
                    animationCoordinateSystems.Add(placementInfo.Value.AnimationCoordinateSystem);
                }
                renderView.SetPlacements(ids, placements);
                renderView.SetCoordinateSystems(ids, coordinateSystems);
                renderView.SetAnimationPlacements(ids, animationPlacements);
                renderView.SetAnimationCoordinateSystems(ids, animationCoordinateSystems);

                foreach (var colorInfo in sceneInfo.ColorInfo)
                {
                    colorInfo.Key.ViewOverrideColor = colorInfo.Value;
                    colorInfo.Key.NotifyObservers(null, DocUpdateType.ColorChanged);
                }
            }
            return visibleChildOccurrences;
        }

        /// <summary>
        /// Any selection change re-evaluates which assign buttons are enabled.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs<ISelectedItem> e)
        {
            UpdateAssignmentState();
        }

        /// <summary>
        /// Sets CanAssignAdditive, CanAssignSubtractive and CanAssignCurrentPartVisibility. All
        /// three are off with no step or with a parent step. Visibility capture is allowed only
        /// under No Filter or Preview. Add and Remove are both off when any selected occurrence is
        /// a non-collapsed assembly, lies under a collapsed assembly, or has an ancestor already
        /// assigned to a step in the table.
        /// </summary>
        private void UpdateAssignmentState()
        {
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep == null)
            {
                ViewModel.CanAssignAdditive = false;
                ViewModel.CanAssignSubtractive = false;
                ViewModel.CanAssignCurrentPartVisibility = false;
                return;
            }
            if (selectedStep.Children.Count > 0)
            {
                ViewModel.CanAssignAdditive = false;
                ViewModel.CanAssignSubtractive = false;
                ViewModel.CanAssignCurrentPartVisibility = false;
                return;
            }
            var currentProcess = selectedStep.Process;
            ViewModel.CanAssignCurrentPartVisibility = ViewModel.SelectedViewFilter == FilterDoNothing ||
                                                       ViewModel.SelectedViewFilter == FilterShowPreview;
            var processPlanningInfo = Product.ProcessPlanning;
            var enumerableOfSelection = EnumerableOfCadComponentOccurrencesUsed().ToList();
            bool partsInSelection = false;
            bool assembliesInSelection = false, availableOccurrenceIsSelected = false, inUseOccurrenceIsSelected = false;
            var idsInCurrentStep = new HashSet<int>(EnumerableOfIdsInBuildout(selectedStep, true));
            var idsAvailable = GetIdsNotInStepBuildout(selectedStep);

            foreach (var component in enumerableOfSelection)
            {
                if (idsInCurrentStep.Contains(component.Id))
                {
                    inUseOccurrenceIsSelected = true;
                }

                if (idsAvailable.Contains(component.Id))
                {
                    availableOccurrenceIsSelected = true;
                }

                if (component.DagComponent is ICadAssembly assembly)
                {
                    assembliesInSelection = true;
                    if (!assembly.CollapseOnExport)
                    {
                        ViewModel.CanAssignAdditive = false;
                        ViewModel.CanAssignSubtractive = false;
                        return;
                    }
                }
                else if (component is ICadPartOccurrence)
                {
                    partsInSelection = true;
                }

                for (var p = component.Parent; p != null; p = p.Parent)
                {
                    var pAsAssembly = p.DagComponent as ICadAssembly;
                    if (pAsAssembly != null && pAsAssembly.CollapseOnExport)
                    {
                        ViewModel.CanAssignAdditive = false;
                        ViewModel.CanAssignSubtractive = false;
                        return;
                    }

                    var assignments = processPlanningInfo.GetProcessStepAssignments(p);
                    if (assignments != null && assignments.Any(a => processStepNamesToProcessSteps.ContainsKey(a.Item1)))
                    {
                        ViewModel.CanAssignAdditive = false;
                        ViewModel.CanAssignSubtractive = false;
                        return;
                    }
                }
            }

            // Add needs at least one selected occurrence that is not yet built, and Remove needs
            // at least one that is in the cumulative buildout.
            ViewModel.CanAssignAdditive = availableOccurrenceIsSelected && (partsInSelection || assembliesInSelection);
            ViewModel.CanAssignSubtractive = inUseOccurrenceIsSelected && (partsInSelection || assembliesInSelection);
            if (ViewModel.CanAssignAdditive || ViewModel.CanAssignSubtractive)
            {
                // When the selection is exactly the step's assigned occurrences, the direction all
                // of them already have is switched off. Example: the step adds A and B and the
                // selection is A and B, so Add turns off and Remove stays on.
                var assignments = processPlanningInfo.GetStepAssignments(currentProcess).ToDictionary(t => t.Item1, t => t.Item2);
                if (assignments.Count == enumerableOfSelection.Count && enumerableOfSelection.All(assignments.ContainsKey))
                {
                    if(assignments.Values.All(a => a))
                    {
                        ViewModel.CanAssignAdditive = false;
                        return;
                    }

                    if (assignments.Values.All(a => !a))
                    {
                        ViewModel.CanAssignSubtractive = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the id set for the chosen filter, syncs render visibility to it and filters the
        /// tree, with tree updates paused throughout. No Filter passes null, which clears the tree
        /// filter and leaves render visibility as it is. Preview clears clipping planes, shows the
        /// cumulative buildout, applies the step's stored scene, and lets the tree show the
        /// buildout plus the scene's visible child occurrences.
        /// </summary>
        private void ViewFilterChanged()
        {
            var state = ViewModel.SelectedViewFilter;
            treeControlObsolete.PauseUpdates();
            HashSet<int> idsToDisplay;
            var currentProcess = selectedProcess;
            switch (state)
            {
                case FilterDoNothing:
                    idsToDisplay = null;
                    break;
                case FilterShowInUse:
                    // show the buildout
                    idsToDisplay = new HashSet<int>(EnumerableOfIdsInBuildout(ViewModel.SelectedProcessStep, true));
                    ShowOrHideOccurrencesInternal(idsToDisplay);
                    break;
                case FilterShowPreview:
                    ResetPlacementIfChanged();

                    // Get out of any section views or section box stuff
                    renderView.SetClippingPlanes(new List<Plane3d>());

                    // Show the cumulative buildout (this step and previous steps)
                    var idsInCurrentStep = EnumerableOfIdsInBuildout(ViewModel.SelectedProcessStep, true).ToArray();
                    ShowOrHideOccurrencesInternal(idsInCurrentStep);

                    // Then get and set the view
                    var visibleChildOccurrences = SetStepPreviewStateForFrameInSequence(ViewModel.SelectedProcessStep);

                    idsToDisplay = new HashSet<int>(idsInCurrentStep.Concat(visibleChildOccurrences.Select(p => p.Id)));
                    break;
                case FilterShowAvailable:
                    // show the whole assembly, minus those things that are "in use"
                    idsToDisplay = GetIdsNotInStepBuildout(ViewModel.SelectedProcessStep);
                    ShowOrHideOccurrencesInternal(idsToDisplay);
                    break;
                case FilterShowSelectedStep:
                    // show the whole selection of the process step
                    idsToDisplay = EnumerableOfOccurrenceIdsInStep(currentProcess);
                    ShowOrHideOccurrencesInternal(idsToDisplay);
                    break;
                case FilterShowSelectedStepPlusAvailable:
                    idsToDisplay = GetIdsNotInStepBuildout(ViewModel.SelectedProcessStep);
                    idsToDisplay.UnionWith(EnumerableOfOccurrenceIdsInStep(currentProcess));
                    ShowOrHideOccurrencesInternal(idsToDisplay);
                    break;
                default:
                    throw new NotImplementedException("Filter " + state + " not supported.");
            }
            FilterTreeForIds(idsToDisplay);
            treeControlObsolete.ResumeUpdates();
        }

        /// <summary>
        /// Every part occurrence and every collapsed assembly occurrence, minus the step's
        /// cumulative buildout. A null step or the pseudo-step has an empty buildout, so everything
        /// assignable counts as available. Non-part occurrences are cast to assembly occurrences.
        /// </summary>
        private HashSet<int> GetIdsNotInStepBuildout(ProcessStep step)
        {
            var idsInStep = new HashSet<int>(EnumerableOfIdsInBuildout(step, true));
            var newSet = Product != null ?
                new HashSet<int>(Product.Occurrences
                    .Where(o => o is ICadPartOccurrence || ((ICadAssemblyOccurrence)o).ReferencedAssembly.CollapseOnExport)
                    .Select(o => o.Id)) :
                new HashSet<int>();
            newSet.ExceptWith(idsInStep);
            return newSet;
        }

        /// <summary>
        /// Adds every ancestor id of the shown ids so their tree parents stay visible; this changes
        /// the caller's set in place. An id not found as an occurrence is looked up as a child
        /// occurrence. The filter closure keeps a reference to the set.
        /// </summary>
        private void FilterTreeForIds(HashSet<int> idsToDisplay)
        {
            if (idsToDisplay == null)
            {
                // Clear any overrides
                treeControl.TreeVisibilityFilter = null;
            }
            else
            {
                var idsForParents = new HashSet<int>();
                foreach (int id in idsToDisplay)
                {
                    ICadOccurrence occurrence = Product.OccurrenceById(id);
                    if (occurrence == null)
                    {
                        occurrence = Product.ChildOccurrenceById(id);
                    }
                    for (var parent = occurrence.Parent; parent != null; parent = parent.Parent)
                    {
                        idsForParents.Add(parent.Id);
                    }
                }
                idsToDisplay.UnionWith(idsForParents);
                treeControl.TreeVisibilityFilter = treeItem => treeItem != null && (idsToDisplay.Contains(treeItem.EntityId) || ((int)treeItem.CadEntityType & AlwaysVisibleEntityTypes) != 0);
            }
            treeControl.RefreshTreeFilter();
        }

        /// <summary>
        /// Clamps ExpandedLevel to 0 through depth minus one and returns right after writing a
        /// clamped value; the expansion loop runs only for an in-range level. ActualLevel starts at
        /// 1, so level 0 collapses every step. Example: depth 3 and ExpandedLevel 2 expands the
        /// steps at levels 1 and 2, which shows every row.
        /// </summary>
        private void ExpandedLevelChanged()
        {
            if (ViewModel.ExpandedLevel < 0 || processStepTreeDepth == 0)
            {
                ViewModel.ExpandedLevel = 0;
                return;
            }
            if (ViewModel.ExpandedLevel > processStepTreeDepth - 1)
            {
                ViewModel.ExpandedLevel = processStepTreeDepth - 1;
                return;
            }
            foreach (var processStep in processStepTable)
            {
                processStep.IsExpanded = processStep.ActualLevel <= ViewModel.ExpandedLevel;
            }
        }

        private void ExpandLess()
        {
            ViewModel.ExpandedLevel--;
        }

        private void ExpandMore()
        {
            ViewModel.ExpandedLevel++;
        }

        #endregion

        /// <summary>
        /// Diffs the wanted ids against what is currently visible, then hides what is no longer
        /// wanted and shows what is new in one renderer call. It does nothing without a product
        /// root assembly.
        /// </summary>
        private void ShowOrHideOccurrencesInternal(IEnumerable<int> idsToDisplay)
        {
            var product = Product;
            if (product?.RootAssembly == null)
            {
                return;
            }

            var currentlyDisplayedIds = new HashSet<int>(treeObjectProvider.GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds());
            var idsToDisplaySet = new HashSet<int>(idsToDisplay);
            var idsToShow = idsToDisplaySet.Where(id => !currentlyDisplayedIds.Contains(id));
            var idsToHide = currentlyDisplayedIds.Where(id => !idsToDisplaySet.Contains(id));
            renderView.HideThenShowObjects(idsToHide.ToList(), idsToShow.ToList(), false, EHideShowMode.Show);
        }

        /// <summary>
        /// For each non-assembly occurrence, uses its own assignments if any of them names a table
        /// step, and otherwise climbs to the nearest ancestor whose assignments do. The id is
        /// included when those effective assignments name currentProcess, whether as an addition or
        /// a removal.
        /// </summary>
        private HashSet<int> EnumerableOfOccurrenceIdsInStep(LinkingText currentProcess)
        {
            var result = new HashSet<int>();
            var product = Product;
            if (product == null)
            {
                return new HashSet<int>();
            }
            var processPlanningInfo = product.ProcessPlanning;
            foreach (var occurrence in product.Occurrences)
            {
                if (occurrence.DagComponent is ICadAssembly)
                {
                    continue;
                }
                var stepAssignments = processPlanningInfo.GetProcessStepAssignments(occurrence).ToArray();
                var parent = occurrence.Parent;
                while (parent != null && (stepAssignments.Length == 0
                                          || stepAssignments.All(t => !processStepNamesToProcessSteps.ContainsKey(t.Item1))))
                {
                    stepAssignments = processPlanningInfo.GetProcessStepAssignments(parent).ToArray();
                    parent = parent.Parent;
                }

                if (stepAssignments.Any(t => t.Item1 == currentProcess))
                {
                    result.Add(occurrence.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Delegates to the plan using the late-bound information from the last rebuild and the
        /// step's level as written in the table; cumulative also counts earlier steps. It is empty
        /// for no step or the pseudo-step.
        /// </summary>
        private IEnumerable<int> EnumerableOfIdsInBuildout(ProcessStep step, bool cumulative = true)
        {
            if (step == null || step is UnboundAnimationsProcessStep)
            {
                return Enumerable.Empty<int>();
            }
            return Product.ProcessPlanning.GetOccurrenceIdsInBuildout(lateBoundProcessPlanInformation, step.Process, step.UserSpecifiedLevel, cumulative);
        }

        /// <summary>
        /// Ids the step records as removed, that is assignments whose add flag is false.
        /// </summary>
        private IEnumerable<int> EnumerableOfOtherIdsUsed(ProcessStep step)
        {
            if (step == null || step is UnboundAnimationsProcessStep)
            {
                return Enumerable.Empty<int>();
            }
            return Product.ProcessPlanning.GetStepAssignments(step.Process).Where(t => !t.Item2).Select(t => t.Item1.Id);
        }

        /// <summary>
        /// Makes ViewModel.AnimationSequences hold exactly the sequences bound to the selected
        /// step, in script order. Dropped sequences are unsubscribed and new ones subscribed, so
        /// SequenceDefinitionChanged tracks only listed sequences. The list is cleared and refilled
        /// only if sorting changed the order, which avoids resetting the view when nothing moved.
        /// </summary>
        private void UpdateAnimationSequences()
        {
            // Grab the animation sequences that match the selected step, then see if we have to clear out
            // any that are shown, and also what new ones are present that need to be added into the collection

            if (changingWhichAnimationIsSelected)
            {
                return;
            }
            var sequences = ViewModel.AnimationSequences;
            var script = CadScriptDocument;
            if (script != null)
            {
                var matchingSequences = EnumerableOfExistingSequences(ViewModel.SelectedProcessStep);
                // Iterates over a copy because RemoveSequence changes the live collection.
                foreach (var sequence in new ObservableCollection<IAnimationSequence>(sequences))
                {
                    if (matchingSequences.All(s => s.Id != sequence.Id))
                    {
                        RemoveSequence(sequences, sequence);
                    }
                }
                foreach (var sequence in from potentialSequence in matchingSequences
                                         where !sequences.Contains(potentialSequence)
                                         select potentialSequence)
                {
                    sequences.Add(sequence);
                    sequence.SequenceChanged += SequenceDefinitionChanged;
                }
                var sequenceList = new List<IAnimationSequence>(sequences);
                sequenceList.Sort((s, t) => script.Animations.IndexOf(s) -
                                            script.Animations.IndexOf(t));
                if (sequenceList.Where((s, i) => !ReferenceEquals(s, sequences[i])).Any())
                {
                    sequences.Clear();
                    foreach (var sequenceToAdd in sequenceList)
                    {
                        sequences.Add(sequenceToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// For the pseudo-step, returns every sequence whose binding is not valid against the
        /// current table. For any other step, returns sequences whose key equals the step name and
        /// whose column equals the step's source column. With no step selected both are null, so
        /// only sequences with a null key and column match.
        /// </summary>
        private IAnimationSequence[] EnumerableOfExistingSequences(ProcessStep selectedStep)
        {
            var table = UserDefinedTable;
            bool matchAll = selectedStep is UnboundAnimationsProcessStep;
            var process = selectedStep?.Process;
            var sourceColumnName = selectedStep?.SourceColumnName;
            return (from animation in CadScriptDocument.Animations
                    let binding = animation.WorkInstructionBinding
                    let keyValue = LinkingText.From(binding.KeyValue)
                    where matchAll
                        ? !binding.IsValid(table)
                        : Equals(keyValue, process) && Equals(binding.ColumnName, sourceColumnName)
                    select animation).ToArray();
        }

        /// <summary>
        /// Before a project opens, empties the shown sequence list, unsubscribing each one, and
        /// blocks UpdateAnimationSequences until CommandExecuted clears the flag.
        /// </summary>
        private void CommandExecuting(object sender, CommandExecuteEventArgs e)
        {
            if(e.CommandInstanceName=="Trans_OpenProject")
            {
                changingWhichAnimationIsSelected = true;
                var animationSequences = ViewModel.AnimationSequences;
                if (animationSequences!=null)
                {
                    foreach (var sequence in new ObservableCollection<IAnimationSequence>(animationSequences))
                    {
                        RemoveSequence(animationSequences, sequence);
                    }
                }
            }
        }

        /// <summary>
        /// Switches on the command name, not the instance name used in CommandExecuting.
        /// Project-level commands reset the cache, edit mode, table, buttons, sequences and frame
        /// selection. Attribute changes only rebuild the table, reorganize actions drop assignments
        /// on assemblies that no longer collapse, and frame and visibility commands re-check
        /// animation problems.
        /// </summary>
        private void CommandExecuted(object sender, CommandExecuteEventArgs e)
        {
            switch (e.CommandName)
            {
                case "NewProject":
                case "RefreshAll":
                case "ImportFile":
                case "OpenProject":
                case "RefreshImport":
                case "AddUpdateAttributesInRecipe":
                    processStepAnimationFrameOccurrenceVisibilityCache.Clear();
                    ViewModel.CanAddAnimations = Product != null && Product.PartCount > 0;
                    ExitEditMode();
                    CreateProcessStepTable();
                    UpdateAssignmentState();
                    changingWhichAnimationIsSelected = false;
                    UpdateAnimationSequences();
                    ViewModel.SelectedAnimationFrameInfo = new AnimationSequenceFrameInfo(null, null);
                    SetFrameDirtyStates(null);
                    break;
                case "ClearChangeAttributesAction":
                case "RemoveAttributes":
                case "ChangeAttributes":
                    CreateProcessStepTable();
                    break;
                case "ApplyReorganizeAction":
                case "ClearReorganizeAction":
                    DeleteProcessStepChangedInfo();
                    UpdateAssignmentState();
                    break;
                case "UpdateAnimationFrame":
                case "InsertDuplicateAnimationFrame":
                    UpdateAnimationSequence(ViewModel.SelectedProcessStep, new Dictionary<int, ICadOccurrence[]>());
                    break;
                case "MakeHiddenInAnimationSequence":
                case "Trans_MakeHiddenInAllAnimationSequences":
                case "MakeVisibleInAnimationSequence":
                case "Trans_MakeVisibleInAllAnimationSequences":
                    foreach (var processStep in processStepTable)
                    {
                        UpdateAnimationSequence(processStep, new Dictionary<int, ICadOccurrence[]>());
                    }
                    break;
            }

            // The guard blocks only SelectedProcessStepChanged; setting SelectedViewFilter still
            // runs ViewFilterChanged and UpdateAssignmentState through ViewModel_PropertyChanged.
            if (e.CommandName == "NewProject" || e.CommandName == "OpenProject") 
            {
                settingViewFilterProgrammatically = true;
                ViewModel.SelectedProcessStep = null;
                ViewModel.SelectedViewFilter = FilterDoNothing;
                settingViewFilterProgrammatically = false;
            }
        }

        /// <summary>
        /// Removes assignments to table steps from every occurrence of an assembly that does not
        /// collapse on export, since such assemblies cannot carry assignments. If anything was
        /// removed, the plan is re-executed, the table rebuilt and the removals reported.
        /// </summary>
        private void DeleteProcessStepChangedInfo()
        {
            if (Product == null)
            {
                return;
            }
            var removed = new Dictionary<string, LinkingText>();
            var processPlanningInfo = Product.ProcessPlanning;
            foreach (var assembly in Product.Assemblies.Where(a => !a.CollapseOnExport))
            {
                foreach (var occurrence in Product.GetOccurrencesForEntity(assembly.Id))
                {
                    foreach (var process in processPlanningInfo.GetProcessStepAssignments(occurrence))
                    {
                        var key = process.Item1;
                        if (!processStepNamesToProcessSteps.ContainsKey(key)) { continue; }

                        if (CadScriptDocument.UnassignFromProcessStep(key, occurrence, Product))
                        {
                            var name = (string)occurrence.GetAttributeValue(StandardAttributeIds.OccurrenceName) ?? "";
                            // Keyed by occurrence name, so when several removed occurrences share
                            // a name only the last one appears in the message.
                            removed[name] = key;
                        }
                    }
                }
            }
            if (removed.Count > 0)
            {
                CadScriptDocument.ExecuteProcessPlanningCommand();
                string message =
                    removed.Aggregate(
                        "The following unassignment has been made because the assembly is no longer collapsed:\r\n",
                        (s, t) => s + $"Occurrence '{t.Key}', Process Step '{t.Value}'\r\n");
                CreateProcessStepTable();
                userInputService.HandlePostToolApply(
                    CoreScriptOutputArgs.SucceededArgs, true);
                userInputService.ShowErrorMessage(message);
            }
        }

        /// <summary>
        /// Rebuilds the step tree and lists from the plan table, then re-selects the previously
        /// selected step by name, or nothing if that name is gone. It flags parent steps that carry
        /// assignments, expands every level, and clears scene info for names no longer in the
        /// table. The guard is released before the plan command runs, so a nested call returns at
        /// once while the guard is held.
        /// </summary>
        private void CreateProcessStepTable()
        {
            if(animationPreventer)
            {
                return;
            }

            animationPreventer = true;

            processStepTreeDepth = 0;
            var currentProcess = selectedProcess;
            var processPlan = ViewModel.ProcessPlan;

            settingViewFilterProgrammatically = true;
            // Clearing runs under the guard so that any selection change it raises does not reach
            // SelectedProcessStepChanged.
            processPlan.Clear();
            settingViewFilterProgrammatically = false;
            processStepNamesToProcessSteps.Clear();
            processStepTable.Clear();

            var mutableStackOfUnclosedProcessSteps = new Stack<ProcessStep>();

            // Without a product, empty late-bound information is used, so buildout queries get no
            // table.
            lateBoundProcessPlanInformation = Product == null
                ? new LateBoundProcessPlanInformation(null, null, null)
                : Product.ProcessPlanning.GetLateBoundProcessPlanInformation(Product);
            DynamicAttributeId attributeId;
            // Also refreshes the data-source list and choice; the plan is read-only unless it is
            // the user-defined table.
            GetSelectedProcessPlanAttributeId(out attributeId);
            var userDefinedProcessPlan = attributeId == ProcessPlanningInfo.UserDefinedProcessPlanId;
            ViewModel.IsReadOnly = !userDefinedProcessPlan;
            AdjustIsDescriptionReadOnlyProperty();

            CreateProcessStepsForTable(lateBoundProcessPlanInformation.Table, mutableStackOfUnclosedProcessSteps, processPlan);

            if (currentProcess != null)
            {
                ProcessStep newlySelectedProcessStep;
                processStepNamesToProcessSteps.TryGetValue(currentProcess, out newlySelectedProcessStep);
                settingViewFilterProgrammatically = true;
                ViewModel.SelectedProcessStep = newlySelectedProcessStep;
                settingViewFilterProgrammatically = false;
            }
            else
            {
                settingViewFilterProgrammatically = true;
                ViewModel.SelectedProcessStep = null;
                settingViewFilterProgrammatically = false;
            }

            UpdateAnimationSequences();

            foreach (var processStep in processStepTable)
            {
                // A step with children that also has its own assignments is flagged.
                processStep.HasBadAssignment = processStep.Children.Count > 0 && (processStep.HasAssignments);
            }

            // Depth minus one is the highest level ExpandedLevelChanged accepts, so every parent
            // starts expanded.
            ViewModel.ExpandedLevel = processStepTreeDepth - 1;

            bool someCleared = false;
            if (Product != null && Product.ProcessPlanning != null && Product.ProcessPlanning.AdditionalSceneInfoCollection != null)
            {
                foreach (var pair in Product.ProcessPlanning.AdditionalSceneInfoCollection)
                {
                    if(processStepTable.FindIndex(s=>pair.Key.Equals(s.Process))<0)
                    {
                        CadScriptDocument.ChangeProcessStepSceneInfo(pair.Key, null);
                        someCleared = true;
                    }
                }
            }

            animationPreventer = false;

            if (someCleared)
            {
                CadScriptDocument.ExecuteProcessPlanningCommand();
                ReportCommandExecuted();
            }
        }

        private void AdjustIsDescriptionReadOnlyProperty()
        {
            ViewModel.IsDescriptionReadOnly = ViewModel.IsReadOnly ||
                                              ViewModel.SelectedProcessStep == null ||
                                              ViewModel.IsEditMode;
        }

        /// <summary>
        /// Rebuilds the data-source list as the empty entry, "Create Process Steps Here", then
        /// every workspace attribute of DataTable type, and selects the entry matching the plan's
        /// current id. An unknown id selects the empty entry and yields InvalidId. With no product
        /// root or script, the list is emptied and the id is InvalidId.
        /// </summary>
        private void GetSelectedProcessPlanAttributeId(out DynamicAttributeId attributeId)
        {
            if (Product?.RootAssembly == null || CadScriptDocument == null)
            {
                attributeId = DynamicAttributeId.InvalidId;
                ViewModel.ProcessPlanDataSources.Clear();
                ViewModel.ProcessPlanDataSource = null;
                return;
            }
            ViewModel.ProcessPlanDataSource = null;
            ViewModel.ProcessPlanDataSources.Clear();
            ViewModel.ProcessPlanDataSources.Add("");
            ViewModel.ProcessPlanDataSources.Add("Create Process Steps Here");
            foreach (var type in StandardDynamicObjectTypes.WorkspaceType.Attributes.Where(t =>
                                                                                            typeof (DataTable) ==
                                                                                            t.DataType))
            {
                ViewModel.ProcessPlanDataSources.Add(type.DisplayName);
            }
            if (Product.ProcessPlanning.ProcessPlanAttributeId == ProcessPlanningInfo.UserDefinedProcessPlanId)
            {
                ViewModel.ProcessPlanDataSource = "Create Process Steps Here";
                attributeId = ProcessPlanningInfo.UserDefinedProcessPlanId;
            }
            else
            {
                var matching = StandardDynamicObjectTypes.WorkspaceType.GetAttribute(Product.ProcessPlanning.ProcessPlanAttributeId);
                if (matching != null)
                {
                    ViewModel.ProcessPlanDataSource = matching.DisplayName;
                    attributeId = matching.Id;
                }
                else
                {
                    ViewModel.ProcessPlanDataSource = "";
                    attributeId = DynamicAttributeId.InvalidId;
                }
            }
        }

        /// <summary>
        /// Enumerate the rows in the Process Table
        /// </summary>
        /// <param name="table"></param>
        private void CreateProcessStepsForTable(DataTable table, Stack<ProcessStep> stack, BindingList<ProcessStep> overallContainer)
        {
            // See if we have any animations that do not have associated process steps. We may have ones from 
            // recipe 1 that doesn't have process steps while recipe 2 might have been opened.

            int processStepIndex = 0;

            // Sequences bound to nothing in this table still need a row, so a pseudo-step is
            // placed first and takes index 0.
            if (CadScriptDocument.Animations.Any(sequence => !sequence.WorkInstructionBinding.IsValid(table)))
            {
                // Add an element to the ProcessStepTable, flag it as being 
                // special so that we can tell the user what's going on when they go 
                // to click on other steps in the table (we need to display these animations even if we 
                // switch to another process step or none)

                var unboundStep = new UnboundAnimationsProcessStep(ViewModel);
                overallContainer.Add(unboundStep);
                processStepNamesToProcessSteps.Add(unboundStep.Process, unboundStep);
                processStepTable.Add(unboundStep);

                processStepIndex++;
            }

            ViewModel.OrphanedStepAssignments.Clear();
            var processStepAssignments = new Dictionary<int, ICadOccurrence[]>();
            if (table != null)
            {
                // Used as a set of the bindings in use, so a step's HasAnimation is one lookup.
                var animationWorkInstructions =
                    new Dictionary<KeyCellBinding, bool>();
                foreach (var sequence in CadScriptDocument.Animations)
                {
                    animationWorkInstructions[sequence.WorkInstructionBinding] = true;
                }

                // Only these column types are read as levels; otherwise every step gets level 1.
                var validLevelColumn = table.Columns.Contains("Level")
                                     && (table.Columns["Level"].DataType == typeof (int)
                                         || table.Columns["Level"].DataType == typeof (double)
                                         || table.Columns["Level"].DataType == typeof (string)
                                         || table.Columns["Level"].DataType == typeof(LinkingText));

                // The first column holds the step names and is the source column for animation
                // bindings.
                var sourceColumnHeader = table.Columns.Count > 0 ? table.Columns[0].ColumnName : null;

                if (sourceColumnHeader != null)
                {
                    var processPlanningInfo = Product.ProcessPlanning;
                    for (var i = 0; i < table.Rows.Count; ++i)
                    {
                        DataRow row = table.Rows[i];
                        var stepName = LinkingText.From(row[0]);

                        // make sure this is not a duplicate name
                        if (!processStepNamesToProcessSteps.ContainsKey(stepName))
                        {
                            var hasAssignments = processPlanningInfo.HasAssignments(stepName);
                            var step = CreateProcessStepForTableRow(table, stack, overallContainer, validLevelColumn,
                                                                    row, stepName, processStepIndex,
                                                                    sourceColumnHeader,
                                                                    animationWorkInstructions,
                                                                    hasAssignments
                                );

                            ++processStepIndex;
                            processStepNamesToProcessSteps.Add(stepName, step);
                            processStepTable.Add(step);
                            // One visibility map is shared by all steps' checks within a rebuild.
                            UpdateAnimationSequence(step, processStepAssignments);
                        }
                    }
                }

                // Names that have assignments but no row in the current table are listed as
                // orphaned.
                foreach (var assignedStepName in Product.ProcessPlanning.AssignedSteps)
                {
                    if (!processStepNamesToProcessSteps.ContainsKey(assignedStepName))
                    {
                        ViewModel.OrphanedStepAssignments.Add(assignedStepName);
                    }
                }
            }

            ViewModel.IsOrphanedStepAssignmentsEnabled = ViewModel.OrphanedStepAssignments.Count > 0;
            // The count includes the pseudo-step when it exists.
            ViewModel.ProcessPlanItemsCount = processStepIndex;
        }

        /// <summary>
        /// Uses the Description column when it exists. Otherwise it joins columns 1 to the last
        /// with ", ", for example "Drill, 5" for columns Step, Tool, Time. With a single column the
        /// loop is skipped and the step name itself becomes the description.
        /// </summary>
        private ProcessStep CreateProcessStepForTableRow(DataTable table, Stack<ProcessStep> stack, BindingList<ProcessStep> overallContainer, bool validLevelColumn, DataRow row,
            LinkingText stepName, int processStepIndex, string sourceColumnHeader,
            Dictionary<KeyCellBinding, bool> animationWorkInstructions, bool hasAssignments)
        {
            var level = CalculatePlanningLevel(validLevelColumn, row);

            LinkingText description = null;
            // now add this process step data to the table
            if (table.Columns.Contains("Description"))
            {
                description = LinkingText.From(row["Description"]);
            }
            else
            {
                description = new LinkingText();
                for (var n = 1; n < table.Columns.Count - 1; ++n)
                {
                    description.Add(row[n]?.ToString() + ", ");
                }
                description.Add(row[table.Columns.Count - 1].ToString());
            }

            var hasSceneInfo = Product.ProcessPlanning.GetAdditionalSceneInfo(stepName) != null;
            var processStep = new ProcessStep(ViewModel, stepName, level, processStepIndex, hasAssignments, sourceColumnHeader, description, hasSceneInfo);
            var actualLevel = AddChildStepIfPossible(stack, overallContainer, processStep, level);

            processStep.ActualLevel = actualLevel;
            // Depends on KeyCellBinding equality with the bindings collected from all sequences.
            processStep.HasAnimation = animationWorkInstructions.ContainsKey(new KeyCellBinding(sourceColumnHeader, stepName));
            return processStep;
        }

        /// <summary>
        /// Converts through the cell's text. "2", an int 2 or a double 2 give 2, while "2.5", an
        /// empty cell or any other value that fails to parse logs a line and falls back to 1.
        /// Without a usable level column the level is 1.
        /// </summary>
        private static int CalculatePlanningLevel(bool levelHeaderExists, DataRow row)
        {
            if (levelHeaderExists)
            {
                try
                {
                    return Convert.ToInt32(row["Level"].ToString());
                }
                catch (Exception)
                {
                    Console.WriteLine("could not get level");
                }
            }
            return 1;
        }

        /// <summary>
        /// Places the step in the tree using a stack of open ancestors and returns its real depth.
        /// Example with levels 1, 2, 3, 2, 1: A is a root; B is a child of A; C a child of B; D
        /// pops C and B and becomes a child of A at depth 2; E pops everything and becomes a root.
        /// Gaps collapse, so levels 1 then 5 give depth 2.
        /// </summary>
        private int AddChildStepIfPossible(Stack<ProcessStep> stack, BindingList<ProcessStep> overallContainer, ProcessStep currentStep, int level)
        {
            if (stack.Count == 0)
            {
                // we haven't added any parents yet. 
                overallContainer.Add(currentStep);
                stack.Push(currentStep);
            }
            else if (level > stack.Peek().UserSpecifiedLevel)
            {
                // the current process is a child of the process at the top of the stack.
                stack.Peek().AddChild(currentStep);
                stack.Push(currentStep);
            }
            else
            {
                do
                {
                    //The current process is either a sibling of the process on the top of the stack or at a higher level.
                    stack.Pop();
                } while (stack.Count > 0 && level <= stack.Peek().UserSpecifiedLevel);

                if (stack.Count == 0)
                {
                    // the process is at a higher level than all of the ancestors. 
                    overallContainer.Add(currentStep);
                }
                else
                {
                    // the process is at the same level as the item at the top of the stack.
                    stack.Peek().AddChild(currentStep);
                }
                stack.Push(currentStep);
            }

            int actualLevel = stack.Count;
            if (actualLevel > processStepTreeDepth)
            {
                processStepTreeDepth = actualLevel;
            }

            return actualLevel;
        }

        #region AnimationSequenceFrameActions

        /// <summary>
        /// Only CanExecute changes matter: they become the selection's dirty flag and are pushed to
        /// every frame.
        /// </summary>
        private void AnimationUpdateFrameCommand_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(animationUpdateFrameCommand.CanExecute))
            {
                ViewSelection.IsAnimationFrameDirty = animationUpdateFrameCommand.CanExecute;
                SetFrameDirtyStates(null);
            }
        }

        /// <summary>
        /// Ignored during playback, for the null placeholder and with no product.
        /// </summary>
        private void SelectedAnimationFrameInfoChanged()
        {
            if (playingAnimationSequence != null || ViewModel.SelectedAnimationFrameInfo.Frame == null || Product == null)
            {
                return;
            }
            SetFrame(false, ViewModel.SelectedAnimationFrameInfo.Sequence, ViewModel.SelectedAnimationFrameInfo.Frame);
        }

        /// <summary>
        /// Pushes the changed sequence into the script. When a frame's UseThisCamera changes, that
        /// frame is selected if it is not already. Turning the flag off applies the product-side
        /// camera; turning it on copies the current camera into the frame and pushes the sequence
        /// again.
        /// </summary>
        private void SequenceDefinitionChanged(object sender, AnimationSequenceChangedEventArgs e)
        {
            if (settingAnimationProblemFlags)
            {
                return;
            }

            var sequence = (IAnimationSequence)sender;
            var changedFrame = e.ChangedFrame;
            UpdateAnimationSequence(sequence);
            if (changedFrame != null && e.ChangedPropertyName == "UseThisCamera")
            {
                if (ViewSelection.AnimationFrameContainedViewId != changedFrame.ContainedView.ViewId)
                {
                    SetFrame(false, sequence, changedFrame);
                }
                if (!changedFrame.UseThisCamera)
                {
                    ChangeCameraSettingsForAnimationFrame(changedFrame, sequence);
                    return;
                }
                changedFrame.ContainedView.CopySettingsFrom(renderController.MvcView.CameraSettings);
                UpdateAnimationSequence(sequence);
            }
        }

        /// <summary>
        /// With selectViewAndCamera, the selection is first reset to invalid ids, so setting the
        /// same frame again still goes through a change. The frame's camera is then applied, the
        /// selection marked clean and the per-frame dirty flags re-derived.
        /// </summary>
        private void SetFrame(bool selectViewAndCamera, IAnimationSequence sequence, IAnimationFrame frame)
        {
            var viewId = frame?.ContainedView.ViewId ?? ViewId.InvalidId;
            if (selectViewAndCamera)
            {
                ViewSelection.SetSelectedAnimationFrame(AnimationSequenceId.InvalidId, ViewId.InvalidId);
            }

            ViewSelection.SetSelectedAnimationFrame(sequence.Id, viewId);
            
            ViewModel.SelectedAnimationFrameInfo = new AnimationSequenceFrameInfo(sequence, frame);

            SetViewAndCameraForFrameAndSequence(ViewSelection.AnimationSequenceId, ViewSelection.AnimationFrameContainedViewId);

            ViewSelection.IsAnimationFrameDirty = false;
            SetFrameDirtyStates(null);
        }

        /// <summary>
        /// A frame that keeps its own camera is left as it is here; frames without one take the
        /// product-side camera.
        /// </summary>
        private void SetViewAndCameraForFrameAndSequence(AnimationSequenceId animationSequenceid, ViewId viewId)
        {
            var sequence = CadScriptDocument.GetAnimationById(animationSequenceid);
            var frame = sequence.GetFrame(viewId);

            if (frame != null && !frame.UseThisCamera)
            {
                SetFrameState(sequence, frame);
            }
        }

        /// <summary>
        /// Applies the frame's stored view as the camera when it uses its own camera, and otherwise
        /// the camera of the product-side frame with the same ids.
        /// </summary>
        private void SetFrameState(IAnimationSequence sequence, IAnimationFrame frame)
        {
            if (!frame.UseThisCamera)
            {
                ChangeCameraSettingsForAnimationFrame(frame, sequence);
                return;
            }
            renderController.MvcView.CameraSettings = frame.ContainedView;
        }

        private void ChangeCameraSettingsForAnimationFrame(IAnimationFrame frame, IAnimationSequence sequence)
        {
            var anotherIFrameView = Product.GetAnimationFrameById(sequence.Id, frame.ContainedView.ViewId);
            var newCameraSettings = anotherIFrameView.CameraSettings;

            renderController.MvcView.CameraSettings = newCameraSettings;
        }

        /// <summary>
        /// A value forces every real frame to that state. Null marks only the selected frame as
        /// dirty, and only while the update-frame command can execute. Example: with frame X
        /// selected and the command enabled, X becomes dirty and all others clean.
        /// </summary>
        private void SetFrameDirtyStates(bool? dirtyState)
        {
            var sequences = ViewModel.AnimationSequences;
            if (sequences == null)
            {
                return;
            }
            foreach (var sequence in sequences)
            {
                foreach (var frame in sequence.Frames)
                {
                    if (frame != null)
                    {
                        if (dirtyState.HasValue)
                        {
                            frame.IsDirty = dirtyState.Value;
                        }
                        else
                        {
                            frame.IsDirty = frame.ContainedView.ViewId == ViewSelection.AnimationFrameContainedViewId && animationUpdateFrameCommand.CanExecute;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Unsubscribing here keeps change events from sequences no longer shown out of
        /// SequenceDefinitionChanged.
        /// </summary>
        private void RemoveSequence(ICollection<IAnimationSequence> sequences, IAnimationSequence sequence)
        {
            sequences.Remove(sequence);
            sequence.SequenceChanged -= SequenceDefinitionChanged;
        }

        /// <summary>
        /// Updates the sequence in the script if it exists there and adds it otherwise, then marks
        /// the project unsaved; it does nothing without a product.
        /// </summary>
        private void UpdateAnimationSequence(IAnimationSequence sequence)
        {
            var script = CadScriptDocument;
            var product = Product;
            var document = appController.CadDocument;
            if (product == null)
            {
                return;
            }

            var cadAnimations = script.GetAnimationById(sequence.Id);
            if (cadAnimations != null)
            {
                script.UpdateAnimationSequence(sequence, document);
            }
            else
            {
                script.AddAnimationSequence(sequence, product);
            }
            commandContainer.SetVariable("IsProjectSaved", false);
        }

        /// <summary>
        /// Selects the occurrences visible in the context frame that are hidden in the selected
        /// step's cumulative buildout. Both visibility maps share one occurrence map. It does
        /// nothing without a selected step or a context frame.
        /// </summary>
        private void SelectComponentsNotInBuildout()
        {
            var selectedStep = ViewModel.SelectedProcessStep;
            if (selectedStep == null)
            {
                return;
            }

            var viewId = currentViewId;
            var frame = CadScriptDocument.GetAnimationFrameById(viewId);
            if (frame == null)
            {
                return;
            }

            var occurrenceMap = new Dictionary<int, ICadOccurrence[]>();
            var currentStepBuildoutIds = EnumerableOfIdsInBuildout(selectedStep, true);
            var visibilityMapInCurrentStep = new EntityVisibilityMap(
                currentStepBuildoutIds,
                appController.CadDocument, occurrenceMap);

            var visibilityMapInFrame = new EntityVisibilityMap(
                frame.ContainedView.EntitiesToShow,
                appController.CadDocument, occurrenceMap, null);
            var mismatches = from entity in visibilityMapInFrame.AllVisibleOccurrences
                             where !visibilityMapInCurrentStep.IsOccurrenceVisible(entity)
                             && visibilityMapInCurrentStep.GetVisibility((ICadOccurrence)entity) == EHideFlag.Hidden
                             select entity;
            CurrentSelection.MakeCurrentSelection(from mismatch in mismatches select (ICadOccurrence)mismatch);
        }

        /// <summary>
        /// Sets HasAnimationProblem on every real frame bound to the step, and on the step itself,
        /// by checking whether any part a frame shows is hidden in the step's buildout. If nothing
        /// is assigned anywhere and the buildout is empty, frames are cleared rather than checked.
        /// </summary>
        private void UpdateAnimationSequence(ProcessStep processStep,
            Dictionary<int, ICadOccurrence[]> visibilityUpdateMap)
        {
            if (processStep == null || processStep is UnboundAnimationsProcessStep)
            {
                return;
            }

            var sequences = EnumerableOfExistingSequences(processStep).ToArray();
            int sequenceCount = sequences.Length;
            if (sequenceCount == 0)
            {
                // Turn off the warning flag (in case it exists) since we don't have animations now
                processStep.HasAnimationProblem = false;
                return;
            }

            // set up a timeout
            var timeout = new TimeSpan(0, 5, 0);
            var timer = new Stopwatch();
            timer.Start();

            // We are trying to see if the sequences are still valid. Do this by looking at what 
            // parts are visible in the buildout of the process step, then seeing if they match 
            // the visibility for the frames that were added.

            var useJustCurrentProcess = EnumerableOfIdsInBuildout(processStep, true).ToArray();
            // Two maps: one of the step's cumulative buildout alone, and one that also includes
            // what the step records as removed.
            var visibilityMapJustCurrentProcess = new EntityVisibilityMap(
                useJustCurrentProcess,
                appController.CadDocument, visibilityUpdateMap);

            var otherComponentBuildoutIds = EnumerableOfOtherIdsUsed(processStep);
            var visibilityMapForOtherComponents = new EntityVisibilityMap(
                useJustCurrentProcess.Concat(otherComponentBuildoutIds),
                appController.CadDocument, visibilityUpdateMap);
            var previousAssignmentsUsed = useJustCurrentProcess.Length > 0 ||
                                          Product.ProcessPlanning.IsAnyOccurrenceAssociatedWithAProcessStep;

            var anyMismatches = false;

            // We will keep track of frames in other sequences, so that we know whether we are at the
            // last frame in the sequence or not. This will tell us which visibility map the frame
            // should be compared against.
            var numberOfFramesInFutureSequences = new int[sequenceCount];
            var numberOfFramesInFollowingSequences = 0;
            for (var sequenceIndex = sequenceCount - 1; sequenceIndex >= 0; --sequenceIndex)
            {
                numberOfFramesInFollowingSequences += sequences[sequenceIndex].Frames.Count - 1;
                numberOfFramesInFutureSequences[sequenceIndex] = numberOfFramesInFollowingSequences;
            }

            for (var i = 0; i < sequenceCount; ++i)
            {
                var sequence = sequences[i];
                var numberOfFrames = sequence.Frames.Count - 1;
                var lastFrameIndexInSequence = numberOfFrames - 1;

                var isLastSequence = i == sequenceCount - 1;

                for (var j = 0; j < numberOfFrames; ++j)
                {
                    var frame = sequence.Frames[j];
                    if (timer.Elapsed > timeout)
                    {
                        Console.WriteLine(
                            "Abandoning animation warning update because it is taking too long.");
                        LoggingDocument.LogError("Abandoning animation warning update because it is taking too long.");
                        return;
                    }
                    if (previousAssignmentsUsed)
                    {
                        // The final frame of the last sequence that has frames is checked against
                        // the buildout alone; every other frame is checked against the buildout
                        // plus removals. Example: with real counts 2, 0, 0, frame 1 of sequence 0
                        // is final because slot 1 is 0.
                        var isLastFrameInSequenceAndLastSequence = j == lastFrameIndexInSequence &&
                                                                   (isLastSequence ||
                                                                    numberOfFramesInFutureSequences[i + 1] == 0);
                        settingAnimationProblemFlags = true;
                        frame.HasAnimationProblem =
                            FrameHasProblem(frame.ContainedView, isLastFrameInSequenceAndLastSequence ?
                            visibilityMapJustCurrentProcess : visibilityMapForOtherComponents, visibilityUpdateMap);
                        settingAnimationProblemFlags = false;
                        if (frame.HasAnimationProblem)
                        {
                            anyMismatches = true;
                        }
                    }
                    else
                    {
                        frame.HasAnimationProblem = false;
                    }
                }
            }

            processStep.HasAnimationProblem = anyMismatches;
        }

        /// <summary>
        /// A view with nothing to show is never a problem. Otherwise the cached snapshot is reused
        /// while its update count matches the view's and rebuilt when it does not, then checked
        /// against the given map.
        /// </summary>
        private bool FrameHasProblem(INamedView entityView, EntityVisibilityMap visibilityMapForOtherComponents, Dictionary<int, ICadOccurrence[]> visibilityUpdateMap)
        {
            if (entityView.EntitiesToShowCount == 0)
            {
                return false;
            }

            AnimationFrameVisibilityData visibilityData;
            processStepAnimationFrameOccurrenceVisibilityCache.TryGetValue(entityView.ViewId, out visibilityData);
            if ((visibilityData != null) && (visibilityData.VisibilityUpdateCount != entityView.VisibilityUpdateCount))
            {
                visibilityData = null;
            }
            if (visibilityData == null)
            {
                visibilityData = new AnimationFrameVisibilityData(new EntityVisibilityMap(
                        entityView.EntitiesToShow,
                        appController.CadDocument, visibilityUpdateMap, null).AllVisibleOccurrences.OfType<ICadComponentOccurrence>()
                        .ToArray(), entityView.VisibilityUpdateCount, entityView.EntitiesToShowCount);
                processStepAnimationFrameOccurrenceVisibilityCache[entityView.ViewId] = visibilityData;
            }

            return EntityVisibilityBufferHasProblem(visibilityData.ShownCollectionCount, visibilityData.Shown, visibilityMapForOtherComponents);
        }

        /// <summary>
        /// An occurrence counts as a problem only when the map reports it not visible and its flag
        /// is Hidden, so partly visible occurrences never count.
        /// </summary>
        private bool EntityVisibilityBufferHasProblem(int numberOfShownEntities, IEnumerable<ICadComponentOccurrence> shownEntities, EntityVisibilityMap visibilityMapForCurrentWorkspaceComponents)
        {
            if (numberOfShownEntities == 0)
            {
                return false;
            }

            // See if any of the things that are shown in this configuration are hidden in the current visibility map 
            return
                shownEntities.Any(
                    shownEntity => !visibilityMapForCurrentWorkspaceComponents.IsOccurrenceVisible(shownEntity) && visibilityMapForCurrentWorkspaceComponents.GetVisibility(shownEntity) == EHideFlag.Hidden);
        }

        /// <summary>
        /// The cast requires the variable to hold a ViewId, which the constructor and
        /// HandleAnimationContextItemSet ensure.
        /// </summary>
        private ViewId currentViewId => (ViewId) commandContainer.GetVariable("ContextAnimationFrame");

        /// <summary>
        /// Moves the sequence holding the context frame by offset within the shown list, for
        /// example from index 1 to 2 for +1, and does nothing at either end. The change is made by
        /// reordering the two sequences' command args in the first AnimationCmd command. Every
        /// animation's counter is then bumped, the animation script regenerated and the list
        /// re-sorted to the new script order.
        /// </summary>
        private void AdjustAnimationOrder(int offset)
        {
            var animationSequence = CadScriptDocument.GetAnimationByStepId(currentViewId);
            if (animationSequence == null)
            {
                return;
            }
            int sequenceIndex = ViewModel.AnimationSequences.IndexOf(animationSequence);
            int assemblyStateIndex = sequenceIndex + offset;
            if (assemblyStateIndex < 0 || assemblyStateIndex >= ViewModel.AnimationSequences.Count)
            {
                return;
            }
            var animationMacro = CadScriptDocument.FindFirstCommandWithName("AnimationCmd");
            var animationSequences = animationMacro.CommandArgsList.Cast<IAnimationCmdArgs>().ToList();
            // First throws if the command args hold no entry for the sequence.
            var argsOrderAdjustmentAction1 = animationSequences.First(s => s.Sequence.Id == animationSequence.Id);
            var argsOrderAdjustmentAction2 =
                animationSequences.First(s => s.Sequence.Id == ViewModel.AnimationSequences[assemblyStateIndex].Id);
            animationMacro.ReorderCommandArgs(argsOrderAdjustmentAction1.ActionId, argsOrderAdjustmentAction2.ActionId);
            foreach (var animation in CadScriptDocument.Animations)
            {
                animation.IncrementUpdateCounter();
            }
            CadScriptDocument.RegenerateScript(ECadCommandType.Animation, ECadCommandType.Animation, new ProgressTracker());
            UpdateAnimationSequences();
        }

        /// <summary>
        /// Rename is allowed only while the plan comes from the user-defined table.
        /// </summary>
        private bool ColumnCanHaveAnimationBinding(string sourceColumnForThisProcess)
        {
            return ViewModel.IsUserDefinedDataSource;
        }
    }
}
