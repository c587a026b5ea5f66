namespace Selmevex.Core.Framework.Licensing
{
    /// <summary>
    /// Define event firings by the Selmevex License Manager
    /// Publishers - Selmevex.Framework.Licensing
    /// </summary>
    public interface ILicenseEventHandler
    {
        /// <summary>
        /// A license error has occurred and will need to be handled somehow, either
        /// as a pop-up window, or sending a message back to the ActiveX/AutoCAD.
        /// Publisher:  LicenseManager.cs
        /// Purpose:  Takes the incoming licensing error from LicenseManager
        /// and allows the handler to process it.
        /// </summary>
        /// <param name="licenseError">String with license error to report/display.</param>
        void onLicenseError(string licenseError);

        /// <summary>
        /// The LicenseManager singleton has changed instances, probably because
        /// the ActiveXControl has died and is coming back to an AliveState.
        /// Method used to allow the listener to accept the new singleton being handed out.
        /// Since the CadCommand is registered as an event handler, it can capture the
        /// new singleton and not care about it.
        /// </summary>
        void onLicenseChanged();

        /// <summary>
        /// The license status rectified itself.
        /// </summary>
        void onLicenseRectified();

        /// <summary>
        /// The license was deactivated or no license could be found.
        /// </summary>
        void onLicenseDeactivated();
    }
}
