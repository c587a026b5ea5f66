/*
 * Registers types by full name and looks them up by that name, returning null for unknown names.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    public interface ITypeCollection
    {
        Type GetItemFromName(string typeName);
        IEnumerable<Type> GetAllItems();
        int Count { get; }

        void Add(Type type);
    }

    public class CoreTypeCollection : ITypeCollection
    {
        public int Count => typeDictionary.Count;
        /// <summary>
        /// A type whose full name is already registered is ignored, so the first type added under a
        /// name keeps it.
        /// </summary>
        public void Add(Type type)
        {
            if (!typeDictionary.ContainsKey(type.FullName))
                typeDictionary.Add(type.FullName, type);
        }

        public Type GetItemFromName(string typeName)
        {
            if (!typeDictionary.ContainsKey(typeName))
                return null;

            return typeDictionary[typeName];
        }

        /// <summary>
        /// Returns the dictionary's live value collection, not a copy.
        /// </summary>
        public IEnumerable<Type> GetAllItems()
        {
            return typeDictionary.Values;
        }

        readonly Dictionary<string, Type> typeDictionary = new Dictionary<string, Type>();
    }
}
