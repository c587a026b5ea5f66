using System.Linq;
using System.Collections;

namespace Selmevex.Core.Framework.Connectors
{
    /// <summary>
    /// Interface for all database connectors that can be used to run queries directly on a database.
    /// </summary>
    public interface IDatabaseConnector : IDataConnector
    {
        /// <summary>
        /// Runs a sql query on a database.
        /// </summary>
        /// <param name="sql">The sql query.</param>
        /// <param name="parameters">Key-value parameter pairs to be used on the query.</param>
        /// <returns>ArrayList of ArrayLists holding the results from the sql query.</returns>
        ArrayList Query(string sql, Hashtable parameters);

        /// <summary>
        /// Runs non-Select sql command (action query) instead.
        /// </summary>
        /// <param name="sql">The sql query.</param>
        /// <param name="parameters">Key-value parameter pairs to be used on the query.</param>
        /// <returns>Number of rows affected.</returns>
        int NonQuery(string sql, Hashtable parameters);

        /// <summary>
        /// The connection string of the connector.
        /// </summary>
        string ConnectionString { get; }
    }
}
