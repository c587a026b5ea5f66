namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// Reserved strings are used to mark items which need special handling
/// when loaded and processed.
/// </summary>
public static class ReservedWords
{
	/// <summary>
	/// Used to mark PDF template files associated with ESPComponents, those
	/// of which are used to generate Bill of Lading or Shipping Label.
	/// </summary>
	public static string Pdf3DAndTemplateContentFile = "PDF Template Placeholder";
}
