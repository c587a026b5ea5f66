/*
 * Keeps IDynamicObjectType items in a list in the order they were added, duplicates included.
 * CanApplyToObjectType is a linear membership test that uses the types' Equals. Enumeration comes
 * straight from the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// A primitive collection of IDynamicObjectTypes
	/// </summary>
	public class CoreDynamicObjectTypeCollection : IEnumerable<IDynamicObjectType>
	{
		private readonly List<IDynamicObjectType> types = new List<IDynamicObjectType>();

		public CoreDynamicObjectTypeCollection()
		{
		}

		/// <summary>
		/// AddRange throws ArgumentNullException when types is null.
		/// </summary>
		public CoreDynamicObjectTypeCollection(IEnumerable<IDynamicObjectType> types)
		{
			this.types.AddRange(types);
		}

		public bool CanApplyToObjectType(IDynamicObjectType objectType)
		{
			return types.Contains(objectType);
		}

		public void Add(IDynamicObjectType objectType)
		{
			types.Add(objectType);
		}

		public void Add(IEnumerable<IDynamicObjectType> objectTypes)
		{
			types.AddRange(objectTypes);
		}

		IEnumerator<IDynamicObjectType> IEnumerable<IDynamicObjectType>.GetEnumerator()
		{
			return types.GetEnumerator();
		}

		/// <summary>
		/// Both enumerators come from the same list, so adding a type during enumeration makes the
		/// next MoveNext throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return types.GetEnumerator();
		}
	}
}
