using System.Diagnostics.CodeAnalysis;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// This class is a special marker that is used in an AttributesStack/Dictionary to signal that the
    /// attribute id that it follows is deleted.  An actual attribute value cannot be used to signal that
    /// it is deleted because, for example, the value might be null or a user might set the string attribute
    /// to the word 'deleted.'
    /// </summary>
    public class DeletedAttributeValue
    {
    }
}
