using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Provides the dynamic object types.
	/// </summary>
	public interface IDynamicObjectTypeProvider
	{
		/// <summary>
		/// Gets all types currently instantiated.
		/// </summary>
		IEnumerable<IDynamicObjectType> AllTypes { get; }

	}
}
