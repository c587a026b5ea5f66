/*
 * Carries a success flag and an error message for an operation, with factory helpers and a merge
 * that folds this result into another one. A failed result overwrites the target, while a
 * successful result that still has a message only appends that message.
 */
using System;

namespace Selmevex.Core.Framework.Utility
{
    [Serializable]
    public class CoreOutputArgs : IOutputArgs
    {
        public bool Success { get; set; }
        /// <summary>
        /// Starts as an empty string, so a success made through Succeed still has a non-null
        /// message.
        /// </summary>
        public string ErrorMessage { get; set; } = "";

        /// <summary>
        /// On failure, the target takes this message and Success becomes false. On success, a
        /// non-empty message is appended after "; " when the target already has text, and the
        /// target's Success is left untouched. Example: target "A" merged with a successful "B"
        /// gives "A; B".
        /// </summary>
        public void MergeResult(IOutputArgs result)
        {
            if (!Success)
            {
                result.ErrorMessage = ErrorMessage;
                result.Success = false;
                return;
            }

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                var newSeparator = string.IsNullOrEmpty(result.ErrorMessage) ? "" : "; ";
                result.ErrorMessage += $"{newSeparator}{ErrorMessage}";
            }
        }

        public static CoreOutputArgs Fail(string errorMessage)
        {
            return new CoreOutputArgs
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }

        public static CoreOutputArgs Fail()
        {
            return new CoreOutputArgs
            {
                Success = false,
                ErrorMessage = ""
            };
        }

        public static CoreOutputArgs Succeed()
        {
            return new CoreOutputArgs
            {
                Success = true
            };
        }
    }
}
