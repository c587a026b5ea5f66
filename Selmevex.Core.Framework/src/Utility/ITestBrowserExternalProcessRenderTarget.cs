/*
 * A render target that can replace its instance using a given port.
 */
namespace Selmevex.Core.Framework.Utility
{
    public interface ITestBrowserExternalProcessRenderTarget
    {
        void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port);
    }
}
