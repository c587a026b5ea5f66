using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Common part of the PDF watermark commands. Each action names a PDF document; the work on
    /// the PDF needs a PDF engine, and none is part of this framework, so every action fails with
    /// that reason.
    /// </summary>
    public abstract class WatermarkCmd : CadCommand
    {
        protected WatermarkCmd(string commandName)
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(commandName), CadCommandNames.GetUserFriendlyActionNameFromCommandName(commandName), 0, 0)
        {
        }

        protected abstract string GetDocumentFilename(ICommandArgs args);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            foreach (ICommandArgs args in argsList.Where(a => !(a is ICadCommandArgs cadArgs) || cadArgs.ExecuteMode != EExecuteType.NoAction))
            {
                string documentFilename = GetDocumentFilename(args);
                AddFailure(output, args, documentFilename,
                    $"{UserFriendlyActionName} on '{documentFilename}' failed: PDF processing is not available, no PDF engine is installed.");
            }

            return output;
        }
    }

    /// <summary>
    /// Adds the watermarks of each action to its PDF document.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.AddWatermarkCmd)]
    public class AddWatermarkCmd : WatermarkCmd
    {
        public AddWatermarkCmd() : base(CadCommandNames.AddWatermarkCmd)
        {
        }

        public override string CommandName => CadCommandNames.AddWatermarkCmd;

        public override ICommandArgs CreateCommandArgs()
        {
            return new AddWatermarkCmdArgs(CommandName);
        }

        protected override string GetDocumentFilename(ICommandArgs args)
        {
            return (args as IAddWatermarkCmdArgs)?.DocumentFilename;
        }
    }

    /// <summary>
    /// Removes the watermarks from the PDF document of each action.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.DeleteWatermarkCmd)]
    public class DeleteWatermarkCmd : WatermarkCmd
    {
        public DeleteWatermarkCmd() : base(CadCommandNames.DeleteWatermarkCmd)
        {
        }

        public override string CommandName => CadCommandNames.DeleteWatermarkCmd;

        public override ICommandArgs CreateCommandArgs()
        {
            return new DeleteWatermarkCmdArgs(CommandName);
        }

        protected override string GetDocumentFilename(ICommandArgs args)
        {
            return (args as IDeleteWatermarkCmdArgs)?.DocumentFilename;
        }
    }
}
