using System;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// The scope of use for a format.
	/// </summary>
	[Flags]
	public enum EFormatGroupType
	{
		//! Not in use.
		InternalSelmevexType = 0x1 << 1,

		//!< Format can be read/imported into CoreCAD and saved as with a cacheplm header as a script document shared into a project.
		CadImportableType = 0x1 << 3,

		//!< Format can be exported from Core CAD and saved as with a cacheplm header as a script document shared into a project.
		CadExportableType = 0x1 << 4,

		/// <summary>
		/// Format can be produced by the server publishing path.
		/// </summary>
		ServerPublishing = 0x1 << 5,
        
		//!< Format can be also exported that is not a CAD document, such as a HTML or GF flat file (data) document.
		NonCadExportableType = 0x1 << 6,
	}
}
