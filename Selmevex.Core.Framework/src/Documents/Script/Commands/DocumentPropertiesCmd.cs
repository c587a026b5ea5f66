using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Sets the properties of each action in the document information of its PDF document,
    /// saved in place: a standard name (Title, Author, Subject, Keywords, Creator, Producer,
    /// CreationDate, ModDate) sets that entry, any other name a custom entry.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.AddOrUpdateDocumentPropertiesCmd)]
    public class AddOrUpdateDocumentPropertiesCmd : PdfDocumentCmd
    {
        private static readonly string[] DateNames = { "CreationDate", "ModDate" };

        public AddOrUpdateDocumentPropertiesCmd()
            : base(CadCommandNames.AddOrUpdateDocumentPropertiesCmd, name => new AddOrUpdateDocumentPropertiesCmdArgs(name), args => ((IAddOrUpdateDocumentPropertiesCmdArgs)args).DocumentFilename)
        {
        }

        protected override void Execute(ICommandArgs args, string documentFilename)
        {
            using (PdfDocument document = OpenPdf(documentFilename, PdfDocumentOpenMode.Modify))
            {
                foreach (KeyValuePair<string, string> property in ((IAddOrUpdateDocumentPropertiesCmdArgs)args).Properties)
                {
                    string key = "/" + property.Key;
                    if (DateNames.Contains(property.Key) && DateTime.TryParse(property.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                        document.Info.Elements.SetDateTime(key, date);
                    else
                        document.Info.Elements.SetString(key, property.Value ?? string.Empty);
                }

                document.Save(documentFilename);
            }
        }
    }

    /// <summary>
    /// Writes the document information entries of the PDF document of each action to its output
    /// file, one "name,value" CSV line each; dates are written as yyyy-MM-ddTHH:mm:ss.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.GetDocumentPropertiesCmd)]
    public class GetDocumentPropertiesCmd : PdfDocumentCmd
    {
        public GetDocumentPropertiesCmd()
            : base(CadCommandNames.GetDocumentPropertiesCmd, name => new GetDocumentPropertiesCmdArgs(name), args => ((IGetDocumentPropertiesCmdArgs)args).DocumentFilename)
        {
        }

        protected override void Execute(ICommandArgs args, string documentFilename)
        {
            string outputFilename = ((IGetDocumentPropertiesCmdArgs)args).OutputFilename;
            if (string.IsNullOrEmpty(outputFilename))
                throw new ArgumentException("No output file is named for the properties.");
            using (PdfDocument document = OpenPdf(documentFilename, PdfDocumentOpenMode.ReadOnly))
            {
                var info = document.Info.Elements;
                File.WriteAllLines(outputFilename, info.Keys.Select(key => CsvLite.Escape(key.TrimStart('/')) + "," + CsvLite.Escape(ValueOf(info, key))));
            }
        }

        private static string ValueOf(PdfDictionary.DictionaryElements info, string key)
        {
            PdfItem value = info[key];
            if (value is PdfDate || key == "/CreationDate" || key == "/ModDate")
                return info.GetDateTime(key, DateTime.MinValue).ToString("s", CultureInfo.InvariantCulture);
            return (value as PdfString)?.Value ?? value?.ToString() ?? string.Empty;
        }
    }
}
