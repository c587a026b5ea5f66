/*
 * Gives the legacy view commands the ICommand surface a script expects: a name-keyed table of
 * typed parameters, each with a direction and a default binding to a script variable, plus a
 * CanExecute signal raised only on change. The script pushes inputs through SetParameterValue,
 * which type-checks, stores, calls the OnParameterSet hook and re-evaluates CanExecute. Subclasses
 * then read inputs with Get inside Execute and write outputs with Set. Every recipe-action member
 * returns an empty result, does nothing or, for adding actions, throws; reading XML skips the
 * element and writing emits nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the Workstation's commands. A command works on the state the script's variables
    /// hold: each parameter is bound to the variable of the same name, which the script puts into
    /// it before the command runs (inputs) or takes from it after (outputs). These commands hold
    /// no recipe actions, so run as part of a recipe they have nothing to do.
    /// </summary>
    public abstract class WorkstationCommand : ICommand
    {
        /// <summary>
        /// Keyed by parameter name. Adding the same name twice replaces the entry's type and
        /// direction but appends a second default binding.
        /// </summary>
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        /// <summary>
        /// Starts as true to match the base CanExecute, so the first UpdateCanExecute raises
        /// PropertyChanged only if a subclass reports false.
        /// </summary>
        private bool lastCanExecute = true;

        protected WorkstationCommand(string commandName, string displayText)
        {
            CommandName = commandName;
            DisplayText = displayText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CommandName { get; }
        public string DisplayText { get; }
        public string UserFriendlyActionName => DisplayText;
        public string DetailedDisplayText => DisplayText;
        public bool IsOrderDependent => false;
        public ExecutionType PreferredExecutionMode => ExecutionType.Foreground;
        public string InstanceName { get; set; }
        public bool IncludeInMinimalRead => false;
        public IList<CoreCommandParameterBinding> DefaultBindings { get; } = new List<CoreCommandParameterBinding>();

        public virtual bool CanExecute => true;

        public abstract void Execute(object commandParameter);

        /// <summary>
        /// Tells the command's controls when whether it can run has changed.
        /// </summary>
        protected void UpdateCanExecute()
        {
            // Comparing with the cached value keeps PropertyChanged from firing on every parameter
            // set. It fires only when the answer flips, for example from true to false.
            bool canExecute = CanExecute;
            if (canExecute == lastCanExecute)
                return;
            lastCanExecute = canExecute;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanExecute)));
        }

        #region Parameters

        private class Parameter
        {
            public Type Type;
            public CoreParameterDirection Direction;
            public object Value;
        }

        /// <summary>
        /// The common case, where the parameter and its variable share one name.
        /// </summary>
        protected void AddParameter<T>(string variableName, CoreParameterDirection direction) => AddParameter<T>(variableName, direction, variableName);

        /// <summary>
        /// A parameter bound by default to a variable of another name.
        /// </summary>
        protected void AddParameter<T>(string parameterName, CoreParameterDirection direction, string variableName)
        {
            parameters[parameterName] = new Parameter { Type = typeof(T), Direction = direction };
            DefaultBindings.Add(new CoreCommandParameterBinding(parameterName, variableName));
        }

        /// <summary>
        /// A name that was never added throws KeyNotFoundException. A value that is null or of
        /// another type yields default(T), so a reference-type input left unset reads as null.
        /// </summary>
        protected T Get<T>(string parameterName) => parameters[parameterName].Value is T value ? value : default;

        /// <summary>
        /// Stores without the type check that SetParameterValue makes and does not re-evaluate
        /// CanExecute; a name that was never added throws.
        /// </summary>
        protected void Set(string parameterName, object value) => parameters[parameterName].Value = value;

        public bool HasParameter(string parameterName, CoreParameterDirection parameterDirection) =>
            parameters.TryGetValue(parameterName, out var parameter) && (parameter.Direction & parameterDirection) != 0;

        /// <summary>
        /// An unknown name gives null, the same as a known parameter that has no value yet.
        /// </summary>
        public object GetParameterValue(string parameterName) => parameters.TryGetValue(parameterName, out var parameter) ? parameter.Value : null;

        public bool SetParameterValue(string parameterName, object value)
        {
            // Null is accepted for any parameter type, value types included. An unknown name or an
            // instance of another type is refused with false, and nothing changes.
            if (!parameters.TryGetValue(parameterName, out var parameter) || (value != null && !parameter.Type.IsInstanceOfType(value)))
                return false;
            parameter.Value = value;
            // The hook runs after the value is stored, so an override that reads it with Get sees
            // the new value. CanExecute is re-evaluated last, so it can depend on whatever the
            // hook changed.
            OnParameterSet(parameterName, value);
            UpdateCanExecute();
            return true;
        }

        /// <summary>
        /// Called when the script has put a value into a parameter.
        /// </summary>
        protected virtual void OnParameterSet(string parameterName, object value)
        {
        }

        public Type GetTypeOfParameter(string parameterName) => parameters.TryGetValue(parameterName, out var parameter) ? parameter.Type : null;

        public bool AllowVariableOverwriteWithNullParameterValue(string parameterName) => false;

        #endregion

        #region No recipe actions

        public IEnumerable<ICommandArgs> CommandArgsList => Enumerable.Empty<ICommandArgs>();
        public int CommandArgumentCount => 0;

        public void AddCommandArgsToList(ICommandArgs commandArgs)
        {
            throw new NotSupportedException("The command '" + CommandName + "' holds no recipe actions.");
        }

        /// <summary>
        /// Reports success even though there is nothing to remove.
        /// </summary>
        public bool RemoveCommandArgs(ICommandArgs commandArgs) => true;
        public ICommandArgs GetCommandArgByActionId(int actionId) => null;
        public ICommandArgs CreateCommandArgs() => null;

        /// <summary>
        /// Run inside a recipe, the command does no work and always reports success.
        /// </summary>
        public ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true) =>
            CoreCommandOutputArgs.SucceededArgs;

        /// <summary>
        /// Skip consumes the command's element and its children, leaving the reader on whatever
        /// follows.
        /// </summary>
        public void ReadXml(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog) => reader.Skip();
        public void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog) { }
        public IEnumerable<AttributeUsage> GetAttributeUsages(IDictionary<string, string> preprocessorVariables) => Enumerable.Empty<AttributeUsage>();
        public void ReorderCommandArgs(int sourceActionId, int targetActionId) { }
        public void AcceptVisitor(IRecipeVisitor visitor) { }

        #endregion
    }
}
