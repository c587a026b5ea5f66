namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Color scheme to use for faces in an AutoCad 3D mesh: face color selection can be determined by array flag (Core default), or by layer color
	/// </summary>
	public enum EDwgFaceColorScheme
	{
        /// <summary>
        /// Uses the Layer color for all faces in each object.</summary>
		ColorByLayer,
        
        /// <summary>
        /// Uses the face color defined in the Render Color of the 3D model for each face.
        /// </summary>
		ColorByFaceColor
	}
}
