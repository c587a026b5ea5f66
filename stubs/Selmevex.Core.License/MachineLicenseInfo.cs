// Stand-in for the licence client library Selmevex.Core.License. The licence server it talks to
// can't be had here, so this stand-in always refuses: no licence bits, no trial mode, and every
// checkout fails.
namespace Selmevex.Core.License
{
    /// <summary>
    /// The licence state of this machine: which feature bits are licensed and whether the product
    /// runs in trial mode. Nothing here ever grants a bit or a trial.
    /// </summary>
    public class MachineLicenseInfo
    {
        public static MachineLicenseInfo Instance { get; } = new MachineLicenseInfo();

        private MachineLicenseInfo()
        {
        }

        /// <summary>
        /// The licensed feature bits. No checkout succeeds, so nothing ever sets a bit here.
        /// </summary>
        public int Bit { get; set; }

        /// <summary>
        /// No trial is ever granted.
        /// </summary>
        public bool TrialMode => false;

        public ProductFactory ProductFactory { get; } = new ProductFactory();
    }

    /// <summary>
    /// Names the events the licence client uses to tell other processes of this product about a
    /// licence change.
    /// </summary>
    public class ProductFactory
    {
        public string LicenseChangedEventName => "SelmevexCoreLicenseChanged";
    }
}
