/*
 * Answers feature questions by testing bit masks against the machine licence's Bit field, and
 * trial mode makes every mask pass.
 */
using Selmevex.Core.License;

namespace Selmevex.Core.Framework.Licensing
{
    public static class CoreLicenseManager
    {
        public static bool AreBitsEnabled(int bits)
        {
            var machineLicenseInfo = MachineLicenseInfo.Instance;
            // Every bit of the mask must be set. With Bit 8, mask 56 fails, and mask 0 always
            // passes.
            return (machineLicenseInfo.Bit & bits) == bits || machineLicenseInfo.TrialMode;
        }

        public static bool AreAnyAdvancedFormatsEnabled()
        {
            return AreBitsEnabled(56) ||
                   AreBitsEnabled(128) || AreBitsEnabled(4096) || AreBitsEnabled(2048) ||
                   AreBitsEnabled(32768) || AreBitsEnabled(16384);
        }

        public static bool IsSolidworkAddinEnabled()
        {
            return AreBitsEnabled(132);
        }
    }
}
