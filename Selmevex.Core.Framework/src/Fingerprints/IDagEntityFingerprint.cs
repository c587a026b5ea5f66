using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
	/// <summary>
	/// An id that uniquely identifies a DAG entity - a component or a part.
	/// Implements ICoreFingerprint, and provides methods that only
	/// make sense for a component or part, such as a name and signature
	/// </summary>
	public interface IDagEntityFingerprint : ICoreFingerprint
	{
		/// <summary>
		/// Display name of the DAG entity; entities can share the same name.
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// Tells apart entities that share the same Name, so a name plus this index can pick one
		/// entity.
		/// </summary>
		int NameIndex { get; set; }

		/// <summary>
		/// Get the entity's signature, which is sort of like a geometry-based fingerprint.
		/// </summary>
		CadGeometricSignature Signature { get; }

		/// <summary>
		/// Copies the fingerprint so that edits to NameIndex on the copy leave the source as it
		/// was.
		/// </summary>
		IDagEntityFingerprint DeepCopy();
	}
}
