namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Formats can be either Advanced, or they are the same process whether Studio or Adept.  EClientFormatType is simply
	/// used to identify advanced formats.
	/// Used to pass information about Workorder 'Client' to Recipe Generator to execute advanced formats and generate the
	/// correct results.
	/// </summary>
	public enum EClientFormatType
	{
		/// <summary>
		/// Advanced formats need a separate client path; each value names one such format.
		/// </summary>
		ProEngineerAdvancedFormat,
		NXAdvancedFormat,
		/// <summary>
		/// The format is not advanced, so the same process runs for every client.
		/// </summary>
		None
	}
}
