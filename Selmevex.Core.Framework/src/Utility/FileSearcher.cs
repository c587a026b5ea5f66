using System;
using System.Collections.Generic;
using System.IO;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Provides an IFileSearcher implementation, intended for testability and performance improvements.
    /// </summary>
    public class FileSearcher : IFileSearcher
    {
        /// <summary>
        /// Returns all files starting at a given location, filtered by the searchPattern.
        /// </summary>
        /// <param name="startingFolder">The directory to begin searching from.</param>
        /// <param name="searchPattern">The semicolon-delineated pattern to search for, same standards as .NET has for FileInfo objects.</param>
        /// <param name="recurseSubfolders">true if the search should include all subfolders, false otherwise.</param>
        /// <param name="throwExceptionIfStartingFolderDoesNotExist">If false, when startingFolder (or a subfolder) does not exist, it will be ignored and not throw a DirectoryNotFoundException. however, if it does not exist, the result is an empty list.</param>
        /// <returns>All files that match the searchPattern.</returns>
        /// <exception cref="System.IO.DirectoryNotFoundException">Thrown only if throwExceptionIfStartingFolderDoesNotExist is true and the startingFolder does not exist.</exception>
        public List<FileInfo> GetFiles(string startingFolder, string searchPattern, bool recurseSubfolders,
                                       bool throwExceptionIfStartingFolderDoesNotExist)
        {
            // An empty or all-semicolon pattern yields no patterns, so the result is an empty
            // list. A null pattern throws NullReferenceException before the folder is checked.
            string[] searchPatterns = searchPattern.Split( new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            List<FileInfo> allFiles = new List<FileInfo>();
            // One SearchOption serves every pattern, so a single call cannot recurse for one
            // pattern and not for another.
            SearchOption option = recurseSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            DirectoryInfo startingFolderInfo = new DirectoryInfo(startingFolder);

            // The existence check comes before any search so a missing folder can give an empty
            // list instead of throwing inside GetFiles.
            if (!startingFolderInfo.Exists)
            {
                // This flag covers only the starting folder. Access or path errors raised later by
                // GetFiles are not caught.
                if(throwExceptionIfStartingFolderDoesNotExist)
                {
                    // throws exception
                    throw new DirectoryNotFoundException(startingFolder + " does not exist.");
                }

                // does not throw exception
                return new List<FileInfo>(0);
            }

            // Each pattern is searched on its own and the results are joined without removing
            // duplicates. "*.stp;*.*" lists every .stp file twice, and order follows the pattern
            // order.
            foreach (string pattern in searchPatterns)
            {
                FileInfo[] matches = startingFolderInfo.GetFiles(pattern, option);
                allFiles.AddRange(matches);
            }

            return allFiles;
        }

        /// <summary>
        /// Returns all directories starting at a given location, filtered by the searchPattern.
        /// </summary>
        /// <param name="startingFolder">The directory to begin searching from.</param>
        /// <param name="searchPattern">The semicolon-delineated pattern to search for, same standards as .NET has for FileInfo objects.</param>
        /// <param name="recurseSubfolders">true if the search should include all subfolders, false otherwise.</param>
        /// <param name="throwExceptionIfStartingFolderDoesNotExist">If false, when startingFolder (or a subfolder) does not exist, it will be ignored and not throw a DirectoryNotFoundException. however, if it does not exist, the result is an empty list.</param>
        /// <returns>All Directories that match the searchPattern.</returns>
        /// <exception cref="System.IO.DirectoryNotFoundException">Thrown only if throwExceptionIfStartingFolderDoesNotExist is true and the startingFolder does not exist.</exception>
        public List<DirectoryInfo> GetDirectories(string startingFolder, string searchPattern, bool recurseSubfolders,
                                                bool throwExceptionIfStartingFolderDoesNotExist)
        {
            // Same splitting rules as GetFiles: empty entries are dropped and a null pattern
            // throws.
            string[] searchPatterns = searchPattern.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<DirectoryInfo> allFiles = new List<DirectoryInfo>();
            SearchOption option = recurseSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            DirectoryInfo startingFolderInfo = new DirectoryInfo(startingFolder);

            // Checked before searching so a missing folder can return an empty list when the flag
            // is false.
            if (!startingFolderInfo.Exists)
            {
                if (throwExceptionIfStartingFolderDoesNotExist)
                {
                    // throws exception
                    throw new DirectoryNotFoundException(startingFolder + " does not exist.");
                }

                // does not throw exception
                return new List<DirectoryInfo>(0);
            }

            // Results from each pattern are added in turn; a folder matching two patterns appears
            // twice.
            foreach (string pattern in searchPatterns)
            {
                DirectoryInfo[] matches = startingFolderInfo.GetDirectories(pattern, option);
                allFiles.AddRange(matches);
            }

            return allFiles;

        }
    }
}
