using System;
using System.IO;
using Selmevex.Core.Framework.Factory;

namespace Selmevex.Core.Framework.Utility;

public static class RelativePathHelper
{
	/// <summary>
	/// Expands preprocessor variables and then makes the result absolute. hasProjectRoot reports
	/// whether the input used $(projectroot), in any case.
	/// </summary>
	public static string GetAbsolutePath(string relativeOrAbsolutePath, out bool hasProjectRoot)
	{
		hasProjectRoot = relativeOrAbsolutePath.ToLowerInvariant().Contains("$(projectroot)");

		var preprocessor = new ScriptPreprocessor(CoreToolkitFactory.Instance.PreprocessorVariables);
		string processedString = preprocessor.Process(relativeOrAbsolutePath);

		// Handle dynamic attributes that are blank, don't process them since it will just output the application's working directory
		if (string.IsNullOrEmpty(processedString))
			return processedString;

		try
		{
			// A path that cannot be resolved is returned expanded but not made absolute.
			processedString = Path.GetFullPath(processedString);
		}
		catch (Exception)
		{
			// If the path could not processed, just return the string unmodified
		}

		return processedString;
	}

	public static string GetRelativePath(string filename)
	{
		// The project root is lowercased before comparing, and PathRelativePathTo compares paths
		// without regard to case.
		string projectRoot = CoreToolkitFactory.Instance.PreprocessorVariables["projectroot"].ToLowerInvariant();
		try
		{
			// Gives "$(projectroot)\sub\file.ext". When there is no common prefix the exception is
			// swallowed and the filename comes back unchanged.
			return Path.Combine("$(projectroot)", RelativePathConverter.GetRelativePath(projectRoot, filename));
		}
		catch (Exception)
		{
		}
		return filename;
	}
}
