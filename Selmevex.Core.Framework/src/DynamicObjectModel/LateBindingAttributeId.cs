using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// This is an algorithm for identifying attribute ids that may have come from a persisted action
	/// specification that allows it to not worry about whether the persisted id looks the same as the
	/// new dynamic data model. To fix this "late binding", map multiple possible ids to the new attribute's
	/// single proper id.
	/// </summary>
	[Serializable]
	public class LateBindingAttributeId
	{
		/// <summary>
		/// Rehydrate a late bind string representation.
		/// </summary>
		/// <param name="serializedText">Serialized late bind data from an action state script.</param>
		public LateBindingAttributeId(string serializedText)
		{
			// Reads the three-field CSV written by ToString, in the order attribute id, data
			// connector id, name. An empty field maps back to the matching Invalid value or to
			// null.
			var result = CsvLite.ParseLine(serializedText);
			AttributeId = string.IsNullOrEmpty(result[0]) ? DynamicAttributeId.InvalidId : new DynamicAttributeId(result[0]);
			DataConnectorId = string.IsNullOrEmpty(result[1]) ? AttributeDataConnectorId.InvalidId : new AttributeDataConnectorId(result[1]);
			AttributeName = string.IsNullOrEmpty(result[2]) ? null : result[2];
		}

		/// <summary>
		/// Old attributes know their own attribute ids, but they don't identify well against new attribute
		/// ids. This is the constructor initializer to create a 
		/// LateBindAttributeId from a known (but possibly already
		/// wrong) dynamic attribute id. This is considered effectively a reflection of the way data
		/// was recorded on the workflow.
		/// </summary>
		/// <param name="attributeId">The attribute with an old, persisted
		/// dynamic attribute id.</param>
		public LateBindingAttributeId(DynamicAttributeId attributeId)
		{
			// Only the id is set. The resolver then uses it directly and skips the name lookup.
			AttributeId = attributeId;
			DataConnectorId = AttributeDataConnectorId.InvalidId;
			AttributeName = null;
		}

		/// <summary>
		/// Creates a late bind attribute id that chooses the first matching attribute name in the target
		/// object data that matches an attribute name and its containing data connector.
		/// </summary>
		/// <param name="dataConnectorId">The id of the data connector that contains the attribute
		/// that is the target of this LateBindAttributeId.</param>
		/// <param name="attributeName">The name of the attribute to look for as a late bind target.</param>
		public LateBindingAttributeId(AttributeDataConnectorId dataConnectorId, string attributeName)
		{
			// Only connector and name are set. The resolver has to search by name.
			AttributeId = DynamicAttributeId.InvalidId;
			DataConnectorId = dataConnectorId;
			AttributeName = attributeName;
		}

		public DynamicAttributeId AttributeId { get; }

		public string AttributeName { get; }

		public AttributeDataConnectorId DataConnectorId { get; }

		/// <summary>
		/// Returns a flag that indicates if two LateBindAttributeIds are identical.
		/// </summary>
		/// <param name="obj">The LateBindAttributeIdto check for equality.</param>
		/// <returns>Boolean flag that indicates if two LateBindAttributeIds are identical.</returns>
		public override bool Equals(object obj)
		{
			var LateBindingId = obj as LateBindingAttributeId;
			if (LateBindingId == null)
				return false;
			return LateBindingId.DataConnectorId == DataConnectorId && LateBindingId.AttributeName == AttributeName && LateBindingId.AttributeId == AttributeId;
		}

		/// <summary>
		/// Used internally to create the serialized text for action state scripts.
		/// </summary>
		/// <returns>Return the string representation of the late bind state for this action.</returns>
		public override string ToString()
		{
			// Each field is written only when it is set. The commas are always written, so the
			// result always has three fields. For example, a name-only id with name "X" becomes
			// ",,X".
			string returnString = "";
			if (AttributeId != DynamicAttributeId.InvalidId)
				returnString += CsvLite.Escape(AttributeId.ToCompressedString());
			returnString += ",";
			if (DataConnectorId != AttributeDataConnectorId.InvalidId)
				returnString += CsvLite.Escape(DataConnectorId.ToString());
			returnString += ",";
			if (AttributeName != null)
				returnString += CsvLite.Escape(AttributeName);
			return returnString;
		}

		public override int GetHashCode()
		{
			// A null name is left out of the hash. This matches Equals, which treats two null
			// names as equal.
			if (AttributeName != null)
				return AttributeId.GetHashCode() ^ DataConnectorId.GetHashCode() ^ AttributeName.GetHashCode();
			return AttributeId.GetHashCode() ^ DataConnectorId.GetHashCode();
		}
	}
}
