/*
 * The same replacement, but done by a factory for a render target passed in as an object.
 */
namespace Selmevex.Core.Framework.Utility
{
    public interface ITestBrowserExternalProcessRenderTargetFactory
    {
        void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port, object renderTarget);
    }
}
