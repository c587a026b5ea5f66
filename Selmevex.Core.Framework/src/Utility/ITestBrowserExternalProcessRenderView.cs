/*
 * The render-view counterpart of the render target replacement, taking only the port.
 */
namespace Selmevex.Core.Framework.Utility
{
    public interface ITestBrowserExternalProcessRenderView
    {
        void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port);
    }
}
