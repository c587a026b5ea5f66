using System.Collections.ObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Sets document properties on the named document file; properties are added through
    /// AddProperty and read back only through a read-only dictionary.
    /// </summary>
    public interface IAddOrUpdateDocumentPropertiesCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        /// <summary>
        /// Name of the document file whose properties are added or updated.
        /// </summary>
        string DocumentFilename { get; set; }

        /// <summary> Method to add a property to the command arguments </summary>
        /// <param name="propertyName">Name of the property to be added</param>
        /// <param name="propertyValue">Value of the property to be added</param>
        void AddProperty(string propertyName, string propertyValue);

        /// <summary> Gets the properties </summary>
        ReadOnlyDictionary<string, string> Properties { get; } 
        #endregion
    }
}
