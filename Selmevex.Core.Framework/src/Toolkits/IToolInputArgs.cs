namespace Selmevex.Core.Framework.Toolkits
{
   /// <summary>
   /// Defines the input parameters for process tool input arguments.
   /// </summary>
   public interface IToolInputArgs
   {
      /// <summary>
      /// Gets or sets the process to execute based on user preferences.
      /// </summary>
      EProcessToExecute ProcessToExecute { get; set; }
      /// <summary>
      /// Path to the Core Wrapper application.
      /// </summary>
      string AutomationProcessPath { get; set; }
   }
}
