using System;

namespace Selmevex.CoreSdkApi
{
    /// <summary>
    /// Implemented by an add-in; the host calls Execute once each time the add-in is chosen from
    /// the menu.
    /// </summary>
    public interface ISdkPlugIn
    {
        /// <summary>
        /// Display name is used in the plugins menu in Model Publisher.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// I recommend Visual Studio Tools -> Create GUID to create a random GUID for the id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// This function is called by Model Publisher with a reference to the API that acts as a bridge to the workspace.
        /// Return a non-empty string if you want a message to be output to the status box.
        /// </summary>
        string Execute(ISdkApi api, ISdkProgressTracker progressTracker);
    }
}
