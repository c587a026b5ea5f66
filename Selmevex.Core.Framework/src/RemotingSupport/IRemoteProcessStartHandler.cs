using Selmevex.Core.Framework.Toolkits;
using System;

namespace Selmevex.Core.Framework.RemotingSupport
{
   /// <summary>
   /// Enum for the process start process stages.
   /// </summary>
   public enum ProcessAction
   {
      /// <summary>Call to start a remote process.</summary>
      Start,
      /// <summary>Call to remove a remote process.</summary>
      Remove
   }

   /// <summary>
   /// Publishes the <see cref="IRemoteProcessStart"/> interface remoting to spawn and initiate the execution of processes.
   /// </summary>
   public interface IRemoteProcessStartHandler
   {
      /// <summary>
      /// Begins the execution of a process.
      /// </summary>
      /// <param name="processArgs">Process</param>
      void StartProcess(IToolInputArgs processArgs);
      /// <summary>
      /// Kills/Removes a process thread.
      /// </summary>
      /// <param name="runId">Run ID of the requested process.</param>
      bool KillProcess(Guid runId);
      /// <summary>
      /// Verifies whether the process host has the required licenses for processing.
      /// </summary>
      /// <returns>Boolean indictaing if there are available process licenses.</returns>
      bool IsLicensed();
  }
}
