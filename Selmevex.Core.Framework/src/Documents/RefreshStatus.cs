/*
 * Refresh result codes with fixed values: 900 for success, and 901 to 903 for problems.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum RefreshStatus
    {
        Success = 900,

        Annotation3dWithDanglingLeader = 901,

        Annotation3dWithMissingAssociations = 902,

        NamedViewWithMissingHideShowEntities = 903
    }
}
