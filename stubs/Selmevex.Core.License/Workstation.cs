// Stand-in for the licence client library Selmevex.Core.License: the parts the workstation (004)
// uses to show the licence state and to start the licence management program.
namespace Selmevex.Core.License
{
    /// <summary>
    /// Marks a component whose features depend on the licence.
    /// </summary>
    public interface ILicensedComponent
    {
    }

    /// <summary>
    /// Messages shown when a licence is missing.
    /// </summary>
    public static class LicenseMessages
    {
        public const string BaseLicenseUnavailable = "No licence for Selmevex Core Workstation could be obtained; licensed features are turned off.";
    }

    /// <summary>
    /// The page the licence management program opens on.
    /// </summary>
    public enum LicenseManagementFrontend
    {
        Activate,
        Buy
    }
}
