using System;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Automation.Implementation.Documents
{
    /// <summary>
    /// One automation run: the recipe it executes, who asked for it (metadata, priority) and how
    /// far it got. A run is queued when it is saved, in progress while its recipe executes, and
    /// ends completed, finwarn, finwitherr, error or killed. Stored in the runs table.
    /// </summary>
    [Serializable]
    public class Run : CoreDatabaseDocument
    {
        public const string StatusQueued = "queued";
        public const string StatusInProgress = "inprogress";
        public const string StatusCompleted = "completed";
        public const string StatusCompletedWithWarning = "finwarn";
        public const string StatusCompletedWithError = "finwitherr";
        public const string StatusError = "error";
        public const string StatusKilled = "killed";

        public const string DefaultPriority = "normal";

        public override Guid Id { get; set; }

        /// <summary>
        /// The recipe the run executes; Guid.Empty for a run that has none.
        /// </summary>
        public Guid RecipeId { get; set; }

        /// <summary>
        /// The recipe was made for this run only and is removed when the run ends.
        /// </summary>
        public bool RecipeIsTemporary { get; set; }

        public string Status { get; set; } = StatusQueued;

        public string Priority { get; set; } = DefaultPriority;

        public string MetaData { get; set; } = string.Empty;

        public string ServerName { get; set; }

        public DateTime QueuedTime { get; set; }
    }
}
