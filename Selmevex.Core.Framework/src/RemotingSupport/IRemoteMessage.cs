using Selmevex.Core.Framework.Logging;
using System;

namespace Selmevex.Core.Framework.RemotingSupport
{
   /// <summary>
   /// Enum defining process remote status messages.
   /// </summary>
   public enum ProcessStatusMessage
   {
      /// <summary>Process started execution.</summary>
      Started,  
      /// <summary>Process encountered an error during execution.</summary>
      Error,
      /// <summary>Licensing issue occurred (likely missing a license file).</summary>
      NoLicense,  
      /// <summary>Process completed execution.</summary>
      Finished,  
      /// <summary>Process completed execution but with error(s).</summary>
      FinishedWithError,
      /// <summary>Process completed execution but with warning(s).</summary>
      FinishedWithWarnings,
      /// <summary>The import process completed.</summary>
      ImportFinished,
      /// <summary>A general communication message.</summary>
      Info
   }

   /// <summary>
   /// Updates remote controls that host processes as those processes resolve an operation.
   /// Implemented by the Framework.  Publisher = IRemoteProcessStart
   /// </summary>
   public interface IRemoteMessage
   {
      /// <summary>
      /// Called back by an executing process to send a message back to the instance that hosts that thread, usually
      /// integrated with a CAD system.
      /// </summary>
      /// <param name="guid">Run ID</param>
      /// <param name="topic">Message severity as denoted by <see cref="ProcessStatusMessage"/></param>
      /// <param name="message">The actual message to pass back</param>
      void RunMessage(Guid guid, ProcessStatusMessage topic, string message);

      /// <summary>
      /// Sends a log message back to the Core Server so that it can be logged.
      /// This message was not intended to be interactively called by Kernels as it should
      /// be asynchronous, but may need to be sent directly by something like the PdfWrapper.
      /// </summary>
      /// <param name="runId">Id of the Run performing the work (usually the MBRD id)</param>
      /// <param name="level">The log level of message, such as Debug, Info, Warn, Error...</param>
      /// <param name="topic">The subject of the log message</param>
      /// <param name="message">The message to log</param>
      void LogMessage(Guid runId, LoggingLevel level, string topic, string message);
   }
}
