/*
 * Applies recorded initial transforms: for each active action, ExecuteCommand looks up the named
 * entity in the current document's product by fingerprint and sets the transform stored in the
 * action.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Gives the instances its actions name their initial transform in the current CAD document.
    /// An action whose instance can't be found fails alone.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.SetInitialPositionCmd)]
    public class SetInitialPositionCmd : CadCommand
    {
        public SetInitialPositionCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.SetInitialPositionCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.SetInitialPositionCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.SetInitialPositionCmd;

        public override ICommandArgs CreateCommandArgs() => new SetInitialPositionCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            // Without a document or product, every action is passed over and success is returned,
            // with no failures recorded.
            if (product == null)
                return output;

            foreach (var args in argsList.OfType<ISetInitialPositionCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction))
            {
                // Only an ICadInstance takes the transform. A fingerprint that resolves to another
                // kind of entity fails like one that resolves to nothing, keyed by the fingerprint
                // text or an empty string.
                if (product.FindEntityByFingerprint(args.Fingerprint) is ICadInstance instance)
                    instance.SetTransform(args.Transform);
                else
                    AddFailure(output, args, args.Fingerprint?.ToString() ?? "", "The instance to place can't be found.");
            }

            return output;
        }
    }
}
