namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// The parasolid versions that can be saved to (importable into). Latest version is supported on 2010 or later.
	/// </summary>
	public enum EParasolidSaveVersion 
	{
		//! Saves parasolid transmit file at version 18.0
		Parasolid_18_0 = 180,
		//! Saves parasolid transmit file at version 19.0
		Parasolid_19_0 = 190,
		//! Saves parasolid transmit file at version 20.0
		Parasolid_20_0 = 200,
		//! 21.0 - 2010, 64-bit solid modeling kernel, breaks 32-bit compatibility.
		Parasolid_21_0 = 210,
		//! Saves parasolid transmit file at version 22.0
		Parasolid_22_0 = 220,
		/// <summary>
		/// 23.0 - This release increases the precision of transmit files, and preserves accuracy of parts. It improves the ability to export large models reliably and provides support for the latest NX feature.
		/// </summary>
		Parasolid_23_0 = 230,
		//! Saves parasolid transmit file at version 24.0
		Parasolid_24_0 = 240,
		/// <summary>
		/// Formerly Parasolid_ExportVersion_MaxValue
		/// Used to be 220, but we explicitly set it to this value here.
		/// Parasolid has known issues with reading in parts and does not read in the maximum version reliably, but does read in previous versions reliably.
		/// </summary>
		Parasolid_33_1 = 331,
		/// <summary>
		/// Zero is not a Parasolid version number; it asks for the latest supported version and
		/// must not be treated as a version value.
		/// </summary>
		Parasolid_LatestVersion = 0
	}
}
