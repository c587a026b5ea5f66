/*
 * Collects GdtSplitEnvelope objects in insertion order in a list that Envelopes exposes directly,
 * so callers can also change it.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework
{
    public class GdtSplitEnvelopes
    {
        public void Add(GdtSplitEnvelope envelope)
        {
            envelopes.Add(envelope);
        }

        public List<GdtSplitEnvelope> Envelopes => envelopes;

        private List<GdtSplitEnvelope> envelopes = new List<GdtSplitEnvelope>();
        
    }
}
