using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// An object that can contain dynamic attributes.
	/// </summary>
	public interface IDynamicObjectWithHierarchy : IDynamicObject
	{
		/// <summary>
		/// Parent in the hierarchy; the root's parent has no object to refer to.
		/// </summary>
		IDynamicObjectWithHierarchy ParentDynamic { get; }

		/// <summary>
		/// Every descendant at any depth, where GetChildren returns only direct children.
		/// </summary>
		IEnumerable<IDynamicObjectWithHierarchy> GetAllDescendants();

		/// <summary>
		/// Direct children only.
		/// </summary>
		IEnumerable<IDynamicObjectWithHierarchy> GetChildren();
	}
}
