using System;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// CGX format with upgrade support for documents written by old schemas.
	/// </summary>
	public interface ICgxFileFormat : IFormat
    {
	    /// <summary>
	    /// An old CGX file is recognized as having an old schema version number attribute.
	    /// This is used by upgrade command, SetAttribValuesText (new upgrade test harness).
	    /// </summary>
	    /// <param name="fromVersion"></param>
	    /// <param name="document"></param>
	    void UpgradeReallyOldDocumentIfNeeded(Version fromVersion, Documents.ICadDocument document);
	}
}
