using System;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A body of a part as it appears under one occurrence of the part.
    /// </summary>
    [Serializable]
    public class CadDocBodyOccurrence : CadDocChildOccurrence, ICadBodyOccurrence
    {
        public CadDocBodyOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadBody body)
            : base(ownerCadDoc, id, parent, body)
        {
        }

        public override EntityType TypeOfEntity => EntityType.BodyOccurrence;

        public override ICoreFingerprint Fingerprint =>
            new BodyOccurrenceCaxFingerprint(Parent.Fingerprint as OccurrenceFingerprint, Body.Name);

        public ICadBody Body => ReferencedEntity as ICadBody;
    }
}
