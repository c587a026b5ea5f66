using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Command types with a meaning of their own to the Workstation (the Transformer).
    /// </summary>
    public static class CadCommandType
    {
        /// <summary>
        /// The layer of presentation the Workstation makes for the user: the queries (and the
        /// actions they carry). A change of it is worked on in the query inspector.
        /// </summary>
        public const ECadCommandType PresentationLayerCreatedByTransformerCommandType = ECadCommandType.Query;
    }
}
