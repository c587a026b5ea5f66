/*
 * Runs file formats over the CAD document once for each active action, with ImportCmd reading
 * files in and ExportCmd writing the document out. The shared ExecuteCommand preprocesses each
 * action, picks a format with FindFormat and applies the action's options. It then hands over to
 * the subclass's Run and turns any unsuccessful result into a failure for that action. CanHandle
 * gives the direction used when no format is named. ImportCmd also records which parts, instances
 * and assemblies each read added, for callers to fetch after the command has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Common part of the import and export commands: each action names a file and, optionally,
    /// the format to use; without one, the first format that can handle the file is used. The
    /// action's options are handed to the format, after the recipe's preprocessor variables have
    /// been replaced in them.
    /// </summary>
    public abstract class ImportExportCmd : CadCommand
    {
        protected ImportExportCmd(string userFriendlyActionName) : base(userFriendlyActionName, userFriendlyActionName, 0, 0)
        {
        }

        public override ICommandArgs CreateCommandArgs()
        {
            return new ImportExportCmdArgs(CommandName);
        }

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            // The list is built once so that its Count, used to size the progress tracker, matches
            // the loop below.
            List<IImportExportCmdArgs> actions = argsList.OfType<IImportExportCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction).ToList();
            ICadDocument cadDocument = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            // Without a document, every active action fails with the same message and the progress
            // tracker is never initialised.
            if (cadDocument == null)
            {
                foreach (IImportExportCmdArgs args in actions)
                    AddFailure(output, args, args.Filename, "There is no CAD document for the recipe to work on.");
                return output;
            }

            progressTracker.Init(actions.Count);
            foreach (IImportExportCmdArgs recipeArgs in actions)
            {
                // Failures below are reported against the action as written in the recipe, but
                // with the filename after variables were replaced.
                var args = (IImportExportCmdArgs)recipeArgs.Preprocess(CoreToolkitFactory.Instance.PreprocessorVariables);
                ICadFileFormat format = FindFormat(args);
                if (format == null)
                {
                    AddFailure(output, recipeArgs, args.Filename, $"No format can {UserFriendlyActionName.ToLowerInvariant()} the file '{args.Filename}'.");
                }
                else
                {
                    progressTracker.SetStatus($"{UserFriendlyActionName} '{args.Filename}'...");
                    // Options are applied before the run. A non-null result that reports failure
                    // skips Run, and that result's error becomes the action's failure.
                    IOutputArgs result = format.SetNamedOptions(args.GetOptionsListDictionary());
                    if (result == null || result.Success)
                        result = Run(format, args, ref cadDocument, progressTracker.CreateSubtracker());
                    if (!result.Success)
                        AddFailure(output, recipeArgs, args.Filename, result.ErrorMessage);
                }

                // Called for every action, whether it failed or not, so the tracker always reaches
                // the count given to Init.
                progressTracker.FinishedItem();
            }

            return output;
        }

        /// <summary>
        /// Runs the format on the file of one action.
        /// </summary>
        protected abstract IOutputArgs Run(ICadFileFormat format, IImportExportCmdArgs args, ref ICadDocument cadDocument, ProgressTracker progressTracker);

        /// <summary>
        /// True when the format can handle the file in this command's direction.
        /// </summary>
        protected abstract bool CanHandle(IFormat format, string filename);

        private ICadFileFormat FindFormat(IImportExportCmdArgs args)
        {
            // An explicit format id is used as it is. If that format is not an ICadFileFormat, the
            // result is null and the action fails with "No format can…". The invalid and wildcard
            // ids both fall through to a search, in which the first format from GetAllFormats that
            // CanHandle accepts wins.
            if (args.SpecifiedFormatId != FormatId.InvalidId && args.SpecifiedFormatId != FormatId.WildcardId)
                return CoreToolkitFactory.Instance.GetFormat(args.SpecifiedFormatId) as ICadFileFormat;
            return CoreToolkitFactory.Instance.GetAllFormats().OfType<ICadFileFormat>().FirstOrDefault(f => CanHandle(f, args.Filename));
        }
    }

    /// <summary>
    /// Reads the file of each action into the recipe's CAD document.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.ImportCmd)]
    public class ImportCmd : ImportExportCmd, IImportCmd
    {
        /// <summary>
        /// These three lists collect what every action of one ExecuteCommand call added. They are
        /// emptied only when the next call starts.
        /// </summary>
        private readonly List<ICadPart> newParts = new List<ICadPart>();
        private readonly List<ICadInstance> newInstances = new List<ICadInstance>();
        private readonly List<ICadAssembly> newAssemblies = new List<ICadAssembly>();

        public ImportCmd() : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.ImportCmd))
        {
        }

        public override string CommandName => CadCommandNames.ImportCmd;

        protected override bool CanHandle(IFormat format, string filename)
        {
            return format.CanHandleImportFile(filename);
        }

        protected override IOutputArgs Run(ICadFileFormat format, IImportExportCmdArgs args, ref ICadDocument cadDocument, ProgressTracker progressTracker)
        {
            // The sets taken before the read are compared afterwards by membership, so only
            // entities that are new to the product count.
            ICadProduct product = cadDocument.GetProduct();
            var partsBefore = new HashSet<ICadPart>(product.Parts);
            var instancesBefore = new HashSet<ICadInstance>(product.Instances);
            var assembliesBefore = new HashSet<ICadAssembly>(product.Assemblies);

            IOutputArgs result = format.ReadDocument(args.Filename, ref cadDocument, args.ActionId, progressTracker);

            // The product is fetched again because ReadDocument can replace the document through
            // the ref parameter.
            product = cadDocument.GetProduct();
            if (result.Success)
            {
                // The attribute values the format collected become attributes of their entities,
                // all but the ones the action suppresses.
                foreach (ICadEntity entity in new[] { cadDocument.Workspace }.Concat(product.AllEntities).Distinct())
                    entity.FinishAttributeImport(args.ActionId, args.GetSuppressedAttributes(entity.ObjectType.Id));
            }

            // New entities are collected even when the read failed, so a partial read still shows
            // up in the getters.
            newParts.AddRange(product.Parts.Where(p => !partsBefore.Contains(p)));
            newInstances.AddRange(product.Instances.Where(i => !instancesBefore.Contains(i)));
            newAssemblies.AddRange(product.Assemblies.Where(a => !assembliesBefore.Contains(a)));
            return result;
        }

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            newParts.Clear();
            newInstances.Clear();
            newAssemblies.Clear();
            return base.ExecuteCommand(recipe, argsList, progressTracker, refreshErrorChecking);
        }

        /// <summary>
        /// Each getter returns a copy, so callers cannot change the lists that the next call
        /// clears.
        /// </summary>
        public IList<ICadPart> GetNewlyImportedParts() => newParts.ToList();

        public IList<ICadInstance> GetNewlyImportedInstances() => newInstances.ToList();

        public IList<ICadAssembly> GetNewlyImportedAssemblies() => newAssemblies.ToList();
    }

    /// <summary>
    /// Writes the recipe's CAD document to the file of each action.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.ExportCmd)]
    public class ExportCmd : ImportExportCmd
    {
        public ExportCmd() : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.ExportCmd))
        {
        }

        public override string CommandName => CadCommandNames.ExportCmd;

        protected override bool CanHandle(IFormat format, string filename)
        {
            return format.CanHandleExportFile(filename);
        }

        protected override IOutputArgs Run(ICadFileFormat format, IImportExportCmdArgs args, ref ICadDocument cadDocument, ProgressTracker progressTracker)
        {
            // The document is written but never replaced, so later actions see the same document.
            return format.WriteDocument(args.Filename, cadDocument, args.ActionId, progressTracker);
        }
    }
}
