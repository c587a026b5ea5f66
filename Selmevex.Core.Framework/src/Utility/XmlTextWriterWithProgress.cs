/*
 * XmlTextWriter that writes indented XML (two spaces, double-quoted attributes) to a stream and
 * carries a ProgressTracker for code that writes through it.
 */
using System.IO;
using System.Xml;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Utility
{
  public class XmlTextWriterWithProgress : XmlTextWriter
  {
    public XmlTextWriterWithProgress(ProgressTracker progressTracker, Stream stream)
      : base(stream, null)
    {
      this.ProgressTracker = progressTracker;
      this.Indentation = 2;
      this.Formatting = Formatting.Indented;
      this.IndentChar = ' ';
      this.Namespaces = true;
      this.QuoteChar = '"';
    }

    public ProgressTracker ProgressTracker { get; }
  }
}
