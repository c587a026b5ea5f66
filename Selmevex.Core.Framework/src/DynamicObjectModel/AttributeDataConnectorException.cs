/*
 * An exception that carries only a message, with no inner exception and no extra data.
 */
using System;
using Selmevex.Core.Framework.Logging;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public class AttributeDataConnectorException : Exception
	{
		public AttributeDataConnectorException(string message) : base(message)
		{
		}
	}
}
