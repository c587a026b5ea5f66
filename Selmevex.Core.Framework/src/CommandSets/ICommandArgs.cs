using System;
using System.Collections.Generic;
using System.Xml;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Interfaces;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Interface for providing base functionality for command arguments
    /// </summary>
    public interface ICommandArgs : IActionIdAuthority
    {
        #region Public Properties

        /// <summary> Gets the command name (used for lookup into command set) </summary>
        string CommandName { get; }

        /// <summary> Gets the clone of the command arg </summary>
        ICommandArgs Clone();

        /// <summary> Gets the command action id </summary>
        int ActionId { get; }

        /// <summary> Gets the command action id(s) </summary>
        int[] ActionIds { get; }

        /// <summary> Gets or sets whether a command arg wipes out attributes of color or Attributes of covered entities.</summary>
        bool ClearMyAttributesBeforeExecute { get; }

        /// <summary>
        /// Preprocess this command argument and return a new instance of itself where all the variables have been replaced by their values
        /// </summary>
        /// <param name="preprocessorVariables"> A dictionary of strings to search for and their replacements </param>
        /// <returns> A preprocessed command </returns>
        ICommandArgs Preprocess(IDictionary<string, string> preprocessorVariables);

        #endregion

        #region Public Methods

        /// <summary> Returns true if other command args specifies the same action as this one</summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        bool Matches(ICommandArgs arg);

        /// <summary> Method to read command arg xml </summary>
        /// <param name="reader"></param>
        /// <param name="scriptVersion"></param>
        /// <param name="fingerprintCatalog"></param>
        void ReadXml(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog);

        /// <summary> Method to write command arg xml</summary>
        /// <param name="writer"></param>
        /// <param name="fingerprintCatalog"></param>
        void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog);

        /// <summary>
        /// Assigns a new action id to an argument.
        /// </summary>
        /// <param name="newId"></param>
        void ChangeActionId(int newId);

        /// <summary>
        /// Returns a list of attribute usages in the command arguments.
        /// </summary>
        IEnumerable<DynamicObjectModel.AttributeUsage> GetAttributeUsages();

        /// <summary> Merge one Command Args if appropriate, returning whether they were merged successfully </summary>
        /// <param name="args"></param>
        bool MergeFrom(ICommandArgs args);

        /// <summary> Accepts a visitor to allow passing of non-uniform data through the accepting commands </summary>
        /// <param name="visitor"></param>
        void AcceptVisitor(IRecipeVisitor visitor);
        #endregion
    }

}
