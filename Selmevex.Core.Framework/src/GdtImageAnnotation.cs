/*
 * Pairs an ICadGdtAnnotation with an integer line number, both set at construction and get-only.
 */
namespace Selmevex.Core.Framework
{
    using Selmevex.Core.Framework.Documents;

    public class GdtImageAnnotation
    {
        public GdtImageAnnotation(ICadGdtAnnotation gdt, int lineNumber)
        {
            this.Gdt = gdt;
            this.LineNumber = lineNumber;
        }

        public ICadGdtAnnotation Gdt { get; }

        public int LineNumber { get; }
    }
}
