using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The settings a query carries to generate inspection characteristics from what it finds:
    /// one characteristic for each GD&amp;T occurrence found, or under an occurrence found, that
    /// no characteristic inspects yet. In a recipe it is an action of a query (of kind
    /// QueryRecipe): Action inspectionClass="..." isKeyCharacteristic="..."
    /// splitIntoChildCharacteristics="..." isRequirementTextEnabled="..." requirementText="...";
    /// an action made for one GD&amp;T occurrence has its fingerprint too.
    /// </summary>
    [Serializable]
    public class GenerateInspectionCharacteristicCmdArgs : CadCommandArgs, IGenerateInspectionCharacteristicCmdArgs
    {
        public GenerateInspectionCharacteristicCmdArgs(string commandName) : base(commandName)
        {
        }

        public override ECadCommandType CadCommandType => ECadCommandType.QueryRecipe;

        public bool SplitIntoChildCharacteristics { get; set; }
        public string InspectionClass { get; set; } = "";
        public bool IsKeyCharacteristic { get; set; }
        public bool IsRequirementTextEnabled { get; set; }

        /// <summary>
        /// Text, or a template (QueryJsParser) read on each GD&amp;T annotation.
        /// </summary>
        public string RequirementText { get; set; } = "";

        /// <summary>
        /// The GD&amp;T occurrence the action was made for; null for the query's own action.
        /// </summary>
        public ICoreFingerprint Fingerprint { get; set; }

        public int PrimaryId => -1;

        public void FixFingerprintEntityIds(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.FixFingerprintEntityIds(cadProduct) ?? Fingerprint;

        public void AddMissingFingerprintInformation(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.AddMissingFingerprintInformation(cadProduct) ?? Fingerprint;

        /// <summary>
        /// The GD&amp;T occurrences (balloons aside) found, those of the annotations found, and
        /// those under the occurrences or components found; each gets an action with its
        /// fingerprint, run by the generation command.
        /// </summary>
        public override void PrepareForQuery(ICadProduct product, ICadEntity[] resultSet, out IEnumerable<ICadEntity> targetedEntities,
            out Action<ICommandArgs, ICadEntity> setupArgsAction, out Func<ICadCommand> createCommandFunc)
        {
            var targets = new List<ICadEntity>();
            foreach (var entity in resultSet)
            {
                IEnumerable<ICadGdtOccurrence> found;
                switch (entity)
                {
                    case ICadGdtOccurrence gdtOccurrence: found = new[] { gdtOccurrence }; break;
                    case ICadGdtAnnotation gdt: found = product.GetChildOccurrencesForEntity(gdt.Id).OfType<ICadGdtOccurrence>(); break;
                    case ICadComponentOccurrence occurrence: found = GdtUnder(new[] { occurrence }); break;
                    case ICadDagComponent component: found = GdtUnder(product.GetOccurrencesForEntity(component.Id)); break;
                    default: found = Enumerable.Empty<ICadGdtOccurrence>(); break;
                }

                targets.AddRange(found.Where(o => !o.IsBalloon && !o.IsDeleted && !targets.Contains(o)));
            }

            targetedEntities = targets;
            setupArgsAction = (args, entity) => ((IFingerprintBasedArgs)args).Fingerprint = entity.Fingerprint;
            createCommandFunc = () => new GenerateInspectionCharacteristicCmd();
        }

        private static IEnumerable<ICadGdtOccurrence> GdtUnder(IEnumerable<ICadComponentOccurrence> occurrences) =>
            occurrences.SelectMany(o => o.GetSubtreeComponentOccurrences()).SelectMany(o => o.GdtNodes);

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            InspectionClass = reader.GetAttribute("inspectionClass") ?? "";
            IsKeyCharacteristic = reader.GetAttribute("isKeyCharacteristic") == "true";
            SplitIntoChildCharacteristics = reader.GetAttribute("splitIntoChildCharacteristics") == "true";
            IsRequirementTextEnabled = reader.GetAttribute("isRequirementTextEnabled") == "true";
            RequirementText = reader.GetAttribute("requirementText") ?? "";
            string fingerprint = reader.GetAttribute("fingerprint");
            Fingerprint = fingerprint == null ? null : fingerprintCatalog.GetFingerprint(fingerprint);
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteAttributeString("inspectionClass", InspectionClass ?? "");
            writer.WriteAttributeString("isKeyCharacteristic", XmlConvert.ToString(IsKeyCharacteristic));
            writer.WriteAttributeString("splitIntoChildCharacteristics", XmlConvert.ToString(SplitIntoChildCharacteristics));
            writer.WriteAttributeString("isRequirementTextEnabled", XmlConvert.ToString(IsRequirementTextEnabled));
            writer.WriteAttributeString("requirementText", RequirementText ?? "");
            if (Fingerprint != null)
                writer.WriteAttributeString("fingerprint", fingerprintCatalog.AddToOrUpdateCatalog(Fingerprint));
        }
    }
}
