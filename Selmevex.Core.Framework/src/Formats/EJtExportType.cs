/*
 * Picks how a JT export is structured; each Description attribute holds the display text for its
 * member.
 */
using System.ComponentModel;

namespace Selmevex.Core.Framework.Formats
{
	public enum EJtExportType
	{
		[Description("Monolithic")]Monolithic,

		[Description("Per Part Hierarchy")]PerPartHierarchy,

		[Description("Ug Shatter Hierarchy")]UgShatterHierarchy,
		[Description("Full Shatter Hierarchy")]FullShatterHierarchy
	}
}
