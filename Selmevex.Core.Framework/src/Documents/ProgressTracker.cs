using System;
using System.Reflection;

namespace Selmevex.Core.Framework.Documents;

/// <summary>
/// Tracks progress across long-running operations, supporting nested subtracker hierarchies and a callback for progress change notifications.
/// </summary>
[Serializable]
[Obfuscation(Exclude = true)]
public class ProgressTracker : MarshalByRefObject
{
    private long numberOfItemsFinished;
    private ProgressTracker? subtracker;
    /// <summary>
    /// Only trackers made by CreateSubtracker are non-root.
    /// </summary>
    private bool isRoot = true;
    private string status;
    /// <summary>
    /// Starts at 1 so that an un-initialized tracker still divides safely.
    /// </summary>
    private long totalNumberOfItems = 1;
    private readonly object subtrackerSync = new();

    /// <summary>
    /// Gets or sets the callback invoked when progress changes, receiving the status message and percent complete.
    /// </summary>
    public Action<string, double>? ProgressChangeCallback { get; set; }

    /// <summary>
    /// Initializes the tracker with the total number of items to process, resetting any prior progress.
    /// </summary>
    /// <param name="numberOfItems">The total number of items to track.</param>
    public void Init(long numberOfItems)
    {
        // Re-initializing after progress only logs a warning and always resets the finished count
        // to zero.
        if (numberOfItemsFinished > 0 || totalNumberOfItems > 1)
        {
            Console.WriteLine(@"Warning:  Progress tracker is being re-initialized!!");
        }

        totalNumberOfItems = numberOfItems;
        numberOfItemsFinished = 0;
    }

    /// <summary>
    /// Marks one item as finished and notifies registered observers.
    /// </summary>
    public void FinishedItem()
    {
        // Finishing an item drops the current child, so its partial progress is folded into this
        // whole item.
        if (subtracker != null)
        {
            lock (subtrackerSync)
            {
                subtracker = null;
                ++numberOfItemsFinished;
            }
        }
        else
        {
            ++numberOfItemsFinished;
        }

        // Overshooting the total only logs a message; the percent can then exceed 100.
        if (numberOfItemsFinished > totalNumberOfItems)
        {
            Console.WriteLine(@"PROGRESS TRACKER:  # ITEMS FINISHED IS GREATER THAN THE TOTAL (% COMPLETE > 100)");
        }

        NotifyObserver();
    }

    private void NotifyObserver()
    {
        if (ProgressChangeCallback != null)
        {
            GetProgress(out var msg, out var pc);
            ProgressChangeCallback(msg, pc);
        }
    }

    /// <summary>
    /// Sets the number of items finished directly and notifies registered observers.
    /// </summary>
    /// <param name="numFinished">The number of items finished.</param>
    public void SetNumberOfItemsFinished(long numFinished)
    {
        numberOfItemsFinished = numFinished;

        if (numberOfItemsFinished > totalNumberOfItems)
        {
            Console.WriteLine(@"PROGRESS TRACKER:  # ITEMS FINISHED IS GREATER THAN THE TOTAL (% COMPLETE > 100)");
        }

        NotifyObserver();
    }

    /// <summary>
    /// Sets the current status message and notifies registered observers.
    /// </summary>
    /// <param name="value">The new status message.</param>
    public void SetStatus(string value)
    {
        status = value;
        NotifyObserver();
    }

    /// <summary>
    /// Creates a child tracker whose progress contributes to the parent tracker.
    /// </summary>
    /// <returns>A new subtracker instance.</returns>
    public ProgressTracker CreateSubtracker()
    {
        lock (subtrackerSync)
        {
            // Only one child is kept, and creating another replaces the current one.
            subtracker = new ProgressTracker() { isRoot = false };
            if (ProgressChangeCallback != null)
            {
                // A root re-reads its whole chain on every child change; a non-root child passes
                // the root's handler straight down so deeper levels still report through the root.
                subtracker.ProgressChangeCallback = isRoot ? (_, _) => NotifyObserver() : ProgressChangeCallback;
            }
        }

        return subtracker;
    }

    /// <summary>
    /// Returns the current progress, including any subtracker progress, as a status message and percent complete value.
    /// </summary>
    /// <param name="statusMessage">The current status message, which may come from the subtracker or this tracker.</param>
    /// <param name="percentComplete">The current completion percentage in the range 0 to 100.</param>
    public void GetProgress(out string statusMessage, out double percentComplete)
    {
        double subtrackerPercentComplete;
        long numberOfItemsFinished, totalNumberOfItems;
        // Both counters are copied under the lock so the percent is computed from one consistent
        // snapshot of the child and counts.
        lock (subtrackerSync)
        {
            if (subtracker == null)
            {
                subtrackerPercentComplete = 0d;
                statusMessage = status;
            }
            else
            {
                subtracker.GetProgress(out statusMessage, out subtrackerPercentComplete);
                // A child that has no status of its own falls back to this tracker's status.
                statusMessage ??= status;
            }

            numberOfItemsFinished = this.numberOfItemsFinished;
            totalNumberOfItems = this.totalNumberOfItems;
        }

        // A zero total would divide by zero, so it reports a fixed 99 instead of a percent.
        if (totalNumberOfItems == 0)
        {
            percentComplete = 99;
            return;
        }

        // Each finished item counts as one whole unit and the child's percent adds a fraction of
        // one item, e.g. 2 of 4 done with the child at 50% gives (2 + 0.5) / 4 * 100 = 62.5.
        percentComplete =
            ((double)numberOfItemsFinished + subtrackerPercentComplete / 100) / totalNumberOfItems * 100;
    }
}
