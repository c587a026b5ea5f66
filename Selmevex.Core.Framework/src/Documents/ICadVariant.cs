namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Variant key state shared by CAD objects such as parts.
    /// </summary>
    public interface ICadVariant
    {
        /// <summary>
        /// When a cad object is created and / or destroyed, the constructor must mint a new unique variant key to be associated with the object.
        /// </summary>
        int ActiveVariantKey { get; set; }

        /// <summary>
        /// Sets ActiveVariantKey back to its reset value.
        /// </summary>
        void ResetActiveVariantKey();

        /// <summary>
        /// Returns the number of variants on a part.   
        /// </summary>
        int NumberOfVariants { get; set; }
    }

}
