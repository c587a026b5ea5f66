/*
 * Serializable pair of name and value strings, declared as a struct and so copied by value.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System.Runtime.Serialization;

    [DataContract]
    public struct DocumentProperty
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
