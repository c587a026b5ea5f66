/*
 * P/Invoke declarations: CryptQueryObject opens a signed object and returns message and store
 * handles, CryptMsgGetParam reads parameters from the message, and CryptMsgClose releases it.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The crypt32 calls used to read the Authenticode signature of a file (Windows only).
    /// </summary>
    internal static class WinCrypt
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call returned false.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptQueryObject(
            int dwObjectType,
            IntPtr pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            out int pdwMsgAndCertEncodingType,
            out int pdwContentType,
            out int pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext);

        /// <summary>
        /// With a null pvData, crypt32 writes only the needed byte count into pcbData, which sizes
        /// the array for the byte[] overload.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, IntPtr pvData, ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgClose(IntPtr hCryptMsg);
    }
}
