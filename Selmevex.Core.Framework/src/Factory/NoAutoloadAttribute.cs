using System;

namespace Selmevex.Core.Framework.Factory
{
    // Marker attribute to tell us not to trigger autoloads for this class
    public class NoAutoLoadAttribute : Attribute
    {
        /// <summary>
        /// This attribute carries no data; only its presence on a class matters.
        /// </summary>
        public NoAutoLoadAttribute()
        {
        }
    }

    // Marker attribute to only auto-load, if the given environment variable is set
    public class AutoLoadWithEnvironmentVariableOnly : Attribute
    {
        public string EnvironmentVariableName { get; }

        /// <summary>
        /// The attribute stores only the variable name; checking the environment variable happens
        /// elsewhere.
        /// </summary>
        public AutoLoadWithEnvironmentVariableOnly(string environmentVariableName)
        {
            this.EnvironmentVariableName = environmentVariableName;
        }
    }
}
