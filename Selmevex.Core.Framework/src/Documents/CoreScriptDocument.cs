/*
 * Keeps an ordered list of commands, each paired with bindings from parameter names to script
 * variables, plus a dictionary of named variables whose type is fixed when each is first set.
 * Running a single command pushes bound variables into its input parameters, executes it, copies
 * its output parameters back into variables, and then refreshes every command's inputs so later
 * commands see the new values. ExecuteScript instead runs a snapshot of the list in order through
 * each command's own ExecuteCommand, gathering failures and stopping when a failed output asks to
 * abort. The command list and variables are guarded by one lock. Events report document changes,
 * variable changes and command execution.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Properties;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	public class CoreScriptDocument : CoreDocument, IScriptDocument
	{
		/// <summary>
		/// Order here is execution order; entries are replaced, never mutated, when a binding is
		/// overridden.
		/// </summary>
		private readonly List<ScriptCommandContainer> commandList = new List<ScriptCommandContainer>();
		/// <summary>
		/// Keyed by variable name; each entry's type comes from the generic argument of the first
		/// SetVariable call for that name.
		/// </summary>
		private readonly Dictionary<string, IScriptVariable> variables = new Dictionary<string, IScriptVariable>();
		/// <summary>
		/// Guards both commandList and variables; protected so subclasses can take the same lock.
		/// </summary>
		protected readonly Object sync = new Object();

		/// <summary>
		/// Passed to each command's ExecuteCommand during ExecuteScript.
		/// </summary>
		protected bool RefreshErrorChecking { get; set; } = true;

		public ILoggingDocument Log { get; set; } = LoggingDocument.Instance;

		/// <summary>
		/// Starts true and is only ever set to false, by ValidateCommandBinding, so one bad binding
		/// disables ExecuteScript for the life of this instance.
		/// </summary>
		public bool CanExecute { get; private set; } = true;

		public event EventHandler<EventArgs> DocumentModified;
		public event EventHandler<CommandExecuteEventArgs> CommandExecuted;
		public event EventHandler<CommandExecuteEventArgs> CommandExecuting;
		public event EventHandler<VariableSetEventArgs> VariableSet;

		protected void DocModifyNotification()
		{
			// Raised with null event args.
			DocumentModified?.Invoke(this, null);
		}

		private void FireCommandExecuting(string commandName, string commandInstanceName, bool backgroundExecution)
		{
			CommandExecuting?.Invoke(this, new CommandExecuteEventArgs(commandName, commandInstanceName, backgroundExecution));
		}

		private void FireCommandExecuted(string commandName, string commandInstanceName, bool backgroundExecution)
		{
			CommandExecuted?.Invoke(this, new CommandExecuteEventArgs(commandName, commandInstanceName, backgroundExecution));
		}

		private void FireSetVariableEvent(string variableName)
		{
			VariableSet?.Invoke(this, new VariableSetEventArgs(variableName));
		}

		public Version OriginalVersion { get; protected set; }

		/// <summary>
		/// Returns the live list that sync guards, not a copy.
		/// </summary>
		protected IList<ScriptCommandContainer> CommandList => commandList;

		public int CommandCount
		{
			get
			{
				lock (sync)
				{
					return commandList.Count;
				}
			}
		}

		public bool IsEmpty => CommandCount == 0;

		/// <summary>
		/// Builds a new list under the lock, so callers may iterate it while the script changes;
		/// bindings are not included.
		/// </summary>
		public List<ICommand> GetAllCommands()
		{
			lock (sync)
			{
				return commandList.Select(container => container.Command).ToList();
			}
		}

		/// <summary>
		/// Returns the first match in list order, or null when no command has that name.
		/// </summary>
		public ICommand FindFirstCommandWithName(string commandName)
		{
			lock (sync)
			{
				foreach (ScriptCommandContainer container in CommandList)
				{
					if (container.Command.CommandName == commandName)
					{
						return container.Command;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Re-adds each source command with its DefaultBindings, so bindings changed by
		/// OverrideBinding in the source are not carried over, and variables are not copied. A
		/// duplicate instance name throws partway through, leaving the earlier commands already
		/// added.
		/// </summary>
		public void CopyFromAndFixUp(IScriptDocument inScriptDocumentToCopy, bool onlyReadImportAndExport)
		{
			OriginalVersion = inScriptDocumentToCopy.OriginalVersion;

			foreach (var command in inScriptDocumentToCopy.GetAllCommands())
			{
				AddCommand(command, command.DefaultBindings);
			}

			PostCopyFrom(onlyReadImportAndExport);
		}

		/// <summary>
		/// Hook for subclasses, called after every command has been copied.
		/// </summary>
		protected virtual void PostCopyFrom(bool onlyReadImportAndExport)
		{
		}

		public void AddCommand(ICommand commandInstance, IList<CoreCommandParameterBinding> bindingList)
		{
			CreateAndAddCommandContainer(commandInstance, bindingList, true);
		}

		/// <summary>
		/// A null command is returned as null and nothing is added; otherwise InstanceName is
		/// assigned before the duplicate check, so it stays changed even if that check throws.
		/// </summary>
		public ICommand AddCommand(string commandInstanceName, ICommand command)
		{
			if (command != null)
			{
				command.InstanceName = commandInstanceName;
				CreateAndAddCommandContainer(command, command.DefaultBindings, true);
			}

			return command;
		}

		/// <summary>
		/// Commands are matched by reference. Every binding with the given parameter name is
		/// redirected, e.g. [(A,x),(B,y)] with B overridden to z becomes [(A,x),(B,z)]. The
		/// container is replaced rather than edited; no binding validation or DocumentModified
		/// follows.
		/// </summary>
		public void OverrideBinding(ICommand command, string parameterName, string variableName)
		{
			lock (sync)
			{
				int commandIndex = commandList.FindIndex(item => item.Command == command);
				if (commandIndex == -1)
				{
					throw new InvalidOperationException("Cannot override binding. Command was not found in the script.");
				}

				ScriptCommandContainer container = commandList[commandIndex];

				List<CoreCommandParameterBinding> overriddenBindingList = new List<CoreCommandParameterBinding>();
				bool bindingFound = false;
				foreach (CoreCommandParameterBinding binding in container.BindingList)
				{
					if (binding.ParameterName == parameterName)
					{
						overriddenBindingList.Add(new CoreCommandParameterBinding(parameterName, variableName));
						bindingFound = true;
					}
					else
					{
						overriddenBindingList.Add(binding);
					}
				}

				if (!bindingFound)
				{
					throw new InvalidOperationException("Cannot override binding. Parameter to override was not found in the binding list.");
				}

				commandList[commandIndex] = new ScriptCommandContainer(command, overriddenBindingList);
			}
		}

		/// <summary>
		/// The duplicate-name check runs first, so a rejected command leaves the list untouched.
		/// Binding validation never throws here; a bad binding only logs and clears CanExecute, and
		/// the command is still added. The notification is raised after the lock is released.
		/// </summary>
		private void CreateAndAddCommandContainer(ICommand command, IList<CoreCommandParameterBinding> bindingList, bool strict)
		{
			ValidateInstanceName(command);

			ScriptCommandContainer container = new ScriptCommandContainer(command, bindingList);
			ForEachBindingIn(container, ValidateCommandBinding, strict);

			lock (sync)
			{
				commandList.Add(container);
			}

			DocModifyNotification();
		}

		/// <summary>
		/// Throws CoreException when any command already in the list has the same InstanceName.
		/// </summary>
		private void ValidateInstanceName(ICommand commandToValidate)
		{
			ICommand matchingCommandInstance = GetCommandInstance(commandToValidate.InstanceName);
			if (matchingCommandInstance != null)
			{
				throw new CoreException(String.Format(CultureInfo.CurrentCulture, "Detected a duplicate InstanceName! Command named '{0}' already has an InstanceName of '{1}'. Cannot add command '{2}'.", matchingCommandInstance.CommandName, matchingCommandInstance.InstanceName, commandToValidate.CommandName));
			}
		}

		/// <summary>
		/// Removes every command with that CommandName and notifies only when at least one was
		/// removed.
		/// </summary>
		public bool RemoveAllCommandsWithName(string commandName)
		{
			bool modified;
			lock (sync)
			{
				modified = commandList.RemoveAll(container => container.Command.CommandName == commandName) > 0;
			}

			if (modified)
			{
				DocModifyNotification();
			}

			return modified;
		}

		/// <summary>
		/// Notifies only if the list held commands beforehand; variables are left in place.
		/// </summary>
		public void ClearCommands()
		{
			bool empty = IsEmpty;

			lock (sync)
			{
				commandList.Clear();
			}

			if (IsEmpty != empty)
			{
				DocModifyNotification();
			}
		}

		/// <summary>
		/// Returns null both for an unknown name and for a variable holding null.
		/// </summary>
		public object GetVariable(string variableName)
		{
			lock (sync)
			{
				variables.TryGetValue(variableName, out var existingVariable);
				return existingVariable?.RawValue;
			}
		}

		/// <summary>
		/// Non-strict, so a command bound to this name is simply skipped if the variable does not
		/// exist.
		/// </summary>
		public void ForceVariableRefresh(string variableName)
		{
			RefreshAllCommandInputParametersBoundToVariable(variableName, false);
		}

		public bool SetVariable<TVariable>(string variableName, TVariable value)
		{
			return SetVariablePrivate(variableName, value, true);
		}

		/// <summary>
		/// The first set creates a ScriptVariable&lt;TVariable&gt;; later sets cast into that fixed
		/// type. E.g. SetVariable("n", 5) creates an int variable; SetVariable("n", 5L) fails the
		/// unboxing cast and returns false; SetVariable("n", 6) succeeds and raises VariableSet.
		/// The refresh and the event both run while sync is held.
		/// </summary>
		private bool SetVariablePrivate<TVariable>(string variableName, TVariable value, bool refreshCommandParameters)
		{
			bool success = true;
			bool actualValueChanged = false;

			lock (sync)
			{
				if (!variables.ContainsKey(variableName))
				{
					variables.Add(variableName, new ScriptVariable<TVariable>(variableName, value));
					actualValueChanged = true;
				}
				else
				{
					try
					{
						// valueIsEqual is true when the stored value differs from the new one, so
						// VariableSet fires only on a real change.
						bool valueIsEqual = !Equals(variables[variableName].RawValue, value);
						variables[variableName].RawValue = value;
						if (valueIsEqual) { actualValueChanged = true; }
					}
					catch (InvalidCastException)
					{
						success = false;
					}
				}

				// Runs even when the cast failed, re-pushing the unchanged value.
				if (refreshCommandParameters)
				{
					RefreshAllCommandInputParametersBoundToVariable(variableName, false);
				}

				if (actualValueChanged)
				{
					FireSetVariableEvent(variableName);
				}
			}

			return success;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an unknown name.
		/// </summary>
		public Type GetVariableType(string variableName)
		{
			lock (sync)
			{
				return variables[variableName].ActualType;
			}
		}

		/// <summary>
		/// When CanExecute is false the result is a failure with no message and no command runs.
		/// Commands are called directly through ICommand.ExecuteCommand, so this path does no
		/// variable push or pull and raises CommandExecuted but not CommandExecuting.
		/// </summary>
		public virtual IScriptOutputArgs ExecuteScript(ProgressTracker progressTracker, IScriptDocument recipe)
		{
			string profilingResults = SetupProfilingIfNeeded(out Stopwatch recipeStopwatch, out Stopwatch actionStopwatch);

			IScriptOutputArgs scriptOutput = new CoreScriptOutputArgs {Success = true};

			if (!CanExecute)
			{
				scriptOutput.Success = false;
			}
			else
			{
				IList<ScriptCommandContainer> scriptCopy;
				lock (sync)
				{
					// Iterating a copy lets commands be added or removed while the script runs
					// without disturbing this loop.
					scriptCopy = new List<ScriptCommandContainer>(commandList);
				}

				progressTracker.Init(scriptCopy.Count);
				progressTracker.SetStatus("Executing recipe...");
				foreach (ScriptCommandContainer container in scriptCopy)
				{
					actionStopwatch?.Restart();

					ICommand command = container.Command;

					// Records a message but leaves Success unchanged and moves on to the next
					// command.
					if (command.CommandArgsList == null)
					{
						scriptOutput.ErrorMessage = String.Format(CultureInfo.CurrentUICulture, Resources.NullCommandArgList, command.CommandName);
					}
					else
					{
						progressTracker.SetStatus("Executing recipe action '" + command.UserFriendlyActionName + "'...");

						bool continueScript;
						try
						{
							ICommandOutputArgs commandOutput = command.ExecuteCommand(recipe, command.CommandArgsList,
								progressTracker.CreateSubtracker(), RefreshErrorChecking);
							FireCommandExecuted(command.CommandName, command.InstanceName, command.PreferredExecutionMode == ExecutionType.BackgroundBlocking);
							// A failure without Abort still lets the loop continue.
							continueScript = HandleCommandOutput(scriptOutput, commandOutput);
						}
						catch (InvalidOperationException exception)
						{
							Log.Log(LoggingLevel.Error, "error", exception.Message);
							scriptOutput.Success = false;
							continueScript = false;
						}

						if (actionStopwatch != null)
						{
							profilingResults += (string.Format("{0}:  {1} ms", command.UserFriendlyActionName, actionStopwatch.ElapsedMilliseconds) + Environment.NewLine);
						}

						if (!continueScript)
						{
							// Breaking skips FinishedItem for the command that stopped the script.
							break;
						}
					}

					progressTracker.FinishedItem();
				}
			}

			// Only when profiling is on is the overall time appended and the collected text
			// logged.
			if (recipeStopwatch != null)
			{
				profilingResults += (string.Format("Overall elapsed time:  {0} seconds.", recipeStopwatch.Elapsed.TotalSeconds) + Environment.NewLine);
				Log.Log(LoggingLevel.Info, "info", profilingResults);
			}

			return scriptOutput;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "ProfilingResults is handled how the caller of this call expects.")]
		private static string SetupProfilingIfNeeded(out Stopwatch recipeStopwatch, out Stopwatch actionStopwatch)
		{
			string profilingResults = null;

			recipeStopwatch = null;
			actionStopwatch = null;
			if (ApplicationInfo.IsRecipeProfilingEnabled)
			{
				recipeStopwatch = new Stopwatch();
				recipeStopwatch.Start();
				actionStopwatch = new Stopwatch();
				profilingResults = "These Recipe timing results can be disabled by removing the environment variable called SELMEVEX_ENABLE_RECIPE_PROFILER." + Environment.NewLine;
			}

			return profilingResults;
		}

		private ScriptCommandContainer GetContainerForCommand(ICommand command)
		{
			lock (sync)
			{
				// Matches by reference; returns null when the command is not in the list.
				return commandList.Find(c => c.Command == command);
			}
		}

		/// <summary>
		/// Throws when the command is not in this script. Input push, execution and output pull
		/// share one try; the two caught exception types become a failed result. A
		/// SetParameterValue failure is rethrown as a plain Exception, which is not caught, so it
		/// skips the refresh and CommandExecuted.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
			Justification =
				"Execptions are handled by the caller explicitly checking for a failure trough the Success method."
		)]
		public ICommandOutputArgs ExecuteCommand(ICommand command, object commandParameter = null)
		{
			// SucceededArgs is a new instance for each call; on failure its Success and
			// ErrorMessage are written.
			ICommandOutputArgs commandOutput = CoreCommandOutputArgs.SucceededArgs;
			// Checked before any event fires.
			ScriptCommandContainer container = GetContainerForCommand(command);
			if (container == null)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Resources.CommandNotPartOfScriptError, command.CommandName));
			}

			FireCommandExecuting(command.CommandName, command.InstanceName, command.PreferredExecutionMode == ExecutionType.BackgroundBlocking);

			try
			{
				// Strict, so a bound variable that does not exist throws InvalidOperationException
				// and fails this call.
				PutVariablesIntoCommandParameters(container, true);

				container.Command.Execute(commandParameter);

				// Non-null outputs, or nulls the command allows, overwrite their variables; a type
				// mismatch throws and is caught below.
				PutCommandParametersIntoVariables(container, true);
			}
			catch (CommandCannotExecuteException exception)
			{
				commandOutput.Success = false;
				commandOutput.ErrorMessage = exception.Message;
			}
			catch (InvalidOperationException exception)
			{
				commandOutput.Success = false;
				commandOutput.ErrorMessage = exception.Message;
				Log.Log(LoggingLevel.Error, "error", exception.Message);
			}

			// Runs after any failure too; being strict and outside the try, a missing bound
			// variable here throws to the caller.
			RefreshAllCommandInputParameters(true);

			FireCommandExecuted(command.CommandName, command.InstanceName, command.PreferredExecutionMode == ExecutionType.BackgroundBlocking);

			return commandOutput;
		}

		/// <summary>
		/// An unknown instance name gives a failed result instead of an exception.
		/// </summary>
		public ICommandOutputArgs ExecuteCommand(string commandInstanceName, object commandParameter = null)
		{
			ICommand command = GetCommandInstance(commandInstanceName);
			if (command != null)
			{
				return ExecuteCommand(command, commandParameter);
			}

			return new CoreCommandOutputArgs
			{
				Success = false,
				ErrorMessage = "Command instance name not found."
			};
		}

		public ICommand GetCommandInstance(string commandInstanceName)
		{
			// First command whose InstanceName equals the argument, or null.
			return commandList.Find(item => item.Command.InstanceName == commandInstanceName)?.Command;
		}

		private void RefreshAllCommandInputParameters(bool strict)
		{
			lock (sync)
			{
				// The lock is held for the whole pass, so parameter setters run under it.
				foreach (ScriptCommandContainer container in commandList)
				{
					PutVariablesIntoCommandParameters(container, strict);
				}
			}
		}

		private void RefreshAllCommandInputParametersBoundToVariable(string variableName, bool strict)
		{
			lock (sync)
			{
				foreach (ScriptCommandContainer container in commandList)
				{
					PutOneVariableIntoCommandParameters(variableName, container, strict);
				}
			}
		}

		/// <summary>
		/// A null output counts as success. A failure overwrites ErrorMessage, so the last
		/// failure's message wins, and stops the script only when Abort is set. A success with
		/// problem arguments is still listed in Errors but leaves Success true.
		/// </summary>
		protected static bool HandleCommandOutput(IScriptOutputArgs scriptOutput, ICommandOutputArgs cmdOutput)
		{
			bool keepGoing = true;

			if (cmdOutput != null)
			{
				if (!cmdOutput.Success)
				{
					scriptOutput.ErrorMessage = cmdOutput.ErrorMessage;
					scriptOutput.Success = false;
					scriptOutput.Errors.Add(cmdOutput);
					if (cmdOutput.Abort) { keepGoing = false; }
				}
				else if (cmdOutput.ProblemArguments.Count > 0)
				{
					scriptOutput.Errors.Add(cmdOutput);
				}
			}

			return keepGoing;
		}

		private void PutVariablesIntoCommandParameters(ScriptCommandContainer container, bool strict)
		{
			ForEachBindingIn(container, PutVariableIntoCommandParameter, strict);
		}

		private void PutOneVariableIntoCommandParameters(string variableName, ScriptCommandContainer container, bool strict)
		{
			ForEachBindingBoundToVariable(variableName, container, PutVariableIntoCommandParameter, strict);
		}

		private void PutCommandParametersIntoVariables(ScriptCommandContainer container, bool strict)
		{
			ForEachBindingIn(container, PutCommandParameterIntoVariable, strict);
		}

		/// <summary>
		/// One signature lets the same iterators drive binding validation, input pushing and output
		/// pulling.
		/// </summary>
		private delegate void BindingTask(ICommand command, string parameterName, string variableName, bool strict);

		private static void ForEachBindingIn(ScriptCommandContainer container, BindingTask task, bool strict)
		{
			// A null binding list or null bindings are skipped.
			if (container.BindingList != null)
			{
				foreach (CoreCommandParameterBinding binding in container.BindingList)
				{
					if (binding != null)
					{
						task(container.Command, binding.ParameterName, binding.VariableName, strict);
					}
				}
			}
		}

		private static void ForEachBindingBoundToVariable(string variableName, ScriptCommandContainer container, BindingTask task, bool strict)
		{
			if (container.BindingList != null)
			{
				foreach (CoreCommandParameterBinding binding in container.BindingList)
				{
					// Only bindings whose VariableName equals the given name are visited.
					if (binding != null && binding.VariableName == variableName)
					{
						task(container.Command, binding.ParameterName, binding.VariableName, strict);
					}
				}
			}
		}

		/// <summary>
		/// Only output parameters are copied. A null value is skipped unless the command permits
		/// overwriting with null. Refresh is off because ExecuteCommand refreshes all inputs once
		/// afterwards.
		/// </summary>
		private void PutCommandParameterIntoVariable(ICommand command, string parameterName, string variableName, bool strict)
		{
			if (command.HasParameter(parameterName, CoreParameterDirection.Output))
			{
				object parameterValue = command.GetParameterValue(parameterName);

				if (parameterValue != null || command.AllowVariableOverwriteWithNullParameterValue(parameterName))
				{
					if (!SetVariablePrivate(variableName, parameterValue, false))
					{
						// SetVariablePrivate fails only for an existing variable, so this lookup
						// finds it.
						Type variableType = GetVariableType(variableName);
						throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Resources.CommandOutParameterTypeMismatch,
							variableName, parameterName, command.CommandName, command.GetTypeOfParameter(parameterName), variableType == null ? Resources.NULL : variableType.ToString()));
					}
				}
			}
		}

		/// <summary>
		/// Only input parameters are filled. A missing variable throws only when strict and is
		/// silently skipped otherwise; a false return from SetParameterValue becomes a
		/// type-mismatch error, with a null value reported as the NULL resource.
		/// </summary>
		private void PutVariableIntoCommandParameter(ICommand command, string parameterName, string variableName, bool strict)
		{
			if (command.HasParameter(parameterName, CoreParameterDirection.Input))
			{
				if (VariableExists(variableName))
				{
					object variableValue = GetVariable(variableName);

					bool isParameterValueSet;
					try
					{
						isParameterValueSet = command.SetParameterValue(parameterName, variableValue);
					}
					catch (Exception ex)
					{
						throw new Exception("Unable to set command '" + command.CommandName + "' parameter '" + parameterName + "'.", ex);
					}

					if (!isParameterValueSet)
					{
						throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Resources.CommandInParameterTypeMismatch,
							parameterName, command.CommandName, variableName, command.GetTypeOfParameter(parameterName), variableValue?.GetType().ToString() ?? Resources.NULL));
					}
				}
				else if (strict)
				{
					throw new InvalidOperationException(String.Format(CultureInfo.CurrentUICulture, Resources.MissingScriptVariable, variableName, parameterName, command.CommandName,
						command.GetTypeOfParameter(parameterName)));
				}
			}
		}

		private bool VariableExists(string variableName)
		{
			lock (sync)
			{
				return variables.ContainsKey(variableName);
			}
		}

		/// <summary>
		/// A parameter the command doesn't report under CoreParameterDirection.InputOutput logs an
		/// error and permanently clears CanExecute; strict is ignored.
		/// </summary>
		private void ValidateCommandBinding(ICommand command, string parameterName, string variableName, bool strict)
		{
			if (!command.HasParameter(parameterName, CoreParameterDirection.InputOutput))
			{
				CanExecute = false;
				Log.Log(LoggingLevel.Error, "error", String.Format(CultureInfo.CurrentUICulture, Resources.MissingCommandParameter, parameterName, command.CommandName, variableName));
			}
		}

		/// <summary>
		/// Strict, so every bound variable must already exist or this throws.
		/// </summary>
		public void InitializeCommands()
		{
			RefreshAllCommandInputParameters(true);
		}

		/// <summary>
		/// Lists each command name followed by its args indented four spaces.
		/// </summary>
		public override string ToString()
		{
			string scriptContents = string.Empty;
			foreach (var container in commandList)
			{
				scriptContents += container.Command.CommandName + Environment.NewLine;

				foreach (var commandArg in container.Command.CommandArgsList)
				{
					scriptContents += string.Format(CultureInfo.InvariantCulture, "    {0}{1}", commandArg, Environment.NewLine);
				}
			}

			return scriptContents;
		}

		/// <summary>
		/// Asks each command in list order and returns the first non-null result, or null.
		/// </summary>
		public ICommandArgs GetCommandArgByActionId(int actionId)
		{
			foreach (ScriptCommandContainer scriptCommandContainer in this.commandList)
			{
				ICommandArgs commandArg = scriptCommandContainer.Command.GetCommandArgByActionId(actionId);

				if (commandArg != null)
				{
					return commandArg;
				}
			}

			return null;
		}

		/// <summary>
		/// The setter casts to TVariable and throws InvalidCastException on mismatch, which
		/// SetVariablePrivate turns into false. ActualType is the generic argument, not the runtime
		/// type of the value: a ScriptVariable&lt;object&gt; holding a string reports object.
		/// </summary>
		[Obfuscation(Exclude = true, ApplyToMembers = true)]
		private class ScriptVariable<TVariable> : IScriptVariable
		{
			private TVariable value;

			public ScriptVariable(string name, TVariable value)
			{
				Name = name;
				this.value = value;
			}

			public string Name { get; }

			public object RawValue
			{
				get
				{
					return value;
				}

				set
				{
					this.value = (TVariable) value;
				}
			}

			public Type ActualType => typeof(TVariable);
		}

		/// <summary>
		/// Lets one dictionary hold variables of different generic types.
		/// </summary>
		private interface IScriptVariable
		{
			string Name { get; }

			object RawValue { get; set; }

			Type ActualType { get; }
		}
	}
}
