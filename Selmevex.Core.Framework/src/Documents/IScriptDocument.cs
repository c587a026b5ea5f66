using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A recipe document: an ordered queue of commands, with variables that commands can be bound
    /// to.
    /// </summary>
    public interface IScriptDocument : IDocument
    {
        #region public properties
        /// <summary>
        /// Raised just before a command is executed
        /// </summary>
        event EventHandler<CommandExecuteEventArgs> CommandExecuting;

        /// <summary>
        /// Raised just after a Command successfully complete execution
        /// </summary>
        event EventHandler<CommandExecuteEventArgs> CommandExecuted;

        /// <summary>
        /// Raised just after a variable is set.
        /// </summary>
        event EventHandler<VariableSetEventArgs> VariableSet;

        /// <summary>
        /// Returns object, so callers must cast the result. Whether an unknown name throws or
        /// returns null is left to the implementation.
        /// </summary>
        object GetVariable(string variableName);
        /// <summary>
        /// Returns whether the value was set. On success the VariableSet event is raised.
        /// </summary>
        bool SetVariable<TVariable>(string variableName, TVariable value);
        /// <summary>
        /// Makes listeners refresh for the variable even when its value has not changed.
        /// </summary>
        void ForceVariableRefresh(string variableName);
        #endregion public properties

        #region bindings

        /// <summary>
        /// Adds a command to the recipe, and a command to the recipe's command queue.
        /// </summary>
        /// <param name="commandInstance">The command to be added.</param>
        /// <param name="bindingList">A list of columns in the library that will back the new command if it is accepted.</param>
        void AddCommand(ICommand commandInstance, IList<CoreCommandParameterBinding> bindingList);

        /// <summary>
        /// Removes all instances of a certain command, and all the command
        /// instances under both the backing store and the command queue.
        /// </summary>
        /// <param name="commandName">the name of the command being removed</param>
        /// <returns>true if any commands were removed, false otherwise.</returns>
        bool RemoveAllCommandsWithName(string commandName);

        /// <summary>
        /// Clears all the commands in the document.
        /// </summary>
        void ClearCommands();
        #endregion bindings

        #region execution

        /// <summary>
        /// Executes the command queue against this project
        /// </summary>
        IScriptOutputArgs ExecuteScript(ProgressTracker progressTracker, IScriptDocument recipe);

        /// <summary>
        /// Prepares the command queue; call it before executing commands.
        /// </summary>
        void InitializeCommands();

        #region command execution

        /// <summary>
        /// Runs one command with an optional parameter.
        /// </summary>
        ICommandOutputArgs ExecuteCommand(ICommand command, object commandParameter = null);

        /// <summary>
        /// Finds the command by its instance name and runs it.
        /// </summary>
        ICommandOutputArgs ExecuteCommand(string commandInstanceName, object commandParameter = null);

        /// <summary>
        /// Looks up a command by its instance name.
        /// </summary>
        ICommand GetCommandInstance(string commandInstanceName);

        /// <summary>
        /// Attempts to get the command args for a particular cad action id.
        /// If not found, it returns null.
        /// </summary>
        ICommandArgs GetCommandArgByActionId(int actionId);

        #endregion command execution
        #endregion execution

        /// <summary>
        /// Gets all commands in the command queue
        /// </summary>
        int CommandCount { get; }

        /// <summary>
        /// If there are no commands in the command queue
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Returns a List, so callers may sort or edit it; whether that changes the queue is up to
        /// the implementation.
        /// </summary>
        List<ICommand> GetAllCommands();

        /// <summary>
        /// The original intial version number of the document.
        /// </summary>
        Version OriginalVersion { get; }

        /// <param name="scriptDocumentToCopy">The document to copy from.</param>
        /// <param name="onlyReadImportAndExport">If true only fill out import commands and output commands.</param>
        void CopyFromAndFixUp(IScriptDocument scriptDocumentToCopy, bool onlyReadImportAndExport);

        /// <summary>
        /// Finds the first command with the given name.
        /// </summary>
        /// <param name="commandName">The name of the command.</param>
        /// <returns>The the command or null if not found.</returns>
        ICommand FindFirstCommandWithName(string commandName);

        /// <summary>
        /// Adds a mapping between an igcp command variable and a supplied value.
        /// </summary>
        /// <param name="command">The command to override.</param>
        /// <param name="parameterName">The parameter name to override.</param>
        /// <param name="variableName">The variable name to override with.</param>
        void OverrideBinding(ICommand command, string parameterName, string variableName);

        /// <summary>
        /// If empty creates a default instance name, otherwise checks a supplied name against
        /// the instance name map and either prepends or appends a known iteration of the command
        /// instance name to the supplied name.
        /// </summary>
        ICommand AddCommand(string commandInstanceName, ICommand command);
    }
}
