/*
 * Event data naming a command and one instance of it, and saying whether it runs in the
 * background; all three values are fixed at construction.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
	public class CommandExecuteEventArgs : EventArgs
	{
		public CommandExecuteEventArgs(string commandName, string commandInstanceName, bool backgroundExecution)
		{
			CommandName = commandName;
			CommandInstanceName = commandInstanceName;
			BackgroundExecution = backgroundExecution;
		}


		public string CommandName { get; }

		public bool BackgroundExecution { get; }

		public string CommandInstanceName { get; }
	}
}
