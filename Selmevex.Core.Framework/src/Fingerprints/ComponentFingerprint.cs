/*
 * Base for component fingerprints that adds source trails to the name, signature, name index and
 * action id held by DagEntityFingerprint. A fingerprint is built either from live values, keeping
 * at most the first and last trail, or by parsing its text form. Plain equality and ordering use
 * only the inherited fields, while FullEquals also compares the trails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public abstract class ComponentFingerprint : DagEntityFingerprint
    {
        /// <summary>
        /// Stays null when no trails were given or the text had no "trails" parameter; otherwise it
        /// holds one or two trails.
        /// </summary>
        protected readonly List<SourceCadIdTrail> sourceCadIdTrails;

        /// <summary>
        /// Keeps only the first and last of the given trails. For example, five trails store [0]
        /// and [4], and one trail stores just [0]. A null or empty list leaves the trail list null.
        /// </summary>
        protected ComponentFingerprint(Int32 nameIndex, Int32? componentId, String componentName, CadGeometricSignature componentSignature,
            Int32 componentActionId, IList<SourceCadIdTrail> componentTrails) : 
            base(componentId, componentName, new CadGeometricSignature(componentSignature), nameIndex, componentActionId)
        {
            if (componentTrails != null && componentTrails.Count > 0)
            {
                sourceCadIdTrails = new(2);
                AddTrail(componentTrails[0]);
                if (componentTrails.Count > 1)
                {
                    AddTrail(componentTrails[componentTrails.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Returns null when there are no trails; otherwise it builds a new list in which each
        /// trail comes from the SourceCadIdTrail constructor that takes a trail.
        /// </summary>
        protected List<SourceCadIdTrail> DeepCopySourceCadIdTrails()
        {
            if (SourceCadIdTrails != null)
            {
                return SourceCadIdTrails.Select(t => new SourceCadIdTrail(t)).ToList();
            }
            return null;
        }

        /// <summary>
        /// Wraps the given trail in a new SourceCadIdTrail through AddPath. The list must already
        /// be allocated, which the constructor does before calling this.
        /// </summary>
        private void AddTrail(SourceCadIdTrail sourceCadIdTrail)
        {
            var trail = new SourceCadIdTrail();
            trail.AddPath(sourceCadIdTrail);
            sourceCadIdTrails.Add(trail);
        }

        /// <summary>
        /// Parses name, signature, name index and action id from the text, then reads the trails
        /// from the "trails" parameter. Absent trails give null.
        /// </summary>
        protected ComponentFingerprint(String serializedFingerprint, Int32? entityId) :
            base (entityId, ExtractName(serializedFingerprint), 
                   CadGeometricSignature.ExtractSignature(serializedFingerprint), 
                   ExtractNameIndex(serializedFingerprint),
                   ExtractActionId(serializedFingerprint))
        {
            sourceCadIdTrails = ExtractTrails(serializedFingerprint, "trails");
        }

        /// <summary>
        /// Sets no entity id and a name index of 0, and leaves the trails null.
        /// </summary>
        protected ComponentFingerprint(String guidName, CadGeometricSignature signature, Int32 actionId) : 
            base(null, guidName, new CadGeometricSignature(signature), 0, actionId)
        {
        }

        public IEnumerable<SourceCadIdTrail> SourceCadIdTrails
        {
            get { return sourceCadIdTrails; }
        }

        /// <summary>
        /// The type check keeps this from equalling other DagEntityFingerprint kinds; trails are
        /// not compared here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not ComponentFingerprint)
            {
                return false;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Adds the trail comparison to the inherited full check. Both-null trails count as equal,
        /// one-null as different, and otherwise the trails are compared element by element in
        /// order.
        /// </summary>
        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (!base.FullEquals(obj))
            {
                return false;
            }
            if ((obj as ComponentFingerprint) is not ComponentFingerprint other)
            {
                return false;
            }

            if (sourceCadIdTrails == null && other.sourceCadIdTrails == null)
            {
                return true;
            }

            if (sourceCadIdTrails == null || other.sourceCadIdTrails == null)
            {
                return false;
            }

            return sourceCadIdTrails.SequenceEqual(other.sourceCadIdTrails);
        }

        /// <summary>
        /// Uses only Name and Signature, which equal fingerprints share, so the hash stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name.GetHashCode() * 397) ^ Signature.GetHashCode());
            }
        }

        /// <summary>
        /// The cast throws for a fingerprint that is not a ComponentFingerprint. The order of
        /// comparison is signature, then ordinal name, then name index, then action id; trails are
        /// ignored.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var other = (ComponentFingerprint) fingerprint;

            int result = Signature.CompareWith(other.Signature);
            if (result != 0)
                return result;

            result = String.CompareOrdinal(Name, other.Name);
            if (result != 0)
                return result;

            result = NameIndex.CompareTo(other.NameIndex);
            if (result != 0)
                return result;

            result = ActionId.CompareTo(other.ActionId);
            return result;
        }

        /// <summary>
        /// Same order as CompareWith, except that the signature comparison allows tolerance.
        /// </summary>
        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var other = (ComponentFingerprint)fingerprint;

            int result = Signature.CompareWithTolerance(other.Signature);
            if (result != 0)
                return result;

            result = String.CompareOrdinal(Name, other.Name);
            if (result != 0)
                return result;

            result = NameIndex.CompareTo(other.NameIndex);
            if (result != 0)
                return result;

            result = ActionId.CompareTo(other.ActionId);

            return result;
        }
    }
}
