// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the
// refusals of its stand-in controllers.
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace CoreServiceStandIn.Controllers
{
    internal static class Refusal
    {
        /// <summary>
        /// Ends the request with the status and "message Error Code: &lt;failureCode&gt;" as the
        /// body, the form ACSCLI maps to its return codes.
        /// </summary>
        public static HttpResponseException Of(HttpStatusCode status, string message, string failureCode)
        {
            return new HttpResponseException(new HttpResponseMessage(status)
            {
                Content = new StringContent(message + " Error Code: <" + failureCode + ">")
            });
        }
    }
}
