using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Interfaces;
using System.IO;

namespace Selmevex.Core.Framework.Utility
{
    public static class MultiFilenameHelpers
    {
        /// <summary>
        /// Matches double-quoted text, capturing what is inside in group 1, or else the whole
        /// input.
        /// </summary>
        private static readonly Regex ParseUserStringRegex = new Regex(@"\""(.*?)\""|^(.*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);


        public static bool IsMultiFileEncodedString(string fileName)
        {
            if (fileName == null)
                return false;

            // The pipe alone marks an encoded list, so a single plain name containing a pipe
            // counts as encoded.
            return fileName.Contains("|");
        }

        /// <summary>
        /// Takes a list of at least one filename, and creates an encoded cmd string to be that that key/list of filenames.
        /// A convenience function to encode whether 1 or many filenames are sent.  Also the "canonical" way to encode filenames to avoid
        /// typos or bugs in the syntax
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string EncodeMultipleFilenames(List<string> items)
        {
            // One name is returned bare. An empty list returns an empty string.
            if (items.Count == 1)
                return items[0];   // don't need to encode with due to IsMultiFileEncodedString being false

            StringBuilder sb = new StringBuilder();
            foreach (string fileName in items)
            {
                // Two names a and b give "fileName='a' | fileName='b' |" once the final space is
                // removed.
                sb.Append("fileName='" + fileName + "'");
                sb.Append(" | ");
            }

            // remove the trailing space
            if (sb.Length > 1)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Takes an encoded string of filenames (1 or more) and returns the filenames.  Encoded strings start with fileName='...' | ... )
        /// Use IsMultiFileEncodedString first to determine which string has been passed in.  This function will be
        /// tolerant to you just passing one filename as a filename, and will "upgrade" it.
        /// </summary>
        /// <param name="filenameCmdArg"></param>
        /// <returns></returns>
        public static List<string> DecodeMultipleFilenames(string filenameCmdArg)
        {
            List<string> fileNames = new List<string>();

            // Empty pieces are dropped, and each piece must contain fileName= or ParseItem throws.
            string[] items = filenameCmdArg.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in items)
            {
                fileNames.Add(ParseItem(item, "fileName="));
            }

            return fileNames;
        }

        /// <summary>
        /// Takes any string and makes sure it is a valid "multiple filename encoded string", wrapping each filename with fileName='... '
        /// unless it is already. If there is a filename= unencoded filename embedded in it, that will be converted to an encoded filename.
        /// this function is idempotent in that it will guarantee an encoded string, that may be passed back in multiple times to get a valid encoded string out.
        /// 
        /// </summary>
        /// <param name="filenameCmdArg"></param>
        /// <returns></returns>
        public static string EnsureMultiFileEncodedString(string filenameCmdArg)
        {
            List<String> fileNames = new List<string>();

            string[] items = filenameCmdArg.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in items)
            {
                // Pieces without a key are taken as raw file names, spaces included.
                if (item.Contains("fileName="))
                {
                    fileNames.Add(ParseItem(item, "fileName="));
                }
                else
                {
                    fileNames.Add(item);
                }
            }
            return EncodeMultipleFilenames(fileNames);
        }

        public static string EnsureSingleFileString(string filenameCmdArg)
        {
            if (filenameCmdArg.Contains("fileName="))
                return ParseItem(filenameCmdArg, "fileName=");
            return filenameCmdArg;
        }

