using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The output of running a command: success, a message, an abort flag and the actions that had
    /// problems.
    /// </summary>
    [Serializable]
    public class CoreCommandOutputArgs : CoreOutputArgs, ICommandOutputArgs
    {
        private readonly List<CommandArgumentProblems> problemArguments = new List<CommandArgumentProblems>();

        /// <summary>
        /// A new output that reports success; each call gives its own instance.
        /// </summary>
        public static CoreCommandOutputArgs SucceededArgs => new CoreCommandOutputArgs { Success = true };

        public bool Abort { get; set; }

        public IList<CommandArgumentProblems> ProblemArguments => problemArguments;

        public void AddProblem(CommandArgumentProblems problem)
        {
            problemArguments.Add(problem);
        }

        public void AddProblems(IEnumerable<CommandArgumentProblems> problems)
        {
            problemArguments.AddRange(problems);
        }
    }
}
