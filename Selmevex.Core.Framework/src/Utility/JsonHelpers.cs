using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Selmevex.Core.Framework.Utility {
	public static class JsonHelpers {

		public static Dictionary<string, string> ParseJsonParameters(string rawParameters) {
			// The text is wrapped as attributes of one XML element, so it must be well-formed
			// attribute syntax such as a="1" b='2'; duplicate names or bad syntax make the load
			// throw.
			return XDocument.Load(new StringReader("<Root " + rawParameters + "/>")).Root.Attributes().ToDictionary(attribute => attribute.Name.ToString(), attribute => attribute.Value);
		}

		//Parses the value of the allowedAttributes property. It also removes single quotation marks (') from attribute names, for example "format" and "'format'" will both return "format"
		public static string[] ParseAllowedAttributes(string allowedAttributesValue) {
			if(allowedAttributesValue == null) {
				return null;
			}

			// A null value gives null, not an empty array.
			return ParseLine(allowedAttributesValue, '\'').ToArray();
		}

		/**
			Parses the line using the CSV parsing rules (as described in http://en.wikipedia.org/wiki/Comma-separated_values) to produce the array of fields
			@param line The string to parse
			@param quoteCharacter Character to use as quotes in CSV. It's single quote in most Excel implementation
			@returns array of fields, where field should be trimmed of starting and ending quote. Quote in the middle of the field should appear like this: 1"foo"2
		**/
		private static List<string> ParseLine(string line, char quoteCharacter) {
			// Fields are split on commas that are outside quotes; a pair of quote characters
			// inside a quoted field becomes one quote. An empty line gives an empty list.
			List<string> fields = new List<string>();
			bool inQuotedMode = false;
			int fieldStartIndex = 0;
			int lineLength = line.Length;
			string currentFieldValue = "";
			string singleQuoteString = quoteCharacter.ToString(CultureInfo.InvariantCulture);
			string doubleQuoteString = singleQuoteString + singleQuoteString;
			for(int i = 0; i < lineLength; i++) {
				char currentCharacter = line[i];
				if(currentCharacter == ',') {
					if(inQuotedMode) {
						currentFieldValue += currentCharacter;
						continue;
					}

					//field separator
					if(fieldStartIndex != -1) {
						AddField(fields, line.Substring(fieldStartIndex, i - fieldStartIndex), fieldStartIndex, i);
					}

					//Make next field start after the separator
					fieldStartIndex = i + 1;

					//If the line ends with comma (like: foo, bar,), there is the last empty field
					if(fieldStartIndex == lineLength) {
						AddField(fields, "", fieldStartIndex, i);
					}
					continue;
				}

				if(currentCharacter == quoteCharacter) {
					//alreadyQuoted - check if it's first of a pair of quotes (i.e. "" = empty quote)
					if((i + 1 < lineLength) && (line[i + 1] == quoteCharacter)) {
						if(!inQuotedMode) {
							inQuotedMode = true;
						} else {
							//Skip next quote
							i++;
							currentFieldValue += doubleQuoteString;
						}
						continue;
					}

					if(!inQuotedMode) {
						//beginning of field
						inQuotedMode = true;
					} else {
						//end-of-field
						inQuotedMode = false;
						// Setting -1 keeps the comma right after a closing quote from adding the
						// same field a second time.
						fieldStartIndex = -1; //So we don't spill into condition below for cases of ",",
						AddField(fields, currentFieldValue.Replace(doubleQuoteString, singleQuoteString), fieldStartIndex, i);
						currentFieldValue = "";
					}
					continue;
				}

				if(inQuotedMode) {
					currentFieldValue += currentCharacter;
					continue;
				}

				//spill to the end
				if((i == (lineLength - 1)) && fieldStartIndex != -1) {
					AddField(fields, line.Substring(fieldStartIndex), fieldStartIndex, i);
				}
			} //end character iteration
			return fields;
		}

		private static void AddField(List<string> fields, string fieldValue, int fieldStartIndex, int fieldEndIndex) {
			//***IMPORTANT (TRUE) ASSUMPTION***
			//If the input line we're parsing is empty - then there was no metadata in this column
			//Thus - return a null object - so that we can handle the parsed object correctly in subsequent logic
			if(fieldValue == "" && fieldStartIndex >= fieldEndIndex) {
				fields.Add(null);
			} else {
				fields.Add(fieldValue);
			}
		}
	}
}
