using Selmevex.Core.Framework.Toolkits;
using System;

namespace Selmevex.Core.Framework.RemotingSupport
{
   /// <summary>
   /// Defines the parameters for a remotely executing process hosted within the SELMEVEX.Core.Wrapper process.
   /// </summary>
   /// <remarks>
   /// Called by the host requesting a process.  Publisher = SELMEVEX.Core.Wrapper
   /// </remarks>
   public interface IRemoteProcessStart
   {
      /// <summary>
      /// Requests execution of a process by the Core Wrapper process.
      /// When the process is complete, the IRemoteMessage callback is invoked, and this object instance
      /// is discovered and marked for Unpublishing from the AppDomain so it can be GC'd.
      /// </summary>
      /// <param name="processToolInputArgs">Arguments needed to perform the process operation.</param>
      /// <remarks>
      /// XTinerf is called back, and provides control of all the output streams from a spawned operation.
      /// </remarks>
      void StartProcess(IToolInputArgs processToolInputArgs);

      /// <summary>
      /// Kills an ongoing process within the SELMEVEX.Core.Wrapper process.
      /// </summary>
      /// <param name="runId">Run ID of the process to be killed.</param>
      /// <returns>True if there is a process associated with the passed run ID, and it was dropped.</returns>
      bool KillProcess(Guid runId);

      /// <summary>
      /// Is the server licensed to perform operations.
      /// </summary>
      /// <returns>True if the server can perform operations.</returns>
      bool IsLicensed();
  }
}
