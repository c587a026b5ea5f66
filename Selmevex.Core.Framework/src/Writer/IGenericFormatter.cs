/*
 * A builder for structured output. Calls run Start, then nested StartList/EndList and
 * StartObject/EndObject pairs with properties, values or bare items between them, then End, which
 * returns the result as a string. SupportsLists and the name properties let callers adapt to each
 * output format.
 */
namespace Selmevex.Core.Framework.Writer
{
    public interface IGenericFormatter
    {
        bool SupportsLists { get; }
        bool IncludeExtraInformation { get; }

        string TableHeaderName { get; }
        string TableValuePropertyName { get; }
        string XmlValuePropertyName { get; }

        void Start();
        void StartList(string listName);
        void StartObject(string objectName, int? cadEntityId);
        void AddObjectProperty(string propertyName, object nativeValue, string textValue);
        void AddObjectValue(object nativeValue, string textValue);
        void AddBareListItem(object nativeValue, string textValue);
        void EndObject(string objectName);
        void EndList(string listName);
        string End();
        void WriteNestedArray(string[] collection, bool isLastNestedArray);
    }
}
