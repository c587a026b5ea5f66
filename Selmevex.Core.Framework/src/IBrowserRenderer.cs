/*
 * Declares a browser-hosted renderer: a readiness check, focusing, registering in-memory data
 * under a file name, and several ways to invoke JavaScript functions, with or without a returned
 * value.
 */
using System.IO;

namespace Selmevex.Core.Framework
{
    public interface IBrowserRenderer
    {
        bool BrowserIsReady();

        void FocusRenderer();

        void AddDataMemoryStream(string filename, MemoryStream memoryStream);
        void Javascript(string function, params object[] args);
        object JavascriptQuery(string function, params object[] args);
        object JavascriptSync(string function, params object[] args);
        object InnerCall(string fstring, bool needReturn, bool needPromise, bool noWait);
    }
}
