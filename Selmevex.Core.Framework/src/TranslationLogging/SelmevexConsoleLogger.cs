/*
 * Sends each formatted line, including scope headers, to standard output.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    class SelmevexConsoleLogger : SelmevexFormattedLogger
    {
        protected override void WriteLine(string line)
        {
            Console.WriteLine(line);
        }
    }
}
