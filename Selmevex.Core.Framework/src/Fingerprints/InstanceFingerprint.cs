/*
 * Fingerprints one instance of a component in an assembly. It adds the referenced component's
 * fingerprint, an optional source CAD id (scid) and owner assembly trails to the base entity data.
 * It can be built from values, as a deep copy, or parsed from the "instance" text that ToString
 * writes; in the parsed case the catalog resolves the component from its key. Equals needs equal
 * components, and then either base equality or the same action id together with the same non-null
 * scid. Ordering compares component, signature, name, name index and then action id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class InstanceFingerprint : DagEntityFingerprint
    {
        #region Fields 

        private readonly IDagEntityFingerprint componentFingerprint;
        private readonly uint? sourceCadId;
        /// <summary>
        /// The value constructor keeps at most two trails. The list stays null when no trails are
        /// given.
        /// </summary>
        private readonly List<SourceCadIdTrail> ownerAssemblyTrails;
        #endregion

        #region Constructors

        public InstanceFingerprint(int? instanceId, string instanceName, int nameIndex, CadGeometricSignature instanceSignature, int instanceActionId, uint? instanceSourceCadId, IEnumerable<SourceCadIdTrail> instanceOwnerAssemblyTrails, IDagEntityFingerprint instanceOriginalReferencedEntityFingerprint)
            : base(instanceId, instanceName, new CadGeometricSignature(instanceSignature), nameIndex, instanceActionId)
        {
            // The component is deep-copied and the signature is passed as a new object, so the
            // caller's objects are not shared.
            componentFingerprint = instanceOriginalReferencedEntityFingerprint.DeepCopy();
            sourceCadId = instanceSourceCadId;
            if (instanceOwnerAssemblyTrails != null)
            {
                // The sequence is turned into an array once, so it is enumerated only a single
                // time.
                var trails = instanceOwnerAssemblyTrails.ToArray();
                var trailCount = trails.Length;
                if (trailCount > 0)
                {
                    // Only the first and the last trail are kept. Trails [a, b, c] keep a and c,
                    // [a] keeps only a, and an empty sequence leaves the list null.
                    ownerAssemblyTrails = new List<SourceCadIdTrail>(2);
                    AddOwnerAssemblyTrail(trails[0]);

                    if (trailCount > 1)
                    {
                        AddOwnerAssemblyTrail(trails[trailCount - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// The component is stored without copying. The entity id is null, the name index is 0, and
        /// there is no scid and no trail list.
        /// </summary>
        public InstanceFingerprint(IDagEntityFingerprint componentFP, string guidName, CadGeometricSignature signature, int inActionId)
            : base(null, guidName, new CadGeometricSignature(signature), 0, inActionId)
        {
            componentFingerprint = componentFP;
        }

        #endregion

        #region Methods

        public override IDagEntityFingerprint DeepCopy()
        {
            // Because the copy goes through the value constructor, a trail list holding more than
            // two trails comes back with only its first and last.
            return new InstanceFingerprint(
                EntityId,
                Name,
                NameIndex,
                new CadGeometricSignature(Signature), 
                ActionId, 
                SourceCadId,
                OwnerAssemblyTrails == null ? null : OwnerAssemblyTrails.Select(t => new SourceCadIdTrail(t)).ToList(),
                componentFingerprint.DeepCopy());
        }

        /// <summary>
        /// Adds a copy of the passed in trail to the owner assembly trails.
        /// </summary>
        /// <param name="trail"></param>
        private void AddOwnerAssemblyTrail(SourceCadIdTrail trail)
        {
            // The new trail is filled through AddPath instead of storing the given object.
            var newTrail = new SourceCadIdTrail();
            newTrail.AddPath(trail);

            ownerAssemblyTrails.Add(newTrail);
        }

        #endregion

        #region Properties

        public ICoreFingerprint ComponentFingerprint => componentFingerprint;

        public uint? SourceCadId => sourceCadId;

        /// <summary>
        /// This exposes the stored list itself, which may be null.
        /// </summary>
        public IEnumerable<SourceCadIdTrail> OwnerAssemblyTrails => ownerAssemblyTrails;

        #endregion

        /// <summary>
        /// The scid is optional in the text. When it is present, uint.Parse throws on text that is
        /// not a valid unsigned integer. The cast of the catalog result throws InvalidCastException
        /// if the catalog returns a fingerprint that is not an IDagEntityFingerprint.
        /// </summary>
        public InstanceFingerprint(string serializedInstanceFingerprint, string serializedComponentFingerprint, IFingerprintCatalog fingerprintCatalog)
            : base(null, ExtractName(serializedInstanceFingerprint),
                CadGeometricSignature.ExtractSignature(serializedInstanceFingerprint),
                ExtractNameIndex(serializedInstanceFingerprint),
                ExtractActionId(serializedInstanceFingerprint))
        {
            string scid = ExtractFingerprintParameter(serializedInstanceFingerprint, "scid");
            if (scid != null)
            {
                sourceCadId = uint.Parse(scid);
            }
            componentFingerprint = (IDagEntityFingerprint)fingerprintCatalog.GetFingerprint(serializedComponentFingerprint);
            ownerAssemblyTrails = ExtractTrails(serializedInstanceFingerprint, "ownerTrails");
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The scid attribute is written only when it has a value, which matches the parsing
            // constructor leaving sourceCadId null when it is absent.
            if (sourceCadId.HasValue)
            {
                return FormattableString.Invariant($"instance name=\"{Name}\" signature=\"{Signature}\" nameIndex=\"{NameIndex}\" actionId=\"{ActionId}\" scid=\"{sourceCadId}\"{GetTrailsText(ownerAssemblyTrails, "ownerTrails")};{fingerprintCatalog.AddToOrUpdateCatalog(componentFingerprint)}");
            }
            return FormattableString.Invariant($"instance name=\"{Name}\" signature=\"{Signature}\" nameIndex=\"{NameIndex}\" actionId=\"{ActionId}\"{GetTrailsText(ownerAssemblyTrails, "ownerTrails")};{fingerprintCatalog.AddToOrUpdateCatalog(componentFingerprint)}");
        }

        public override bool Equals(object obj)
        {
            var fingerprint = obj as InstanceFingerprint;
            if (fingerprint == null) return false;

            // Components equal and base equality false: the result is true only with the same
            // action id and the same non-null scid. For example, scid 7 on both with the same
            // action id gives true, and a null scid on both gives false.
            if(componentFingerprint.Equals(fingerprint.componentFingerprint))
            {
                if(!base.Equals(obj)) //Does Signature match?
                {
                    if(ActionId == fingerprint.ActionId && sourceCadId != null && sourceCadId == fingerprint.sourceCadId)
                    {
                        return true;
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (base.FullEquals(obj) == false)
            {
                return false;
            }

            var instanceFingerprint = obj as InstanceFingerprint;
            if (instanceFingerprint == null) return false;

            if (!componentFingerprint.FullEquals(instanceFingerprint.componentFingerprint) ||
                sourceCadId != instanceFingerprint.sourceCadId)
            {
                return false;
            }
            
            // Two null trail lists count as equal and a single null counts as unequal. Otherwise
            // the trails are compared in order by their own Equals.
            if (ownerAssemblyTrails == null && instanceFingerprint.ownerAssemblyTrails == null)
            {
                return true;
            }

            if (ownerAssemblyTrails == null || instanceFingerprint.ownerAssemblyTrails == null)
            {
                return false;
            }

            return ownerAssemblyTrails.SequenceEqual(instanceFingerprint.ownerAssemblyTrails);
        }

        public override int GetHashCode()
        {
            // The base hash is multiplied by 397 and then XORed with the component's hash.
            return base.GetHashCode() * 397 ^ componentFingerprint.GetHashCode();
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var otherPart = (InstanceFingerprint)fingerprint;
            int retVal = componentFingerprint.CompareWith(otherPart.componentFingerprint);
            if (retVal != 0)
                return retVal;

            retVal = Signature.CompareWith(otherPart.Signature);
            if (retVal != 0)
                return retVal;

            // Names are compared ordinally, so "B" (66) sorts before "a" (97).
            retVal = string.CompareOrdinal(Name, ((DagEntityFingerprint)fingerprint).Name);
            if (retVal != 0)
                return retVal;

            retVal = NameIndex.CompareTo(otherPart.NameIndex);
            if (retVal != 0)
                return retVal;

            retVal = ActionId.CompareTo(otherPart.ActionId);

            return retVal;
        }

        /// <summary>
        /// The order is the same as in CompareWith. Only the component and signature steps use
        /// tolerance; name, name index and action id must still match exactly.
        /// </summary>
        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var otherPart = (InstanceFingerprint)fingerprint;
            int retVal = componentFingerprint.CompareWithTolerance(otherPart.componentFingerprint);
            if (retVal != 0)
                return retVal;

            retVal = Signature.CompareWithTolerance(otherPart.Signature);
            if (retVal != 0)
                return retVal;

            retVal = string.CompareOrdinal(Name, ((DagEntityFingerprint)fingerprint).Name);
            if (retVal != 0)
                return retVal;

            retVal = NameIndex.CompareTo(otherPart.NameIndex);
            if (retVal != 0)
                return retVal;

            retVal = ActionId.CompareTo(otherPart.ActionId);

            return retVal;
        }


    }
}
