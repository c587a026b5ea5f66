using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Cad Command Base - contains all fields and methods required to be a cad command
    /// </summary>
    public interface ICadCommand : ICommand
    {
        #region Public Properties

        /// <summary> Gets the Source Variant Key</summary>
        int SourceVariantKey { get; }

        /// <summary>Gets the Target Variant Key</summary>
        int TargetVariantKey { get; }

        /// <summary> Gets the Cad Command Type </summary>
        Utility.ECadCommandType CadCommandType { get; }

        #endregion

        #region Public Methods

        /// <summary> 
        /// Appends an action to the command. (Used in case of compound QBA commands)
        /// </summary>
        /// <param name="action"> action to be added to command </param>
        /// <returns>Returns the ICommandOutputArgs created by the Command's CreateCommandOutputArgs method</returns>
        ICommandOutputArgs AppendAction(ICommandArgs action);

        /// <summary>
        /// Given a command, find the first ICommandArg that matches the input search command's target entities
        /// </summary>
        /// <param name="inSearchArg"> action to be added to command </param>
        ///<returns>null if none was found; the matching command if found</returns>
        ICommandArgs FindMatchingAutomationEntry(ICommandArgs inSearchArg);

        /// <summary>
        /// Changes all of the entity ids in all of the arguments for this command to match the entity ids 
        /// encoded in the fingerprints for the relevant arguments. 
        /// This is called when we detect that the entity ids present in the
        /// arguments are not valid for this document (the arguments' fingerprints do not match)
        /// </summary>
        /// <param name="cadProduct"> The product associated with this command's CadDocument </param>
        void FixFingerprintEntityIds(ICadProduct cadProduct);

        /// <summary>
        /// Adds a fingerprint to all of the arguments for this command, based on information already present
        /// in the arguments.
        /// This is called when we are performing an upgrade from an older version of the software that did not
        /// support fingerprints.
        /// </summary>
        /// <param name="cadProduct"> The product associated with this command's CadDocument </param>
        void AddMissingFingerprintInformation(ICadProduct cadProduct);

        /// <summary> Methods returns whether the command can be repaired</summary>
        /// <param name="problemArguments"></param>
        /// <param name="cadDocument"></param>
        /// <param name="recipe"></param>
        void RepairWarnings(IList<CommandArgumentProblems> problemArguments, ICadDocument cadDocument, Documents.Script.ICadScriptDocument recipe);
        #endregion
    }
}
