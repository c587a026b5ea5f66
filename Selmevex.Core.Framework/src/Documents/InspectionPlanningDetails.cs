/*
 * Holds the inspection requirements for one characteristic and serializes them as a flat run of
 * child elements. The requirements are strings for type, class, nominal value, specification
 * limits, allowances, unit and notes, plus a key-characteristic flag. WriteXml writes only the
 * child elements, so the caller supplies the enclosing element. ReadXml must be called with the
 * reader on that enclosing element, and it reads the children back in the exact order WriteXml
 * writes them.
 */
using System.Globalization;
using System.Xml;

namespace Selmevex.Core.Framework.Documents
{
	public class InspectionPlanningDetails
	{
		public InspectionPlanningDetails(string type, string inspectionClass, string nominalValue, string upperSpecificationLimit, string lowerSpecificationLimit, string upperAllowance, string lowerAllowance,
			string unitDescription, bool isKeyCharacteristic, string specialNote, string requirementText)
		{
			Type = type;
			InspectionClass = inspectionClass;
			NominalValue = nominalValue;
			UpperSpecificationLimit = upperSpecificationLimit;
			LowerSpecificationLimit = lowerSpecificationLimit;
			UpperAllowance = upperAllowance;
			LowerAllowance = lowerAllowance;
			UnitDescription = unitDescription;
			IsKeyCharacteristic = isKeyCharacteristic;
			SpecialNote = specialNote;
			RequirementText = requirementText;
		}


		/// <summary>
		/// Field-by-field copy; the strings are immutable, so the copy shares no mutable state with
		/// the original.
		/// </summary>
		public InspectionPlanningDetails(InspectionPlanningDetails other)
		{
			Type = other.Type;
			InspectionClass = other.InspectionClass;
			NominalValue = other.NominalValue;
			UpperSpecificationLimit = other.UpperSpecificationLimit;
			LowerSpecificationLimit = other.LowerSpecificationLimit;
			UpperAllowance = other.UpperAllowance;
			LowerAllowance = other.LowerAllowance;
			UnitDescription = other.UnitDescription;
			IsKeyCharacteristic = other.IsKeyCharacteristic;
			SpecialNote = other.SpecialNote;
			RequirementText = other.RequirementText;
		}


		public string Type { get; }

		public string InspectionClass { get; }

		public string NominalValue { get; }

		public string UpperSpecificationLimit { get; }

		public string LowerSpecificationLimit { get; }

		public string UpperAllowance { get; }

		public string LowerAllowance { get; }

		public string UnitDescription { get; }

		public bool IsKeyCharacteristic { get; }

		public string SpecialNote { get; }

		public string RequirementText { get; }


		public static InspectionPlanningDetails ReadXml(XmlReader reader)
		{
			// Positions the reader on the first child so that the unnamed ReadElementString below
			// reads the Type element.
			reader.ReadToDescendant("Type");
			// C# evaluates arguments left to right, so each ReadElementString consumes the next
			// element in turn. A named call throws XmlException when the element at the reader has
			// another name, so reordering either here or in WriteXml breaks reading.
			return new InspectionPlanningDetails(reader.ReadElementString(),
				reader.ReadElementString("InspectionClass"),
				reader.ReadElementString("NominalValue"),
				reader.ReadElementString("UpperSpecificationLimit"),
				reader.ReadElementString("LowerSpecificationLimit"),
				reader.ReadElementString("UpperAllowance"),
				reader.ReadElementString("LowerAllowance"),
				reader.ReadElementString("UnitDescription"),
				bool.Parse(reader.ReadElementString("IsKeyCharacteristic")),
				reader.ReadElementString("SpecialNote"),
				reader.ReadElementString("RequirementText"));
		}


		/// <summary>
		/// A null string is written as an empty element and reads back as an empty string, not
		/// null.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("Type", Type);
			writer.WriteElementString("InspectionClass", InspectionClass);
			writer.WriteElementString("NominalValue", NominalValue);
			writer.WriteElementString("UpperSpecificationLimit", UpperSpecificationLimit);
			writer.WriteElementString("LowerSpecificationLimit", LowerSpecificationLimit);
			writer.WriteElementString("UpperAllowance", UpperAllowance);
			writer.WriteElementString("LowerAllowance", LowerAllowance);
			writer.WriteElementString("UnitDescription", UnitDescription);
			// Written as True or False, which bool.Parse accepts in ReadXml.
			writer.WriteElementString("IsKeyCharacteristic", IsKeyCharacteristic.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("SpecialNote", SpecialNote);
			writer.WriteElementString("RequirementText", RequirementText);
		}
	}
}