        private static string ParseItem(string item, string key)
        {
            string filename;
            // The space in front makes sure a key at the very start still leaves a non-empty piece
            // before it, so the split keeps both parts.
            string item2 = " " + item;
            string[] nv = item2.Split(new string[] { key }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (nv.Length == 2)
            {
                if (nv[1].Contains('\''))
                {
                    // Takes the text from the first to the last single quote, so a name may
                    // itself contain one.
                    filename = nv[1].Substring(nv[1].IndexOf('\'') + 1);
                    filename = filename.Contains('\'') ? filename.Substring(0, filename.LastIndexOf('\'')) : filename;
                }
                else if (nv[1].Contains("\""))
                {
                    filename = nv[1].Split(new char[] { '\"' })[1].Trim(new char[] { '\"' });
                }
                else
                {
                    filename = nv[1];
                }
            }
            else
            {
                throw new Exception(key + " key is missing");
            }
            return filename;
        }

        /// <summary>
        /// Handles multiple filenames by converting any multi-file-encoded-string to one shows the
        /// the list of filenames to the user in a space separated file name name.  whereas
        /// "real" filenames are unchanged.
        /// </summary>
        /// <param name="filenameOrEncodedFilenames"></param>
        /// <returns></returns>
        public static string GetFilenameTextForUserPresentation(string filenameOrEncodedFilenames)
        {
            string result = filenameOrEncodedFilenames;

            if (IsMultiFileEncodedString(filenameOrEncodedFilenames))
            {
                result = FormatFilenameTextForUserPresentation((from x in DecodeMultipleFilenames(filenameOrEncodedFilenames) select x).ToArray());
            }

            return result;
        }


        /// <summary>
        /// Only use this for display/probe/script commands where the file is only used to read from and never be used to
        /// write to (the full path must be used for writing).
        /// This should only be used for views since a bug was found that it causes the drop command not to work
        /// </summary>
        /// <param name="filenameOrEncodedFilenames"></param>
        /// <returns></returns>
        public static string GetFilenameTextForUserPresentationNoPath(string filenameOrEncodedFilenames)
        {
            string result;

            if (IsMultiFileEncodedString(filenameOrEncodedFilenames))
            {

                // Each decoded name loses its directory for display.
                result = FormatFilenameTextForUserPresentation((from fn in DecodeMultipleFilenames(filenameOrEncodedFilenames) select Path.GetFileName(fn)).ToArray());
            }
            else
            {
                result = Path.GetFileName(filenameOrEncodedFilenames);
            }
            return result;
        }

        /// <summary>
        /// Always shows a list of encoded filenames (even if you only pass in one).  If all that is needed is a way to present
        /// filenames in a "summary ready to present" way.  For example Name (File1 "File With Space" )
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        public static string FormatFilenameTextForUserPresentation(string[] filenames)
        {
            // A single name is shown unquoted; several are quoted and separated by spaces, for
            // example "a" "b".
            if (filenames.Length == 1)
                return filenames[0];

            string filenameList = "";
            for (int i = 0; i < filenames.Length; i++)
            {
                string file = filenames[i];

                filenameList = filenameList + '"' + file + '"';
                if (i < filenames.Length - 1)
                {
                    filenameList += " ";
                }
            }
            return filenameList;
        }

        /// <summary>
        /// List of filenames formated for human consumption matched to filenames for machine consumption
        /// </summary>
        /// <param name="filenameOrEncodedFilenames"></param>
        /// <returns>List of filenames for user presentation.  Not the encoded filenames required to send to command line.</returns>
        public static string[] GetFilenamesForUserPresentation(string filenameOrEncodedFilenames)
        {
            if (IsMultiFileEncodedString(filenameOrEncodedFilenames))
            {
                return (from x in DecodeMultipleFilenames(filenameOrEncodedFilenames) select x).ToArray();
            }
            return new string[] { filenameOrEncodedFilenames };
        }

        /// <summary>
        /// Take the textbox value from the user and convert to the "cmd" encoding, which adds quotes and makes
        /// encoding robust in the event one of the filenames have a " filename " in its filename.
        /// </summary>
        /// <param name="actionIdAuthority"></param>
        /// <param name="newTextValue"></param>
        /// <param name="oldTextValue"></param>
        /// <returns></returns>
        public static string EncodeMultipleFilenamesFromUserText(IActionIdAuthority actionIdAuthority, string newTextValue, string oldTextValue)
        {
            List<string> oldFilenames = ParseUserText(actionIdAuthority, oldTextValue, null);
            List<string> newFilenames = ParseUserText(actionIdAuthority, newTextValue, oldFilenames);
            return EncodeMultipleFilenames(newFilenames);
        }

        /// <summary>
        /// The old list and actionIdAuthority are not used; only the parsed text ends up in the
        /// result.
        /// </summary>
        private static List<string> ParseUserText(IActionIdAuthority actionIdAuthority, string text, List<string> oldList)
        {
            List<string> results = new List<string>();

            string[] filenames = ParseUserEnteredText(text);

            foreach (string fileName in filenames)
            {
                results.Add(fileName);
            }

            return results;
        }

        /// <summary>
        /// Take a string entered by the user, put it into a list parsing on quotes or space delimiters
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string[] ParseUserEnteredText(string text)
        {
            MatchCollection mc = ParseUserStringRegex.Matches(text);
            List<string> items = new List<string>();
            string[] results;

            // With any double quote, the captured group is used for every match. In a mixed text
            // the unquoted parts give empty strings, so they are dropped.
            bool hasQuotes = text.Contains("\"");

            for (int i = 0; i < mc.Count; i++)
            {

                Match m = mc[i];
                // Without quotes the regex matches the whole input as one item, so a text with
                // spaces is not split.
                string value = hasQuotes ? m.Groups[1].Value : m.Groups[0].Value;
                items.Add(value);
            }
            results = items.ToArray();

            return results;
        }
    }
}
