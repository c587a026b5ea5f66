/*
 * Holds one inspection plan record: its associated fingerprints, details, optional balloon
 * position and captured camera. Two counters track changes: replacing the associations bumps
 * HeavyweightUpdateCounter, and replacing the details bumps LightweightUpdateCounter. WriteXml
 * writes Associations, Details, Balloon and Camera children in that order, and ReadXml reads them
 * back in the same order. The id and parent id are not in these elements, so the caller passes
 * them in. Fingerprints are stored as catalog keys, written through AddToOrUpdateCatalog and
 * resolved through GetFingerprint, so reading needs a catalog that holds the keys that were
 * written.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.Fingerprints;

namespace Selmevex.Core.Framework.Documents
{
	public class InspectionPlanningRecord
	{
		private InspectionPlanningRecordAssociation[] associations;
		private InspectionPlanningDetails details;

		public InspectionPlanningRecord(Guid id, Guid parentId, IEnumerable<InspectionPlanningRecordAssociation> associations, InspectionPlanningDetails details, Vector3d userSpecifiedPosition, ICameraSettings capturedCameraSettings)
		{
			// Goes through the property setter, so the associations are copied into an array and a
			// new record starts with HeavyweightUpdateCounter at 1. The details bypass their
			// setter, so LightweightUpdateCounter stays at 0.
			Associations = associations;
			UserSpecifiedPosition = userSpecifiedPosition;
			this.details = details;
			CapturedCameraSettings = capturedCameraSettings;
			Id = id;
			ParentId = parentId;
		}


		public IEnumerable<InspectionPlanningRecordAssociation> Associations
		{
			get => associations;
			set
			{
				// Copies the sequence, so later changes to the caller's collection do not reach
				// this record.
				associations = value.ToArray();
				HeavyweightUpdateCounter++;
			}
		}

		public InspectionPlanningDetails Details
		{
			get => details;
			set
			{
				details = value;
				LightweightUpdateCounter++;
			}
		}

		public Guid Id { get; }

		public Guid ParentId { get; }

		public int LightweightUpdateCounter { get; set; }

		public int HeavyweightUpdateCounter { get; set; }

		public Vector3d UserSpecifiedPosition { get; set; } //3d position where the user moved the balloon, or null to use the default automatic algorithm

		public ICameraSettings CapturedCameraSettings { get; set; }


		public static InspectionPlanningRecord ReadXml(Guid id, Guid parentId, XmlReader reader, IFingerprintCatalog fingerprintCatalog)
		{
			List<InspectionPlanningRecordAssociation> inspectionPlanningRecordAssociations = new List<InspectionPlanningRecordAssociation>();

			reader.ReadToDescendant("Associations");

			// WriteXml writes Associations as an empty element when there are none, and that case
			// is skipped here. Otherwise the loop reads every Association and ReadEndElement
			// consumes the closing tag.
			if (!reader.IsEmptyElement)
			{
				reader.ReadToDescendant("Association");
				do
				{
					ICoreFingerprint association = fingerprintCatalog.GetFingerprint(reader.GetAttribute("FP"));
					string efiString = reader.GetAttribute("EFI");
					// An absent EFI attribute stands for -1, matching WriteXml, which omits the
					// attribute for -1.
					int entityFragmentIndex = efiString == null ? -1 : int.Parse(efiString);
					inspectionPlanningRecordAssociations.Add(
						new InspectionPlanningRecordAssociation(association, entityFragmentIndex));
				} while (reader.ReadToNextSibling("Association"));

				reader.ReadEndElement();
			}

			reader.ReadToNextSibling("Details");
			InspectionPlanningDetails details = InspectionPlanningDetails.ReadXml(reader);
			reader.ReadEndElement();

			reader.ReadToNextSibling("Balloon");
			string ps = reader.GetAttribute("Position");
			// No Position attribute gives null, matching WriteXml, which writes the attribute only
			// for a non-null position.
			Vector3d userSpecifiedPosition = ps == null ? null : new Vector3d(ps);
			// Balloon is normally empty, so an end tag is read only when the element has content.
			if (!reader.IsEmptyElement)
			{
				reader.ReadEndElement();
			}

			reader.ReadToNextSibling("Camera");
			CameraSettings capturedCameraSettings = new CameraSettings();
			capturedCameraSettings.ReadXml(reader);
			// Advances the reader one node after the camera settings are read.
			reader.Read();

			return new InspectionPlanningRecord(id, parentId, inspectionPlanningRecordAssociations, details, userSpecifiedPosition, capturedCameraSettings);
		}




		public void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
		{
			writer.WriteStartElement("Associations");
			foreach (InspectionPlanningRecordAssociation association in Associations)
			{
				writer.WriteStartElement("Association");
				writer.WriteAttributeString("FP", fingerprintCatalog.AddToOrUpdateCatalog(association.Fingerprint));
				if (association.EntityFragmentIndex != -1)
				{
					writer.WriteAttributeString("EFI", association.EntityFragmentIndex.ToString(CultureInfo.InvariantCulture));
				}

				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("Details");
			details.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteStartElement("Balloon");
			if (UserSpecifiedPosition != null)
			{
				writer.WriteAttributeString("Position", UserSpecifiedPosition.ToString(6));
			}

			writer.WriteEndElement();

			// CapturedCameraSettings must be a CameraSettings instance, because the cast below
			// throws for any other ICameraSettings.
			writer.WriteStartElement("Camera");
			((CameraSettings)CapturedCameraSettings).WriteXml(writer);
			writer.WriteEndElement();
		}


		/// <summary>
		/// Each association's fingerprint must be a CoreFingerprint; the cast throws otherwise.
		/// </summary>
		public void AddMissingFingerprintInformation(ICadProduct cadProduct)
		{
			foreach (InspectionPlanningRecordAssociation association in associations)
			{
				((CoreFingerprint)association.Fingerprint).AddMissingFingerprintInformation(cadProduct);
			}
		}


		public void FixFingerprintEntityIds(ICadProduct cadProduct)
		{
			foreach (InspectionPlanningRecordAssociation association in associations)
			{
				((CoreFingerprint)association.Fingerprint).FixFingerprintEntityIds(cadProduct);
			}
		}
	}
}
