using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// OperationTimer is used instead of going through all that messy code each time...  Be sure to 
    /// name your operation timer with a proper name and include {using} in your code so that we can
    /// utilize the built in Dispose method.
    /// </summary>
    /// <example>
    ///     using (OperationTimer timer = new OperationTimer("This operation is going to take a lot of time."))
    ///     {
    ///         timer.Checkpoint("Check point 1");
    ///         Thread.Sleep(500);
    ///         timer.Checkpoint("Check point 2");
    ///         Thread.Sleep(2500);
    ///         timer.Checkpoint("Check point 3");
    ///         Thread.Sleep(6500);
    ///     }
    /// </example> 
    internal class OperationTimer : IDisposable
    {
        // Set this up for multi thread.  That way we don't get tripped up...
        [ThreadStatic()]
        private static int indentionLevel;
        /// <summary>
        /// ThreadStatic, so each thread has its own list. It starts out null on every thread, hence
        /// the null check in Init.
        /// </summary>
        [ThreadStatic()]
        private static List<string> output;
        /// <summary>
        /// In milliseconds.
        /// </summary>
        private const int WayTooLongThreshold = 1000;

        private DateTime lastCheckPoint = DateTime.Now;
        private string operationName = "Generic Operation";
        private DateTime startTime = DateTime.Now;
        private string currentMethodName;
        private bool disposed;

        public OperationTimer() { }

        /// <summary>
        /// Constructor for OperationTimer
        /// </summary>
        /// <param name="operationName"></param>
        public OperationTimer(string operationName)
        {
            this.operationName = operationName;
            EnableCheckpoints = true;
        }

        /// <summary>
        /// Constructor for OperationTimer
        /// </summary>
        /// <param name="operationName"></param>
        public OperationTimer(string operationName, bool enableCheckpoints)
        {
            this.operationName = operationName;
            EnableCheckpoints = enableCheckpoints;
        }

        ~OperationTimer()
        {
        }

        /// <summary>
        /// TotalMilliseconds()
        /// </summary>
        /// <value>This is the total time that the operation ran.  Does not include instantiation time or dispose time.</value>
        /// <returns>double</returns>
        public double TotalMilliseconds
        {
            // Measured from startTime up to the moment of the read.
            get { return (DateTime.Now - startTime).TotalMilliseconds; }
        }

        /// <summary>
        /// Indicates if checkpoints should be placed and executed.  Useful for large loops.
        /// </summary>
        public bool EnableCheckpoints { get; set; }

        public bool InstantWrite { get; set; }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        [Conditional("DEBUG")]
        private void StartMeUp()
        {
            lastCheckPoint = startTime = DateTime.Now;
        }

        /// <summary>
        /// Checkpoint used to let us know where we are in the process...  We can measure specific parts of our operation time.
        /// </summary>
        /// <param name="description"></param>
        [Conditional("DEBUG")]
        public void Checkpoint(string description)
        {
            // Conditional("DEBUG") drops every call to this method from builds without the DEBUG
            // symbol.
            if (EnableCheckpoints == false) { return; }

            double milli = (DateTime.Now - lastCheckPoint).TotalMilliseconds;

            lastCheckPoint = DateTime.Now;
        }

        [Conditional("DEBUG")]
        private void WriteLine(string data, params object[] fields)
        {
            // One tab for each timer that is still open on this thread.
            string field = new string('\t', indentionLevel);

            string line = field + string.Format(data, fields);
        }

        [Conditional("DEBUG")]
        private void WriteLineIf(bool check, string data, params object[] fields)
        {
        }

        [Conditional("DEBUG")]
        private void WriteLineExtraIndent(string data, params object[] fields)
        {
            // One tab deeper than WriteLine, so detail lines sit under their heading.
            string field = new string('\t', indentionLevel + 1);

            string line = field + string.Format(data, fields);
        }

        [Conditional("DEBUG")]
        private void WriteLine(string formattedLine)
        {
            if (InstantWrite == false)
            {
                // Put the line on the buffer...  We will write this later...
                output.Add(formattedLine);
            }
        }

        [Conditional("DEBUG")]
        private void Init()
        {
            indentionLevel++;

            if (output == null)
            {
                output = new List<string>();
            }

            // Skips the top three stack frames and records the next one as "Type : Method".
            StackTrace st = new StackTrace(3);
            StackFrame stFrame = st.GetFrame(0);
            MethodBase mBase = stFrame.GetMethod();
            currentMethodName = String.Format("{0} : {1}", mBase.ReflectedType.Name, mBase.Name);
        }

        /// <summary>
        /// {Dispose} is implemented to support the {using} pattern.  This will dump the required information
        /// and then perform a dispose on the resources after the using block.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) is Conditional, so without DEBUG this call is dropped, and disposing
            // only suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [Conditional("DEBUG")]
        private void Dispose(bool disposing)
        {
            // The flag stops a second Dispose from lowering the indentation twice.
            if (disposed == false)
            {
                if (disposing)
                {
                    // Any exception is swallowed so that timing can never break the caller.
                    try
                    {
                        double opTime = (DateTime.Now - startTime).TotalMilliseconds;

                        // Matches the increment in Init. The buffer is dumped only when the
                        // outermost timer on this thread closes, which is when the level reaches
                        // 0.
                        indentionLevel--;

                        if (InstantWrite == false)
                        {
                            if (indentionLevel == 0)
                            {
                                DumpDebug(opTime);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                disposed = true;
            }
        }

        [Conditional("DEBUG")]
        private void DumpDebug(double opTime)
        {
            // Locks the list belonging to this thread, then empties it.
            lock (output)
            {
                output.ForEach(s => { });
                output.Clear();
            }
        }
    }
}
