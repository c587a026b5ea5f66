namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// The types of applications that logging system
    /// could be operating out.  Knowing the application
    /// type allows us to limit logging to certain types
    /// and handle things like buffering if needed.
    /// </summary>
    public enum LoggingApplicationType
    {
        /// <summary>
        /// Process types that logging can run in. Policies can be limited to particular types.
        /// </summary>
        Run,

        /// <summary>
        /// Selmevex Core Framework server.
        /// </summary>
        Server,

        /// <summary>
        /// Selmevex Core Framework client.
        /// </summary>
        Client,

        /// <summary>
        /// Selmevex Core Framework Helper Tool.
        /// </summary>
        SpawnedProcess,

        /// <summary>
        /// Selmevex Apache Logging Alert.
        /// </summary>
        SpawnedAlert,

        /// <summary>
        /// Selmevex Core Daemon process.
        /// </summary>
        CoreDaemon,
 
        /// <summary>
        /// Used when no type has been set through SetApplicationType.
        /// </summary>
        Unspecified,

        /// <summary>
        /// Selmevex Core Workstation.
        /// </summary>
        Workstation,
    }
}
