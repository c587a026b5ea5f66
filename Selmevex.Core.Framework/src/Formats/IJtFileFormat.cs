using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents;


namespace Selmevex.Core.Framework.Formats
{
   /// <summary>
   /// Contract for the JT format. It adds JT-specific option getters and in-process read and write
   /// entry points to the general CAD format contract.
   /// </summary>
   public interface IJtFileFormat : ICadFileFormat, IFormat, IImportExportOptionProvider
   {      
      JtImportOptions GetJtImportOptions();
      JtExportOptions GetJtExportOptions();

      /// <summary>
      /// The licence checks a read or a write makes before it starts: null when licensed, else the
      /// failed result with the refusal's message.
      /// </summary>
      IOutputArgs CheckReadLicense();
      IOutputArgs CheckWriteLicense();
            
      /// <summary>
      /// Reads into the caller's document, which is both input and output. The action id ties this
      /// import to one tracked action.
      /// </summary>
      IOutputArgs ReadDocumentSameProcess(string inFileName, ImportOptions inImportOptions,
         ICadDocument inoutCadDocument, int importActionId);

      /// <summary>
      /// Writes from inCadDocument, with proxyDocument and proxyProgressTracker passed alongside
      /// it.
      /// </summary>
      IOutputArgs WriteDocumentSameProcess(string inFileName,
         ICadDocument inCadDocument, ICadDocument proxyDocument, ExportOptions inExportOptions, ProgressTracker proxyProgressTracker);
   }
      
}
