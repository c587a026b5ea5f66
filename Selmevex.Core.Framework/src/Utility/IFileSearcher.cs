using System.Collections.Generic;
using System.IO;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Interface for File searching.
    /// </summary>
    public interface IFileSearcher
    {
        #region Methods

        /// <summary>
        /// Recurses the specified starting folder looking for the search pattern.  The starting folder has to exist.
        /// </summary>
        /// <param name="startingFolder">The starting folder name.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="recurseSubfolders">if set to <c>true</c> recurse subfolders.</param>
        /// <param name="throwExceptionIfStartingFolderDoesNotExist">if set to <c>true</c> [throw exception if starting folder does not exist].</param>
        /// <returns>List of FileInfo.</returns>
        List<FileInfo> GetFiles(string startingFolder, string searchPattern, bool recurseSubfolders, bool throwExceptionIfStartingFolderDoesNotExist);

        #endregion Methods
    }
}
