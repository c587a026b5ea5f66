using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// How serious a command problem is.
    /// </summary>
    public enum ECommandErrorClassification
    {
        Warning,
        Error,
        Message
    }

    /// <summary>
    /// The output of running a command: an abort flag and the arguments that had problems.
    /// </summary>
    public interface ICommandOutputArgs : IOutputArgs
    {
        /// <summary> Gets whether the command needs to be aborted </summary>
        bool Abort { get; set; }

        /// <summary> Gets a list of command arguments with problems </summary>
        IList<CommandArgumentProblems> ProblemArguments { get; }

        /// <summary> Method to add a problem to the collection </summary>
        void AddProblem(CommandArgumentProblems problem);

        /// <summary> Method to add a collection of problems to the collection </summary>
        void AddProblems(IEnumerable<CommandArgumentProblems> problems);
    }
}
