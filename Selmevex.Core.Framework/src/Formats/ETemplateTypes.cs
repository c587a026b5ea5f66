namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Defines the PDF form template types.
	/// </summary>
	public enum ETemplateTypes
	{
		/// <summary>
		/// The two PDF form kinds that a template can be written in.
		/// </summary>
		XfaTemplate,
		AcroformTemplate
	}
}
