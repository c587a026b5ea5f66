/*
 * Adds nothing to Exception except a constructor that takes only a message.
 */
using System;

namespace Selmevex.Core.Framework.CommandSets
{
    public class CommandCannotExecuteException : Exception
    {
        public CommandCannotExecuteException(string message) : base(message)
        {
        }
    }
}
