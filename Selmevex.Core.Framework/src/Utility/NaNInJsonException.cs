/*
 * Exception that carries only a message, which it passes to System.Exception.
 */
using System;

namespace Selmevex.Core.Framework.Utility
{
    public class NaNInJsonException : System.Exception
    {
        public NaNInJsonException(string message) :
            base(message)
        {
        }
    }
}
