/*
 * Records one problem found with a command argument: its id, the command, the target, a
 * classification and a message, all fixed at construction. It also has one settable slot for extra
 * data.
 */
namespace Selmevex.Core.Framework.CommandSets
{
    public class CommandArgumentProblems
    {
        public CommandArgumentProblems(int argumentId, string commandName, string targetName, ECommandErrorClassification errorCode, string errorMessage)
        {
            CommandName = commandName;
            TargetName = targetName;
            ArgumentId = argumentId;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The only mutable member. It is typed object, so readers must know what was stored and
        /// cast it.
        /// </summary>
        public object SpecialData { get; set; }

        public string TargetName { get; }
        public int ArgumentId { get; }
        public ECommandErrorClassification ErrorCode { get; }
        public string ErrorMessage { get; }
        public string CommandName { get; }
    }
}
