/*
 * Serializable import options type that adds no members to ImportOptions.
 */
using Selmevex.Core.Framework.Kernel;

namespace CatiaV5AdvancedMbdFormat
{
    [System.Serializable]
    public class CatiaIntegrationImportOptions : ImportOptions 
    {
        public CatiaIntegrationImportOptions() { }
    }
}
