using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// This preprocessor will allow replacement of text with the ability to dynamically specify variables.
/// </summary>
public class ScriptPreprocessor
{
	private readonly IDictionary<string, string> preprocessorVariables;

	public ScriptPreprocessor(IDictionary<string, string> preprocessorVariables)
	{
		this.preprocessorVariables = preprocessorVariables;
	}

	/// <summary>
	/// This will process a string and replace any variable within the string with a replacement string identified by a variable.
	/// </summary>
	public string Process(string s)
	{
		if (s == null)
			return null;

		bool isXml = false;
		// XML is detected only when the whole text parses as a document, and only text wrapped in
		// '<' and '>' is tried.
		if (s.StartsWith("<") && s.EndsWith(">"))
		{
			// Test if string can be parsed as an XML document
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(s);
				isXml = true;
			}
			catch (XmlException)
			{
				// This is not an XML document, string will be replaced normally without XML encoding
				isXml = false;
			}
		}

		// Go through the replacement dictionary and replace them
		foreach (var replacementPair in preprocessorVariables)
		{
			string replacementValue = replacementPair.Value;
			if (replacementValue != null)
			{
				if (isXml)
				{
					// Encode the replacement string as an XML element so it can be inserted into an XML document without voiding the format
					replacementValue = XmlEncode(replacementValue);
				}

				// The key goes into the pattern without escaping, so regex characters in it are
				// treated as pattern syntax. Names match without regard to case, so
				// "$(ProjectRoot)" matches the key "projectroot".
				string matchPattern = string.Format(CultureInfo.InvariantCulture, @"\$\({0}\)", replacementPair.Key);
				// The value is a replacement pattern, so "$" sequences in it are read as
				// substitutions.
				s = Regex.Replace(s, matchPattern, replacementValue, (RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
			}
		}

		return s;
	}

	/// <summary>
	/// Writing the text as element content escapes '&lt;', '&amp;' and '&gt;' without adding a
	/// wrapper element.
	/// </summary>
	private static string XmlEncode(string data)
	{
		XmlDocument doc = new XmlDocument();
		XmlNode root = doc.AppendChild(doc.CreateElement("xml"));
		root.InnerText = data;
		using (var stringWriter = new StringWriter())
		{
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			root.WriteContentTo(xmlWriter);
			return stringWriter.ToString();
		}
	}
}
