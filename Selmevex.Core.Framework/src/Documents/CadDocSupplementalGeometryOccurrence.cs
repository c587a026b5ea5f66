/*
 * Represents one placement of a supplemental geometry entity beneath a component occurrence, as a
 * child occurrence whose referenced entity is that geometry. Its fingerprint pairs the parent
 * occurrence's fingerprint with the geometry's, so the same geometry under two occurrences gives
 * two distinct fingerprints.
 */
using System;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Supplemental geometry as it appears under one occurrence of its component.
    /// </summary>
    [Serializable]
    public class CadDocSupplementalGeometryOccurrence : CadDocChildOccurrence, ICadSupplementalGeometryOccurrence
    {
        public CadDocSupplementalGeometryOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadSupplementalGeometry supplementalGeometry)
            : base(ownerCadDoc, id, parent, supplementalGeometry)
        {
        }

        public override EntityType TypeOfEntity => EntityType.SupplementalGeometryOccurrence;

        /// <summary>
        /// A new fingerprint is built on every read; either cast gives null when the underlying
        /// fingerprint is of another type.
        /// </summary>
        public override ICoreFingerprint Fingerprint =>
            new SupplementalGeometryOccurrenceFingerprint(Parent.Fingerprint as OccurrenceFingerprint, SupplementalGeometry.Fingerprint as SupplementalGeometryFingerprint);

        public ICadSupplementalGeometry SupplementalGeometry => ReferencedEntity as ICadSupplementalGeometry;

        public ICadDisplayableChild DisplayableChild => SupplementalGeometry;
    }
}
