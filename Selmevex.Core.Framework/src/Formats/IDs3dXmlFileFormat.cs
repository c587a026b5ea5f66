/*
 * A CAD file format that also supplies its own 3D XML export options.
 */
namespace Selmevex.Core.Framework.Formats
{
	public interface IDs3dXmlFileFormat  : ICadFileFormat
    {
		Ds3dXmlExportOptions Get3dXmlExportOptions();
	}
}
