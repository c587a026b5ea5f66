/*
 * Holds three shell commands that read their inputs with Get and throw
 * CommandCannotExecuteException when a service they need is missing. Saving picks a file name,
 * writes a recipe file or a project file depending on the name's extension, and writes its two
 * InputOutput values back only when the write succeeds.
 */
using System.Globalization;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Project;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Trans_ZoomToExtents: the 3D view shows all of the scene.
    /// </summary>
    public class ZoomToExtentsCommand : WorkstationCommand
    {
        public ZoomToExtentsCommand() : base("ZoomToExtents", "Zoom to Extents")
        {
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
        }

        /// <summary>
        /// CanExecute makes the same check as Execute, so controls stay disabled without a 3D view.
        /// Execute still throws if the view is removed in between.
        /// </summary>
        public override bool CanExecute => Get<ICoreRenderer>(VariableNames.RenderView) != null;

        public override void Execute(object commandParameter) =>
            (Get<ICoreRenderer>(VariableNames.RenderView) ?? throw new CommandCannotExecuteException("There is no 3D view.")).ZoomToSceneExtents();
    }

    /// <summary>
    /// Trans_SaveProject: writes the project to the file given as the parameter, else to its own
    /// file, else to one the user names: a recipe file (.cax) holds the recipe, a project file
    /// (.cpx) the recipe and its views. The project is then saved under that name.
    /// </summary>
    public class SaveProjectCommand : WorkstationCommand
    {
        public SaveProjectCommand() : base("SaveProject", "Save Project")
        {
            AddParameter<ICadScriptDocument>(VariableNames.Recipe, CoreParameterDirection.Input);
            AddParameter<IUserInputService>(VariableNames.UserInputService, CoreParameterDirection.Input);
            // This is read as the default target and written back after a successful save.
            AddParameter<string>(VariableNames.CurrentProjectFileName, CoreParameterDirection.InputOutput);
            AddParameter<bool>(VariableNames.IsProjectSaved, CoreParameterDirection.InputOutput);
        }

        public override void Execute(object commandParameter)
        {
            // The recipe must be the concrete CadScriptDocument class, because both savers below
            // need it. Any other implementation is rejected as if there were no project.
            var recipe = Get<ICadScriptDocument>(VariableNames.Recipe) as CadScriptDocument ?? throw new CommandCannotExecuteException("There is no project to save.");
            var userInput = Get<IUserInputService>(VariableNames.UserInputService);
            // A non-string parameter, such as null, falls through to the current file name.
            string fileName = commandParameter as string ?? Get<string>(VariableNames.CurrentProjectFileName);
            // A geometry file is never overwritten. Instead the user is asked for a name, with
            // "Project" plus the project extension suggested.
            if (string.IsNullOrEmpty(fileName) || FileExtensions.Check(fileName, FileExtensions.SelmevexCoreGeometry))
                fileName = userInput?.GetFileNameForSaveAs("Project" + FileExtensions.SelmevexCoreProject);
            // Cancelling the dialog, or having no input service, ends the command here without
            // writing anything.
            if (string.IsNullOrEmpty(fileName))
                return;

            // Only the automation extension gets a recipe file. Every other extension gets the
            // project format, which wraps the recipe in a CadProjectDocument.
            bool saved = FileExtensions.Check(fileName, FileExtensions.SelmevexCoreAutomation)
                ? recipe.SaveRecipeFile(fileName, new ProgressTracker())
                : new CpxFileFormat().SaveDocument(new CadProjectDocument(recipe), new CoreFileConnector { FilePath = fileName }, new ProgressTracker());
            // On failure the file name and saved flag keep their old values, so the next save aims
            // at the previous file again.
            if (!saved)
            {
                userInput?.ShowErrorMessage(string.Format(CultureInfo.CurrentCulture, "The project could not be saved to '{0}'.", fileName), "Save Project");
                return;
            }

            Set(VariableNames.CurrentProjectFileName, fileName);
            Set(VariableNames.IsProjectSaved, true);
        }
    }

    /// <summary>
    /// Trans_ShowAttributeEditor: opens the attribute editor ("AddAttributes"), which adds a data
    /// connector's attributes to the recipe.
    /// </summary>
    public class ShowAttributeEditorCommand : WorkstationCommand
    {
        public ShowAttributeEditorCommand() : base("ShowAttributeEditor", "Add Attributes")
        {
            AddParameter<ICoreWindowManager>(VariableNames.WindowManager, CoreParameterDirection.Input);
        }

        public override bool CanExecute => Get<ICoreWindowManager>(VariableNames.WindowManager) != null;

        /// <summary>
        /// The window name must match the name under which the attribute editor panel is
        /// registered.
        /// </summary>
        public override void Execute(object commandParameter) =>
            (Get<ICoreWindowManager>(VariableNames.WindowManager) ?? throw new CommandCannotExecuteException("There is no window manager.")).ShowWindow("AddAttributes");
    }
}
