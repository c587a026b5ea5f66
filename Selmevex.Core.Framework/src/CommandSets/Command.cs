using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Enum for command types being discarded </summary>
    public enum ECommandsDiscarded
    {
        RefreshErrorsRemoved = 0,               // The number of commands discarded from refresh error checking
        RefreshErrorsRemovedExceptExport = 1,   // The number of commands discarded from refresh error checking, except export commands
        RefreshErrorsNothingRemoved = 2         // No commands contributing to refresh errors detected, no commands discarded
    }

    /// <summary> Direction of a command parameter </summary>
    public enum CoreParameterDirection
    {
        None = 0,
        Input = 1,
        Output = 2,
        InputOutput = 3
    }

    /// <summary> Mode in which a command is executed </summary>
    public enum ExecutionType
    {
        Foreground = 0,
        BackgroundBlocking = 1
    }

    /// <summary>
    /// Interface for executing commands from command sets
    /// </summary>
    public interface ICommand : System.ComponentModel.INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary> Gets whether the execution of this command is order dependent </summary>
        bool IsOrderDependent { get; }

        /// <summary> Gets the name of this command (used for lookup into command set) </summary>
        string CommandName { get; }

        /// <summary> Gets the name for the user that would appear in the Actions list if this class was returned by <see cref="CommandSets.ICommand.CommandArgsList"/> </summary>
        string UserFriendlyActionName { get; }

        /// <summary> Gets the text to display in the ui when this command is executed </summary>
        string DisplayText { get; }

        /// <summary> Gets the text to output when exporting the command </summary>
        string DetailedDisplayText { get; }        

        #endregion

        #region Public Methods            
        
        /// <summary> Method to add the comand args to list</summary>
        /// <param name="commandArgs"></param>
        void AddCommandArgsToList(ICommandArgs commandArgs);

        /// <summary>Method to remove CommandArgs. Returns true if this command has no CommandArgs left.</summary>
        /// <param name="commandArgs"></param>
        bool RemoveCommandArgs(ICommandArgs commandArgs);

        /// <summary> All of the CommandArgs that pertain to this instance of a command class </summary>
        IEnumerable<ICommandArgs> CommandArgsList { get; }

        /// <summary> Gets the count of command argument added to the collection </summary>
        int CommandArgumentCount { get; }

        /// <summary> Method to get the index of the CommandArgs with the target actionid</summary>
        /// <param name="actionId"></param>
        ICommandArgs GetCommandArgByActionId(int actionId);

        /// <summary> Method to execute the command</summary>
        /// <param name="commandParameter"></param>
        void Execute(object commandParameter = null);

        /// <summary>
        /// Method to execute the command once all of the arguments have been set properly
        /// </summary>
        /// <param name="recipe"> recipe to execute the command on </param>
        /// <param name="argsList"> The collection of commandArguments in sequential order
        /// to execurte this command </param>
        /// <param name="progressTracker"></param>
        /// <param name="refreshErrorChecking"> Determines whether to invoke error checking after </param>
        /// Do not run time-consuming posts such as error checking when adding an IGES recipe
        /// <returns> Returns compiled output from execute command</returns>
        ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true);

        /// <summary> Gets whether a command can be executed. This is independent of whether or not there are any CmdArgs inside </summary>
        bool CanExecute { get; }        

        /// <summary> Method to get a command args for the command </summary>
        ICommandArgs CreateCommandArgs();

        /// <summary> Gets the default list of variable bindings for a new instance of this command </summary>
        IList<CoreCommandParameterBinding> DefaultBindings { get; }

        /// <summary> Gets the preferred execution mode of the command </summary>
        ExecutionType PreferredExecutionMode { get; }

        /// <summary> Gets or sets the instance name (to differentiate multiple instances of same cmd) </summary>
        string InstanceName { get; set; }

        /// <summary> Gets whether or not this command should be loaded during a minimal read </summary>
        bool IncludeInMinimalRead { get; }

        /// <summary> Method for the security layer to check if the parameter value</summary>
        /// <param name="parameterName"></param>
        bool AllowVariableOverwriteWithNullParameterValue(string parameterName);

        #region Parameter Methods

        /// <summary> Method to determine if the command has a specific parameter </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterDirection"></param>
        bool HasParameter(string parameterName, CoreParameterDirection parameterDirection);

        /// <summary> Method to get the parameter value of the command </summary>
        /// <param name="parameterName"></param>
        object GetParameterValue(string parameterName);

        /// <summary> Method to set the parameter value of the command </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        bool SetParameterValue(string parameterName, object value);

        /// <summary> Method to get the type of a parameter </summary>
        /// <param name="parameterName"></param>
        Type GetTypeOfParameter(string parameterName);
        #endregion

        #region Xml Methods

        /// <summary> Method to read the xml for the command </summary>
        /// <param name="reader"></param>
        /// <param name="scriptVersion"></param>
        /// <param name="fingerprintCatalog"></param>
        void ReadXml(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog);

        /// <summary> Method to write the xml for the command </summary>
        /// <param name="writer"></param>
        /// <param name="fingerprintCatalog"></param>
        void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog);
        #endregion

        /// <summary>
        /// Returns a list of attribute usages in the command arguments.
        /// </summary>
        /// <param name="preprocessorVariables"></param>
        IEnumerable<DynamicObjectModel.AttributeUsage> GetAttributeUsages(IDictionary<string, string> preprocessorVariables);

        /// <summary> Method to reorder arguments within the command </summary>
        /// <param name="sourceActionId"></param>
        /// <param name="targetActionId"></param>
        void ReorderCommandArgs(int sourceActionId, int targetActionId);

        /// <summary> Accepts a visitor to allow passing of non-uniform data through the accepting commands </summary>
        /// <param name="visitor"></param>
        void AcceptVisitor(IRecipeVisitor visitor);

        #endregion
    }
}
