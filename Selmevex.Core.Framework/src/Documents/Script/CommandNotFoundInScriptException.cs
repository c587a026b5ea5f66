/*
 * Adds no data to Exception; its constructor only passes the message to the base.
 */
using System;

namespace Selmevex.Core.Framework.Documents.Script
{
    public class CommandNotFoundInScriptException : Exception
    {
        public CommandNotFoundInScriptException(string message)
            : base(message)
        {
        }
    }
}
