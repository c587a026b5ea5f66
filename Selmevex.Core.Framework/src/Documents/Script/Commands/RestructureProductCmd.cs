/*
 * Turns recorded restructure actions into changes to the live product tree. The Create*Args
 * builders read fingerprints off entities of the current document into a new action. ApplyAction
 * later resolves those fingerprints through the action's Query methods and uses Holds to check
 * that no assembly would come to contain itself. It then changes the tree through NewInstance,
 * Place and Collapse, writes the fingerprint of anything made back into the action, and rebuilds
 * the occurrence tree. Dependency queries match one action's outputs against another's inputs,
 * using the order of this command's list.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Restructures the product tree of the current CAD document ("Reorganize"): moves, creates
    /// and copies instances, changes what an instance references, collapses an assembly into its
    /// parents, and creates or copies parts and assemblies. Each action names its entities by
    /// fingerprint; what an action makes gets the action's id, and its fingerprint is kept in the
    /// action, so later actions find it and a run of the action again on the same document makes
    /// nothing twice. An action whose entities can't be found, or that would place an assembly
    /// inside itself, fails alone.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.RestructureProductCmd)]
    public class RestructureProductCmd : CadCommand, IRestructureProductCmd
    {
        /// <summary>
        /// The name of an assembly the create-assembly action makes.
        /// </summary>
        public const string NewAssemblyName = "Assembly";

        public RestructureProductCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.RestructureProductCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.RestructureProductCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.RestructureProductCmd;

        public override ICommandArgs CreateCommandArgs() => new RestructureProductCmdArgs(CommandName);

        /// <summary>
        /// Actions run in list order, so an action can name what an earlier one made. Actions
        /// marked NoAction are skipped. A failed action doesn't stop the rest: its error is added
        /// to the output, keyed by its fingerprint or, when it has none, by the name of its action
        /// kind.
        /// </summary>
        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            foreach (var args in argsList.OfType<IRestructureProductCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction))
            {
                ICommandOutputArgs applied = ApplyAction(args, null);
                if (!applied.Success)
                    AddFailure(output, args, args.Fingerprint?.ToString() ?? args.RestuctureAction.ToString(), applied.ErrorMessage);
            }

            return output;
        }

        /// <summary>
        /// Matches by object identity: an action is returned when any of its input or output
        /// fingerprints resolves, in the given product, to this very entity. The result is a list
        /// built at once, not a lazy query.
        /// </summary>
        public IEnumerable<IFingerprintBasedArgs> GetCommandArgsForEntity(ICadEntity entityToMatch, ICadProduct cadProduct)
        {
            return CommandArgsList.OfType<IRestructureProductCmdArgs>()
                .Where(a => a.Inputs.Concat(a.Outputs).Any(f => ReferenceEquals(cadProduct.FindEntityByFingerprint(f), entityToMatch))).ToList();
        }

        #region Legality

        /// <summary>
        /// Legal when the instance references something and that component neither is the
        /// destination nor holds it anywhere below. Example: A places B and B places C; moving an
        /// instance of A into C fails, since Holds(A, C) finds C through B, and C would then hold
        /// A.
        /// </summary>
        public bool IsLegalMoveInstanceToAssembly(ICadInstance instance, ICadAssembly destinationAssembly) =>
            instance?.ReferencedEntity != null && destinationAssembly != null && !Holds(instance.ReferencedEntity, destinationAssembly);

        /// <summary>
        /// An instance that sits in no assembly may take any component; otherwise the new component
        /// must not be, or hold, the assembly that contains the instance.
        /// </summary>
        public bool IsLegalChangeInstanceReference(ICadInstance instance, ICadDagComponent component) =>
            instance != null && component != null && (instance.ContainerAssembly == null || !Holds(component, instance.ContainerAssembly));

        public bool IsLegalChangeInstanceReference(IEnumerable<ICadInstance> instances, ICadDagComponent component) =>
            instances.All(i => IsLegalChangeInstanceReference(i, component));

        /// <summary>
        /// True when the assembly is the component or stands below it.
        /// </summary>
        private static bool Holds(ICadDagComponent component, ICadAssembly assembly) =>
            ReferenceEquals(component, assembly) || (component is ICadAssembly parent && parent.Instances.Any(i => i.ReferencedEntity != null && Holds(i.ReferencedEntity, assembly)));

        #endregion

        #region Making actions

        private RestructureProductCmdArgs NewArgs(ERestructureAction action) => new RestructureProductCmdArgs(CommandName) { RestuctureAction = action };

        /// <summary>
        /// Null for a null entity or for a fingerprint that isn't an IDagEntityFingerprint, so an
        /// action's fingerprint fields can hold null.
        /// </summary>
        private static IDagEntityFingerprint Fingerprint(ICadEntity entity) => entity?.Fingerprint as IDagEntityFingerprint;

        /// <summary>
        /// The instance keeps its place in the world.
        /// </summary>
        public IRestructureProductCmdArgs CreateMoveInstanceToAssemblyArgs(ICadComponentOccurrence sourceOccurrence, ICadComponentOccurrence destinationAssemblyOccurrence) =>
            CreateMoveInstanceToAssemblyArgs(sourceOccurrence.Instance, (ICadAssembly)destinationAssemblyOccurrence.DagComponent, null);

        /// <summary>
        /// The source assembly is recorded as it is when the action is built. A null transform
        /// stays null, and ApplyAction then works out at run time a transform that leaves the
        /// instance where it is in the world.
        /// </summary>
        public IRestructureProductCmdArgs CreateMoveInstanceToAssemblyArgs(ICadInstance instance, ICadAssembly destinationAssembly, Matrix4x4 transform)
        {
            var args = NewArgs(ERestructureAction.MoveInstanceToAssembly);
            args.MoveInstanceToAssembly_InstanceFP = Fingerprint(instance);
            args.MoveInstanceToAssembly_SourceAssemblyFP = Fingerprint(instance.ContainerAssembly);
            args.MoveInstanceToAssembly_DestinationAssemblyFP = Fingerprint(destinationAssembly);
            args.MoveInstanceToAssembly_InstanceTransform = transform;
            return args;
        }

        public IRestructureProductCmdArgs CreateCreateInstanceArgs(ICadDagComponent component, ICadAssembly destinationAssembly)
        {
            var args = NewArgs(ERestructureAction.CreateInstance);
            args.CreateInstance_SourceComponentFP = Fingerprint(component);
            args.CreateInstance_DestinationAssemblyFP = Fingerprint(destinationAssembly);
            return args;
        }

        /// <summary>
        /// The copy takes the place in the world of the instance copied.
        /// </summary>
        public IRestructureProductCmdArgs CreateCopyInstanceToAssemblyArgs(ICadComponentOccurrence instanceOccurrence, ICadComponentOccurrence destinationAssemblyOccurrence) =>
            CreateCopyInstanceToAssemblyArgs(instanceOccurrence.Instance, (ICadAssembly)destinationAssemblyOccurrence.DagComponent, null);

        public IRestructureProductCmdArgs CreateCopyInstanceToAssemblyArgs(ICadInstance instance, ICadAssembly destinationAssembly, Matrix4x4 transform)
        {
            var args = NewArgs(ERestructureAction.CopyInstanceToAssembly);
            args.CopyInstanceToAssembly_SourceInstanceFP = Fingerprint(instance);
            args.CopyInstanceToAssembly_DestinationAssemblyFP = Fingerprint(destinationAssembly);
            args.CopyInstanceToAssembly_InstanceTransform = transform;
            return args;
        }

        public IRestructureProductCmdArgs CreateChangeInstanceReferenceArgs(ICadInstance instance, ICadDagComponent component)
        {
            var args = NewArgs(ERestructureAction.ChangeInstanceReference);
            args.ChangeInstanceReference_ChangedInstanceFP = Fingerprint(instance);
            args.ChangeInstanceReference_OriginalComponentFP = Fingerprint(instance.ReferencedEntity);
            args.ChangeInstanceReference_NewComponentFP = Fingerprint(component);
            return args;
        }

        public IRestructureProductCmdArgs CreateCollapseAssemblyArgs(ICadAssembly assembly)
        {
            var args = NewArgs(ERestructureAction.CollapseAssembly);
            args.CollapseAssembly_AssemblyFP = Fingerprint(assembly);
            return args;
        }

        public IRestructureProductCmdArgs CreateCreateAssemblyArgs() => NewArgs(ERestructureAction.CreateAssembly);

        public IRestructureProductCmdArgs CreateCopyPartArgs(ICadPart part)
        {
            var args = NewArgs(ERestructureAction.CopyPart);
            args.CopyPart_SourcePartFP = Fingerprint(part);
            return args;
        }

        public IRestructureProductCmdArgs CreateCopyAssemblyArgs(ICadAssembly assembly)
        {
            var args = NewArgs(ERestructureAction.CopyAssembly);
            args.CopyAssembly_SourceAssemblyFP = Fingerprint(assembly);
            return args;
        }

        #endregion

        #region Running actions

        /// <summary>
        /// The action leaves the recipe; the next run makes the product without it.
        /// </summary>
        public ICommandOutputArgs RevertAction(IRestructureProductCmdArgs revertAction)
        {
            // Only this action leaves the list; actions found by GetDownstreamDependencies stay in
            // it.
            RemoveCommandArgs(revertAction);
            return CoreCommandOutputArgs.SucceededArgs;
        }

        /// <summary>
        /// Looks only at actions before this one in list order, and keeps those with an output that
        /// this action takes as input. Example: in the list X, Y, Z, where Z names what X made, the
        /// upstream of Z is X. If the action isn't in the list, the whole list is searched.
        /// </summary>
        public List<IRestructureProductCmdArgs> GetUpstreamDependencies(IRestructureProductCmdArgs restructureAction) =>
            CommandArgsList.OfType<IRestructureProductCmdArgs>().TakeWhile(a => a != restructureAction)
                .Where(a => a.Outputs.Any(restructureAction.ContainsInput)).ToList();

        /// <summary>
        /// The mirror of GetUpstreamDependencies: only actions after this one that take one of its
        /// outputs as input. If the action isn't in the list, SkipWhile passes over all of it and
        /// the result is empty.
        /// </summary>
        public List<IRestructureProductCmdArgs> GetDownstreamDependencies(IRestructureProductCmdArgs restructureAction) =>
            CommandArgsList.OfType<IRestructureProductCmdArgs>().SkipWhile(a => a != restructureAction).Skip(1)
                .Where(a => restructureAction.Outputs.Any(a.ContainsInput)).ToList();

        private static ICommandOutputArgs Failed(string reason) => new CoreCommandOutputArgs { Success = false, ErrorMessage = reason };

        /// <summary>
        /// Applies the action to the current CAD document and builds its occurrence tree again.
        /// </summary>
        public ICommandOutputArgs ApplyAction(IRestructureProductCmdArgs restructureAction, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            // Fingerprints resolve against whatever document the factory holds now. With no
            // document or product, nothing is tried and the action fails.
            var document = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            ICadProduct product = document?.GetProduct();
            if (product == null)
                return Failed("There is no CAD document to restructure.");

            var args = restructureAction;
            ICommandOutputArgs output;
            switch (args.RestuctureAction)
            {
                case ERestructureAction.MoveInstanceToAssembly:
                {
                    // The source assembly isn't needed: Place takes the instance out of whichever
                    // assembly holds it now.
                    output = args.QueryMoveInstanceToAssembly(out _, out ICadInstance instance, out ICadAssembly destination);
                    if (!output.Success)
                        return output;
                    if (!IsLegalMoveInstanceToAssembly(instance, destination))
                        return Failed("An instance can't be moved into its own subtree.");
                    // A transform stored in the action wins. Only without one is the world-keeping
                    // transform computed, from the tree as it stands before the move.
                    Place(instance, destination, args.MoveInstanceToAssembly_InstanceTransform ?? KeepWorldPlace(product, instance, destination));
                    break;
                }
                case ERestructureAction.CreateInstance:
                {
                    output = args.QueryCreateInstance(out ICadDagComponent component, out ICadAssembly destination, out ICadInstance made);
                    // A made instance found by its fingerprint means this action already ran on
                    // this document. The Query result is then returned and nothing is made twice.
                    if (!output.Success || made != null)
                        return output;
                    if (component is ICadAssembly assembly && Holds(assembly, destination))
                        return Failed("An assembly can't be placed inside itself.");
                    // The new instance takes the component's name and the action's id. It is
                    // placed with a freshly constructed matrix rather than one computed from world
                    // places.
                    made = NewInstance(product, component, component.Name, args.ActionId);
                    Place(made, destination, new Matrix4x4());
                    // Kept in the action so a later run finds the instance instead of making
                    // another, and later actions can name it.
                    args.CreateInstance_DestinationInstanceFP = Fingerprint(made);
                    break;
                }
                case ERestructureAction.CopyInstanceToAssembly:
                {
                    output = args.QueryCopyInstanceToAssembly(out ICadInstance instance, out ICadAssembly destination, out ICadInstance made);
                    if (!output.Success || made != null)
                        return output;
                    // Same rule as for a move: the copy references the same component, so that
                    // component must not hold the destination.
                    if (!IsLegalMoveInstanceToAssembly(instance, destination))
                        return Failed("An instance can't be copied into its own subtree.");
                    made = NewInstance(product, instance.ReferencedEntity, instance.Name, args.ActionId);
                    Place(made, destination, args.CopyInstanceToAssembly_InstanceTransform ?? KeepWorldPlace(product, instance, destination));
                    args.CopyInstanceToAssembly_DestinationInstanceFP = Fingerprint(made);
                    break;
                }
                case ERestructureAction.ChangeInstanceReference:
                {
                    output = args.QueryChangeInstanceReference(out ICadInstance instance, out _, out ICadDagComponent component);
                    if (!output.Success)
                        return output;
                    if (!IsLegalChangeInstanceReference(instance, component))
                        return Failed("An assembly can't be placed inside itself.");
                    // Only the reference changes; the instance keeps its assembly and its
                    // transform.
                    instance.ReferencedEntity = component;
                    break;
                }
                case ERestructureAction.CollapseAssembly:
                {
                    output = args.QueryCollapseAssembly(out ICadAssembly assembly);
                    if (!output.Success)
                        return output;
                    if (ReferenceEquals(assembly, product.RootAssembly))
                        return Failed("The root assembly can't be collapsed.");
                    Collapse(product, assembly, args.ActionId);
                    break;
                }
                case ERestructureAction.CreateAssembly:
                {
                    output = args.QueryCreateAssembly(out ICadAssembly made);
                    // This action has no inputs, so only whether its assembly already exists
                    // decides; the Query result is then returned unchanged.
                    if (made != null)
                        return output;
                    // This action doesn't place the new assembly; a CreateInstance action can.
                    made = product.CreateCadAssembly();
                    made.Name = NewAssemblyName;
                    made.ActionId = args.ActionId;
                    args.CreateAssembly_NewAssemblyFP = Fingerprint(made);
                    break;
                }
                case ERestructureAction.CopyPart:
                {
                    output = args.QueryCopyPart(out ICadPart part, out ICadPart made);
                    if (!output.Success || made != null)
                        return output;
                    // The copy gets the source's name, its published name and this action's id.
                    // Its fingerprint is kept so a later run finds it.
                    args.CopyPart_DestinationPartFP = Fingerprint(product.CopyCadPart(part, part.Name, part.PublishedName, args.ActionId, true));
                    break;
                }
                case ERestructureAction.CopyAssembly:
                {
                    output = args.QueryCopyAssembly(out ICadAssembly assembly, out ICadAssembly made);
                    if (!output.Success || made != null)
                        return output;
                    made = assembly.DeepCopy(document, false, false, true);
                    made.ActionId = args.ActionId;
                    args.CopyAssembly_DestinationAssemblyFP = Fingerprint(made);
                    // The fingerprints of the copy's own instances are kept too, so later actions
                    // can name instances inside the copied assembly.
                    args.CopyAssembly_CopiedInstanceFPs = made.Instances.Select(Fingerprint).ToList();
                    break;
                }
                default:
                    // An unknown kind fails before anything changes, and the occurrence tree isn't
                    // rebuilt.
                    return Failed("The action names no restructure.");
            }

            // Reached only after a change was made. Every refusal above returns before it, so a
            // failed action leaves the occurrence tree as it was.
            product.RebuildOccurrenceTree();
            return output;
        }

        /// <summary>
        /// NewInstance doesn't add the instance to any assembly; its callers follow it with Place.
        /// </summary>
        private static ICadInstance NewInstance(ICadProduct product, ICadDagComponent component, string name, int actionId)
        {
            ICadInstance instance = product.CreateCadInstance();
            instance.Name = name;
            instance.ActionId = actionId;
            instance.ReferencedEntity = component;
            return instance;
        }

        /// <summary>
        /// The instance leaves the assembly that holds it for the destination, with the transform.
        /// </summary>
        private static void Place(ICadInstance instance, ICadAssembly destination, Matrix4x4 transform)
        {
            // Removal happens only while the current container still lists the instance; an
            // instance not yet in any list is just added.
            if (instance.ContainerAssembly != null && instance.ContainerAssembly.ContainsInstance(instance))
                instance.ContainerAssembly.RemoveInstance(instance);
            destination.AddInstance(instance);
            instance.SetTransform(transform);
        }

        /// <summary>
        /// The assembly's instances move up into each assembly that places it, each keeping its
        /// place in the world; the instances placing it go. A second placement gets copies, made
        /// by the action.
        /// </summary>
        private static void Collapse(ICadProduct product, ICadAssembly assembly, int actionId)
        {
            // Children and copies of their transforms are taken first. Moving the originals at the
            // first placing empties this assembly, and SetTransform changes their transforms.
            var children = assembly.Instances.Select(i => new KeyValuePair<ICadInstance, Matrix4x4>(i, new Matrix4x4(i.Transform))).ToList();
            // Listed before the loop, which removes each of these instances from its parent. Only
            // placed, undeleted instances count; with none, nothing moves and the assembly keeps
            // its children.
            var placings = product.InstancesNotDeleted.Where(i => ReferenceEquals(i.ReferencedEntity, assembly) && IsPlaced(i)).ToList();
            for (int p = 0; p < placings.Count; p++)
            {
                ICadAssembly parent = placings[p].ContainerAssembly;
                foreach (var child in children)
                {
                    // The first placing gets the original children; every further placing gets new
                    // instances with this action's id. Example: an assembly placed in P and in Q,
                    // with children c1 and c2, moves c1 and c2 into P and gives Q two new
                    // instances of the same components.
                    ICadInstance moved = p == 0 ? child.Key : NewInstance(product, child.Key.ReferencedEntity, child.Key.Name, actionId);
                    // The child's transform in the assembly, multiplied by the placing instance's
                    // transform in the parent, gives the child's transform in the parent, so the
                    // child stays put in the world.
                    Place(moved, parent, child.Value.Multiply(placings[p].Transform));
                }
                // Only the placing instance leaves the parent; the assembly itself isn't deleted
                // here.
                parent.RemoveInstance(placings[p]);
            }
        }

        private static bool IsPlaced(ICadInstance instance) => instance.ContainerAssembly != null && instance.ContainerAssembly.ContainsInstance(instance);

        /// <summary>
        /// The transform in the destination that leaves the instance where it is in the world.
        /// </summary>
        private static Matrix4x4 KeepWorldPlace(ICadProduct product, ICadInstance instance, ICadAssembly destination)
        {
            if (!IsPlaced(instance))
                return new Matrix4x4(instance.Transform);
            // Goes from local to world through the current container, then from world into the
            // destination. Example with translations: container at x = 10, destination at x = 4,
            // instance at x = 1 in its container. The instance stands at 11 in the world and gets
            // x = 7 in the destination.
            return instance.Transform.Multiply(WorldTransform(product, instance.ContainerAssembly)).Multiply(WorldTransform(product, destination).Inverse());
        }

        /// <summary>
        /// Where the assembly stands in the world, through the first instance placing it at each
        /// level.
        /// </summary>
        private static Matrix4x4 WorldTransform(ICadProduct product, ICadAssembly assembly)
        {
            // Each level uses the first undeleted, placed instance of the assembly, so any further
            // placements are ignored. The recursion stops at an assembly nothing places, such as
            // the root, which contributes a freshly constructed matrix.
            ICadInstance placing = product.InstancesNotDeleted.FirstOrDefault(i => ReferenceEquals(i.ReferencedEntity, assembly) && IsPlaced(i));
            return placing == null ? new Matrix4x4() : placing.Transform.Multiply(WorldTransform(product, placing.ContainerAssembly));
        }

        #endregion
    }
}
