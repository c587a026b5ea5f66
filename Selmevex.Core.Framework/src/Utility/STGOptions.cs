/*
 * Mirrors the Win32 STGOPTIONS structure used when creating a compound file, laid out by explicit
 * byte offsets into 12 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Structure for creating compound file
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode, Size = 12)]
    internal struct STGOptions
    {
        /// <summary>
        /// Two 16-bit fields fill bytes 0 to 3, ahead of the 32-bit sector size at 4.
        /// </summary>
        [FieldOffset(0)] 
        internal UInt16 usVersion;

        [FieldOffset(2)] 
        internal UInt16 reserved;

        [FieldOffset(4)] 
        internal UInt32 uiSectorSize;

        /// <summary>
        /// Marshalled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [FieldOffset(8), MarshalAs(UnmanagedType.LPWStr)] 
        internal string pwcsTemplateFile;
    }
}
