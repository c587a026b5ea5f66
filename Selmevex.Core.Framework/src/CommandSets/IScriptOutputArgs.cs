using Selmevex.Core.Framework.Utility;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Output args for script/scene actions.
    /// </summary>
    public interface IScriptOutputArgs
    {
        /// <summary>
        /// True if the script ran herethrough successfully.
        /// </summary>
        bool Success { get; set; }

        /// <summary>
        /// An optional message retained after the action has run.
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// A list of errors.
        /// </summary>
        List<ICommandOutputArgs> Errors { get; }

        /// <summary>
        /// Sets the message on the output args.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <returns>The output args this method was called on.</returns>
        IScriptOutputArgs WithMessage(string message);

        /// <summary>
        /// Adds additional information regarding an error.
        /// </summary>
        /// <param name="errorMsg">Details</param>
        /// <param name="action">Who</param>
        /// <param name="targetName">What</param>
        void AddProblem(string errorMsg, ICommandArgs action, string targetName);
    }
}
