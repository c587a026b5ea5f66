using System;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The recipe file format (.cax): an XML file whose root element CaxFileFormat holds a
    /// CadScriptDocument. Files with the older root AutomationDoc are read as well.
    /// </summary>
    public class CaxFileFormat : CoreXmlFormat
    {
        public CaxFileFormat() : base(typeof(CadScriptDocument), Type.EmptyTypes)
        {
        }

        public override string GetPopularName()
        {
            return "Recipe";
        }

        public override string[] GetImportSupportedFileExtensions()
        {
            return new[] { FileExtensions.SelmevexCoreAutomation };
        }

        public override string[] GetExportSupportedFileExtensions()
        {
            return new[] { FileExtensions.SelmevexCoreAutomation };
        }
    }
}
