namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Stores a value for an attribute that didn't exist when an object was instantiated.
	/// </summary>
    public class OfflineValue
    {
		/// <summary>
		/// Holds the value as given. It keeps no reference to any attribute type.
		/// </summary>
		public OfflineValue(object offlineValue)
		{
			Value = offlineValue;
		}
		
		public object Value { get; }
    }
}
