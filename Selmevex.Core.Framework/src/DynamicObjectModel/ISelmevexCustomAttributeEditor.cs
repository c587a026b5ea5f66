/*
 * An editor contract that exposes an attribute value and a read-only flag.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public interface ISelmevexCustomAttributeEditor
	{
		object AttributeValue { get; set; }
		bool IsReadOnly { get; set; }
	}
}
