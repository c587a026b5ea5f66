// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the
// run and run log routes, answered from the store.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace CoreServiceStandIn.Controllers
{
    public class RunsController : ApiController
    {
        /// <summary>
        /// GET runs/{runId}.
        /// </summary>
        public RunInfo Get(Guid id)
        {
            return CoreServiceStore.GetRun(id) ?? throw NoSuchRun(id);
        }

        /// <summary>
        /// GET runs?runMetaData=[&amp;runStatus=].
        /// </summary>
        public IEnumerable<RunInfo> GetByMetaData(string runMetaData, string runStatus = null)
        {
            return CoreServiceStore.GetRuns(runMetaData, runStatus);
        }

        /// <summary>
        /// PUT runs/{runId}: kills the run.
        /// </summary>
        public HttpResponseMessage Put(Guid id)
        {
            switch (CoreServiceStore.KillRun(id, out string status))
            {
                case KillResult.NoSuchRun:
                    throw NoSuchRun(id);
                case KillResult.AlreadyEnded:
                    throw Refusal.Of(HttpStatusCode.Conflict, $"Run {id} has already ended with status {status}; there is nothing to kill.", "ProcessDoesNotExist");
                default:
                    return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        internal static HttpResponseException NoSuchRun(Guid id)
        {
            return Refusal.Of(HttpStatusCode.NotFound, $"There is no run {id} on this server.", "ProcessDoesNotExist");
        }
    }

    public class LogsController : ApiController
    {
        /// <summary>
        /// GET logs/{runId}: the run's log.
        /// </summary>
        public IEnumerable<LogMessage> Get(Guid id)
        {
            return CoreServiceStore.GetLog(id) ?? throw RunsController.NoSuchRun(id);
        }
    }
}
