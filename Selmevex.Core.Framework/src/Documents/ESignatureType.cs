/*
 * Members carry explicit values 20 and 21. Zero names no member, so a default value matches
 * neither.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum ESignatureType
    {
        CentroidAmountPointOn = 20,

        Axis1Axis2Translation = 21
    }
}
