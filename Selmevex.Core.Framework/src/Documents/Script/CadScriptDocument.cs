/*
 * Holds a recipe as an ordered list of commands, each with its actions, reads and writes it as
 * XML, and runs it against a CAD document. Commands created by name are kept sorted by CAD command
 * type. Actions are added through AddCommandArg, which creates the owning command when needed, and
 * RemoveCommandArg drops a command once it has no actions left. Every run first makes CadDocument
 * the factory's current CAD document, because the commands act on that document. Named views live
 * in a separate list that is copied into the product after each change, while animations, queries,
 * inspection and process plans are actions found by type across all commands. Edits call
 * DocModifyNotification, and query and inspection edits also publish events through the optional
 * EventBroker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script
{
    /// <summary>
    /// A recipe: its commands in the order of ECadCommandType, each holding its actions. A run of
    /// the recipe works on CadDocument, which it makes the factory's current CAD document.
    /// In a .cax file the recipe is the root element CaxFileFormat (version attribute) holding one
    /// Command element per command; on the Core Service the same content sits in CoreXmlFragment.
    /// </summary>
    [XmlRoot("CaxFileFormat")]
    public class CadScriptDocument : CoreScriptDocument, ICadScriptDocument, IXmlSerializable
    {
        /// <summary>
        /// Always written on save, whatever version was read. The version found in a file goes into
        /// OriginalVersion, which each command is given while reading.
        /// </summary>
        public static readonly Version CurrentVersion = new Version(4, 0);

        /// <summary>
        /// The recipe's named views, kept apart from the commands; ApplyViewsTo copies them into a
        /// product.
        /// </summary>
        private readonly List<INamedView> views = new List<INamedView>();
        /// <summary>
        /// The catalog handed to each command when it reads and writes its XML.
        /// </summary>
        private readonly IFingerprintCatalog fingerprintCatalog = new DoNothingFingerprintCatalog();

        public CadScriptDocument()
        {
            // A new recipe counts as written in the current format until ReadXml finds a version
            // attribute.
            OriginalVersion = CurrentVersion;
        }

        /// <summary>
        /// The CAD document the recipe's runs work on; a run without one starts a new document.
        /// </summary>
        public ICadDocument CadDocument { get; set; }

        /// <summary>
        /// Creates commands by name; by default the toolkit factory's command set.
        /// </summary>
        public ICommandSetProvider CommandSetProvider { get; set; } = (ICommandSetProvider)CoreToolkitFactory.Instance;

        /// <summary>
        /// Optional; when it is null, Publish sends nothing.
        /// </summary>
        public IEventBroker EventBroker { get; set; }

        public bool Stale { get; set; }

        #region Reading and writing recipe files

        /// <summary>
        /// Reads a .cax recipe file. On failure the result is null and error says why; with
        /// minimalRead only the commands that take part in a minimal read are kept.
        /// </summary>
        public static ICadScriptDocument OpenRecipeFile(string recipeFilePath, bool minimalRead, out string error, ProgressTracker progressTracker)
        {
            // A missing file fails with a message rather than an exception.
            if (!File.Exists(recipeFilePath))
            {
                error = string.Format(CultureInfo.InvariantCulture, "The recipe file '{0}' does not exist.", recipeFilePath);
                return null;
            }

            progressTracker?.SetStatus("Reading recipe '" + recipeFilePath + "'...");
            var format = new CaxFileFormat();
            // The cast yields null when the format returns some other kind of document, and that
            // case is reported like an empty file unless the format gave its own message.
            var recipe = format.RetrieveDocument(new CoreFileConnector { FilePath = recipeFilePath }, out error) as CadScriptDocument;
            if (recipe == null)
            {
                if (string.IsNullOrEmpty(error))
                    error = string.Format(CultureInfo.InvariantCulture, "The file '{0}' holds no recipe.", recipeFilePath);
                return null;
            }

            // A recipe with an older root is read on a second try; the first try's message is
            // then no error.
            error = "";

            if (minimalRead)
            {
                // Only commands flagged IncludeInMinimalRead survive. Removal is by name, so every
                // command that shares a dropped command's name goes too.
                foreach (ICommand command in recipe.GetAllCommands().Where(c => !c.IncludeInMinimalRead))
                    recipe.RemoveAllCommandsWithName(command.CommandName);
            }

            return recipe;
        }

        /// <summary>
        /// Writes the recipe to a .cax file; false when it could not be written.
        /// </summary>
        public bool SaveRecipeFile(string recipeFilePath, ProgressTracker progressTracker)
        {
            // Returns the format's own success flag; nothing is caught here.
            return new CaxFileFormat().SaveDocument(this, new CoreFileConnector { FilePath = recipeFilePath }, progressTracker);
        }

        public XmlSchema GetSchema()
        {
            // Null is what IXmlSerializable expects here; no schema is described.
            return null;
        }

        /// <summary>
        /// Reads the commands. The reader may be on the root element (as the XmlSerializer calls
        /// it) or already inside it (as XmlHelpers calls it for a CoreXmlFragment).
        /// </summary>
        /// <exception cref="InvalidOperationException">A command of the recipe is not available.</exception>
        public void ReadXml(XmlReader reader)
        {
            // Reading replaces the whole recipe, so the existing commands and views are dropped
            // first.
            ClearCommands();
            views.Clear();

            // The reader counts as on the root when its current element is anything but a Command
            // element. When it already stands on a Command element, the loop starts at once and no
            // end tag is consumed.
            bool onRoot = reader.MoveToContent() == XmlNodeType.Element && reader.LocalName != CadCommandElementName;
            if (onRoot)
            {
                string version = reader.GetAttribute("version");
                // A root without a version attribute is taken as current, and a malformed version
                // string makes the Version constructor throw.
                OriginalVersion = version == null ? CurrentVersion : new Version(version);
                // An empty root element has no end tag, so the reader simply moves past it and the
                // recipe stays empty.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                reader.ReadStartElement();
            }

            // MoveToContent skips whitespace and comments, and the loop stops at the first
            // non-element, which is the parent's end tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName != CadCommandElementName)
                {
                    // Unknown elements are skipped together with their content.
                    reader.Skip();
                    continue;
                }

                string commandName = reader.GetAttribute("name");
                // A name the command set does not know throws here, which ends the read; the
                // commands read before it stay in the recipe.
                ICommand command = NewCommand(commandName);
                // Each command must consume its own element, end tag included; otherwise the loop
                // would meet the same element again.
                command.ReadXml(reader, OriginalVersion, fingerprintCatalog);
            }

            if (onRoot)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the version attribute on the element the caller started, then the commands.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // The caller has already started the enclosing element, so only the attribute and the
            // command elements are written here.
            writer.WriteAttributeString("version", CurrentVersion.ToString());
            foreach (ICommand command in GetAllCommands())
                command.WriteXml(writer, fingerprintCatalog);
        }

        /// <summary>
        /// Taken from the command class, so ReadXml looks for the element name the commands write.
        /// </summary>
        private const string CadCommandElementName = Commands.CadCommand.CommandElementName;

        #endregion

        #region Commands

        /// <summary>
        /// Creates a command by name and puts it at its place in the recipe's command order.
        /// </summary>
        /// <exception cref="InvalidOperationException">The command set has no such command.</exception>
        private ICommand NewCommand(string commandName)
        {
            // The command set is asked afresh on each call, and a null instance means the set
            // lacks the command.
            ICommand command = CommandSetProvider.GetCommandSet().GetNewCommandInstance(commandName);
            if (command == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "The recipe uses the command '{0}', which is not available.", commandName));
            }

            // AddCommand is relied on to append the new command's container at the end of
            // CommandList; the block below moves it to its ordered place.
            AddCommand(command.CommandName, command);
            // The remove and the insert happen under the lock on sync, so other code locking on it
            // sees them as one step.
            lock (sync)
            {
                ScriptCommandContainer container = CommandList[CommandList.Count - 1];
                CommandList.RemoveAt(CommandList.Count - 1);
                // The insert position comes after every command of equal or lower order, so
                // commands of one type keep their creation order. Example: with orders [1, 3, 3,
                // 7], a new order-3 command lands at index 3, after the other two.
                int index = CommandList.TakeWhile(c => CommandOrder(c.Command) <= CommandOrder(command)).Count();
                CommandList.Insert(index, container);
            }

            return command;
        }

        private static int CommandOrder(ICommand command)
        {
            // Commands that are not CAD commands get int.MaxValue and therefore always sort last.
            return command is ICadCommand cadCommand ? (int)cadCommand.CadCommandType : int.MaxValue;
        }

        public ICadCommand NewCommand(ECadCommandType commandType)
        {
            // The enum is mapped to its command name so that creation goes through the same
            // ordered insertion.
            return (ICadCommand)NewCommand(CadCommandNames.GetCommandNameFromEnum(commandType));
        }

        public void InsertAtBeginning(ICommand command)
        {
            // Uses the instance name when the command has one. Unlike NewCommand, this ignores the
            // type order and always puts the command first.
            AddCommand(command.InstanceName ?? command.CommandName, command);
            lock (sync)
            {
                ScriptCommandContainer container = CommandList[CommandList.Count - 1];
                CommandList.RemoveAt(CommandList.Count - 1);
                CommandList.Insert(0, container);
            }
        }

        public ECadCommandType GetNextCommandInOrder(ECadCommandType commandType)
        {
            // Sorted by numeric value, so the next type is the next larger enum value, not the
            // next one in declaration order. The largest type, or a value not defined in the enum,
            // gives EndMarker.
            var order = Enum.GetValues(typeof(ECadCommandType)).Cast<ECadCommandType>().OrderBy(t => (int)t).ToList();
            int index = order.IndexOf(commandType);
            return index >= 0 && index + 1 < order.Count ? order[index + 1] : ECadCommandType.EndMarker;
        }

        private IEnumerable<T> AllArgs<T>()
        {
            // Flattens every command's actions in command order and keeps those of type T; the
            // properties built on it copy the result into a list.
            return GetAllCommands().SelectMany(c => c.CommandArgsList).OfType<T>();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Adds the action to the command it names, creating the command if the recipe has none;
        /// an action that matches one already there replaces it.
        /// </summary>
        public void AddCommandArg(ICommandArgs cmdArgument)
        {
            ICommand command = FindFirstCommandWithName(cmdArgument.CommandName);
            // Only CAD commands can report a matching action. A command not yet in the recipe
            // gives no match, and the call below then creates it.
            ICommandArgs matching = (command as ICadCommand)?.FindMatchingAutomationEntry(cmdArgument);
            if (matching != null)
                command.RemoveCommandArgs(matching);
            AddCommandArgWithoutCheckingForMatchingCommandArg(cmdArgument);
        }

        public void AddCommandArgWithoutCheckingForMatchingCommandArg(ICommandArgs cmdArgument)
        {
            // The command is created, in type order, for the first action with its name; nothing
            // is replaced here, so equal actions can sit side by side.
            ICommand command = FindFirstCommandWithName(cmdArgument.CommandName) ?? NewCommand(cmdArgument.CommandName);
            command.AddCommandArgsToList(cmdArgument);
            DocModifyNotification();
        }

        /// <summary>
        /// Removes the action; a command left without actions is removed from the recipe.
        /// </summary>
        public ICommandArgs RemoveCommandArg(ICommandArgs arg)
        {
            ICommand command = FindFirstCommandWithName(arg.CommandName);
            // An action its named command does not hold is left alone, and null tells the caller
            // that nothing was removed.
            if (command == null || !command.CommandArgsList.Contains(arg))
                return null;
            // A true result is taken to mean the command has no actions left, and then every
            // command with that name is removed.
            if (command.RemoveCommandArgs(arg))
                RemoveAllCommandsWithName(command.CommandName);
            DocModifyNotification();
            return arg;
        }

        public IEnumerable<IImportExportCmdArgs> Imports =>
            (FindFirstCommandWithName(CadCommandNames.ImportCmd)?.CommandArgsList ?? Enumerable.Empty<ICommandArgs>()).OfType<IImportExportCmdArgs>().ToList();

        public IEnumerable<IImportExportCmdArgs> Exports =>
            (FindFirstCommandWithName(CadCommandNames.ExportCmd)?.CommandArgsList ?? Enumerable.Empty<ICommandArgs>()).OfType<IImportExportCmdArgs>().ToList();

        /// <summary>
        /// Collected across all commands rather than from one named command.
        /// </summary>
        public IEnumerable<IExecutePlugInCmdArgs> PlugInActions => AllArgs<IExecutePlugInCmdArgs>().ToList();

        public IEnumerable<IQueryCmdArgs> Queries => AllArgs<IQueryCmdArgs>().ToList();

        public int ImportCount => Imports.Count();

        public int ExportCount => Exports.Count();

        public void AcceptVisitor(IRecipeVisitor visitor)
        {
            foreach (ICommand command in GetAllCommands())
                command.AcceptVisitor(visitor);
        }

        public IEnumerable<AttributeUsage> GetAttributeUsages()
        {
            // Each command reports its attribute usages, resolved with the factory's preprocessor
            // variables.
            return GetAllCommands().SelectMany(c => c.GetAttributeUsages(CoreToolkitFactory.Instance.PreprocessorVariables)).ToList();
        }

        public IList<IFingerprintBasedArgs> GetCommandArgsForEntity(ICadEntity entity, ICadProduct product)
        {
            // An action targets the entity only when its fingerprint resolves in the product to
            // that very entity with an exact match; partial fingerprint matches never count. Each
            // action is looked up anew on every call.
            return AllArgs<IFingerprintBasedArgs>().Where(a => ArgTargets(a, entity, product)).ToList();
        }

        public IList<IFingerprintBasedArgs> GetCommandArgsForCommandTypeAndEntity(ECadCommandType commandType, ICadEntity entity, ICadProduct product)
        {
            return GetCommandArgsForEntity(entity, product).Where(a => a.CadCommandType == commandType).ToList();
        }

        private static bool ArgTargets(IFingerprintBasedArgs args, ICadEntity entity, ICadProduct product)
        {
            ICadEntity target = product.FindEntityByFingerprint(args.Fingerprint, out EFingerprintMatchCodes matchCode);
            // The entities are compared by reference.
            return target == entity && matchCode == EFingerprintMatchCodes.ExactMatch;
        }

        public IList<KeyValuePair<ICadEntity, ECadCommandType>> GetAllEntitiesWithActions(ICadProduct product)
        {
            var result = new List<KeyValuePair<ICadEntity, ECadCommandType>>();
            // An entity with several actions appears once per action, each paired with that
            // action's command type.
            foreach (IFingerprintBasedArgs args in AllArgs<IFingerprintBasedArgs>())
            {
                ICadEntity entity = product.FindEntityByFingerprint(args.Fingerprint, out EFingerprintMatchCodes matchCode);
                if (entity != null && matchCode == EFingerprintMatchCodes.ExactMatch)
                    result.Add(new KeyValuePair<ICadEntity, ECadCommandType>(entity, args.CadCommandType));
            }

            return result;
        }

        public IDictionary<ICadEntity, ICadCommandArgs> GetAllEntitiesWithActions(ECadCommandType cadCommandType, ICadProduct product)
        {
            var result = new Dictionary<ICadEntity, ICadCommandArgs>();
            // When one entity has several actions of this type, each later action overwrites the
            // earlier one, so the dictionary keeps the last in command order.
            foreach (IFingerprintBasedArgs args in AllArgs<IFingerprintBasedArgs>().Where(a => a.CadCommandType == cadCommandType))
            {
                ICadEntity entity = product.FindEntityByFingerprint(args.Fingerprint, out EFingerprintMatchCodes matchCode);
                if (entity != null && matchCode == EFingerprintMatchCodes.ExactMatch)
                    result[entity] = args;
            }

            return result;
        }

        public T GetCommandArgsForComponent<T>(string commandName, ICadDagComponent component, ICadProduct cadProduct) where T : ICadCommandArgs
        {
            // Takes the first action of type T whose command name matches, in command order.
            return GetCommandArgsForEntity(component, cadProduct).OfType<T>().FirstOrDefault(a => a.CommandName == commandName);
        }

        public bool EntityHasRestructureArg(ICadEntity entity, ERestructureAction restructureAction, ICadProduct product)
        {
            var command = FindFirstCommandWithName(CadCommandNames.RestructureProductCmd) as ICadFingerprintBasedCmd;
            // Only the first restructure command is consulted, and only if it is
            // fingerprint-based.
            return command != null && command.GetCommandArgsForEntity(entity, product).OfType<IRestructureProductCmdArgs>().Any(a => a.RestuctureAction == restructureAction);
        }

        /// <summary>
        /// Each instance gets a set-initial-position action with its transform, replacing the one
        /// it had.
        /// </summary>
        public void SetInitialPositions(Dictionary<ICadInstance, Matrix4x4> instanceTransformMap, ICadProduct product)
        {
            // AddCommandArg lets each new action replace a matching existing one, so an instance
            // keeps a single initial position.
            foreach (var entry in instanceTransformMap)
                AddCommandArg(new SetInitialPositionCmdArgs(CadCommandNames.SetInitialPositionCmd) { Fingerprint = entry.Key.Fingerprint, Transform = new Matrix4x4(entry.Value) });
        }

        public void ClearInitialPositions(IEnumerable<ICadInstance> instances, ICadProduct product)
        {
            foreach (ICadInstance instance in instances)
            {
                // The list is built before any removal starts, so removing actions does not
                // disturb this loop.
                foreach (var args in GetCommandArgsForCommandTypeAndEntity(ECadCommandType.SetInitialPosition, instance, product))
                    RemoveCommandArg(args);
            }
        }

        public IDeleteCmdArgs GetDeleteCommandArgsForEntity(ICadEntity entity, ICadProduct cadProduct)
        {
            return GetCommandArgsForEntity(entity, cadProduct).OfType<IDeleteCmdArgs>().FirstOrDefault();
        }

        public ITessellateCmdArgs GetTessellationCommandArgs(ICadProduct cadProduct, ICadDagComponent component)
        {
            return GetCommandArgsForEntity(component, cadProduct).OfType<ITessellateCmdArgs>().FirstOrDefault();
        }

        public void GetDeleteValuesFromCommandArgs(ICadProduct cadProduct, ICadEntity entity, out EPartDeletionMode mode)
        {
            IDeleteCmdArgs args = GetDeleteCommandArgsForEntity(entity, cadProduct);
            // Without a delete action, the mode is the enum's default value.
            mode = args?.DeleteAction ?? default(EPartDeletionMode);
        }

        public IAddAttributesCmdArgs GetAttributeDataConnector(AttributeDataConnectorId dataConnectorId, int actionId)
        {
            // Both the connector id and the action id must match here, whereas the method below
            // ignores the action id.
            return AllArgs<IAddAttributesCmdArgs>().FirstOrDefault(a => a.DataConnectorId == dataConnectorId && a.ActionId == actionId);
        }

        public IAddAttributesCmdArgs GetFirstAttributeDataConnectorWithId(AttributeDataConnectorId dataConnectorId)
        {
            return AllArgs<IAddAttributesCmdArgs>().FirstOrDefault(a => a.DataConnectorId == dataConnectorId);
        }

        public void FixFingerprintEntityIds(ICadProduct cadProduct)
        {
            // Only CAD commands take part, and each adjusts its own fingerprints against the
            // product.
            foreach (ICadCommand command in GetAllCommands().OfType<ICadCommand>())
                command.FixFingerprintEntityIds(cadProduct);
        }

        public void AddMissingFingerprintInformation(ICadProduct cadProduct)
        {
            foreach (ICadCommand command in GetAllCommands().OfType<ICadCommand>())
                command.AddMissingFingerprintInformation(cadProduct);
        }

        #endregion

        #region Running

        /// <summary>
        /// Runs every command on CadDocument, which becomes the factory's current CAD document.
        /// </summary>
        public override IScriptOutputArgs ExecuteScript(ProgressTracker progressTracker, IScriptDocument recipe)
        {
            // The document must be made current before the base run, because the commands work on
            // the factory's current document; a null recipe argument runs this recipe.
            UseCadDocument();
            return base.ExecuteScript(progressTracker, recipe ?? this);
        }

        /// <summary>
        /// Makes CadDocument, started if there is none, the factory's current CAD document, which
        /// the commands work on.
        /// </summary>
        private void UseCadDocument()
        {
            // A new empty document is created only when none is set, and an existing one is reused
            // with its current state.
            if (CadDocument == null)
                CadDocument = new CadDocument();
            CoreToolkitFactory.Instance.SetCadDocument(CadDocument);
        }

        /// <summary>
        /// Runs the commands from the upstream command type up to the downstream one (None: all
        /// of them), then gives the product the recipe's views. A full regeneration, or one whose
        /// commands come first in the recipe, rebuilds the CAD document from an empty one;
        /// otherwise the commands before the upstream one have made the current document, which
        /// is kept.
        /// </summary>
        public IScriptOutputArgs RegenerateScript(ECadCommandType upstreamCommandType, ECadCommandType downstreamCommandType, ProgressTracker progressTracker)
        {
            List<ICadCommand> allCommands = GetAllCommands().OfType<ICadCommand>().ToList();
            List<ICadCommand> commands = allCommands
                .Where(c => InRange(c.CadCommandType, upstreamCommandType, downstreamCommandType)).ToList();
            // Starts from a new empty document when there is none, for a full run (upstream None),
            // or when the range has commands and none of the recipe's commands comes before
            // upstream. Example: with commands of types 2, 5 and 8, upstream 5 keeps the document
            // the type-2 command shaped, while upstream 2 rebuilds it.
            if (CadDocument == null || upstreamCommandType == ECadCommandType.None || (commands.Count > 0 && !allCommands.Any(c => c.CadCommandType < upstreamCommandType)))
                CadDocument = new CadDocument();
            UseCadDocument();
            IScriptOutputArgs output = CoreScriptOutputArgs.SucceededArgs;
            // The tracker is used directly here, so it must not be null; it counts one item per
            // command in range.
            progressTracker.Init(commands.Count);
            foreach (ICadCommand command in commands)
            {
                ICommandOutputArgs commandOutput = command.ExecuteCommand(this, command.CommandArgsList, progressTracker.CreateSubtracker(), RefreshErrorChecking);
                // HandleCommandOutput gathers the command's result into output, and its return
                // decides whether the remaining commands run.
                bool keepGoing = HandleCommandOutput(output, commandOutput);
                progressTracker.FinishedItem();
                if (!keepGoing)
                    break;
            }

            // Views are applied again even when the run stopped early, so the product shows the
            // recipe's views.
            ApplyViewsTo(CadDocument.GetProduct());
            return output;
        }

        private static bool InRange(ECadCommandType type, ECadCommandType upstream, ECadCommandType downstream)
        {
            // Both bounds are inclusive, and None leaves a bound open. Example: upstream 3 with
            // downstream 6 keeps types 3 to 6, and upstream None with downstream 6 keeps
            // everything up to 6.
            return (upstream == ECadCommandType.None || type >= upstream) && (downstream == ECadCommandType.None || type <= downstream);
        }

        public void RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType upstreamCmdType, ECadCommandType downstreamCommandType, ProgressTracker progressTracker)
        {
            // The flag is restored in finally, so an exception during the run does not leave error
            // checking switched off; the regeneration's output is not returned.
            bool refresh = RefreshErrorChecking;
            RefreshErrorChecking = false;
            try
            {
                RegenerateScript(upstreamCmdType, downstreamCommandType, progressTracker);
            }
            finally
            {
                RefreshErrorChecking = refresh;
            }
        }

        /// <summary>
        /// Runs one action on the current CAD document.
        /// </summary>
        public IScriptOutputArgs RegenerateSingleArg(int actionId, ProgressTracker progressTracker)
        {
            IScriptOutputArgs output = CoreScriptOutputArgs.SucceededArgs;
            ICommandArgs args = GetCommandArgByActionId(actionId);
            // An id with no action, or whose command is missing, gives a success result that
            // carries a message rather than a failure.
            ICommand command = args == null ? null : FindFirstCommandWithName(args.CommandName);
            if (command == null)
                return output.WithMessage("No action with id " + actionId.ToString(CultureInfo.InvariantCulture) + " in the recipe.");

            UseCadDocument();
            // Only this action is passed to its command, which runs on the document as it stands,
            // without rebuilding it.
            HandleCommandOutput(output, command.ExecuteCommand(this, new[] { args }, progressTracker, RefreshErrorChecking));

            return output;
        }

        /// <summary>
        /// Runs the plug-in actions again on the current CAD document.
        /// </summary>
        public IScriptOutputArgs RefreshPlugInActions(ProgressTracker progressTracker)
        {
            IScriptOutputArgs output = CoreScriptOutputArgs.SucceededArgs;
            ICommand command = FindFirstCommandWithName(CadCommandNames.ExecutePlugInsCmd);
            // A recipe without a plug-in command succeeds with nothing to run.
            if (command == null)
                return output;

            UseCadDocument();
            HandleCommandOutput(output, command.ExecuteCommand(this, command.CommandArgsList, progressTracker, RefreshErrorChecking));

            return output;
        }

        /// <summary>
        /// Drops from the run's output the problems of one classification, and reports which
        /// commands are left with problems.
        /// </summary>
        public ECommandsDiscarded DiscardErrorClassificationFromScript(IScriptOutputArgs errors, ECommandErrorClassification classification)
        {
            foreach (ICommandOutputArgs commandOutput in errors.Errors)
            {
                // ToList takes a snapshot, so the matching problems can be removed from the list
                // being filtered.
                foreach (CommandArgumentProblems problem in commandOutput.ProblemArguments.Where(p => p.ErrorCode == classification).ToList())
                    commandOutput.ProblemArguments.Remove(problem);
            }

            // Commands left without problems are dropped from the output altogether.
            errors.Errors.RemoveAll(e => e.ProblemArguments.Count == 0);
            if (errors.Errors.Count == 0)
                return ECommandsDiscarded.RefreshErrorsNothingRemoved;
            // Gives RefreshErrorsRemovedExceptExport when every remaining problem belongs to the
            // export command, and RefreshErrorsRemoved otherwise.
            return errors.Errors.All(e => e.ProblemArguments.All(p => p.CommandName == CadCommandNames.ExportCmd))
                ? ECommandsDiscarded.RefreshErrorsRemovedExceptExport
                : ECommandsDiscarded.RefreshErrorsRemoved;
        }

        public void RepairWarningsInScript(IScriptOutputArgs replayStatus, ICadDocument cadDocument)
        {
            // Problems from all commands are flattened, and each CAD command gets only those that
            // carry its name.
            var problems = replayStatus.Errors.SelectMany(e => e.ProblemArguments).ToList();
            foreach (ICadCommand command in GetAllCommands().OfType<ICadCommand>())
                command.RepairWarnings(problems.Where(p => p.CommandName == command.CommandName).ToList(), cadDocument, this);
        }

        #endregion

        #region Views and animations

        /// <summary>
        /// Returns the list itself, not a copy; changes made through it reach the product only at
        /// the next ApplyViewsTo.
        /// </summary>
        public IList<INamedView> Views => views;

        /// <summary>
        /// The sequences of the animation command's actions, in their order.
        /// </summary>
        public IList<IAnimationSequence> Animations => AllArgs<IAnimationCmdArgs>().Select(a => a.Sequence).ToList();

        /// <summary>
        /// The first animation action whose sequence has this id, in command order, or null when
        /// there is none.
        /// </summary>
        private IAnimationCmdArgs AnimationArgs(AnimationSequenceId sequenceId) => AllArgs<IAnimationCmdArgs>().FirstOrDefault(a => a.Sequence.Id == sequenceId);

        public INamedView GetViewByName(string viewName)
        {
            // Names are compared ordinally and case-sensitively, and the first view with the name
            // wins.
            return views.FirstOrDefault(v => v.Name == viewName);
        }

        public INamedView GetViewById(ViewId viewId)
        {
            return views.FirstOrDefault(v => v.ViewId == viewId);
        }

        public void AddView(INamedView view, ICadProduct product, ProgressTracker progressTracker)
        {
            views.Add(view);
            // The product's views are rebuilt from the whole list, not just from the new view.
            ApplyViewsTo(product);
            DocModifyNotification();
        }

        public bool RemoveView(ViewId viewId, ICadProduct product, ProgressTracker progressTracker)
        {
            bool removed = views.RemoveAll(v => v.ViewId == viewId) > 0;
            if (removed)
            {
                ApplyViewsTo(product);
                DocModifyNotification();
            }
            return removed;
        }

        /// <summary>
        /// The product's user views become copies of the recipe's views, in the recipe's order, so
        /// that later edits of a recipe view reach the product only through this.
        /// </summary>
        private void ApplyViewsTo(ICadProduct product)
        {
            if (product == null)
                return;
            // A snapshot is taken before removing, so the loop does not enumerate the collection
            // it changes; views are removed by their action id.
            foreach (INamedView view in product.UserDefinedViews.ToList())
                product.RemoveUserDefinedView(view.ActionId);
            // Each copy is owned by CadDocument, or by the view's own document when the recipe has
            // none.
            foreach (INamedView view in views)
                product.AddUserDefinedView(view.DeepCopy(CadDocument ?? view.OwnerCadDoc));
        }

        public void ReorderViews(ViewId source, ViewId target)
        {
            INamedView sourceView = GetViewById(source);
            INamedView targetView = GetViewById(target);
            if (sourceView == null || targetView == null || sourceView == targetView)
                return;
            // The target's index is read before the source is removed, so the source takes the
            // target's old position: after the target when moving down, before it when moving up.
            // Example: in [A, B, C, D], moving A onto C gives index 2; removing A leaves [B, C,
            // D], and inserting gives [B, C, A, D].
            int targetIndex = views.IndexOf(targetView);
            views.Remove(sourceView);
            views.Insert(targetIndex, sourceView);
            ApplyViewsTo(CadDocument?.GetProduct());
            DocModifyNotification();
        }

        /// <summary>
        /// The sequence becomes an action of the animation command, and the product's sequences
        /// follow the recipe's.
        /// </summary>
        public void AddAnimationSequence(IAnimationSequence animationSequence, ICadProduct product)
        {
            // No matching check is made, so a sequence whose id is already present gets a second
            // action; UpdateAnimationSequence checks the id first.
            AddCommandArgWithoutCheckingForMatchingCommandArg(new AnimationCmdArgs(CadCommandNames.AnimationCmd) { Sequence = animationSequence });
            product?.ReplaceAnimation(animationSequence);
        }

        public bool RemoveAnimationSequence(AnimationSequenceId sequenceId, ICadProduct product)
        {
            var args = AnimationArgs(sequenceId);
            if (args == null)
                return false;
            RemoveCommandArg(args);
            product?.RemoveAnimation(sequenceId);
            return true;
        }

        public IAnimationSequence GetAnimationById(AnimationSequenceId sequenceId)
        {
            return AnimationArgs(sequenceId)?.Sequence;
        }

        public void UpdateAnimationSequence(IAnimationSequence animationSequence, ICadDocument cadDocument)
        {
            var args = AnimationArgs(animationSequence.Id);
            // An unknown sequence id is added as a new action instead of being updated.
            if (args == null)
            {
                AddAnimationSequence(animationSequence, cadDocument?.GetProduct());
                return;
            }

            // The action's sequence is replaced as a whole.
            args.Sequence = animationSequence;
            cadDocument?.GetProduct()?.ReplaceAnimation(animationSequence);
            DocModifyNotification();
        }

        public IAnimationFrame GetAnimationFrameById(AnimationSequenceId animationSequenceId, ViewId animationFrameContainedViewId)
        {
            return GetAnimationById(animationSequenceId)?.GetFrame(animationFrameContainedViewId);
        }

        public IAnimationFrame GetAnimationFrameById(ViewId animationFrameContainedViewId)
        {
            // Searches the sequences in command order and returns the first frame that holds the
            // view.
            return Animations.Select(a => a.GetFrame(animationFrameContainedViewId)).FirstOrDefault(f => f != null);
        }

        public IAnimationSequence GetAnimationByStepId(ViewId animationFrameContainedViewId)
        {
            return Animations.FirstOrDefault(a => a.GetFrame(animationFrameContainedViewId) != null);
        }

        public string GenerateNextAnimationFrameName()
        {
            // Counts the non-null frames of all sequences, so with 4 frames the name is "Frame 5".
            int count = Animations.Sum(a => a.Frames.Count(f => f != null));
            return "Frame " + (count + 1).ToString(CultureInfo.InvariantCulture);
        }

        public string GenerateDuplicateAnimationFrameName(string originalFrameName)
        {
            var names = new HashSet<string>(Animations.SelectMany(a => a.Frames).Where(f => f != null).Select(f => f.ContainedViewName));
            // Tries numbered suffixes from 1 up until one is free. Example: if "Lid (1)" exists,
            // "Lid" yields "Lid (2)"; the original name itself is never returned.
            int copy = 1;
            string name;
            do
            {
                name = originalFrameName + " (" + copy.ToString(CultureInfo.InvariantCulture) + ")";
                copy++;
            }
            while (names.Contains(name));
            return name;
        }

        public string GenerateNextQueryName()
        {
            // Based on the number of query actions, so two existing queries give "Query 3".
            return "Query " + (Queries.Count() + 1).ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Queries, inspection and process planning

        /// <summary>
        /// Runs the named command's actions on the current CAD document, outside a regeneration.
        /// </summary>
        private void RunOnCadDocument(string commandName)
        {
            ICommand command = FindFirstCommandWithName(commandName);
            // Does nothing without a CAD document, so unlike the regeneration methods these
            // refreshes never create one.
            if (command == null || CadDocument == null)
                return;
            UseCadDocument();
            // A fresh progress tracker is used, and the command's output is not kept.
            command.ExecuteCommand(this, command.CommandArgsList, new ProgressTracker(), RefreshErrorChecking);
        }

        private void Publish(BrokeredEventType eventType, params ECadCommandType[] commandTypes)
        {
            EventBroker?.ReceiveEvent(eventType, commandTypes);
        }

        /// <summary>
        /// An unknown query id throws ArgumentException, so every query method below fails the same
        /// way.
        /// </summary>
        private IQueryCmdArgs Query(int queryId) =>
            Queries.FirstOrDefault(q => q.ActionId == queryId) ?? throw new ArgumentException("The recipe has no query " + queryId.ToString(CultureInfo.InvariantCulture) + ".", nameof(queryId));

        /// <summary>
        /// An action replaces the query's actions of its kind. A query that generates inspection
        /// characteristics makes the inspection plan an automated one.
        /// </summary>
        public void ApplyOrUpdateActionsOnQuery(IQueryCmdArgs query, ICadProduct product, ProgressTracker progressTracker, params ICadCommandArgs[] actions)
        {
            foreach (ICadCommandArgs action in actions)
            {
                // Each given action first removes the query's actions of its command type, so when
                // two given actions share a type, the last one stays.
                query.RemoveActions(action.CadCommandType);
                query.AddAction(action);
            }

            // A QueryRecipe action creates the inspection plan if needed and marks it as
            // automated.
            if (actions.Any(a => a.CadCommandType == ECadCommandType.QueryRecipe))
                GetInspectionPlanningCmdArgs(true).IsAutomation = true;
            DocModifyNotification();
            Publish(BrokeredEventType.ActiveQueryActionTypeChanged, actions.Select(a => a.CadCommandType).Distinct().ToArray());
        }

        public void RevertContainedQueryActions(int queryId, ICadProduct product, ECadCommandType actionType, ProgressTracker progressTracker)
        {
            Query(queryId).RemoveActions(actionType);
            IInspectionPlanningCmdArgs plan = GetInspectionPlanningCmdArgs(false);
            // The plan goes back to not automated only once no query has a QueryRecipe action
            // left.
            if (plan != null && !Queries.Any(q => q.HasAction(ECadCommandType.QueryRecipe)))
                plan.IsAutomation = false;
            DocModifyNotification();
            Publish(BrokeredEventType.ActiveQueryActionTypeChanged, actionType);
        }

        public void RemoveQuery(int queryId, ICadProduct product, ProgressTracker progressTracker)
        {
            IQueryCmdArgs query = Query(queryId);
            RemoveCommandArg(query);
            // The actions are read from the removed query, so listeners learn which action types
            // went with it.
            if (query.Actions.Any())
                Publish(BrokeredEventType.QueryWithActionsWasRemoved, query.Actions.Select(a => a.CadCommandType).Distinct().ToArray());
        }

        public void UpdateQuery(int queryId, string queryName, QueryExpression queryExpression, ICadProduct product, ProgressTracker progressTracker)
        {
            IQueryCmdArgs query = Query(queryId);
            query.Name = queryName;
            query.Query = queryExpression;
            DocModifyNotification();
            Publish(BrokeredEventType.QueryChanged);
        }

        /// <summary>
        /// The queries are searched again and given to the current CAD document.
        /// </summary>
        public void RefreshQueries(ICadProduct product, ProgressTracker progressTracker, bool rollBackActions = true) => RunOnCadDocument(CadCommandNames.QueryCmd);

        public void ReorderQueries(int sourceQueryActionId, int targetQueryActionId, ICadProduct product, ProgressTracker progressTracker)
        {
            // Without a query command nothing is reordered, but the change is still notified.
            FindFirstCommandWithName(CadCommandNames.QueryCmd)?.ReorderCommandArgs(sourceQueryActionId, targetQueryActionId);
            DocModifyNotification();
        }

        public void UpdateQueryOptions(int queryId, bool logNumberOfResults)
        {
            Query(queryId).LogNumberOfResults = logNumberOfResults;
            DocModifyNotification();
        }

        /// <summary>
        /// Always false: no query is reported as affecting any object.
        /// </summary>
        public bool AnyQueryAffectsObject(IDynamicObjectWithHierarchy obj) => false;

        public IInspectionPlanningCmdArgs GetInspectionPlanningCmdArgs(bool createIfMissing)
        {
            // The first inspection planning action of any command is the plan. With
            // createIfMissing, a new one goes through AddCommandArg, which creates its command
            // when needed.
            IInspectionPlanningCmdArgs plan = AllArgs<IInspectionPlanningCmdArgs>().FirstOrDefault();
            if (plan == null && createIfMissing)
            {
                plan = new InspectionPlanningCmdArgs(CadCommandNames.InspectionPlanningCmd);
                AddCommandArg(plan);
            }

            return plan;
        }

        /// <summary>
        /// Throws when there is no plan, so the characteristic edits below need an existing plan
        /// and never create one.
        /// </summary>
        private IInspectionPlanningCmdArgs InspectionPlan =>
            GetInspectionPlanningCmdArgs(false) ?? throw new InvalidOperationException("The recipe has no inspection plan.");

        public void RemoveInspectionPlanningCmdArgs(ProgressTracker progressTracker)
        {
            // A snapshot list, because RemoveCommandArg changes the commands being enumerated.
            foreach (IInspectionPlanningCmdArgs args in AllArgs<IInspectionPlanningCmdArgs>().ToList())
                RemoveCommandArg(args);
        }

        public void RemoveCharacteristic(Guid id, ProgressTracker progressTracker)
        {
            InspectionPlan.RemoveCharacteristic(id);
            DocModifyNotification();
        }

        public void UpdateCharacteristicDetails(Guid id, InspectionPlanningDetails details)
        {
            InspectionPlan.UpdateCharacteristicDetails(id, details);
            DocModifyNotification();
        }

        public void UpdateCharacteristicAssociations(Guid id, IEnumerable<InspectionPlanningRecordAssociation> associations, ProgressTracker progressTracker, ICameraSettings cameraSettings)
        {
            InspectionPlan.UpdateCharacteristicAssociations(id, associations, cameraSettings);
            DocModifyNotification();
        }

        public void UpdateCharacteristicBalloonLocation(IBalloon balloon)
        {
            InspectionPlan.UpdateCharacteristicBalloonLocation(balloon);
            DocModifyNotification();
        }

        public void ReorderInspectionCharacteristics(Guid sourceCharacteristicId, Guid targetCharacteristicId, ICadProduct product, ProgressTracker progressTracker)
        {
            InspectionPlan.ReorderInspectionCharacteristics(sourceCharacteristicId, targetCharacteristicId);
            DocModifyNotification();
            // The plan is run again on the current document so that it shows the new order, and
            // the change is published.
            ForceInspectionPlanningRefresh();
        }

        /// <summary>
        /// The inspection plan is given to the current CAD document again, and the change is
        /// published (WorkInProgressOccurred).
        /// </summary>
        public void ForceInspectionPlanningRefresh()
        {
            RunOnCadDocument(CadCommandNames.InspectionPlanningCmd);
            Publish(BrokeredEventType.WorkInProgressOccurred, ECadCommandType.InspectionPlanning);
        }

        private ProcessPlanningCmdArgs ProcessPlan(bool createIfMissing)
        {
            // The first process planning action across all commands is the plan; with
            // createIfMissing one is added.
            var plan = AllArgs<ProcessPlanningCmdArgs>().FirstOrDefault();
            if (plan == null && createIfMissing)
            {
                plan = new ProcessPlanningCmdArgs(CadCommandNames.ProcessPlanningCmd);
                AddCommandArg(plan);
            }

            return plan;
        }

        public DataTable ProcessPlanningUserDefinedTable => ProcessPlan(false)?.UserDefinedProcessPlan;

        /// <summary>
        /// Without a process plan, the id is DynamicAttributeId.InvalidId.
        /// </summary>
        public DynamicAttributeId ProcessPlanAttributeId => ProcessPlan(false)?.ProcessPlanTableId ?? DynamicAttributeId.InvalidId;

        public void SetProcessPlanTableId(DynamicAttributeId value, bool updateCadDocument)
        {
            // Setting the id creates the plan if needed, and the CAD document is updated only on
            // request.
            ProcessPlan(true).ProcessPlanTableId = value;
            DocModifyNotification();
            if (updateCadDocument)
                ExecuteProcessPlanningCommand();
        }

        public void ExecuteProcessPlanningCommand() => RunOnCadDocument(CadCommandNames.ProcessPlanningCmd);

        public void AssignToProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, bool isAdditive)
        {
            // Assigning creates the plan when it is missing, while unassigning below never does
            // and returns false without one.
            ProcessPlan(true).AssignToProcessStep(processStepName, occurrence, isAdditive);
            DocModifyNotification();
        }

        public bool UnassignFromProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, ICadProduct product)
        {
            bool removed = ProcessPlan(false)?.Unassign(processStepName, occurrence, product) ?? false;
            if (removed)
                DocModifyNotification();
            return removed;
        }

        public void ChangeProcessStepSceneInfo(LinkingText processStepName, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo)
        {
            ProcessPlan(true).SetAdditionalSceneInfo(processStepName, additionalSceneInfo);
            DocModifyNotification();
        }

        #endregion

        #region Members that need commands this recipe model does not hold

        private static NotSupportedException Unsupported(string commandName)
        {
            // The message names the command that was asked for.
            return new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                "This needs the '{0}' command, which is not available to this recipe.", commandName));
        }

        /// <summary>
        /// These two throw NotSupportedException instead of building anything; for a replay the
        /// message names the downstream command type.
        /// </summary>
        public ICadCommand BuildCoverageCommandSnippet(bool expectCommandPresent, ECadCommandType commandType, IEnumerable<ICadEntity> selectedEntities) => throw Unsupported(CadCommandNames.GetCommandNameFromEnum(commandType));
        public ICadScriptDocument PrepareReplayScript(ECadCommandType upstreamCommandType, ECadCommandType downstreamCommandType, IEnumerable<ICadEntity> selectedEntities) => throw Unsupported(CadCommandNames.GetCommandNameFromEnum(downstreamCommandType));
        /// <summary>
        /// These lookups report nothing found rather than throwing.
        /// </summary>
        public List<ICadEntity> GatherDeadEntities(int actionId, ICadProduct product) => new List<ICadEntity>();
        public IEnumerable<ICadEntity> FindAllDependentEntities(ICadEntity targetEntity, ICadProduct cadProduct) => Enumerable.Empty<ICadEntity>();
        /// <summary>
        /// Annotations, overlay text boxes and charms are stored as ordinary actions, each
        /// replacing a matching one.
        /// </summary>
        public void AddNewAnnotation(IAddAnnotationsCmdArgs addAnnotationsCmdArgs, ICadProduct product, ProgressTracker progressTracker) => AddCommandArg(addAnnotationsCmdArgs);
        public void AddNewOverlayTextBox(IAddOverlayTextBoxCmdArgs addOverlayTextBoxCmdArgs, ICadProduct product, ProgressTracker progressTracker) => AddCommandArg(addOverlayTextBoxCmdArgs);
        public void AddNewCharm(IAddCharmCmdArgs primitiveCmdArgs, ICadProduct product, ProgressTracker progressTracker) => AddCommandArg(primitiveCmdArgs);
        public IAnnotation3d FindAnnotation3DFromGdtNode(ICadGdtOccurrence gdtNode) => null;
        public IOverlayTextBox FindOverlayTextBoxFromOverlayTextBoxNode(ICadOverlayTextBoxOccurrence overlayTextBoxNode) => null;

        #endregion

        public override ICadProduct GetProduct()
        {
            // Null while the recipe has no CAD document.
            return CadDocument?.GetProduct();
        }
    }
}
