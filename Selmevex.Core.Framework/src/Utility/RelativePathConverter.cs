/*
 * Computes the path of a file relative to a starting directory through the Windows shell
 * PathRelativePathTo call. The result is returned without a leading .\ prefix.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Selmevex.Core.Framework.Utility;

public static class RelativePathConverter
{
	[DllImport("shlwapi.dll", SetLastError = true)]
	static extern int PathRelativePathTo(
		 StringBuilder pszPath,
		 string pszFrom,
		 int dwAttrFrom,
		 string pszTo,
		 int dwAttrTo
		);

	private const int FileAttributeDirectory = 0x10;
	private const int FileAttributeNormal = 0x80;

	public static string GetRelativePath(string startingDirectory, string endingFilePath)
	{
		var stringBuilder = new StringBuilder(260);
		startingDirectory = Path.GetFullPath(startingDirectory);

		// A zero result means no relative path exists between the two paths, for example when they
		// share no common root.
		if (PathRelativePathTo(stringBuilder, startingDirectory, FileAttributeDirectory, endingFilePath, FileAttributeNormal) == 0)
			throw new ArgumentException("Paths must have a common prefix");

		string relativePath = stringBuilder.ToString();
		// For C:\a and C:\a\b\f.txt the call yields .\b\f.txt, which is returned as b\f.txt.
		if (relativePath.StartsWith(@".\"))
			return relativePath.Substring(2);
		else
			return relativePath;
	}
}
