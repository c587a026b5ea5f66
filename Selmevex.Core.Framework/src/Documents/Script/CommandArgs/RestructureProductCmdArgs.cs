/*
 * Records one product restructure step as a ERestructureAction plus the entity fingerprints it
 * needs. The fingerprints live in one dictionary keyed by the name of the property that owns each
 * one. The Roles table says, per action, which of those properties are consumed and which
 * produced. Inputs, Outputs and Fingerprint are derived from it, so they change whenever
 * RestuctureAction does. The Query methods turn fingerprints back into entities of the current CAD
 * document and report the first missing required one as a failure. XML reading and writing map
 * keys to attributes by cutting off the current action's name, so RestuctureAction must be set
 * before any fingerprint attribute is read or written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One restructure of the product: the action, and the fingerprints of what it consumes
    /// (Inputs) and produces (Outputs), grouped by action. In a recipe: Action
    /// restructureAction="..." with one attribute per fingerprint of the action's group, named
    /// without the group (InstanceFP="...", DestinationAssemblyFP="..."), InstanceTransform="..."
    /// where the action gives the transform, and a CopiedInstance fingerprint="..." element per
    /// instance a copied assembly holds.
    /// </summary>
    [Serializable]
    public class RestructureProductCmdArgs : CadCommandArgs, IRestructureProductCmdArgs
    {
        /// <summary>
        /// The fingerprint properties each action consumes and produces; the first is the entity
        /// the action is on.
        /// </summary>
        private static readonly Dictionary<ERestructureAction, string[][]> Roles = new Dictionary<ERestructureAction, string[][]>
        {
            { ERestructureAction.MoveInstanceToAssembly, new[] { new[] { nameof(MoveInstanceToAssembly_InstanceFP), nameof(MoveInstanceToAssembly_DestinationAssemblyFP) }, new string[0] } },
            { ERestructureAction.CreateInstance, new[] { new[] { nameof(CreateInstance_SourceComponentFP), nameof(CreateInstance_DestinationAssemblyFP) }, new[] { nameof(CreateInstance_DestinationInstanceFP) } } },
            { ERestructureAction.CopyInstanceToAssembly, new[] { new[] { nameof(CopyInstanceToAssembly_SourceInstanceFP), nameof(CopyInstanceToAssembly_DestinationAssemblyFP) }, new[] { nameof(CopyInstanceToAssembly_DestinationInstanceFP) } } },
            { ERestructureAction.ChangeInstanceReference, new[] { new[] { nameof(ChangeInstanceReference_ChangedInstanceFP), nameof(ChangeInstanceReference_NewComponentFP) }, new string[0] } },
            { ERestructureAction.CollapseAssembly, new[] { new[] { nameof(CollapseAssembly_AssemblyFP) }, new string[0] } },
            { ERestructureAction.CreateAssembly, new[] { new string[0], new[] { nameof(CreateAssembly_NewAssemblyFP) } } },
            { ERestructureAction.CopyPart, new[] { new[] { nameof(CopyPart_SourcePartFP) }, new[] { nameof(CopyPart_DestinationPartFP) } } },
            { ERestructureAction.CopyAssembly, new[] { new[] { nameof(CopyAssembly_SourceAssemblyFP) }, new[] { nameof(CopyAssembly_DestinationAssemblyFP) } } },
        };

        /// <summary>
        /// The key is the property name captured by CallerMemberName, such as
        /// CreateInstance_SourceComponentFP. A null value is never stored, because Set removes the
        /// key instead. Keys of actions other than the current one can stay here, for example after
        /// ConvertToCollapseAssemblyArgs.
        /// </summary>
        private Dictionary<string, IDagEntityFingerprint> fingerprints = new Dictionary<string, IDagEntityFingerprint>();

        public RestructureProductCmdArgs(string commandName) : base(commandName)
        {
        }

        public ERestructureAction RestuctureAction { get; set; }

        /// <summary>
        /// Index 0 of the Roles entry; an action without an entry consumes nothing.
        /// </summary>
        private string[] InputRoles => Roles.TryGetValue(RestuctureAction, out var roles) ? roles[0] : new string[0];

        /// <summary>
        /// Index 1 of the Roles entry; an action without an entry produces nothing.
        /// </summary>
        private string[] OutputRoles => Roles.TryGetValue(RestuctureAction, out var roles) ? roles[1] : new string[0];

        /// <summary>
        /// Called from a property getter with no argument, the role is that property's name.
        /// Inputs, Outputs and Fingerprint pass a role from Roles explicitly.
        /// </summary>
        private IDagEntityFingerprint Get([CallerMemberName] string role = null) => fingerprints.TryGetValue(role, out var fingerprint) ? fingerprint : null;

        /// <summary>
        /// Setting null removes the role instead of storing null, so an unset fingerprint and a
        /// cleared one look the same to Get and to the XML writer.
        /// </summary>
        private void Set(IDagEntityFingerprint value, [CallerMemberName] string role = null)
        {
            if (value == null)
                fingerprints.Remove(role);
            else
                fingerprints[role] = value;
        }

        #region Fingerprints by action

        public IDagEntityFingerprint MoveInstanceToAssembly_InstanceFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint MoveInstanceToAssembly_DestinationAssemblyFP { get => Get(); set => Set(value); }
        /// <summary>
        /// Not listed in Roles, so it never appears in Inputs or Outputs. It is still written to
        /// XML when set, because the writer walks every key with the current group prefix.
        /// </summary>
        public IDagEntityFingerprint MoveInstanceToAssembly_SourceAssemblyFP { get => Get(); set => Set(value); }
        /// <summary>
        /// Has no initializer, so it stays null until set or read, and a null transform is not
        /// written.
        /// </summary>
        public Matrix4x4 MoveInstanceToAssembly_InstanceTransform { get; set; }
        public IDagEntityFingerprint CreateAssembly_NewAssemblyFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyPart_SourcePartFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyPart_DestinationPartFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyAssembly_SourceAssemblyFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyAssembly_DestinationAssemblyFP { get => Get(); set => Set(value); }
        /// <summary>
        /// Kept outside the dictionary. Outputs includes these only for CopyAssembly, and only
        /// CopyAssembly writes them as CopiedInstance elements.
        /// </summary>
        public List<IDagEntityFingerprint> CopyAssembly_CopiedInstanceFPs { get; set; } = new List<IDagEntityFingerprint>();
        public IDagEntityFingerprint CopyInstanceToAssembly_SourceInstanceFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyInstanceToAssembly_DestinationInstanceFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CopyInstanceToAssembly_DestinationAssemblyFP { get => Get(); set => Set(value); }
        public Matrix4x4 CopyInstanceToAssembly_InstanceTransform { get; set; }
        public IDagEntityFingerprint CreateInstance_DestinationAssemblyFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CreateInstance_SourceComponentFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CreateInstance_DestinationInstanceFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint ChangeInstanceReference_ChangedInstanceFP { get => Get(); set => Set(value); }
        /// <summary>
        /// Like MoveInstanceToAssembly_SourceAssemblyFP, this is written when set but stays outside
        /// Inputs and Outputs.
        /// </summary>
        public IDagEntityFingerprint ChangeInstanceReference_OriginalComponentFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint ChangeInstanceReference_NewComponentFP { get => Get(); set => Set(value); }
        public IDagEntityFingerprint CollapseAssembly_AssemblyFP { get => Get(); set => Set(value); }

        #endregion

        /// <summary>
        /// Unset roles are skipped. For CreateInstance with only the source component set, the list
        /// holds one fingerprint, not two.
        /// </summary>
        public List<ICoreFingerprint> Inputs => InputRoles.Select(r => Get(r)).Where(f => f != null).Cast<ICoreFingerprint>().ToList();

        /// <summary>
        /// Produced fingerprints come in Roles order, followed, for CopyAssembly only, by the
        /// copied instance fingerprints in list order.
        /// </summary>
        public List<ICoreFingerprint> Outputs =>
            OutputRoles.Select(r => Get(r)).Where(f => f != null).Cast<ICoreFingerprint>()
                .Concat(RestuctureAction == ERestructureAction.CopyAssembly ? CopyAssembly_CopiedInstanceFPs : Enumerable.Empty<ICoreFingerprint>()).ToList();

        /// <summary>
        /// The entity the action is on: the first it consumes, or what it makes.
        /// </summary>
        public ICoreFingerprint Fingerprint
        {
            // For CreateAssembly, which consumes nothing, this is CreateAssembly_NewAssemblyFP. An
            // action with no roles falls back to an empty role name that no stored key has, so the
            // result is null.
            get => Get(InputRoles.Concat(OutputRoles).FirstOrDefault() ?? "");
            set
            {
                // With no role the value is dropped. A value that isn't an IDagEntityFingerprint
                // becomes null and so clears the role.
                string role = InputRoles.Concat(OutputRoles).FirstOrDefault();
                if (role != null)
                    Set(value as IDagEntityFingerprint, role);
            }
        }

        public int PrimaryId => -1;

        /// <summary>
        /// A copied part or assembly here stays a copy of the original: there is no Convert.
        /// </summary>
        public bool AllowCopyToNewEntity => false;

        /// <summary>
        /// CreateAssembly, CopyPart and CopyAssembly make a new part or assembly, while
        /// CreateInstance and CopyInstanceToAssembly below make a new instance.
        /// </summary>
        public bool IsCreateEntityAction => RestuctureAction == ERestructureAction.CreateAssembly || RestuctureAction == ERestructureAction.CopyPart || RestuctureAction == ERestructureAction.CopyAssembly;

        public bool IsCreateInstanceAction => RestuctureAction == ERestructureAction.CreateInstance || RestuctureAction == ERestructureAction.CopyInstanceToAssembly;

        /// <summary>
        /// Compares against an Inputs list built on each call, so only roles the current action
        /// consumes count.
        /// </summary>
        public bool ContainsInput(ICoreFingerprint fingerprint) => Inputs.Contains(fingerprint);

        /// <summary>
        /// The assembly this action makes is collapsed instead.
        /// </summary>
        public void ConvertToCollapseAssemblyArgs()
        {
            // Takes the assembly that a CreateAssembly or CopyAssembly action made; with neither
            // set, the collapse role is cleared. The old roles stay in the dictionary but are no
            // longer written, since the group prefix becomes CollapseAssembly_.
            CollapseAssembly_AssemblyFP = CreateAssembly_NewAssemblyFP ?? CopyAssembly_DestinationAssemblyFP;
            RestuctureAction = ERestructureAction.CollapseAssembly;
        }

        #region Queries

        /// <summary>
        /// The entity a fingerprint of this action names in the current CAD document; a missing
        /// one fails the query with the role it had.
        /// </summary>
        private T Find<T>(IDagEntityFingerprint fingerprint, string role, ICommandOutputArgs output) where T : class, ICadEntity
        {
            // Without a CAD document or product, every lookup finds nothing.
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            // A null fingerprint is not looked up, and an entity of a type other than T counts as
            // missing.
            var entity = fingerprint == null ? null : product?.FindEntityByFingerprint(fingerprint) as T;
            // Only the first missing entity writes the message. If the instance and the
            // destination assembly are both missing, the error names the instance.
            if (entity == null && output.Success)
            {
                output.Success = false;
                output.ErrorMessage = string.Format(CultureInfo.InvariantCulture, "The {0} of the {1} action can't be found ({2}).", role, RestuctureAction, fingerprint?.ToString() ?? "none");
            }
            return entity;
        }

        public ICommandOutputArgs QueryMoveInstanceToAssembly(out ICadAssembly sourceAssembly, out ICadInstance instance, out ICadAssembly destinationAssembly)
        {
            // Required roles report into output. The source assembly is read from the found
            // instance, not from MoveInstanceToAssembly_SourceAssemblyFP, and is null when the
            // instance is missing.
            var output = CoreCommandOutputArgs.SucceededArgs;
            instance = Find<ICadInstance>(MoveInstanceToAssembly_InstanceFP, "instance", output);
            destinationAssembly = Find<ICadAssembly>(MoveInstanceToAssembly_DestinationAssemblyFP, "destination assembly", output);
            sourceAssembly = instance?.ContainerAssembly;
            return output;
        }

        public ICommandOutputArgs QueryCreateInstance(out ICadDagComponent component, out ICadAssembly destinationAssembly, out ICadInstance newInstance)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            component = Find<ICadDagComponent>(CreateInstance_SourceComponentFP, "component", output);
            destinationAssembly = Find<ICadAssembly>(CreateInstance_DestinationAssemblyFP, "destination assembly", output);
            // The new instance is optional. With no fingerprint it is null and no lookup happens,
            // and its lookup is not handed output.
            newInstance = CreateInstance_DestinationInstanceFP == null ? null : Find<ICadInstance>(CreateInstance_DestinationInstanceFP, "new instance", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        public ICommandOutputArgs QueryCopyInstanceToAssembly(out ICadInstance sourceInstance, out ICadAssembly destinationAssembly, out ICadInstance destinationInstance)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            sourceInstance = Find<ICadInstance>(CopyInstanceToAssembly_SourceInstanceFP, "instance", output);
            destinationAssembly = Find<ICadAssembly>(CopyInstanceToAssembly_DestinationAssemblyFP, "destination assembly", output);
            // As with the new instance above, the copy is optional and its lookup is not given
            // output.
            destinationInstance = CopyInstanceToAssembly_DestinationInstanceFP == null ? null : Find<ICadInstance>(CopyInstanceToAssembly_DestinationInstanceFP, "copy", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        public ICommandOutputArgs QueryChangeInstanceReference(out ICadInstance instance, out ICadDagComponent oldComponent, out ICadDagComponent newComponent)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            instance = Find<ICadInstance>(ChangeInstanceReference_ChangedInstanceFP, "instance", output);
            newComponent = Find<ICadDagComponent>(ChangeInstanceReference_NewComponentFP, "new component", output);
            // The original component is optional; only the instance and the new component report
            // into output.
            oldComponent = ChangeInstanceReference_OriginalComponentFP == null ? null : Find<ICadDagComponent>(ChangeInstanceReference_OriginalComponentFP, "original component", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        public ICommandOutputArgs QueryCollapseAssembly(out ICadAssembly assembly)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            assembly = Find<ICadAssembly>(CollapseAssembly_AssemblyFP, "assembly", output);
            return output;
        }

        public ICommandOutputArgs QueryCreateAssembly(out ICadAssembly newAssembly)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            // CreateAssembly has no required role, so output is never passed to Find here.
            newAssembly = CreateAssembly_NewAssemblyFP == null ? null : Find<ICadAssembly>(CreateAssembly_NewAssemblyFP, "new assembly", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        public ICommandOutputArgs QueryCopyPart(out ICadPart originalPart, out ICadPart newDuplicatePart)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            originalPart = Find<ICadPart>(CopyPart_SourcePartFP, "part", output);
            newDuplicatePart = CopyPart_DestinationPartFP == null ? null : Find<ICadPart>(CopyPart_DestinationPartFP, "copy", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        public ICommandOutputArgs QueryCopyAssembly(out ICadAssembly originalAssembly, out ICadAssembly newDuplicateAssembly)
        {
            var output = CoreCommandOutputArgs.SucceededArgs;
            originalAssembly = Find<ICadAssembly>(CopyAssembly_SourceAssemblyFP, "assembly", output);
            newDuplicateAssembly = CopyAssembly_DestinationAssemblyFP == null ? null : Find<ICadAssembly>(CopyAssembly_DestinationAssemblyFP, "copy", CoreCommandOutputArgs.SucceededArgs);
            return output;
        }

        #endregion

        /// <summary>
        /// Each fingerprint that is a CoreFingerprint is replaced by its fixed version. Other
        /// fingerprints, and null results, keep the old fingerprint.
        /// </summary>
        public void FixFingerprintEntityIds(ICadProduct cadProduct) => Update(f => (f as CoreFingerprint)?.FixFingerprintEntityIds(cadProduct) ?? f);

        public void AddMissingFingerprintInformation(ICadProduct cadProduct) => Update(f => (f as CoreFingerprint)?.AddMissingFingerprintInformation(cadProduct) ?? f);

        private void Update(Func<ICoreFingerprint, ICoreFingerprint> update)
        {
            // Loops over a copy of the keys so the dictionary can be written during the loop. A
            // result that isn't an IDagEntityFingerprint keeps the old value.
            foreach (string role in fingerprints.Keys.ToList())
                fingerprints[role] = update(fingerprints[role]) as IDagEntityFingerprint ?? fingerprints[role];
            // Builds a new list rather than changing the old one in place.
            CopyAssembly_CopiedInstanceFPs = CopyAssembly_CopiedInstanceFPs.Select(f => update(f) as IDagEntityFingerprint ?? f).ToList();
        }

        public override ICommandArgs Clone()
        {
            var clone = (RestructureProductCmdArgs)base.Clone();
            // A new dictionary and a new list mean that adding or clearing roles on the clone
            // leaves this instance unchanged. The fingerprint objects themselves are shared.
            clone.fingerprints = new Dictionary<string, IDagEntityFingerprint>(fingerprints);
            clone.CopyAssembly_CopiedInstanceFPs = CopyAssembly_CopiedInstanceFPs.ToList();
            return clone;
        }

        #region Xml

        /// <summary>
        /// For example CreateInstance_, the part of each dictionary key that XML attribute names
        /// leave out.
        /// </summary>
        private string GroupPrefix => RestuctureAction + "_";

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            // Read first because GroupPrefix depends on it. A missing or unknown value makes
            // Enum.Parse throw.
            RestuctureAction = (ERestructureAction)Enum.Parse(typeof(ERestructureAction), reader.GetAttribute("restructureAction"));
            for (bool more = reader.MoveToFirstAttribute(); more; more = reader.MoveToNextAttribute())
            {
                // Every attribute ending in FP becomes a role of the current action. For example,
                // SourceComponentFP under CreateInstance is stored as
                // CreateInstance_SourceComponentFP.
                if (reader.LocalName.EndsWith("FP", StringComparison.Ordinal))
                    Set((IDagEntityFingerprint)fingerprintCatalog.GetFingerprint(reader.Value), GroupPrefix + reader.LocalName);
                else if (reader.LocalName == "InstanceTransform")
                    SetTransform(reader.Value);
            }
            // Returns the reader from the attributes to the Action element itself.
            reader.MoveToElement();
        }

        private void SetTransform(string text)
        {
            var transform = new Matrix4x4();
            transform.FromString(text);
            // Any action other than CopyInstanceToAssembly stores the transform as the move
            // transform.
            if (RestuctureAction == ERestructureAction.CopyInstanceToAssembly)
                CopyInstanceToAssembly_InstanceTransform = transform;
            else
                MoveInstanceToAssembly_InstanceTransform = transform;
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName != "CopiedInstance")
                return false;
            // Each CopiedInstance element adds to the list whatever the action is. Skip then moves
            // past the element and any content it has.
            CopyAssembly_CopiedInstanceFPs.Add((IDagEntityFingerprint)fingerprintCatalog.GetFingerprint(reader.GetAttribute("fingerprint")));
            reader.Skip();
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteAttributeString("restructureAction", RestuctureAction.ToString());
            // Only roles of the current action are written. Each is written as its key without the
            // prefix, with the catalog's reference as the value, so
            // CreateInstance_DestinationAssemblyFP becomes DestinationAssemblyFP.
            foreach (var role in fingerprints.Where(f => f.Key.StartsWith(GroupPrefix, StringComparison.Ordinal)))
                writer.WriteAttributeString(role.Key.Substring(GroupPrefix.Length), fingerprintCatalog.AddToOrUpdateCatalog(role.Value));
            // Only the move and copy-instance actions carry a transform; for the others nothing is
            // written.
            var transform = RestuctureAction == ERestructureAction.CopyInstanceToAssembly ? CopyInstanceToAssembly_InstanceTransform
                : RestuctureAction == ERestructureAction.MoveInstanceToAssembly ? MoveInstanceToAssembly_InstanceTransform : null;
            if (transform != null)
                writer.WriteAttributeString("InstanceTransform", transform.ToString());
            // Copied instances are written only for CopyAssembly, although the list may hold
            // entries under any action.
            if (RestuctureAction != ERestructureAction.CopyAssembly)
                return;
            foreach (var copied in CopyAssembly_CopiedInstanceFPs)
            {
                writer.WriteStartElement("CopiedInstance");
                writer.WriteAttributeString("fingerprint", fingerprintCatalog.AddToOrUpdateCatalog(copied));
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
