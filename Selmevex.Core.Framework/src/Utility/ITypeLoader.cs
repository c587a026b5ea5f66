/*
 * Loads types and finds one by full name within a TypeNames group. Each Get...Types method returns
 * one group as a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    public interface ITypeLoader
    {
        Type GetType(string inTypeFullName, TypeNames inTypeGroupName);

        Dictionary<string, Type> GetFormatTypes();

        void LoadAllTypes();

        Dictionary<string, Type> GetAttributeDataConnectorTypes();

        Dictionary<string, Type> GetSdkPlugInTypes();

    }
}
