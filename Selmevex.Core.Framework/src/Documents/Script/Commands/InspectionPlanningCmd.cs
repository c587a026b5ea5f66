/*
 * Builds the document's inspection plan from the recipe and can generate characteristics first.
 * InspectionPlanningCmd uses only the first active plan action. When automation is on, it runs
 * every query and passes each query's generation actions to commands such as
 * GenerateInspectionCharacteristicCmd. It then numbers and evaluates the plan's records and syncs
 * balloon annotations on the root assembly with the result. GenerateInspectionCharacteristicCmd
 * adds a characteristic for each GD&T occurrence that is not inspected yet. It fills in the
 * details with DetailsOf and, on request, splits multi-line annotations into child characteristics
 * with Split.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Gives the document the recipe's inspection plan (ICadProduct.InspectionPlanning): each
    /// characteristic with its number (1, 2, ... and 2.1, 2.2 for children), the entities it
    /// inspects found again by fingerprint, and its balloon. When queries generate
    /// characteristics (IsAutomation), their generation actions are run first.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.InspectionPlanningCmd)]
    public class InspectionPlanningCmd : CadCommand
    {
        public InspectionPlanningCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.InspectionPlanningCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.InspectionPlanningCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.InspectionPlanningCmd;

        public override ICommandArgs CreateCommandArgs() => new InspectionPlanningCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            // Only the first action not set to NoAction is used, and any later plan actions are
            // ignored.
            var plan = argsList.OfType<IInspectionPlanningCmdArgs>().FirstOrDefault(a => a.ExecuteMode != EExecuteType.NoAction);
            var cadDocument = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            var product = cadDocument?.GetProduct();
            if (plan == null || product == null)
                return output;

            // Automation runs only when the recipe is an ICadScriptDocument. It runs before
            // Evaluate reads plan.UserDefinedInspectionPlan.
            if (plan.IsAutomation && recipe is ICadScriptDocument script)
            {
                foreach (var query in script.Queries)
                {
                    // Each query is searched once, and the same results are shared by all of its
                    // actions.
                    var found = new ProductSearcher(cadDocument, false, true).Search(query.Query, null).ToArray();
                    foreach (var action in query.GetActions(ECadCommandType.QueryRecipe))
                    {
                        action.PrepareForQuery(product, found, out var targets, out var setupArgs, out var createCommand);
                        // For each target, PrepareForQuery's setup delegate fills in a clone of
                        // the action. All the clones then go to one command created by
                        // createCommand, in a single run.
                        var targetArgs = targets.Select(t =>
                        {
                            var args = action.Clone();
                            setupArgs(args, t);
                            return args;
                        }).ToList();
                        // Only the problems of the generated run are copied into this command's
                        // output. Its other results are not kept.
                        HandleProblems(output, createCommand().ExecuteCommand(recipe, targetArgs, progressTracker, refreshErrorChecking));
                    }
                }
            }

            // The plan is set before PlaceBalloons, which reads it back from the product.
            product.InspectionPlanning = new InspectionPlanningInfo(Evaluate(plan, product));
            PlaceBalloons(product);
            return output;
        }

        private static void HandleProblems(ICommandOutputArgs output, ICommandOutputArgs generated)
        {
            foreach (var problem in generated.ProblemArguments)
                output.AddProblem(problem);
        }

        private static EvaluatedInspectionPlanningRecord[] Evaluate(IInspectionPlanningCmdArgs plan, ICadProduct product)
        {
            var records = new List<EvaluatedInspectionPlanningRecord>();
            // Numbering relies on list order: a child takes the current parent's number whatever
            // its ParentId says. For the records P, C, C, P, C the numbers are 1, 1.1, 1.2, 2,
            // 2.1. A child listed before any parent gets 0.1.
            int parentNumber = 0, childNumber = 0;
            foreach (var record in plan.UserDefinedInspectionPlan)
            {
                string number;
                if (record.ParentId == Guid.Empty)
                {
                    number = (++parentNumber).ToString(CultureInfo.InvariantCulture);
                    childNumber = 0;
                }
                else
                {
                    number = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", parentNumber, ++childNumber);
                }

                // Every fingerprint is looked up again in the current product, and an entity that
                // is not IFingerprintable also comes out as null.
                var associations = record.Associations
                    .Select(a => new EvaluatedInspectionPlanningAssociation(product.FindEntityByFingerprint(a.Fingerprint) as IFingerprintable, a.EntityFragmentIndex))
                    .ToList();
                // Associations that cannot be resolved are dropped, and their count goes into the
                // warning. With 3 associations and 1 of them gone, the record keeps 2 and the
                // warning reads "1 of the entities it inspects can't be found."
                int missing = associations.RemoveAll(a => a.AssociatedEntity == null);
                string warning = missing == 0 ? null : string.Format(CultureInfo.InvariantCulture, "{0} of the entities it inspects can't be found.", missing);
                var balloon = new Balloon(record.Id, record.Details.IsKeyCharacteristic, product.RootAssembly)
                {
                    Text = number,
                    Position = record.UserSpecifiedPosition ?? associations.Select(a => (a.AssociatedEntity as ICadGdtOccurrence)?.Gdt?.QipTextLocation).FirstOrDefault(p => p != null) ?? new Utility.Math.Vector3d()
                };
                records.Add(new EvaluatedInspectionPlanningRecord(product, record.Id, record.ParentId, associations.ToArray(), balloon, warning, record.CapturedCameraSettings, null, ViewId.InvalidId)
                {
                    Number = number,
                    Details = record.Details,
                    LightweightUpdateCounter = record.LightweightUpdateCounter,
                    HeavyweightUpdateCounter = record.HeavyweightUpdateCounter
                });
            }

            return records.ToArray();
        }

        /// <summary>
        /// Each characteristic has a balloon annotation on the root assembly named after its id;
        /// the balloons of characteristics that are gone are removed.
        /// </summary>
        private static void PlaceBalloons(ICadProduct product)
        {
            if (product.RootAssembly == null)
                return;
            // Managed balloons are matched on the plan's Guid.ToString() form through ordinal
            // string equality.
            var ids = new HashSet<string>(product.InspectionPlanning.InspectionPlan.Select(r => r.Id.ToString()));
            // Only balloon annotations whose name parses as a Guid are handled here. Other
            // balloons are left alone.
            var balloons = product.RootAssembly.GdtAnnotations.Where(g => g.GdtType == GdtType.Balloon && Guid.TryParse(g.Name, out _)).ToList();
            foreach (var balloon in balloons.Where(b => !ids.Contains(b.Name)))
                product.RemoveGdt(balloon);
            // A balloon is created only for ids that have none yet, so running this again adds no
            // duplicates.
            foreach (var id in ids.Except(balloons.Select(b => b.Name)))
            {
                var balloon = product.RootAssembly.CreateCadGdtAnnotation(id, GdtType.Balloon);
                balloon.Name = id;
                product.AddGdt(balloon);
            }
        }
    }

    /// <summary>
    /// Generates inspection characteristics into the recipe's plan, one for each GD&amp;T
    /// occurrence its actions name that no characteristic inspects yet: the annotation's type,
    /// nominal value and tolerances, and the action's class, key flag and requirement text (a
    /// template read on the annotation). With SplitIntoChildCharacteristics, an annotation of
    /// several lines gets a child characteristic for each line. Its actions are made by a query's
    /// generation action (see InspectionPlanningCmd).
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.GenerateInspectionCharacteristicCmd)]
    public class GenerateInspectionCharacteristicCmd : CadCommand
    {
        public GenerateInspectionCharacteristicCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.GenerateInspectionCharacteristicCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.GenerateInspectionCharacteristicCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.GenerateInspectionCharacteristicCmd;

        public override ICommandArgs CreateCommandArgs() => new GenerateInspectionCharacteristicCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            // Characteristics are added to the plan that the recipe returns here, not to the
            // actions in argsList.
            var plan = (recipe as ICadScriptDocument)?.GetInspectionPlanningCmdArgs(true);
            if (product == null || plan == null)
                return output;

            // The set starts with every fingerprint that some record already inspects. Each one
            // handled is added to it, so the same fingerprint appearing twice in one batch yields
            // a single characteristic.
            var inspected = new HashSet<ICoreFingerprint>(plan.UserDefinedInspectionPlan.SelectMany(r => r.Associations).Select(a => a.Fingerprint));
            foreach (var args in argsList.OfType<IGenerateInspectionCharacteristicCmdArgs>().Where(a => a.Fingerprint != null && !inspected.Contains(a.Fingerprint)))
            {
                // A fingerprint that does not resolve to a GD&T occurrence becomes a warning, and
                // the rest of the batch continues.
                if (!(product.FindEntityByFingerprint(args.Fingerprint) is ICadGdtOccurrence occurrence))
                {
                    output.AddProblem(new CommandArgumentProblems(args.ActionId, CommandName, args.Fingerprint.ToString(), ECommandErrorClassification.Warning, "The GD&T occurrence can't be found."));
                    continue;
                }

                var details = DetailsOf(occurrence.Gdt, args.InspectionClass, args.IsKeyCharacteristic, args.IsRequirementTextEnabled ? args.RequirementText : "");
                // When the product has no view for the occurrence, a new CameraSettings is used.
                var camera = (ICameraSettings)product.GetAViewForGdtOccurrence(occurrence) ?? new CameraSettings();
                // The fragment index -1 covers the whole annotation, and Split treats any negative
                // index as a candidate for splitting.
                var association = new InspectionPlanningRecordAssociation(args.Fingerprint, -1);
                // The parent is added with an empty parent id. Its returned id becomes the parent
                // of each line.
                Guid id = plan.AddInspectionCharacteristic(Guid.Empty, new[] { association }, details, camera);
                if (args.SplitIntoChildCharacteristics)
                {
                    var lines = Split(new[] { association }, product).ToList();
                    // Children are added only when the annotation has more than one line. They
                    // share the parent's details and camera.
                    if (lines.Count > 1)
                        lines.ForEach(line => plan.AddInspectionCharacteristic(id, new[] { line }, details, camera));
                }

                inspected.Add(args.Fingerprint);
            }

            return output;
        }

        /// <summary>
        /// The details of a characteristic of the annotation: its type, nominal value and
        /// allowances (tolerances), the limits they give, and the requirement text read as a
        /// template on the annotation (a fault in the template is kept as the text).
        /// </summary>
        public static InspectionPlanningDetails DetailsOf(ICadGdtAnnotation gdt, string inspectionClass, bool isKeyCharacteristic, string requirementText)
        {
            // A null annotation gives empty nominal, tolerance and type strings, and every
            // attribute lookup in the template returns null.
            string nominal = gdt?.NominalValue ?? "";
            string upper = gdt?.UpperTolerance ?? "";
            string lower = gdt?.LowerTolerance ?? "";
            string text;
            try
            {
                var resolver = new LateBindingAttributeIdResolver();
                // The template is parsed and evaluated with names resolved as attributes of the
                // annotation's type. A name with no id, or an attribute the annotation lacks,
                // yields null.
                text = new QueryJsParser(null).Parse(requirementText ?? "").Evaluate(name =>
                {
                    if (gdt == null)
                        return null;
                    var id = resolver.GetAttributeId(gdt.ObjectType, LateBindingAttributeIdResolver.CreateLateBindingAttributeId(gdt.ObjectType.Id, name));
                    return id != DynamicAttributeId.InvalidId && gdt.HasAttribute(id) ? gdt.GetAttributeValue(id) : null;
                });
            }
            catch (QueryJsException e)
            {
                // A parse or evaluation error does not abort; its message is stored as the
                // requirement text.
                text = e.Message;
            }

            return new InspectionPlanningDetails(gdt?.GdtType.ToString() ?? "", inspectionClass ?? "", nominal,
                (PreciseValue.Parse(nominal) + PreciseValue.Parse(upper)).ToStringWithBadValueBackup(""),
                (PreciseValue.Parse(nominal) - PreciseValue.Parse(lower)).ToStringWithBadValueBackup(""),
                upper, lower, "", isKeyCharacteristic, "", text);
        }

        /// <summary>
        /// What the characteristics of a split inspect: each line of an annotation of several
        /// lines, and each other entity on its own.
        /// </summary>
        public static IEnumerable<InspectionPlanningRecordAssociation> Split(IEnumerable<InspectionPlanningRecordAssociation> associations, ICadProduct product)
        {
            foreach (var association in associations)
            {
                // A fingerprint that is not a GD&T occurrence counts as 0 lines, so it is passed
                // through unchanged.
                int lines = (product.FindEntityByFingerprint(association.Fingerprint) as ICadGdtOccurrence)?.Gdt?.NumberOfLines ?? 0;
                // An association already pinned to one line (index 0 or more) is kept. An
                // annotation of 3 lines at index -1 becomes indices 0, 1 and 2.
                if (association.EntityFragmentIndex < 0 && lines > 1)
                {
                    for (int line = 0; line < lines; line++)
                        yield return new InspectionPlanningRecordAssociation(association.Fingerprint, line);
                }
                else
                {
                    yield return association;
                }
            }
        }
    }
}
