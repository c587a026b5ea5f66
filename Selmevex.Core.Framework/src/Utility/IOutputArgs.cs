namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Defines a class that has the output for a given command.
    /// </summary>
    public interface IOutputArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IOutputArgs"/> is success.
        /// </summary>
        /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
        bool Success { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        string ErrorMessage { get; set; }

        /// <summary>
        /// Merges the result.
        /// </summary>
        /// <param name="result">The result.</param>
        void MergeResult(IOutputArgs result);
    }
}
