/*
 * Converts an XmlDocument into an XDocument by streaming its nodes through an XmlNodeReader into
 * XDocument.Load.
 */
namespace Selmevex.Core.Framework.Utility;

public static class XDocumentConverter
{
	#region public methods

	/// <summary>
	/// Converts XmlDocument to XDocuent
	/// </summary>
	public static System.Xml.Linq.XDocument ToXDocument(this System.Xml.XmlDocument xmlDocument)
	{
		using (var nodeReader = new System.Xml.XmlNodeReader(xmlDocument))
		{
			nodeReader.MoveToContent();
			return System.Xml.Linq.XDocument.Load(nodeReader);
		}
	}

	#endregion
}
