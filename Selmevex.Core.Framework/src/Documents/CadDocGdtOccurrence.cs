/*
 * Represents an annotation as it appears under one component occurrence. The base class's
 * referenced entity is viewed as the annotation. The balloon and 3D flags and the associated
 * entities are read through it, and fall back to false or to an empty sequence when it is not an
 * annotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An annotation as it appears under one occurrence of its component.
    /// </summary>
    [Serializable]
    public class CadDocGdtOccurrence : CadDocChildOccurrence, ICadGdtOccurrence
    {
        public CadDocGdtOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadGdtAnnotation gdt)
            : base(ownerCadDoc, id, parent, gdt)
        {
        }

        public override EntityType TypeOfEntity => EntityType.GdtOccurrence;

        /// <summary>
        /// The casts yield null for fingerprints of other types. The occurrence fingerprint pairs
        /// the parent occurrence with the annotation.
        /// </summary>
        public override ICoreFingerprint Fingerprint =>
            new GdtOccurrenceFingerprint(Parent.Fingerprint as OccurrenceFingerprint, Gdt.Fingerprint as GdtFingerprint);

        public ICadGdtAnnotation Gdt => ReferencedEntity as ICadGdtAnnotation;

        public ICadDisplayableChild DisplayableChild => Gdt;

        public bool IsAnnotation3D => Gdt?.IsAnnotation3D ?? false;

        public bool IsBalloon => Gdt?.IsBalloon ?? false;

        /// <summary>
        /// The entities named by the annotation's associations that the product can find.
        /// </summary>
        public IEnumerable<IFingerprintable> GetAssociatedEntities()
        {
            var product = OwnerProduct;
            if (product == null || Gdt == null)
                return Enumerable.Empty<IFingerprintable>();
            // Ids the product cannot resolve are dropped. ToList takes a snapshot, so later
            // changes to the associations do not alter a result already returned.
            return Gdt.GdtAssociations.Select(product.FindFingerprintableByCoreEntityId).Where(e => e != null).ToList();
        }
    }
}
