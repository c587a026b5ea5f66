namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Enumeration of filter hashtable key values.
    /// </summary>
    public enum FilterHashKeys
    {
        //! Generate a document specific ID for an object. The value set is a Guid. 
        Guid,

        //! Key for hash table - Guid of the object to find
        Guids,

        /// <summary>
        /// Guid of the parent object to match.
        /// </summary>
        ParentGuid,

        /// <summary>
        /// Set of parent Guids to match.
        /// </summary>
        ParentGuids,

        //! Time for filtering newer or older dates
        FilterExpired,

        /// <summary>
        /// Time value used together with FilterExpired.
        /// </summary>
        Time,

        //! Status used to find the delete flag.
        Status, 

        /// <summary>
        /// Server address used to scope the lookup.
        /// </summary>
        ServerUrl,
        /// <summary>
        /// Run metadata passed along with the filter.
        /// </summary>
        RunMetaData,

        //! Key for name of the object to find.
        Name
    }
}
