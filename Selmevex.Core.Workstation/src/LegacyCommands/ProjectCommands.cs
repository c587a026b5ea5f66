using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation.Controllers;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Trans_NewProject: the Workstation starts an empty project.
    /// </summary>
    public class NewProjectCommand : WorkstationCommand
    {
        private readonly AppController appController;

        public NewProjectCommand(AppController appController) : base("NewProject", "New Project")
        {
            this.appController = appController;
        }

        public override void Execute(object commandParameter) => appController.NewProject();
    }

    /// <summary>
    /// Trans_OpenProject: the Workstation opens the file given as the parameter, or the one the
    /// user input service gives (the command line's, or the user's choice).
    /// </summary>
    public class OpenProjectCommand : WorkstationCommand
    {
        private readonly AppController appController;

        public OpenProjectCommand(AppController appController) : base("OpenProject", "Open Project")
        {
            this.appController = appController;
        }

        public override void Execute(object commandParameter) => appController.OpenProject(commandParameter as string);
    }

    /// <summary>
    /// Trans_Show3D: the 3D view's panel ("ThreeD") is shown when it is hidden.
    /// </summary>
    public class Show3DCommand : WorkstationCommand
    {
        private const string ThreeDWindowName = "ThreeD";

        public Show3DCommand() : base("Show3D", "Show 3D View")
        {
            AddParameter<ICoreWindowManager>(VariableNames.WindowManager, CoreParameterDirection.Input);
        }

        private ICoreWindowManager WindowManager => Get<ICoreWindowManager>(VariableNames.WindowManager);

        public override bool CanExecute => WindowManager?.IsWindowHidden(ThreeDWindowName) ?? false;

        public override void Execute(object commandParameter)
        {
            var windowManager = WindowManager ?? throw new CommandCannotExecuteException("There is no window manager.");
            windowManager.ShowWindow(ThreeDWindowName);
        }
    }

    /// <summary>
    /// Trans_ShowWindow_(name): shows the window (panel) when it is hidden, hides it when it is
    /// shown. It can run while the window is shown, so a check item bound to it is checked then.
    /// </summary>
    public class ShowWindowCommand : WorkstationCommand
    {
        private readonly string windowName;

        public ShowWindowCommand(string windowName) : base("ShowWindow", "Show " + windowName)
        {
            this.windowName = windowName;
            AddParameter<ICoreWindowManager>(VariableNames.WindowManager, CoreParameterDirection.Input);
        }

        private ICoreWindowManager WindowManager => Get<ICoreWindowManager>(VariableNames.WindowManager);

        public override bool CanExecute => !(WindowManager?.IsWindowHidden(windowName) ?? true);

        public override void Execute(object commandParameter)
        {
            var windowManager = WindowManager ?? throw new CommandCannotExecuteException("There is no window manager.");
            if (windowManager.IsWindowHidden(windowName))
                windowManager.ShowWindow(windowName);
            else
                windowManager.HideWindow(windowName);
        }

        /// <summary>
        /// Tells the command's controls that the window was shown or hidden.
        /// </summary>
        public void Refresh() => UpdateCanExecute();
    }

    /// <summary>
    /// Trans_ResetAllPlacement: the 3D view drops the moves made in it; every occurrence is shown
    /// where the document places it.
    /// </summary>
    public class ResetAllPlacementCommand : WorkstationCommand
    {
        public ResetAllPlacementCommand() : base("ResetAllPlacement", "Reset All Placements")
        {
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
            AddParameter<ICadDocument>(VariableNames.ProjectDoc, CoreParameterDirection.Input);
        }

        public override void Execute(object commandParameter)
        {
            var renderer = Get<ICoreRenderer>(VariableNames.RenderView) ?? throw new CommandCannotExecuteException("There is no 3D view.");
            var product = Get<ICadDocument>(VariableNames.ProjectDoc)?.GetProduct();
            if (product == null)
                return;
            var ids = product.OccurrencesNotDeleted.Select(o => o.Id).ToList();
            var unmoved = ids.Select(id => new Matrix4x4()).ToList();
            renderer.SetPlacements(ids, unmoved);
            renderer.SetCoordinateSystems(ids, unmoved);
        }
    }
}
