/*
 * String helpers for naming: a display label built from two names, the next free numbered variant
 * of a base name, and a file name with unwanted characters replaced. GenerateNextName scans
 * existing names for the base followed by one character and an integer. It then returns the base
 * with the next number padded to two digits. MakeValidFileName builds a set from the platform's
 * invalid file-name characters plus extra ones and replaces each run of them with an underscore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Framework.Utility
{
    public static class NameHelpers
    {
        public static string FormatDisplayName(string instancePublishedName, string componentPublishedName)
        {
            // Empty names become placeholders, and null names throw on Length. Example: an empty
            // instance and component Pump give "<instance> (Pump)".
            string instance = instancePublishedName.Length == 0 ? "<instance>" : instancePublishedName;
            string component = componentPublishedName.Length == 0 ? "<component>" : componentPublishedName;

            return String.Format(CultureInfo.CurrentCulture, "{0} ({1})", instance, component);
        }

        public static string GenerateNextName(IEnumerable<string> existingNames, string nameBase, bool alwaysIncludeNumber, char delimeter = ' ')
        {
            int maxUsed = 0;
            // The number is read from one character past the base. That character is skipped
            // without checking that it is the delimiter, so with base Tank both "Tank 7" and
            // "TankX7" count as 7.
            int pos = nameBase.Length + 1;
            bool foundRawname = false;
            if (existingNames != null)
            {
                foreach (string name in existingNames)
                {
                    if (name == nameBase)
                    {
                        foundRawname = true;
                    }
                    else if (name.Length > pos && name.StartsWith(nameBase, StringComparison.Ordinal))
                    {
                        int num;
                        // NumberStyles.Integer allows surrounding whitespace and a sign. Suffixes
                        // that are not numbers, and values not above maxUsed, are ignored.
                        if (Int32.TryParse(name.Substring(pos), NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
                        {
                            if (num > maxUsed)
                                maxUsed = num;
                        }
                    }
                }
            }

            // A number is added when it is forced, when a numbered name exists, or when the bare
            // base is taken. Example: existing "Tank" and "Tank 3" give "Tank 04", and "Tank"
            // alone gives "Tank 01". With none, the result is "Tank" unless alwaysIncludeNumber is
            // set. The 00 format pads to two digits but does not shorten longer numbers, so 99
            // leads to "Tank 100".
            if ((alwaysIncludeNumber || maxUsed > 0) || foundRawname)
                return String.Format(CultureInfo.InvariantCulture, "{0}{1}{2:00}", nameBase, delimeter, maxUsed + 1);
            else
                return String.Format(CultureInfo.InvariantCulture, "{0}", nameBase);
        }

        public static string MakeValidFileName(string fileName)
        {
            // Gets invalid chars from system provided method
            string InvalidFileChars = new string(Path.GetInvalidFileNameChars());

            // Add additional banned chars if not already present
            //   http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidfilenamechars.aspx
            //   http://support.microsoft.com/kb/177506
            if (!InvalidFileChars.Contains('#'))
                InvalidFileChars += "#";
            if (!InvalidFileChars.Contains('\\'))
                InvalidFileChars += "\\";
            if (!InvalidFileChars.Contains('/'))
                InvalidFileChars += "/";
            if (!InvalidFileChars.Contains(' '))
                InvalidFileChars += " ";
            if (!InvalidFileChars.Contains('%'))
                InvalidFileChars += "%";
            if (!InvalidFileChars.Contains('&'))
                InvalidFileChars += "&";
            if (!InvalidFileChars.Contains('{'))
                InvalidFileChars += "{";
            if (!InvalidFileChars.Contains('}'))
                InvalidFileChars += "}";
            if (!InvalidFileChars.Contains('<'))
                InvalidFileChars += "<";
            if (!InvalidFileChars.Contains('>'))
                InvalidFileChars += ">";
            if (!InvalidFileChars.Contains('*'))
                InvalidFileChars += "*";
            if (!InvalidFileChars.Contains('?'))
                InvalidFileChars += "?";
            if (!InvalidFileChars.Contains('$'))
                InvalidFileChars += "$";
            if (!InvalidFileChars.Contains('!'))
                InvalidFileChars += "!";
            if (!InvalidFileChars.Contains('\''))
                InvalidFileChars += "'";
            if (!InvalidFileChars.Contains('"'))
                InvalidFileChars += "\"";
            if (!InvalidFileChars.Contains(':'))
                InvalidFileChars += ":";
            if (!InvalidFileChars.Contains('@'))
                InvalidFileChars += "@";
            if (!InvalidFileChars.Contains('+'))
                InvalidFileChars += "+";
            if (!InvalidFileChars.Contains('`'))
                InvalidFileChars += "`";
            if (!InvalidFileChars.Contains('|'))
                InvalidFileChars += "|";
            if (!InvalidFileChars.Contains('='))
                InvalidFileChars += "=";

            // Do the replacements
            string esc = Regex.Escape(InvalidFileChars);
            // The escaped characters form one character class with +, so a run of invalid
            // characters becomes a single underscore. Example: "a & b" becomes "a_b".
            string regexString = String.Format("[{0}]+", esc);
            return Regex.Replace(fileName, regexString, "_");
        }
    }
}
