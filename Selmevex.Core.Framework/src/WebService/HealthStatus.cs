/*
 * Two availability flags, one for the database and one for the core daemon, each a plain property
 * over a private field and false until set.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System;

    [Serializable]
    public class HealthStatus
    {
        private bool databaseAvailable;

        private bool coreDaemonAvailable;

        public bool DatabaseAvailable
        {
            get => this.databaseAvailable;
            set => this.databaseAvailable = value;
        }

        public bool CoreDaemonAvailable
        {
            get => this.coreDaemonAvailable;
            set => this.coreDaemonAvailable = value;
        }
    }    
}
