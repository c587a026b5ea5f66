/*
 * Declares a child occurrence type whose only added member is the named view it refers to.
 */
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadViewOccurrence : ICadChildOccurrence
    {
        #region View
        /// <summary>
        /// Read-only here, so the view can only be set by whatever creates the occurrence.
        /// </summary>
        INamedView View { get; }
        #endregion
    }
}
