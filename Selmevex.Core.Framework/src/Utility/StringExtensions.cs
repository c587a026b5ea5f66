/*
 * Converts between SecureString and plain string. One direction copies the secure contents out
 * through an unmanaged Unicode buffer, and the other appends each character to a new SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Selmevex.Core.Framework.Utility;

public static class StringExtensions
{
	public static string ConvertToUnsecureString(this SecureString secureString)
	{
		if (secureString == null)
			throw new ArgumentNullException("secureString");

		IntPtr unmanagedString = IntPtr.Zero;
		try
		{
			unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
			return Marshal.PtrToStringUni(unmanagedString);
		}
		finally
		{
			// The unmanaged copy is zeroed and freed even if reading it fails, so the plain text
			// survives only in the returned string.
			Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
		}
	}

	public static SecureString ConvertToSecureString(this string s)
	{
		if (s == null)
			throw new ArgumentNullException("s");

		SecureString secureString = new SecureString();
		foreach (Char c in s)
		{
			secureString.AppendChar(c);
		}

		return secureString;
	}
}
