namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Defines the possible states of an AttributeDataConnector.
	/// </summary>
	public enum AttributeDataConnectorState
	{
		//!The attribute has no value set for it, unless manually set and the setter operation has been assigned a CAD action id.
		Normal = 0,

		//!The attribute has been explicitly marked as an Offline variable.
		Offline = 1
	}
}
