/*
 * Base for recipe commands. It holds an ordered list of action args, tells listeners about changes
 * through PropertyChanged, and serializes the list as Action children of a Command element.
 * Subclasses supply CommandName, CreateCommandArgs and ExecuteCommand. ReadXml builds each action
 * through CreateCommandArgs, so the args type always comes from the subclass. Fingerprint repair
 * passes through to each action that is IFingerprintBasedArgs, and AddFailure is the shared way to
 * mark an action failed in a command's output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Base of the recipe commands. A command holds its actions (command args) in order and runs
    /// them on the recipe's CAD document. In a recipe it is a "Command" element named after the
    /// command, holding one "Action" element per action.
    /// </summary>
    public abstract class CadCommand : ICadCommand
    {
        public const string CommandElementName = "Command";

        /// <summary>
        /// The order is the recipe order. Actions are appended, and only ReorderCommandArgs moves
        /// one.
        /// </summary>
        private readonly List<ICommandArgs> commandArgs = new List<ICommandArgs>();

        protected CadCommand(string userFriendlyActionName, string displayText, int sourceVariantKey, int targetVariantKey)
        {
            UserFriendlyActionName = userFriendlyActionName;
            DisplayText = displayText;
            SourceVariantKey = sourceVariantKey;
            TargetVariantKey = targetVariantKey;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string CommandName { get; }

        public abstract ICommandArgs CreateCommandArgs();

        public abstract ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true);

        /// <summary>
        /// Called when an action is removed, so the command can undo what the action did.
        /// </summary>
        protected virtual void OnRemoveArgs(ICommandArgs args)
        {
        }

        public virtual bool IsOrderDependent => true;

        public string UserFriendlyActionName { get; }

        public string DisplayText { get; }

        public virtual string DetailedDisplayText => DisplayText;

        public int SourceVariantKey { get; }

        public int TargetVariantKey { get; }

        public virtual ECadCommandType CadCommandType => CadCommandNames.GetCommandEnumFromStringName(CommandName);

        public virtual bool CanExecute => true;

        public IList<CoreCommandParameterBinding> DefaultBindings { get; } = new List<CoreCommandParameterBinding>();

        public virtual ExecutionType PreferredExecutionMode => ExecutionType.Foreground;

        public string InstanceName { get; set; }

        public virtual bool IncludeInMinimalRead => true;

        #region Actions

        public IEnumerable<ICommandArgs> CommandArgsList => commandArgs;

        public int CommandArgumentCount => commandArgs.Count;

        public void AddCommandArgsToList(ICommandArgs args)
        {
            commandArgs.Add(args);
            OnPropertyChanged(nameof(CommandArgsList));
        }

        public ICommandOutputArgs AppendAction(ICommandArgs action)
        {
            AddCommandArgsToList(action);
            return CoreCommandOutputArgs.SucceededArgs;
        }

        public bool RemoveCommandArgs(ICommandArgs args)
        {
            // OnRemoveArgs and the change notice happen only when the action was in the list.
            if (commandArgs.Remove(args))
            {
                OnRemoveArgs(args);
                OnPropertyChanged(nameof(CommandArgsList));
            }

            // Returns whether the command now has no actions, not whether anything was removed.
            // Removing the last action gives true, and so does removing an unknown action from an
            // empty command.
            return commandArgs.Count == 0;
        }

        public ICommandArgs GetCommandArgByActionId(int actionId)
        {
            // The first match wins, and a missing id gives null.
            return commandArgs.FirstOrDefault(a => a.ActionId == actionId);
        }

        public ICommandArgs FindMatchingAutomationEntry(ICommandArgs searchArg)
        {
            // Uses each action's Matches, so an args type can widen matching, as
            // SetInitialPositionCmdArgs does for the same instance.
            return commandArgs.FirstOrDefault(a => a.Matches(searchArg));
        }

        /// <summary>
        /// Moves the source action to the place of the target action.
        /// </summary>
        public void ReorderCommandArgs(int sourceActionId, int targetActionId)
        {
            ICommandArgs source = GetCommandArgByActionId(sourceActionId);
            ICommandArgs target = GetCommandArgByActionId(targetActionId);
            if (source == null || target == null || source == target)
                return;
            // The index is taken before removal, so moving down lands after the target and moving
            // up lands before it. In [a, b, c, d], moving a onto c gives [b, c, a, d], and moving
            // d onto b gives [a, d, b, c].
            int targetIndex = commandArgs.IndexOf(target);
            commandArgs.Remove(source);
            commandArgs.Insert(targetIndex, source);
            OnPropertyChanged(nameof(CommandArgsList));
        }

        #endregion

        /// <summary>
        /// Runs the command's actions outside a recipe.
        /// </summary>
        public void Execute(object commandParameter)
        {
            // A parameter that isn't an IScriptDocument is passed on as a null recipe.
            ICommandOutputArgs output = ExecuteCommand(commandParameter as IScriptDocument, CommandArgsList, new ProgressTracker());
            if (!output.Success)
                throw new CommandCannotExecuteException(output.ErrorMessage);
        }

        public virtual bool AllowVariableOverwriteWithNullParameterValue(string parameterName)
        {
            return false;
        }

        #region Parameters

        /// <summary>
        /// The recipe commands take their data from their actions, not from script variables.
        /// </summary>
        public virtual bool HasParameter(string parameterName, CoreParameterDirection parameterDirection)
        {
            return false;
        }

        public virtual object GetParameterValue(string parameterName)
        {
            return null;
        }

        public virtual bool SetParameterValue(string parameterName, object value)
        {
            return false;
        }

        public virtual Type GetTypeOfParameter(string parameterName)
        {
            return null;
        }

        #endregion

        #region Xml

        /// <summary>
        /// Reads the Action children of the Command element the reader is on, and leaves the
        /// reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            reader.MoveToContent();
            // An absent instanceName keeps the current value.
            InstanceName = reader.GetAttribute("instanceName") ?? InstanceName;
            // An empty Command element has no actions, and Read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            // MoveToContent skips whitespace and comments. The loop stops at the closing Command
            // tag, which ReadEndElement then consumes.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == Documents.Script.CommandArgs.CadCommandArgs.ActionElementName)
                {
                    ICommandArgs args = CreateCommandArgs();
                    args.ReadXml(reader, scriptVersion, fingerprintCatalog);
                    // Read actions are appended to the ones already held, and no change notice is
                    // raised.
                    commandArgs.Add(args);
                }
                else
                {
                    // Children other than Action are passed over together with their content.
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteStartElement(CommandElementName);
            writer.WriteAttributeString("name", CommandName);
            // Left out when null or empty; on reading, its absence keeps the current InstanceName.
            if (!string.IsNullOrEmpty(InstanceName))
                writer.WriteAttributeString("instanceName", InstanceName);
            foreach (ICommandArgs args in commandArgs)
                args.WriteXml(writer, fingerprintCatalog);
            writer.WriteEndElement();
        }

        #endregion

        public IEnumerable<AttributeUsage> GetAttributeUsages(IDictionary<string, string> preprocessorVariables)
        {
            // Without variables the actions are used as they are. With variables, each action's
            // Preprocess result supplies the usages.
            return commandArgs.Select(a => preprocessorVariables == null ? a : a.Preprocess(preprocessorVariables))
                .SelectMany(a => a.GetAttributeUsages()).ToList();
        }

        public void AcceptVisitor(IRecipeVisitor visitor)
        {
            // Walks a copy of the list, so the visitor may add or remove actions while it runs.
            foreach (ICommandArgs args in commandArgs.ToList())
                args.AcceptVisitor(visitor);
        }

        #region Fingerprints

        public virtual void FixFingerprintEntityIds(ICadProduct cadProduct)
        {
            foreach (IFingerprintBasedArgs args in commandArgs.OfType<IFingerprintBasedArgs>())
                args.FixFingerprintEntityIds(cadProduct);
        }

        public virtual void AddMissingFingerprintInformation(ICadProduct cadProduct)
        {
            foreach (IFingerprintBasedArgs args in commandArgs.OfType<IFingerprintBasedArgs>())
                args.AddMissingFingerprintInformation(cadProduct);
        }

        /// <summary>
        /// Warnings of these commands need no repair.
        /// </summary>
        public virtual void RepairWarnings(IList<CommandArgumentProblems> problemArguments, ICadDocument cadDocument, ICadScriptDocument recipe)
        {
        }

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Records a failed action in the output: the command fails and the action is listed with
        /// the error.
        /// </summary>
        protected void AddFailure(ICommandOutputArgs output, ICommandArgs args, string targetName, string errorMessage)
        {
            output.Success = false;
            // Messages accumulate: a first error A followed by B gives A; B.
            output.ErrorMessage = string.IsNullOrEmpty(output.ErrorMessage) ? errorMessage : output.ErrorMessage + "; " + errorMessage;
            // The problem entry ties the error to the action's id and to this command's name.
            output.AddProblem(new CommandArgumentProblems(args.ActionId, CommandName, targetName, ECommandErrorClassification.Error, errorMessage));
        }
    }
}
