/*
 * Immutable pairing of a dynamic attribute id with the .NET type of its data, both fixed at
 * construction.
 */
using Selmevex.Core.Framework.DynamicObjectModel;
using System;

namespace Selmevex.Core.Framework.Documents
{
	public class AttributeIdAndType
	{
		public AttributeIdAndType(DynamicAttributeId id, Type dataType)
		{
			Id = id;
			DataType = dataType;
		}


		public DynamicAttributeId Id { get; }

		public Type DataType { get; }
	}
}
