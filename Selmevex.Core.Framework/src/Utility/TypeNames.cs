namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Defines enum for type names
    /// </summary>
    public enum TypeNames
    {
        /// <summary>
        /// Format Type
        /// </summary>
        FormatType,

        /// <summary>
        /// Attribute Data Connector Type
        /// </summary>
        AttributeDataConnectorType,

        /// <summary>
        /// Sdk Plugin Type
        /// </summary>
        SdkPlugInType
    };
}
