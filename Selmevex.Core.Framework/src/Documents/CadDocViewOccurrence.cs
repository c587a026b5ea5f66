/*
 * Represents a named view placed under one component occurrence, with the view as its referenced
 * entity; its fingerprint combines the parent occurrence's fingerprint with the view's.
 */
using System;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A named view placed under an occurrence of the component that owns it.
    /// </summary>
    [Serializable]
    public class CadDocViewOccurrence : CadDocChildOccurrence, ICadViewOccurrence
    {
        public CadDocViewOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, INamedView view)
            : base(ownerCadDoc, id, parent, view)
        {
        }

        public override EntityType TypeOfEntity => EntityType.ViewOccurrence;

        /// <summary>
        /// With no parent, the occurrence half of the fingerprint is passed as null instead of
        /// failing.
        /// </summary>
        public override ICoreFingerprint Fingerprint =>
            new ViewOccurrenceFingerprint(Parent?.Fingerprint as OccurrenceFingerprint, View.Fingerprint as ViewFingerprint);

        public INamedView View => ReferencedEntity as INamedView;
    }
}
