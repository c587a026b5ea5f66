/*
 * Implements the workstation interfaces that the tests hand to controllers, and several of these
 * keep state the tests read back. The renderer records the camera, the ids it was told to show and
 * the placements. The tree returns a settable set of shown ids, and the user service answers yes,
 * collects errors and waits on a progress callback. The app controller wraps one recipe together
 * with a command container of shared variables, and TestProducts builds a product of named parts.
 * Other members accept calls and do nothing, or return empty lists, null or default values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.WebService;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Interfaces;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The 3D view as the Views panel sees it: a camera, the placements of moved occurrences, what
    /// it was told to show, and the events the real view raises.
    /// </summary>
    internal sealed class StandInRenderer : ICoreRenderer
    {
        /// <summary>
        /// Replaced rather than changed in place on every SetCameraSettings.
        /// </summary>
        private ICameraSettings camera = new CameraSettings();

        /// <summary>
        /// Keyed by entity id and filled by SetPlacements; the render test reads an occurrence's
        /// moved matrix from here.
        /// </summary>
        public Dictionary<int, Matrix4x4> Placements { get; } = new Dictionary<int, Matrix4x4>();

        /// <summary>
        /// What the view was last told to show, hiding the rest.
        /// </summary>
        public List<int> Shown { get; private set; } = new List<int>();

        /// <summary>
        /// Only PropertyChanged is ever raised in this class, from SetCameraSettings; the other
        /// events are declared but never raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgs> AddedAnnotation;
        public event EventHandler<EventArgs> AddedOverlayTextBox;
        public event EventHandler<EntityVisibilityChangedEventArgs> EntityVisibilityChanged;
        public event EventHandler<EventArgs> ViewColorDirty;
        public event EventHandler<EventArgs> PlacementDirty;
        public event EventHandler<EventArgs> BoxCrossSectionDirty;

        public ICameraSettings CameraSettings
        {
            get => camera;
            // The setter goes through SetCameraSettings with force true, so both routes copy the
            // settings and notify.
            set => SetCameraSettings(value, true);
        }

        public bool ChangingView { get; set; }

        public float AnnotationTextHeight { get; set; }

        /// <summary>
        /// Copies the given settings into a new CameraSettings instead of keeping the caller's
        /// object, then raises PropertyChanged for CameraSettings; force is not read.
        /// </summary>
        public void SetCameraSettings(ICameraSettings settings, bool force = false)
        {
            camera = new CameraSettings();
            camera.CopySettingsFrom(settings);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CameraSettings)));
        }

        /// <summary>
        /// Returns one matrix per id in the same order; ids never placed get a default Matrix4x4.
        /// </summary>
        public List<Matrix4x4> GetPlacements(List<int> entityIds) =>
            entityIds.Select(id => Placements.TryGetValue(id, out var placement) ? placement : new Matrix4x4()).ToList();

        public List<Matrix4x4> GetCoordinateSystems(List<int> entityIds) => entityIds.Select(id => new Matrix4x4()).ToList();
        public BBox GetBoundingBox(List<int> occurrenceIds) => new BBox();
        public IRenderer Renderer => null;
        public void ZoomToSelectionExtents() { }
        public void ZoomToSceneExtents() { }
        public void ShowOrHideObjects(List<int> entityIds, EHideShowMode visibilityMode, bool suppressAssemblyHighlight) { }
        /// <summary>
        /// Keeps a copy of the ids to show, replacing the previous list; the ids to hide and the
        /// flags are not recorded.
        /// </summary>
        public void HideThenShowObjects(List<int> idsToHide, List<int> idsToShow, bool suppressAssemblyHighlight, EHideShowMode showMode) => Shown = idsToShow.ToList();
        public void RefreshSelectedViewOverrideColors() { }

        /// <summary>
        /// Pairs ids and matrices by index, so matrices must be at least as long as entityIds or
        /// the indexing throws; a later matrix for the same id overwrites the earlier one.
        /// </summary>
        public void SetPlacements(List<int> entityIds, List<Matrix4x4> matrices)
        {
            for (int i = 0; i < entityIds.Count; i++)
                Placements[entityIds[i]] = matrices[i];
        }

        /// <summary>
        /// Animation placements are not recorded, so anything in Placements arrived through
        /// SetPlacements.
        /// </summary>
        public void SetAnimationPlacements(List<int> entityIds, List<Matrix4x4> matrices) { }
        public void SetCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices) { }
        public void SetAnimationCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices) { }
        public void SetClippingPlanes(List<Plane3d> clippingPlanes) { }
    }

    /// <summary>
    /// The tree's record of which occurrences the 3D view shows.
    /// </summary>
    internal sealed class StandInTree : ITreeObjectProvider
    {
        /// <summary>
        /// Whatever a test adds here is returned as the visible ids; nothing in this class changes
        /// the set.
        /// </summary>
        public HashSet<int> Shown { get; } = new HashSet<int>();

        public IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds() => Shown;
        public IEnumerable<ICadChildOccurrence> GetVisibleChildOccurrences() => Enumerable.Empty<ICadChildOccurrence>();
        public IEnumerable<Tuple<ICadComponentOccurrence, EHideFlag>> GetPartOccurrenceVisibility() => Enumerable.Empty<Tuple<ICadComponentOccurrence, EHideFlag>>();
        /// <summary>
        /// No tree objects are held, so every lookup gets null.
        /// </summary>
        public ITreeObject GetTreeObject(int entityId) => null;
        public void Update(IList<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions) { }
        public void UpdateVisibility(Dictionary<int, EHideFlag> affectedIds) { }
        public void PauseTreeUpdates() { }
        public void ResumeTreeUpdates() { }
    }

    /// <summary>
    /// The product-structure tree control, keeping the filter it is given.
    /// </summary>
    internal sealed class StandInTreeControl : ISelmevexTreeControl, ISelmevexTreeControlObsolete
    {
        /// <summary>
        /// Kept as it is set, so a caller's filter can be read back; refreshing and pausing do
        /// nothing.
        /// </summary>
        public Func<ITreeObject, bool> TreeVisibilityFilter { get; set; }
        public void RefreshTreeFilter() { }
        public void PauseUpdates() { }
        public void ResumeUpdates() { }
    }

    internal sealed class StandInInspectorView : ITransformationInspectorView
    {
        public string ActiveCommandName { get; set; }
        /// <summary>
        /// Created once per instance, with no view model until one is set.
        /// </summary>
        public IQueryView QueryView { get; } = new StandInQueryView();
        public ReorganizeToolViewModel ReorganizeToolViewModel { get; set; }
        public ReorganizeToolViewModel SimplifyToolViewModel { get; set; }
        public InspectionPlanningViewModel InspectionPlanningViewModel { get; set; }
        public ProcessPlanningViewModel ProcessPlanningViewModel { get; set; }
    }

    /// <summary>
    /// The user: answers yes (to saving the project: as told), waits for progress to end, and
    /// keeps the errors shown.
    /// </summary>
    internal sealed class StandInUser : IUserInputService
    {
        /// <summary>
        /// Both ShowErrorMessage overloads add only the message; the caption is dropped.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        public void ShowErrorMessage(string message) => Errors.Add(message);
        public void ShowErrorMessage(string message, string caption) => Errors.Add(message);
        /// <summary>
        /// Every yes/no question gets yes, whatever the default answer.
        /// </summary>
        public bool AskYesNoQuestion(string message, string caption, bool defaultAnswer) => true;

        /// <summary>
        /// Polls once a millisecond on the calling thread and returns only once getProgress yields
        /// null.
        /// </summary>
        public void ShowProgressAndWaitForCompletion(Func<Tuple<string, double>> getProgress)
        {
            while (getProgress() != null)
                Thread.Sleep(1);
        }

        public void ShowInformationMessage(string message) { }
        public void ShowWarningMessage(string message) { }
        public void ShowWarningMessage(string message, string caption) { }
        /// <summary>
        /// Returned by the save-or-cancel question; it holds the enum's default until a test sets
        /// it.
        /// </summary>
        public ConfirmationResponse SaveProjectAnswer { get; set; }
        public ConfirmationResponse AskWhetherToSaveTheProjectOrCancelTheAction() => SaveProjectAnswer;
        /// <summary>
        /// Declines both discarding and repairing.
        /// </summary>
        public bool DiscardProjectErrorsMessage(string message, ECommandsDiscarded whatWasDiscarded) => false;
        public bool ShouldRepairProjectWarnings(string message) => false;
        /// <summary>
        /// No file names, components or new names are chosen; each of these returns null.
        /// </summary>
        public string GetFileNameForProjectToOpen() => null;
        public string GetFileNameForSaveAs(string defaultName) => null;
        public void HandlePostToolApply(IScriptOutputArgs status, bool refreshTree) { }
        public ICoreFingerprint GetComponent(object selection, IEnumerable<int> instanceIdConstraint) => null;
        public void ShowAttributeConflicts(string message, List<AttributeUsage> conflicts) { }
        public void BufferMessages() { }
        public void FlushMessageBuffer() { }
        public string GetNewName(string caption, string prompt, string defaultValue, Func<string, string> validateAction) => null;
        public void GetRecipeNameToDeploy(string title, List<RecipeMetadata> existingRecipes, ref string recipeName) { }
    }

    /// <summary>
    /// The application's hold on a recipe and its document, with the table of shared variables.
    /// </summary>
    internal sealed class StandInAppController : ICadBaseController
    {
        public StandInAppController(CadScriptDocument recipe)
        {
            Recipe = recipe;
        }

        public CadScriptDocument Recipe { get; }

        public event EventHandler<BrokeredEventArgs> BrokeredEvent;

        /// <summary>
        /// Read through Recipe on every access, so a later change to the recipe's CadDocument shows
        /// up here and in CadProduct.
        /// </summary>
        public ICadDocument CadDocument => Recipe.CadDocument;
        public ICadProduct CadProduct => CadDocument.GetProduct();
        public ICadScriptDocument CadScriptDocument => Recipe;
        /// <summary>
        /// One container per app controller, holding the shared variables and the commands the tab
        /// controller runs.
        /// </summary>
        public IScriptDocument CommandContainer { get; } = new CoreScriptDocument();

        /// <summary>
        /// Forwards to SetVariable with T as the caller gives it; callers cast the value to choose
        /// the interface type.
        /// </summary>
        public void SetVariableInCommandContainer<T>(string variableName, T value) => CommandContainer.SetVariable(variableName, value);

        /// <summary>
        /// Raises BrokeredEvent with null as the second argument, and only if someone has
        /// subscribed.
        /// </summary>
        public void Raise(BrokeredEventType eventType) => BrokeredEvent?.Invoke(this, new BrokeredEventArgs(eventType, null));
    }

    internal static class TestProducts
    {
        /// <summary>
        /// The document's product: a root assembly with one instance of a part of each name.
        /// </summary>
        public static ICadProduct WithParts(CadDocument document, params string[] names)
        {
            // Gets the document's product and gives it a root assembly before any instance is
            // added.
            var product = document.GetProduct();
            product.CreateRootAssembly();
            // Each name yields one part and one instance with that name; a repeated name gives two
            // parts of the same name, which the tests' Single lookups would reject.
            foreach (var name in names)
            {
                ICadPart part = product.CreateCadPart();
                part.Name = name;
                ICadInstance instance = product.CreateCadInstance();
                instance.ReferencedEntity = part;
                instance.Name = name;
                product.RootAssembly.AddInstance(instance);
            }

            // Rebuilt once after every instance is added, so the tests' lookups find an occurrence
            // for each name.
            product.RebuildOccurrenceTree();
            return product;
        }
    }

    /// <summary>
    /// Holds only the view model that a controller assigns.
    /// </summary>
    internal sealed class StandInQueryView : IQueryView
    {
        public QueryViewModel ViewModel { get; set; }
    }

    internal sealed class StandInFindView : IFindView
    {
        public FindViewModel ViewModel { get; set; }
    }

    internal sealed class StandInViewsView : IViewsView
    {
        /// <summary>
        /// No dispatcher is provided; the property is always null.
        /// </summary>
        public Dispatcher Dispatcher => null;
        public ViewsViewModel ViewModel { get; set; }
    }

    internal sealed class StandInWindowManager : ICoreWindowManager
    {
        /// <summary>
        /// No window is ever reported hidden, and showing or hiding does nothing.
        /// </summary>
        public bool IsWindowHidden(string windowName) => false;
        public void ShowWindow(string windowName) { }
        public void HideWindow(string windowName) { }
    }
}
