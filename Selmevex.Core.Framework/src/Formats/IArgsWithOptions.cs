using System.Collections.Specialized;

namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Defines an object that stores argument options
    /// </summary>
    public interface IArgsWithOptions
    {
		/// <summary>
		/// Number of options that are stored.
		/// </summary>
		int OptionsCount { get; }

		/// <summary>
		/// Returns the stored value for the key; HasOption tells a missing key apart from a stored
		/// null.
		/// </summary>
		object GetOption(string key);

		/// <summary>
		/// Adds the key, or overwrites its value if the key is already there.
		/// </summary>
		void SetOption(string key, object value);

        /// <summary>
        /// True when the key is present.
        /// </summary>
        bool HasOption(string key);
		
		/// <summary>
		/// Returns the options as a ListDictionary for the format APIs that take one.
		/// </summary>
		ListDictionary GetOptionsListDictionary();

		/// <summary>
		/// Removes the key if it is present.
		/// </summary>
		void RemoveOption(string key);
	}
}
