/*
 * Imports one file into the given CAD document using import preferences, an import action id and a
 * logger, and returns output args.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Preferences;

using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.Formats
{
	public interface IGraphicalInterop
	{
		IOutputArgs ImportFile(string inFile,
							   ICoreApplicationSettings importPreferences,
							   ICadDocument cadDoc,
							   int importActionId,
							   ILogger logger);
	}
}
