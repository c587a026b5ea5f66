/*
 * Immutable pairing of a fingerprint with an entity fragment index; InspectionPlanningRecord
 * treats index -1 as no fragment.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	public class InspectionPlanningRecordAssociation
	{
		public InspectionPlanningRecordAssociation(ICoreFingerprint fingerprint, int entityFragmentIndex)
		{
			Fingerprint = fingerprint;
			EntityFragmentIndex = entityFragmentIndex;
		}


		public ICoreFingerprint Fingerprint { get; }

		public int EntityFragmentIndex { get; }
	}
}
