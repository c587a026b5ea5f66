/*
 * Import options for PRC files, adding nothing to inherited ImportOptions.
 */
using Selmevex.Core.Framework.Kernel;
using System;

namespace Selmevex.Core.Framework.Formats
{
  [Serializable]
  public class PrcImportOptions : ImportOptions
  {
  } // End of PrcImportOptions
}
