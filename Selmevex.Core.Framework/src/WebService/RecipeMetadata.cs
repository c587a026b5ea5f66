/*
 * Serializable pair of a recipe name and a Guid id, declared as a struct and copied by value.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public struct RecipeMetadata
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Id { get; set; }
    }
}
