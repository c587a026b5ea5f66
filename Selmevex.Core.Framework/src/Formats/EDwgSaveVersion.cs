namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Defines the DWG version to save as.
	/// </summary>
	public enum EDwgSaveVersion
	{
		//! Autocad version 2000.		
		AutoCAD_2000 = 23,
		//! Autocad version 2004.		
		AutoCAD_2004 = 25,
		//! Autocad version 2007.
		AutoCAD_2007 = 27,		
		/// <summary>
		/// Autocad version 2010. This version supports layer color preservation where supplied.
		/// </summary>
		AutoCAD_2010 = 29
	}
}
