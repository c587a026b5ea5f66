using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets
{
    public static class QueryHelpers
    {
        // When building command stream, the original query commands will
        // no longer reside in the document.  They need to be copied over.
        // Doing so before packaging the data.
        public static void CopyQueryInfoToCadDocument(IEnumerable<IQueryCmdArgs> argsList, ICadProduct product)
        {
            // Each query is deep-copied, so later edits to the command arguments do not reach the
            // product. Select is lazy, so the copies are made only when ReplaceQueryInfo
            // enumerates the sequence.
            product.ReplaceQueryInfo(
                argsList.Select(queryCmdArgs =>
                {
                    return new QueryInfo(
                    queryCmdArgs.ActionId,
                    queryCmdArgs.Name, // The name of the query
                    queryCmdArgs.Query.DeepCopy(), // The query navigator
                    queryCmdArgs.Category); // The category for this query
                }));
        }
    }
}
