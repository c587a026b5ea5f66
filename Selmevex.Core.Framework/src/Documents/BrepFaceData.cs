/*
 * Immutable, serializable data for one B-rep face: its face PID, its geometric signature, a
 * colour, and a flag saying whether the face has a colour attribute.
 */
using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
	[Serializable]
	public class BrepFaceData
	{
		public BrepFaceData(int inFacePid, CadGeometricSignature inSignature, bool inHasColorAttribute, Color4f inColor)
		{
			FacePid = inFacePid;
			Signature = inSignature;
			HasColorAttribute = inHasColorAttribute;
			Color = inColor;
		}


		public int FacePid { get; }

		public CadGeometricSignature Signature { get; }

		public bool HasColorAttribute { get; }

		public Color4f Color { get; }
	}
}
