using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.CoreSdkApi
{
    /// <summary>
    /// This class is used to wrap the IProgressTracker obejct that was passed in for the Execute command
    /// so that this information isn't shared with the SdkPlugins.  This leaves flexibility in the ProgressTracker
    /// object internally but provides a clean SDK.  
    /// </summary>
    public class SdkProgressTracker : ISdkProgressTracker
    {
        private readonly ProgressTracker progressTracker;

        /// <summary>
        /// Creates a new ProgressTracker to be used by an SdkPlugIn.
        /// </summary>
        /// <param name="progressTracker"></param>
        public SdkProgressTracker(ProgressTracker progressTracker)
        {
            // Not null-checked; a null tracker fails on first use.
            this.progressTracker = progressTracker;
        }

        /// <summary>
        /// Initialize with the number of items that this plugin will process.
        /// </summary>
        /// <param name="numberOfItems">Estimated number of items this plugin will process.</param>
        public void Init(long numberOfItems)
        {
            this.progressTracker.Init(numberOfItems);
        }

        /// <summary>
        /// Increments the finished item number and calls OnReportProgress if the item increase is greater then the current_steps
        /// </summary>
        public void FinishedItem()
        {
            this.progressTracker.FinishedItem();
        }

        /// <summary>
        /// Use to manually update the number of items that have been finished and report progress as a percentage.
        /// </summary>
        /// <param name="numFinished">Number of items that have been finished.</param>
        public void SetNumberOfItemsFinished(long numFinished)
        {
            this.progressTracker.SetNumberOfItemsFinished(numFinished);
        }

        /// <summary>
        /// Used to set the current status based on what has been accomplished 
        /// </summary>
        public void SetStatus(string value)
        {
            this.progressTracker.SetStatus(value);
        }
    }
}
