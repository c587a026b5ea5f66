using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Kernel
{
   /// <summary>
   /// Interface for an Kernel Componenet.
   /// </summary>
   public interface IKernelComponent
   {
      /// <summary>
		/// Id of the entity.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// Get name attribute.  Intended to be the name of the part in the native kernel format.
		/// This may not be the same as the name attribute in the XML file which is hopefully in the US assembly
		/// export.
		/// </summary>
		/// <returns>Name</returns>
		string GetName();

		/// <summary>
		/// Set name attribute.  An attempt to change the name in the native kernel.
		/// Hopefully, this remain valid once we export the native file.
		/// </summary>
		void SetName(string inName);

		/// <summary>
		/// Write the component to a file.
		/// </summary>
		/// <remarks>Assembly part hierarchy is preserved</remarks>
		/// <param name="inFilename">Path to write to</param>
		/// <returns>Outputargs</returns>
		IOutputArgs WriteToFile(string inFilename);
	}
}
