/*
 * Indexes an evaluated inspection plan: it keeps the records array as given and builds, once, a
 * set of every fingerprintable association across all records. Lookups by characteristic id scan
 * the array linearly. Balloon occurrences are matched to records by parsing the GDT name as the
 * record's Guid.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
	public class InspectionPlanningInfo
	{
		private readonly EvaluatedInspectionPlanningRecord[] records;
		/// <summary>
		/// Used as a set: the value is always true, and an association shared by several records is
		/// stored once.
		/// </summary>
		private readonly Dictionary<IFingerprintable, bool> allAssociations = new Dictionary<IFingerprintable, bool>(100);


		public InspectionPlanningInfo(EvaluatedInspectionPlanningRecord[] records)
		{
			this.records = records;

			foreach (EvaluatedInspectionPlanningRecord record in records)
			{
				foreach (IFingerprintable association in record.Associations)
				{
					allAssociations[association] = true;
				}
			}
		}


		public IEnumerable<EvaluatedInspectionPlanningRecord> InspectionPlan => records;

		public int InspectionPlanCount => records.Length;


		public EvaluatedInspectionPlanningRecord GetCharacteristicById(Guid id)
		{
			return records.FirstOrDefault(r => r.Id == id);
		}


		public IBalloon GetBalloonSettingsForBalloonGdtOccurrence(ICadGdtOccurrence gdtOccurrence)
		{
			ICadGdtAnnotation gdt = gdtOccurrence.Gdt;
			// Auto balloons have no per-record settings.
			if (gdt.GdtType == GdtType.AutoBalloon)
			{
				return null;
			}

			Guid guid;
			if (Guid.TryParse(gdt.Name, out guid))
			{
				EvaluatedInspectionPlanningRecord record = GetCharacteristicById(guid);
				// If no record has this id, record is null and null is returned.
				return record?.BalloonSettings;
			}

			return null;
		}


		public EvaluatedInspectionPlanningRecord AssociateBalloonOccurrenceWithRecord(ICadGdtOccurrence balloonOccurrence)
		{
			// Precondition: the GDT name must parse as a Guid that matches a record in this plan.
			EvaluatedInspectionPlanningRecord record = GetCharacteristicById(Guid.Parse(balloonOccurrence.Gdt.Name));
			record.BalloonOccurrence = balloonOccurrence;
			return record;
		}


		public bool ContainsAssociation(ICadGdtOccurrence cadGdtOccurrence)
		{
			// The occurrence must implement IFingerprintable, since the cast throws otherwise.
			return allAssociations.ContainsKey((IFingerprintable)cadGdtOccurrence);
		}


		public int GetNumberOfChildrenOfCharacteristic(Guid id)
		{
			// Counts direct children only, meaning records whose ParentId equals id; two such
			// records give 2, and their own children are not counted.
			return records.Sum(r => r.ParentId == id ? 1 : 0);
		}
	}
}
