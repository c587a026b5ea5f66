/*
 * WriteLine is empty, so each line is still formatted but then dropped, including scope headers.
 */
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging
{
    class SelmevexDebugLogger : SelmevexFormattedLogger
    {
        protected override void WriteLine(string line)
        {
        }
    }
}
