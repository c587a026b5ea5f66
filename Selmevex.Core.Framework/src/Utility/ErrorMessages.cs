/*
 * Fixed user-facing error texts for licensing and empty-export failures.
 */
namespace Selmevex.Core.Framework.Utility
{
    public static class ErrorMessages
    {
       
        public const string AdvancedFormatInstanceAlreadyRunning = "Advanced Format instance already running. Could not obtain license.";
        public const string ProToolkitLicenseError = "Creo Parametric Toolkit application could not obtain Creo Parametric license.";
        /// <summary>
        /// The \r\n splits the text into the problem on one line and the remedy on the next.
        /// </summary>
        public const string NoMeshExportedError = "The file was exported but contains no tessellation data.\r\nPlease modify the recipe to import the data as Tessellated BREP rather than BREP or apply a simplify action.";
    }
}
