using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
	/// <summary>
	/// Attribute that gives code the ability to associate extra data with a document object.
	/// </summary>
	[Serializable]
	public class AttributeData
	{
		/// <summary>
		/// The compact type name is kept as text, and DataType resolves it again on every read.
		/// </summary>
		private readonly string optimizedTypeString;

		public AttributeData(string displayName, string optimizedTypeString, bool isSystemAttribute, object nativeValue, string textValue)
		{
			DisplayName = displayName;
			IsSystemAttribute = isSystemAttribute;
			this.optimizedTypeString = optimizedTypeString;
			NativeValue = nativeValue;
			TextValue = textValue;
		}

		public string DisplayName { get; }

		public bool IsSystemAttribute { get; }

		/// <summary>
		/// Resolved on each access, so the cost and the result depend on AttributeXmlHelpers every
		/// time.
		/// </summary>
		public Type DataType { get { return AttributeXmlHelpers.GetTypeFromOptimizedString(optimizedTypeString); } }

		/// <summary>
		/// Native value - could be boolean, double or string. Don't depend on it though - this is a legacy
		/// property that may disappear in the future.
		/// </summary>
		public object NativeValue { get; }

		/// <summary>
		/// Set independently of NativeValue. Nothing here keeps the two consistent.
		/// </summary>
		public string TextValue { get; }
	}
}
