/*
 * Read-only pairing of a fingerprintable entity with an integer fragment index, both fixed when
 * constructed.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	public class EvaluatedInspectionPlanningAssociation
	{
		public EvaluatedInspectionPlanningAssociation(IFingerprintable associatedEntity, int entityFragmentIndex)
		{
			AssociatedEntity = associatedEntity;
			EntityFragmentIndex = entityFragmentIndex;
		}

		public IFingerprintable AssociatedEntity { get; }
		public int EntityFragmentIndex { get; }
	}
}
