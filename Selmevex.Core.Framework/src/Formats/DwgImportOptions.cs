using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Adds no settings of its own, so Set only forwards to the base import options.
  /// </summary>
  public class DwgImportOptions : ImportOptions
  {
    public void Set(DwgImportOptions inOther)
    {
      base.Set(inOther);
    } // End of Set()
  } // End of DwgImportOptions
}
