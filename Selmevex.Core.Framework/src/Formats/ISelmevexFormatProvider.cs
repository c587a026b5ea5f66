using System.Collections.Generic;

namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Methods to obtain information about supported File Formats
    /// </summary>
    public interface ISelmevexFormatProvider
    {
        /// <summary>
        /// Gets all formats.
        /// </summary>
        /// <returns></returns>
        ICollection<IFormat> GetAllFormats();

        /// <summary>
        /// Gets the file format reader/writer that services the specified type.
        /// </summary>
        /// <returns>If type is not found, returns null. Could be due to licensing verification that the component has failed.</returns>
        IFormat GetFormat(Factory.EFactoryTypes inType);

        /// <summary>
        /// Gets the file format reader/writer that supports the specified format.
        /// </summary>
        /// <returns>If the format is not found, returns null. Could be due to licensing verification that the component has failed.</returns>
        IFormat GetFormat(FormatId formatId);
    }
}
