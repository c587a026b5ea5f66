using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Command options: key/value pairs, key being the option name.
	/// </summary>
	public interface ICommandOptions : IEnumerable<string>
	{
		/// <summary>
		/// Returns the options as a new ListDictionary.
		/// </summary>
		ListDictionary CreateListDictionary();

		/// <summary>
		/// Number of options.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Replaces this set's contents with a deep copy of the source, so later edits to either
		/// set leave the other unchanged.
		/// </summary>
		void DeepCopy(ICommandOptions inSource);

		/// <summary>
		/// Value stored for the key.
		/// </summary>
		object Get(string key);

		/// <summary>
		/// Adds the key, or overwrites its value if the key exists.
		/// </summary>
		void Set(string key, object value);

		/// <summary>
		/// True when the key is present.
		/// </summary>
		bool HasOption(string key);

		/// <summary>
		/// The version lets older layouts of the options XML still be read.
		/// </summary>
		void ReadXml(XmlReader reader, Version version);

		/// <summary>
		/// Writes the options in the layout that ReadXml reads back.
		/// </summary>
		void WriteXml(XmlWriter writer);

		/// <summary>
		/// Returns a new set of options that have been preprocessed.
		/// </summary>
		/// <param name="scriptPreprocessor"></param>
		/// <returns></returns>
		ICommandOptions Preprocess(ScriptPreprocessor scriptPreprocessor);

		/// <summary>
		/// Removes the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		void Remove(string key);
	}
}
