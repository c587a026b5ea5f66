using System;
using System.Diagnostics.CodeAnalysis;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Math = Selmevex.Core.Framework.Utility.Math;
using IScriptDocument = Selmevex.Core.Framework.Documents.Script.ICadScriptDocument;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Modes for deleting parts </summary>
    public enum EPartDeletionMode
    {
        /// <summary>
        /// The values are not contiguous, 1 is unused, so keep them fixed when mapping stored
        /// values.
        /// </summary>
        DEFAULT = 0,
        DELETE = 2,
        DELETELESSTHAN = 3,
        DELETEGREATERTHAN = 4,
        NONE = 5,
        /// <summary>
        /// The user's delete: whatever is chosen is deleted, whole assemblies and every part.
        /// </summary>
        EnableDeleteAllParts = 6
    }

/// <summary>
/// Delete arguments; a size-based action uses SizeThreshold as its bound.
/// </summary>
public interface IDeleteCmdArgs : IFingerprintBasedArgs
    {

        #region Public Properties

        /// <summary> Gets or sets the delete action </summary>
        EPartDeletionMode DeleteAction { get; set; }

        /// <summary> Gets the size threshold </summary>
        double SizeThreshold { get; }
        #endregion        

    }
}
