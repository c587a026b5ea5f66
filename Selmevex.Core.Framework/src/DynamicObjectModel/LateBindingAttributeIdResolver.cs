using System;
using System.Globalization;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// A resolver to determine if a late binding attribute (which may have a mixed-case or other non-exact
	/// match between its native data connector and name) can be still be matched to the correct attribute
	/// type. This limitation of this process is that the current system only resolves a single late bind
	/// target per action, even if that action may have produced more than one result. When a resolver
	/// cannot figure out the correct target, the resolver returns no data. This is to prevent wrong
	/// answers from confusing the results of finishing an action in the automation loop.
	/// </summary>
	public class LateBindingAttributeIdResolver
	{
		/// <summary>
		/// A cache from object type and late-binding id to the resolved attribute id. Failures are
		/// cached as InvalidId, so they are not retried until ClearInvalidId removes them.
		/// </summary>
		private readonly MapMap<IDynamicObjectType, LateBindingAttributeId, DynamicAttributeId> lateBindingMap =
			new MapMap<IDynamicObjectType, LateBindingAttributeId, DynamicAttributeId>(10, 100);

		public DynamicAttributeId GetAttributeId(IDynamicObjectType objectType,
			LateBindingAttributeId lateBindingAttributeId)
		{
			if (objectType == null)
				return DynamicAttributeId.InvalidId;
			var resolvedId = lateBindingMap[objectType, lateBindingAttributeId];
			// EmptyId is the result for a pair that is not yet cached. Any other value, including
			// InvalidId, is returned as it is.
			if (resolvedId == DynamicAttributeId.EmptyId)
			{
				// An explicit id is trusted as given. It is not checked against the object type.
				if (lateBindingAttributeId.AttributeId != DynamicAttributeId.InvalidId)
					resolvedId = lateBindingAttributeId.AttributeId;
				else
				{
					IDynamicAttributeType attribute;
					if (lateBindingAttributeId.DataConnectorId == AttributeDataConnectorId.InvalidId)
					{
						// Simple case - search for attribute by name that equals any supplied connector
						attribute = GetNameMatch(objectType, lateBindingAttributeId.AttributeName, null);

						// Complex case - search for attribute by name based on the data connector
						if (attribute == null)
						{
							string strippedAttributeName = lateBindingAttributeId.AttributeName;
							// Handles names written as "CONNECTOR.NAME". On a match, the connector
							// prefix is removed from strippedAttributeName.
							var strippedAttributeDataConnectorId = GetDataConnectorId(objectType, ref strippedAttributeName); // also rewrites supplied attribute name
							if (strippedAttributeDataConnectorId != AttributeDataConnectorId.InvalidId)
							{
								attribute = GetNameMatch(objectType, strippedAttributeName, (IDynamicAttributeType a) => { return a.DataConnector.Id == strippedAttributeDataConnectorId; });
							}
						}
					}
					else
					{
						// get a case insensitive attribute match for the attribute and the data connector
						attribute = GetNameMatch(objectType, lateBindingAttributeId.AttributeName, a =>
							a.DataConnector.Id == lateBindingAttributeId.DataConnectorId);
					}
					resolvedId = attribute != null ? attribute.Id : DynamicAttributeId.InvalidId;
				}
				// Both successes and failures are stored, so later calls for the same pair do no
				// search.
				lateBindingMap[objectType, lateBindingAttributeId] = resolvedId;
			}
			return resolvedId;
		}

		/// <summary>
		/// Check if the attribute can be rehydrated again. The state may have changed, for example, due to
		/// scripts being rewritten or the dynamic object model growing larger.
		/// </summary>
		/// <param name="objectType">The object type to check.</param>
		/// <param name="lateBindingAttributeId">The compressed attribute id to test.</param>
		public void ClearInvalidId(IDynamicObjectType objectType, LateBindingAttributeId lateBindingAttributeId)
		{
			// Only cached failures can be removed. A cached success, or a pair that was never
			// cached, throws.
			if (lateBindingMap[objectType, lateBindingAttributeId] == DynamicAttributeId.InvalidId)
				lateBindingMap.RemoveInnerKeyAndRemoveOuterKeyIfEmpty(objectType, lateBindingAttributeId);
			else
				throw new Exception("Attribute ID is not invalid - cannot clear entry.");
		}

		/// <summary>
		/// When several attributes match, an exact case match wins. Otherwise the last match found
		/// ignoring case is returned. Attributes are enumerated in display-name order.
		/// </summary>
		private static IDynamicAttributeType GetNameMatch(IDynamicObjectType objectType, string attributeName, Func<IDynamicAttributeType,bool> additionalTest)
		{
			if (additionalTest == null)
				additionalTest = type => true;
			IDynamicAttributeType attribute = null;
			foreach (var inspectedAttribute in objectType.Attributes)
			{
				if(String.Compare(inspectedAttribute.DisplayName, attributeName, true, CultureInfo.InvariantCulture) == 0 && additionalTest(inspectedAttribute))
				{
					attribute = inspectedAttribute;
					if(String.Compare(inspectedAttribute.DisplayName, attributeName, false, CultureInfo.InvariantCulture) == 0)
					{
						return inspectedAttribute;
					}
				}
			}
			return attribute;
		}

		public static LateBindingAttributeId CreateLateBindingAttributeId(DynamicObjectTypeId objectTypeId, string attributeName)
		{
			// An empty name gives an id that can never resolve.
			if (string.IsNullOrEmpty(attributeName))
				return new LateBindingAttributeId(DynamicAttributeId.InvalidId);
			var objectType = StandardDynamicObjectTypes.TypeById(objectTypeId);
			if (objectType == null)
				return new LateBindingAttributeId(DynamicAttributeId.InvalidId);
			// A "CONNECTOR.NAME" name is split into connector id and bare name. Otherwise the
			// connector stays InvalidId and the full name is used.
			return new LateBindingAttributeId(GetDataConnectorId(objectType, ref attributeName), attributeName);
		}

		private static AttributeDataConnectorId GetDataConnectorId(IDynamicObjectType objectType, ref string attributeName)
		{
			// Content sensitive namespacing for attribute names. This allows us to tell apart "BEND.X" (the attribute 
			// named X from connector BEND") from "BEND.TOP.X" (the attribute named TOP.X from connector BEND).
			// The only valid separator is a single "." character.
			if (attributeName != null && attributeName.Contains("."))
			{
				// Annoyingly, the easiest way to split doesn't allow just one character - just a string.
				var split = attributeName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
				// RemoveEmptyEntries makes "A..B" split into two parts, the same as "A.B". Names
				// with more than one real dot give more than two parts and are not split.
				if (split.Length == 2)
				{
					foreach (var attribute in objectType.Attributes)
					{
						// The connector name comparison is case-sensitive and ordinal. The first
						// attribute whose connector matches decides the result.
						if(attribute.DataConnector.DisplayName == split[0])
						{
							attributeName = split[1];
							return (attribute.DataConnector.Id);
						}
					}
				}
			}
			return AttributeDataConnectorId.InvalidId;
		}
	}
}
