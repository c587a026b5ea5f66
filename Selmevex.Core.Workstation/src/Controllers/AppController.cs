using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Project;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.LegacyCommands;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The Workstation's hold on the project: the recipe, the CAD document the recipe is run
    /// into, the render toolkit that shows that document, and the table of shared variables and
    /// UI commands. It is the event broker of the recipe, the document and the object types, and
    /// passes their events on to the panels as BrokeredEvent. It runs the project commands:
    /// Trans_NewProject (an empty project), Trans_OpenProject (a .cpx project, a .cax recipe or a
    /// .cgx geometry file, run into a new document), Trans_Show3D (shows the 3D view panel) and
    /// Trans_ResetAllPlacement (the 3D view drops the moves made in it).
    /// </summary>
    public class AppController : ICadBaseController, IEventBroker
    {
        /// <summary>
        /// The Workstation runs a recipe up to the last command that builds the document; the
        /// exports, PDF steps and plug-ins after it are the Core Service's runs.
        /// </summary>
        public const ECadCommandType LastDocumentStage = ECadCommandType.Tessellate;

        private readonly List<BrokeredEventArgs> heldEvents = new List<BrokeredEventArgs>();
        private int holdCount;
        private CadScriptDocument recipe;
        private ICadDocument shownDocument;

        public AppController(bool cachingEnabled)
        {
            CachingEnabled = cachingEnabled;
            CoreToolkitFactory.Instance.RenderToolkit = RenderTK;
            StandardDynamicObjectTypes.SetEventBroker(this);
            CommandContainer.CommandExecuted += (sender, e) => TakeDocumentOfRecipe();

            UseProject(new CadScriptDocument { CadDocument = new CadDocument() }, string.Empty, true);
            CommandContainer.AddCommand("Trans_NewProject", new NewProjectCommand(this));
            CommandContainer.AddCommand("Trans_OpenProject", new OpenProjectCommand(this));
            CommandContainer.AddCommand("Trans_Show3D", new Show3DCommand());
            CommandContainer.AddCommand("Trans_ResetAllPlacement", new ResetAllPlacementCommand());
        }

        /// <summary>
        /// Memory management (disk storage of large documents) as the preferences ask; it takes
        /// effect from the start, and this document model keeps documents in memory.
        /// </summary>
        public bool CachingEnabled { get; }

        public event EventHandler<BrokeredEventArgs> BrokeredEvent;

        /// <summary>
        /// Raised when a new project takes the place of one that had import or export actions.
        /// </summary>
        public event EventHandler<EventArgs> ImportExportCommandRemoved;

        public ICadDocument CadDocument => recipe.CadDocument;

        public ICadProduct CadProduct => CadDocument?.GetProduct();

        public ICadScriptDocument CadScriptDocument => recipe;

        public IScriptDocument CommandContainer { get; } = new CoreScriptDocument();

        public IRenderToolkit RenderTK { get; } = new RenderToolkit();

        public string CurrentProjectFileName => CommandContainer.GetVariable(VariableNames.CurrentProjectFileName) as string ?? string.Empty;

        public bool IsProjectSaved => CommandContainer.GetVariable(VariableNames.IsProjectSaved) as bool? ?? true;

        private IUserInputService UserInput =>
            CommandContainer.GetVariable(VariableNames.UserInputService) as IUserInputService ?? throw new CommandCannotExecuteException("There is no user input service.");

        public void SetVariableInCommandContainer<T>(string variableName, T value) => CommandContainer.SetVariable(variableName, value);

        #region Projects

        /// <summary>
        /// Starts an empty project, after the user has had the chance to save the changes.
        /// </summary>
        public void NewProject()
        {
            if (!MayDropProject())
                return;
            UseProject(new CadScriptDocument { CadDocument = new CadDocument() }, string.Empty, true);
            ReceiveEvent(BrokeredEventType.NewDocument, null);
            ReceiveEvent(BrokeredEventType.ProjectLoad, null);
        }

        /// <summary>
        /// Opens the file (asking the user for one when none is given) and runs its recipe into a
        /// new document: a project (.cpx) with its views, a recipe (.cax), or a geometry file
        /// (.cgx), which becomes a new project importing it. Failures of the run are shown, and
        /// the project is opened with what the run made.
        /// </summary>
        /// <returns>False when nothing was opened.</returns>
        public bool OpenProject(string fileName)
        {
            IUserInputService userInput = UserInput;
            if (!MayDropProject())
                return false;
            fileName = string.IsNullOrEmpty(fileName) ? userInput.GetFileNameForProjectToOpen() : fileName;
            if (string.IsNullOrEmpty(fileName))
                return false;

            CadScriptDocument opened = ReadProject(fileName, out CadProjectDocument project, out string error);
            if (opened == null)
            {
                userInput.ShowErrorMessage(error, "Open Project");
                return false;
            }

            opened.EventBroker = this;
            IScriptOutputArgs output = null;
            RunInBackground(progressTracker => output = opened.RegenerateScript(ECadCommandType.None, LastDocumentStage, progressTracker), userInput);
            if (output != null)
                ReportRun(output, opened, userInput);
            project?.PostSerialize(opened.CadDocument, opened);

            bool isProject = !FileExtensions.Check(fileName, FileExtensions.SelmevexCoreGeometry);
            UseProject(opened, isProject ? fileName : string.Empty, isProject);
            ReceiveEvent(BrokeredEventType.ProjectLoad, null);
            ReceiveEvent(BrokeredEventType.ProjectOpened, null);
            return true;
        }

        private static CadScriptDocument ReadProject(string fileName, out CadProjectDocument project, out string error)
        {
            project = null;
            if (FileExtensions.Check(fileName, FileExtensions.SelmevexCoreAutomation))
                return Framework.Documents.Script.CadScriptDocument.OpenRecipeFile(fileName, false, out error, null) as CadScriptDocument;

            if (FileExtensions.Check(fileName, FileExtensions.SelmevexCoreProject))
            {
                if (!File.Exists(fileName))
                {
                    error = string.Format(CultureInfo.InvariantCulture, "The project file '{0}' does not exist.", fileName);
                    return null;
                }

                project = new CpxFileFormat().RetrieveDocument(new CoreFileConnector { FilePath = fileName }, out error) as CadProjectDocument;
                if (project == null && string.IsNullOrEmpty(error))
                    error = string.Format(CultureInfo.InvariantCulture, "The file '{0}' holds no project.", fileName);
                return project?.Recipe;
            }

            if (FileExtensions.Check(fileName, FileExtensions.SelmevexCoreGeometry))
            {
                error = null;
                var geometryRecipe = new CadScriptDocument();
                geometryRecipe.AddCommandArg(new ImportExportCmdArgs(CadCommandNames.ImportCmd) { SpecifiedFormatId = FormatIds.CgxFileFormat, Filename = fileName });
                return geometryRecipe;
            }

            error = string.Format(CultureInfo.InvariantCulture, "'{0}' is no project, recipe or geometry file (.cpx, .cax, .cgx).", fileName);
            return null;
        }

        /// <summary>
        /// Adds the actions (the command line's imports or exports) to the recipe and runs it from
        /// the stage given to the one given; failures of the run are shown.
        /// </summary>
        public void AddActionsAndRun(IEnumerable<ICommandArgs> actions, ECadCommandType fromStage, ECadCommandType toStage)
        {
            IUserInputService userInput = UserInput;
            foreach (ICommandArgs action in actions)
                recipe.AddCommandArg(action);
            IScriptOutputArgs output = null;
            RunInBackground(progressTracker => output = recipe.RegenerateScript(fromStage, toStage, progressTracker), userInput);
            if (output != null)
                ReportRun(output, recipe, userInput);
            TakeDocumentOfRecipe();
        }

        /// <summary>
        /// The failures of a run are shown; warnings are repaired in the recipe when the user
        /// wants it.
        /// </summary>
        private static void ReportRun(IScriptOutputArgs output, CadScriptDocument run, IUserInputService userInput)
        {
            if (!output.Success)
            {
                userInput.ShowErrorMessage(output.ErrorMessage, "Open Project");
                return;
            }

            List<CommandArgumentProblems> warnings = output.Errors.SelectMany(e => e.ProblemArguments).Where(p => p.ErrorCode == ECommandErrorClassification.Warning).ToList();
            if (warnings.Count > 0 && userInput.ShouldRepairProjectWarnings(string.Join(Environment.NewLine, warnings.Select(w => w.ErrorMessage))))
                run.RepairWarningsInScript(output, run.CadDocument);
        }

        /// <summary>
        /// An unsaved project may be dropped when the user saves it, or says not to.
        /// </summary>
        private bool MayDropProject()
        {
            if (IsProjectSaved)
                return true;
            switch (UserInput.AskWhetherToSaveTheProjectOrCancelTheAction())
            {
                case ConfirmationResponse.Yes:
                    CommandContainer.ExecuteCommand("Trans_SaveProject");
                    return IsProjectSaved;
                case ConfirmationResponse.No:
                    return true;
                default:
                    return false;
            }
        }

        private void UseProject(CadScriptDocument project, string fileName, bool saved)
        {
            bool hadImportsOrExports = recipe != null && (recipe.ImportCount > 0 || recipe.ExportCount > 0);
            if (recipe != null)
                recipe.DocumentModified -= Recipe_DocumentModified;
            recipe = project;
            recipe.EventBroker = this;
            recipe.DocumentModified += Recipe_DocumentModified;
            SetVariableInCommandContainer<ICadScriptDocument>(VariableNames.Recipe, recipe);
            SetVariableInCommandContainer(VariableNames.CurrentProjectFileName, fileName);
            SetVariableInCommandContainer(VariableNames.IsProjectSaved, saved);
            TakeDocumentOfRecipe();
            if (hadImportsOrExports)
                ImportExportCommandRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void Recipe_DocumentModified(object sender, EventArgs e) => SetVariableInCommandContainer(VariableNames.IsProjectSaved, false);

        /// <summary>
        /// A regeneration from the first stage makes the recipe a new document: the commands,
        /// the toolkit (as its current document), the 3D view and the panels are given it.
        /// </summary>
        private void TakeDocumentOfRecipe()
        {
            ICadDocument document = recipe.CadDocument;
            if (ReferenceEquals(document, shownDocument))
                return;
            bool replaced = shownDocument != null;
            shownDocument = document;
            if (document != null)
                document.EventBroker = this;
            SetVariableInCommandContainer(VariableNames.ProjectDoc, document);
            CoreToolkitFactory.Instance.SetCadDocument(document);
            RenderTK.SetDocument(document);
            if (replaced)
                ReceiveEvent(BrokeredEventType.ModelLoad, null);
        }

        /// <summary>
        /// Runs the work off the UI thread while the user sees its progress; the events it raises
        /// are held and passed on when it has ended.
        /// </summary>
        private void RunInBackground(Action<ProgressTracker> work, IUserInputService userInput)
        {
            lock (heldEvents)
                holdCount++;
            try
            {
                CoreCommand.ExecuteInBackgroundThread(work, userInput, out _);
            }
            finally
            {
                lock (heldEvents)
                    holdCount--;
                ReleaseBrokeredNotifications();
            }
        }

        #endregion

        #region Event broker

        public void ReceiveEvent(BrokeredEventType eventType, IEnumerable data)
        {
            var args = new BrokeredEventArgs(eventType, data);
            lock (heldEvents)
            {
                if (holdCount > 0)
                {
                    heldEvents.Add(args);
                    return;
                }
            }

            BrokeredEvent?.Invoke(this, args);
        }

        public void ReleaseBrokeredNotifications()
        {
            BrokeredEventArgs[] released;
            lock (heldEvents)
            {
                if (holdCount > 0)
                    return;
                released = heldEvents.ToArray();
                heldEvents.Clear();
            }

            foreach (BrokeredEventArgs args in released)
                BrokeredEvent?.Invoke(this, args);
        }

        #endregion

        /// <summary>
        /// At the end of the session: the 3D view lets go of the document, the geometry kernel is
        /// shut down and the session's temporary files are removed.
        /// </summary>
        public void Shutdown(ICoreRenderer renderView)
        {
            renderView?.Renderer?.ClearScene();
            RenderTK.SetDocument(null);
            (CoreToolkitFactory.Instance.CadKernel as ICadKernel)?.KernelShutdown(true);
            CoreToolkitFactory.ClearInstance();
        }
    }
}
