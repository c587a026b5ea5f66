using System.Collections.Generic;

using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Edit document fields
	/// </summary>
	public interface IDocumentPropertiesManipulator
	{
		/// <summary>
		/// Adds or updates the property.
		/// </summary>
		/// <param name="filename">PDF file name</param>
		/// <param name="pdfProperty">Property object containing name and value</param>
		/// <returns>True if it has been added or updated</returns>
		bool AddOrUpdateProperty(string filename, PdfProperty pdfProperty);

		/// <summary>
		/// Gets the properties inside Custom and PdfMarkPropoerty nodes
		/// </summary>
		/// <param name="filename"></param>
		/// <returns>List of <see cref="PdfProperty"/></returns>
		List<PdfProperty> GetProperties(string filename);
	}
}
