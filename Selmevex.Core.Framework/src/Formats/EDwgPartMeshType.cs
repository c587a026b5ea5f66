namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Use one of the following entity types for part meshes 
	/// PolyFaceMesh - one entity containing a list of vertices and then a list of faces containing indices into the vertices
	/// Faces3D - one entity per triangle of the part, containing three points
	/// </summary>
	public enum EDwgPartMeshType
	{
		/// <summary>
		/// PolyFaceMesh shares vertices between faces; Faces3D writes three points per triangle, so
		/// shared vertices are repeated.
		/// </summary>
		PolyFaceMesh, Faces3D
	}
}
