/*
 * Lists entity kinds, from part and assembly to a face on a part, plus Unknown.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum EntityFingerprintType
    {
        Part,
        Assembly,
        Instance,
        Occurrence,
        FaceOnPart,
        Unknown
    }
}
