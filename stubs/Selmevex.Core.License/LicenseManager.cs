// Stand-in for the licence client library Selmevex.Core.License. The licence server it talks to
// can't be had here, so this stand-in always refuses: no licence bits, no trial mode, and every
// checkout fails.
using System;
using System.Threading;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Checks licences out from the licence server. There is no server, so every checkout fails.
    /// </summary>
    public class LicenseManager : IDisposable
    {
        /// <summary>
        /// The values the licence service check is called with.
        /// </summary>
        public const string A = "LicenseService";
        public const string B = "CheckActivation";
        public const string E = "Deactivated";

        private readonly MachineLicenseInfo machineLicenseInfo;

        public LicenseManager(MachineLicenseInfo machineLicenseInfo)
        {
            this.machineLicenseInfo = machineLicenseInfo;
        }

        /// <exception cref="LicenseException">Always: no licence server answers here.</exception>
        public void TryCheckoutAppLicense(bool vmTypeNeeded)
        {
            machineLicenseInfo.Bit = 0;
            throw new LicenseException("No licence could be checked out: the licence server refused the request.");
        }

        /// <exception cref="LicenseException">Always: no licence server answers here.</exception>
        public void TryCheckoutBaseWorkstationLicense()
        {
            machineLicenseInfo.Bit = 0;
            throw new LicenseException("No Workstation licence could be checked out: the licence server refused the request.");
        }

        /// <summary>
        /// False: no licence is ever held.
        /// </summary>
        public bool CheckLicenseStatus()
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Events the licence manager program signals.
    /// </summary>
    public static class LicenseNamedEvent
    {
        /// <summary>
        /// Signalled when the licence manager program got a licence; it never does here.
        /// </summary>
        public static EventWaitHandle LicMgrGotLicense { get; } = new ManualResetEvent(false);
    }

    /// <summary>
    /// Calls the licence service. There is none, so the service always reports the licence as
    /// deactivated and the given action runs.
    /// </summary>
    public static class WcfServiceCallHelper
    {
        public static void Check(Action onDeactivated, string service, string operation, string deactivatedStatus)
        {
            onDeactivated();
        }
    }
}
