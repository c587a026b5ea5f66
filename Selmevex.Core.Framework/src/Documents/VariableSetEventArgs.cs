/*
 * Event data carrying the name of a variable that was set.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
	public class VariableSetEventArgs : EventArgs
	{
		public VariableSetEventArgs(string variableName)
		{
			VariableName = variableName;
		}


		public string VariableName { get; }
	}
}
