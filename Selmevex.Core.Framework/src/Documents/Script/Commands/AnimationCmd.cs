/*
 * Makes the product's animations match the recipe. Sequences of active actions replace the
 * animations with the same id, other animations are removed, and the final order follows the
 * actions. With no open product it changes nothing and reports success.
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
    /// Gives the document the recipe's animation sequences, evaluated, in the order of the
    /// command's actions (the order the process planning tab shows).
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.AnimationCmd)]
    public class AnimationCmd : CadCommand
    {
        public AnimationCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.AnimationCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.AnimationCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.AnimationCmd;

        public override ICommandArgs CreateCommandArgs() => new AnimationCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            if (product == null)
                return CoreCommandOutputArgs.SucceededArgs;
            // Actions marked NoAction, or without a sequence, are left out, so their animations
            // are removed below.
            var sequences = argsList.OfType<IAnimationCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction && a.Sequence != null).Select(a => a.Sequence).ToList();
            // The list is built before anything is removed, so the product's collection isn't
            // enumerated while it changes. With product animations A, B and C and actions giving C
            // then A, B is removed and the order becomes C, A.
            foreach (var gone in product.Animations.Where(a => sequences.All(s => s.Id != a.Id)).ToList())
                product.RemoveAnimation(gone.Id);
            foreach (var sequence in sequences)
                product.ReplaceAnimation(sequence);
            product.OrderAnimations(sequences.Select(s => s.Id).ToList());
            return CoreCommandOutputArgs.SucceededArgs;
        }
    }
}
