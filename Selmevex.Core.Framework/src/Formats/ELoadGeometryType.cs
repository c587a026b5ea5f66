using System.ComponentModel;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Defines which geometry is loaded on import.
	/// </summary>
	public enum ELoadGeometryType
	{
		/// <summary>
		/// Brep when the file has it, with tessellated Brep as the fallback.
		/// </summary>
		[Description("Brep if available, otherwise Tessellated Brep")]BrepIfAvailableElseMesh,

		/// <summary>
		/// Brep only, with no tessellated fallback.
		/// </summary>
		[Description("Brep")]BrepOnly,

		/// <summary>
		/// Tessellated Brep only.
		/// </summary>
		[Description("Tessellated Brep")]MeshOnly
	}
}
