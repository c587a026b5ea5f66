/*
 * Declares operations that merge several split envelopes into one and that remove or keep an
 * annotation's data lying inside an envelope.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework
{
    public interface IGdtSplitTool
    {
        GdtSplitEnvelope GetCombinedEnvelope(IList<GdtSplitEnvelope> envelopes);
        void RemoveVisDataInEnvelope(ICadGdtAnnotation gdt, GdtSplitEnvelope envelope);
        void KeepVisDataInEnvelope(ICadGdtAnnotation gdt, GdtSplitEnvelope envelope);
    }
}
