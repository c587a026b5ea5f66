using System;
using System.Globalization;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Thrown when a view is to show an occurrence that a collapsed assembly hides.
    /// </summary>
    public class CannotTargetEntitiesUnderCollapsedAssemblyException : Exception
    {
        public CannotTargetEntitiesUnderCollapsedAssemblyException(int occurrenceId)
            : base(string.Format(CultureInfo.CurrentCulture, "Occurrence {0} lies under a collapsed assembly and cannot be targeted.", occurrenceId))
        {
            OccurrenceId = occurrenceId;
        }

        public int OccurrenceId { get; }
    }
}
