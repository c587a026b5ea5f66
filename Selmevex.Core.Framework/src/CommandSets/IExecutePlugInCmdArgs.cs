using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Runs a plug-in identified by its Guid.
    /// </summary>
    public interface IExecutePlugInCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        /// <summary> Gets or sets the plug in id</summary>
        Guid PlugInId { get; set; }

        /// <summary> Gets or sets the plug in display name</summary>
        string PlugInDisplayName { get; set; }

        /// <summary> Gets or sets the plug in</summary>
        Object PlugIn { get; set; }
        #endregion
    }
}
