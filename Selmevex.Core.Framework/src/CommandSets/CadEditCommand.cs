using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using System.Xml.XPath;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets
{
    #region ICadEditCmd

    /// <summary> Interface for CadEditCommands to implement </summary>
    public interface ICadEditCmd : ICadCommand
    {
        /// <summary> Method to get the coverage of the command</summary>
        /// <param name="inCadDocument"></param>
        ICommandCoverage GetCoverage(ICadDocument inCadDocument);

        /// <summary> Method to check if command contains root </summary>
        bool DoesCommandContainRoot { get; }
    }
    #endregion

    #region ICommandCoverage

    /// <summary> Interface describing which entities a command covers </summary>
    public interface ICommandCoverage
    {
        /// <summary> Method to look up the coverage of an entity </summary>
        /// <param name="entity"></param>
        EntityStickerCoverage LookupEntity(ICadEntity entity);

        /// <summary> Method to get the entities altered by the command </summary>
        IEnumerable<ICadEntity> GetAlteredEntities();

        /// <summary> Gets the fingerprint error status </summary>
        ICommandOutputArgs FingerprintErrorStatus { get; }
    }
    #endregion
}
