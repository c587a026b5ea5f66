/*
 * Marks entities of the CAD document deleted, one per active action, by finding each action's
 * fingerprint in the document's product. Actions that are set to NoAction or carry the NONE mode
 * are filtered out before any lookup. The type of the entity that is found picks how it is
 * flagged. Only component occurrences go through the size test in IsOfSizeToDelete. A fingerprint
 * that matches nothing adds a failure to the output, and the remaining actions still run.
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
    /// Deletes from the document the entities its actions name: an occurrence (with what is under
    /// it), an instance (with all its occurrences), or a child such as a GD&amp;T. A size-based
    /// action deletes a component occurrence only when its geometry is smaller (or larger) than
    /// the action's threshold; NONE keeps the entity.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.DeleteCmd)]
    public class DeleteCmd : CadCommand
    {
        public DeleteCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.DeleteCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.DeleteCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.DeleteCmd;

        public override ICommandArgs CreateCommandArgs() => new DeleteCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            // With no CAD document or no product, the command returns success without touching or
            // reporting any action.
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            if (product == null)
                return output;

            foreach (var args in argsList.OfType<IDeleteCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction && a.DeleteAction != EPartDeletionMode.NONE))
            {
                // Cases are tried in order, so an entity that is a CadDocComponentOccurrence is
                // always handled by the first case, even if it also matches a later interface.
                switch (product.FindEntityByFingerprint(args.Fingerprint))
                {
                    case CadDocComponentOccurrence occurrence:
                        // An occurrence that fails the size test is left as it is, and no failure
                        // is reported for it.
                        if (IsOfSizeToDelete(occurrence, args))
                            occurrence.IsSelfDeleted = true;
                        break;
                    case ICadInstance instance:
                        instance.IsDeleted = true;
                        break;
                    case ICadDisplayableChild child:
                        child.IsDeleted = true;
                        break;
                    default:
                        AddFailure(output, args, args.Fingerprint?.ToString() ?? "", "The entity to delete can't be found.");
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Compares the diagonal of the component's bounding box with the action's threshold, using
        /// strict comparisons. With a threshold of 50, a diagonal of 30 is deleted under
        /// DELETELESSTHAN and kept under DELETEGREATERTHAN. A diagonal of exactly 50 is kept under
        /// both modes.
        /// </summary>
        private static bool IsOfSizeToDelete(ICadComponentOccurrence occurrence, IDeleteCmdArgs args)
        {
            switch (args.DeleteAction)
            {
                case EPartDeletionMode.DELETELESSTHAN:
                    return occurrence.DagComponent.CalculateBoundingBox(true).DiagonalSize < args.SizeThreshold;
                case EPartDeletionMode.DELETEGREATERTHAN:
                    return occurrence.DagComponent.CalculateBoundingBox(true).DiagonalSize > args.SizeThreshold;
                // Any other mode that reaches here deletes the occurrence whatever its size.
                default:
                    return true;
            }
        }
    }
}
