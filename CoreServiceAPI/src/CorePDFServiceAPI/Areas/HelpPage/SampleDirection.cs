/*
 * Names whether a help-page sample shows a request or a response.
 */
namespace CorePDFServiceAPI.Areas.HelpPage
{
    /// <summary>
    /// Indicates whether the sample is used for request or response
    /// </summary>
    public enum SampleDirection
    {
        Request = 0,
        Response = 1,
    }
}
