using Selmevex.Core.Framework.Documents.Project;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The Workstation's project file format (.cpx): an XML file whose root element CpxFileFormat
    /// holds a CadProjectDocument. Files with the older root CadProjectDocument are read as well.
    /// </summary>
    public class CpxFileFormat : CoreXmlFormat
    {
        public CpxFileFormat() : base(typeof(CadProjectDocument), System.Type.EmptyTypes)
        {
        }

        public override string GetPopularName()
        {
            return "Project";
        }

        public override string[] GetImportSupportedFileExtensions()
        {
            return new[] { FileExtensions.SelmevexCoreProject };
        }

        public override string[] GetExportSupportedFileExtensions()
        {
            return new[] { FileExtensions.SelmevexCoreProject };
        }
    }
}
