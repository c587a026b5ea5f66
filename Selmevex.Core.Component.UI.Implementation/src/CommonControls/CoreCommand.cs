using System;
using System.Threading;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// Runs long work of a command off the UI thread.
    /// </summary>
    public static class CoreCommand
    {
        /// <summary>
        /// Runs the work on a background thread while the user input service shows its progress,
        /// and returns when the work has ended. The progress function gives the status and the
        /// fraction done, and null once the work has ended. A failure of the work is shown to the
        /// user and handed back.
        /// </summary>
        public static void ExecuteInBackgroundThread(Action<ProgressTracker> work, IUserInputService userInputService, out Exception error)
        {
            var progressTracker = new ProgressTracker();
            Exception thrown = null;
            var thread = new Thread(() =>
            {
                try
                {
                    work(progressTracker);
                }
                catch (Exception e)
                {
                    thrown = e;
                }
            }) { IsBackground = true };
            thread.Start();

            userInputService.ShowProgressAndWaitForCompletion(() =>
            {
                if (!thread.IsAlive)
                    return null;
                progressTracker.GetProgress(out string status, out double percentComplete);
                return Tuple.Create(status, percentComplete / 100);
            });
            thread.Join();

            error = thrown;
            if (error != null)
                userInputService.ShowErrorMessage(error.Message);
        }
    }
}
