/*
 * An annotation with an integer id, a text note, the occurrence and face it targets as
 * fingerprints, and the occurrence centroid; it can be deep copied.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadAnnotation
    {
        int Id { get; }
        ITextNote TextNote { get; set; }
        ICoreFingerprint TargetOccurrenceFingerprint { get; set; }
        Vector3d TargetOccurrenceCentroid { get; set; }
        ICoreFingerprint TargetFaceFingerprint { get; set; }

        ICadAnnotation DeepCopy();
    }
}
