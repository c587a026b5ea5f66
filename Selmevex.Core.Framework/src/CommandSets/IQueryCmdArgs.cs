using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// IQueryCmdArgs defines the external API for arguments to the query actions.
    /// See the implementation class for the descriptive comments.
    /// </summary>
    public interface IQueryCmdArgs : ICadCommandArgs, IActionIdAuthority
    {
        /// <summary>
        /// Name and category identify the query; Query holds the expression that selects the
        /// objects.
        /// </summary>
        string Name { get; set; }
        QueryCategory Category { get; set; }
        QueryExpression Query { get; set; }
        /// <summary>
        /// Actions run against the query results; one query may carry several actions of different
        /// command types.
        /// </summary>
        IEnumerable<ICadCommandArgs> Actions { get; }

        /// <summary>
        /// Indicates whether the command should log the results of the query.
        /// NOTE: This only applies to "Read Objects" commands. It does nothing for "Highlight Objects" and "Select Objects" for example.
        /// </summary>
        bool LogNumberOfResults { get; set; }

        /// <summary>
        /// Appends an action; several actions of the same command type may be held together.
        /// </summary>
        void AddAction(ICadCommandArgs args);

        /// <summary>
        /// Removes all actions of the specified ECadCommandType
        /// </summary>
        /// <param name="commandType">Command Type of actions to remove</param>
        /// <returns>true if actions were removed, false otherwise</returns>
        bool RemoveActions(ECadCommandType commandType);

        /// <summary>
        /// True when at least one action of the given command type is held.
        /// </summary>
        bool HasAction(ECadCommandType commandType);

        /// <summary>
        /// Yields every held action of the given type, or nothing when there are none.
        /// </summary>
        IEnumerable<ICadCommandArgs> GetActions(ECadCommandType commandType);
    }
}
