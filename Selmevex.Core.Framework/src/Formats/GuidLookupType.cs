namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Defines the lookup mechanism to find body occurrences in non-selmevex formats, such as PDF.
	/// </summary>
	public enum GuidLookupType
	{
		//! Guids identify bodies with animation visibility that matters
		ForAnimation,
		//! Guids identify bodies with show/hide status that matters
		ForShowHide,
		//! Guids identify the occurrences themselves, so other strings can reference them
		ForOccGuid
		
	}
}
