namespace Selmevex.Core.Framework.Preferences {
    /// <summary>
    /// Attribute for specifying the key to be written when storing an C# object to a file that
    /// is used when reading a preferences xml file.
    /// </summary>
    /// <remarks>
    /// Any member wrapped in a PreferenceKeyAttribute will be treated as a preference, including
    /// sub-objectoids that themselves are not marked as a preference. Therefore, member functions
    /// that do not act as getters and setters should not be placed in preference classes.
    /// </remarks>
    public class PreferenceKeyAttribute : System.Attribute {
        /// <summary>
        /// Constructor
        /// </summary>
        public PreferenceKeyAttribute(string key) {
            // With no OldKey, matching uses Key alone.
            Key = key;
        }

        /// <summary>
        /// Constructor including a depreciated key
        /// </summary>
        public PreferenceKeyAttribute(string key, string oldKey) {
            Key = key;
            OldKey = oldKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PreferenceKeyAttribute);
        }

        private bool Equals(PreferenceKeyAttribute other)
        {
            // Two attributes are equal if their Keys match, or if one attribute's OldKey matches
            // the other's Key, so renamed keys still match.
            return other != null && (string.Equals(Key, other.Key) || string.Equals(Key, other.OldKey)
                   || string.Equals(OldKey, other.Key));
        }

        public override int GetHashCode()
        {
            // The hash uses Key alone, so an attribute that is equal to another only through
            // OldKey can hash differently; hash-based lookups may miss such pairs.
            return Key.GetHashCode();
        }


        /// <summary>
        /// Property for getting the key for this attribute.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Property for getting the depreciated key of this attribute.
        /// </summary>
        public string OldKey { get; }
    }
}
