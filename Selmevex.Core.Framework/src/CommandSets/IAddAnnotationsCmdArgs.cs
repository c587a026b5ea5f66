using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Interface for command argument interface for PMI Commands
    /// </summary>
    public interface IAddAnnotationsCmdArgs : IFingerprintBasedArgs
    {
        #region Public Properties

        #endregion

        /// <summary>
        /// The annotation that this PMI argument adds.
        /// </summary>
        IAnnotation3d Annotation3D { get; set; }
    }
}
