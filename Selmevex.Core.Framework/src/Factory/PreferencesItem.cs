using System;

using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// Represents a preference item that can be queried from plug-ins
    /// </summary>
    public class PreferencesItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesItem"/> class.
        /// </summary>
        /// <param name="category">The preferences category.</param>
        /// <param name="name">The preferences name.</param>
        /// <param name="preferences">The preferences data.</param>
        public PreferencesItem(string category, string name, ICoreApplicationSettings preferences)
        {
            this.Category = category;
            this.Name = name;
            this.Preferences = preferences;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; }

        /// <summary>
        /// Gets the preferences.
        /// </summary>
        /// <value>The preferences.</value>
        public ICoreApplicationSettings Preferences { get; }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// The category, name.
        /// </returns>
        public override string ToString()
        {
            // This is a display form only. A null category or name becomes an empty string through
            // concatenation.
            return this.Category + ", " + this.Name;
        }
    }
}
