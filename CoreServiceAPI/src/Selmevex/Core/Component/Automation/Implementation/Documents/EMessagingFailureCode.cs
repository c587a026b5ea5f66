namespace Selmevex.Core.Component.Automation.Implementation.Documents
{
    /// <summary>
    /// Why the service refused a request. The name goes at the end of the error message as
    /// "Error Code: &lt;NAME&gt;" (see ControllerCommon.GetErrorMessage).
    /// </summary>
    public enum EMessagingFailureCode
    {
        /// <summary>
        /// A value the request or the service's settings must give is missing.
        /// </summary>
        COMMAND_ARG_REQUIRED_ERROR,

        /// <summary>
        /// No licence for the service could be checked out.
        /// </summary>
        LICENSE_ERROR,
    }
}
