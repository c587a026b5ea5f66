using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Gives the document the recipe's queries, and logs how much a query that asks for it
    /// finds. The actions a query carries are run at their own stage by the command of their
    /// kind (the generation of inspection characteristics by InspectionPlanningCmd).
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.QueryCmd)]
    public class QueryCmd : CadCommand
    {
        public QueryCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.QueryCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.QueryCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.QueryCmd;

        public override ICommandArgs CreateCommandArgs() => new QueryCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            var cadDocument = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            var product = cadDocument?.GetProduct();
            var queries = argsList.OfType<IQueryCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction).ToList();
            if (product == null)
                return CoreCommandOutputArgs.SucceededArgs;

            foreach (var query in queries.Where(q => q.LogNumberOfResults))
            {
                int found = new ProductSearcher(cadDocument, false, true).Search(query.Query, null).Count;
                LoggingDocument.LogInfo(string.Format(CultureInfo.InvariantCulture, "The query '{0}' found {1} objects.", query.Name, found));
            }

            QueryHelpers.CopyQueryInfoToCadDocument(queries, product);
            return CoreCommandOutputArgs.SucceededArgs;
        }
    }
}
