using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The output of running a script (recipe): success, a message and the outputs of the
    /// commands that failed.
    /// </summary>
    [Serializable]
    public class CoreScriptOutputArgs : IScriptOutputArgs
    {
        /// <summary>
        /// A new output that reports success; each call gives its own instance.
        /// </summary>
        public static CoreScriptOutputArgs SucceededArgs => new CoreScriptOutputArgs { Success = true };

        public bool Success { get; set; }

        public string ErrorMessage { get; set; } = "";

        public List<ICommandOutputArgs> Errors { get; } = new List<ICommandOutputArgs>();

        public IScriptOutputArgs WithMessage(string message)
        {
            ErrorMessage = message;
            return this;
        }

        /// <summary>
        /// Records an error of one action; the script counts as failed from then on.
        /// </summary>
        public void AddProblem(string errorMsg, ICommandArgs action, string targetName)
        {
            var output = new CoreCommandOutputArgs { Success = false, ErrorMessage = errorMsg };
            output.AddProblem(new CommandArgumentProblems(action?.ActionId ?? 0, action?.CommandName, targetName, ECommandErrorClassification.Error, errorMsg));
            Errors.Add(output);
            Success = false;
        }
    }
}
