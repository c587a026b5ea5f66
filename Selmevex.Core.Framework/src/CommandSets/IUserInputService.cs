using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.WebService;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Interface to a service that interacts with the user interface of the client.
    /// </summary>
    public interface IUserInputService
    {
        /// <summary>
        /// Displays a dialog with an error message.
        /// </summary>
        /// <param name="message">The text of the error message.</param>
        void ShowErrorMessage(string message);

        /// <summary>
        /// Displays a dialog with an error message.
        /// </summary>
        /// <param name="message">The text of the error message.</param>
        /// <param name="caption">The header text in the dialog.</param>
        void ShowErrorMessage(string message, string caption);

        /// <summary>
        /// Displays a dialog with an informative message.
        /// </summary>
        /// <param name="message">The text of the informative message.</param>
        void ShowInformationMessage(string message);

        /// <summary>
        /// Displays a dialog with a warning message.
        /// </summary>
        /// <param name="message">The text of the warning message.</param>
        void ShowWarningMessage(string message);

        /// <summary>
        /// Displays a dialog with a warning message.
        /// </summary>
        /// <param name="message">The text of the warning message.</param>
        /// <param name="caption">The header text in the dialog.</param>
        void ShowWarningMessage(string message, string caption);

        /// <summary>
        /// Asks the user a yes/no question.
        /// </summary>
        /// <param name="message">The text of the question.</param>
        /// <param name="caption">The header text in the dialog.</param>
        /// <param name="defaultAnswer">The default selection.</param>
        /// <returns>True if yes is chosen.</returns>
        bool AskYesNoQuestion(string message, string caption, bool defaultAnswer);

        /// <summary>
        /// Shows a progress dialog and waits for completion.
        /// </summary>
        /// <param name="getProgress">A function, that given a matched name, will return a tuple of the name and the progress (from 0-1).</param>
        void ShowProgressAndWaitForCompletion(Func<Tuple<string, Double>> getProgress);

        /// <summary>
        /// Requests that the user responds to a save-or-cancel dialog. For GUI,
        /// Cog this would be a dialog with 'Yes' (save) and 'No' (cancel) actions.
        /// </summary>
        /// <returns>True if we should save, false if cancel.</returns>
        ConfirmationResponse AskWhetherToSaveTheProjectOrCancelTheAction();

        /// <summary>
        /// Notifies the user that Cog received an error when opening a project. This allows
        /// the user to decide whether or not to open the file.
        /// </summary>
        /// <param name="message">A list of the loading errors that were detected.</param>
        /// <param name="whatWasDiscarded">A string representing what was discarded by Cog during the loading process.</param> 
        bool DiscardProjectErrorsMessage(string message, ECommandsDiscarded whatWasDiscarded);

        /// <summary>
        /// Notifies the user that Cog received warnings while opening a project. This allows the user to decide
        /// whether or not to open the file.
        /// </summary>
        /// <param name="message">A list of the loading warnings that were detected.</param>
        bool ShouldRepairProjectWarnings(string message);

        /// <summary>
        /// Requests the file name of the file the user would like to open.
        /// </summary>
        string GetFileNameForProjectToOpen();

        /// <summary>
        /// Asks for a save-as filename, prefilled with defaultName.
        /// </summary>
        string GetFileNameForSaveAs(string defaultName);

        /// <summary>
        /// Handle any report or post-tool apply that needs user involvement.
        /// </summary>
        /// <param name="status">The status return from the command.</param>
        /// <param name="refreshTree">Whether to refresh the tree hierarchy.</param>
        void HandlePostToolApply(IScriptOutputArgs status, bool refreshTree);

        /// <summary>
        /// Gets a component.
        /// </summary>
        /// <param name="selection">Selection to look for a component.</param>
        /// <param name="instanceIdConstraint">Optional restriction on instance Ids to match.</param>
        /// <returns>A component or null if nothing found.</returns>
        ICoreFingerprint GetComponent(Object selection, IEnumerable<Int32> instanceIdConstraint);


        /// <summary>
        /// Shows a message with the list of conflicting attribute usages so the user can see what
        /// collided.
        /// </summary>
        void ShowAttributeConflicts(string message, List<AttributeUsage> conflicts);

        /// <summary>
        /// Tells the user interface to buffered messages instead of displaying them immediately.
        /// </summary>
        void BufferMessages();

        /// <summary>
        /// Displays the buffered (if any) and stops buffering returning to immediate display.
        /// </summary>
        void FlushMessageBuffer();

        /// <summary>
        /// validateAction maps a candidate name to a message; the dialog is expected to reject
        /// names that draw a message.
        /// </summary>
        string GetNewName(string caption, string prompt, string defaultValue, Func<string, string> validateAction);

        /// <summary>
        /// ref parameter: the current name goes in and the chosen name comes out.
        /// </summary>
        void GetRecipeNameToDeploy(string title, List<RecipeMetadata> existingRecipes, ref string recipeName);
    }
}
