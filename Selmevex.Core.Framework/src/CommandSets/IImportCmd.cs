using System.Collections;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Interface for import commands to implement to import data </summary>
    public interface IImportCmd : ICadCommand
    {

        /// <summary> Method to gather a list of newly imported parts </summary>
        IList<ICadPart> GetNewlyImportedParts();

        /// <summary> Method to gather a list of newly imported instances </summary>
        IList<ICadInstance> GetNewlyImportedInstances();

        /// <summary> Method to gather a list of newly imported assemblies </summary>
        IList<ICadAssembly> GetNewlyImportedAssemblies();
    }
}
