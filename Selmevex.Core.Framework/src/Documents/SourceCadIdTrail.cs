/*
 * Holds a path of uint ids parsed with the invariant culture, so the string constructor can
 * rebuild a trail from IdBasedPath.ToString text, or another uint path can be copied.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public class SourceCadIdTrail : IdBasedPath<uint> 
    {
        public SourceCadIdTrail() { }

        public SourceCadIdTrail(string serializedTrail)
        {
            FromString(serializedTrail);
        }

        public SourceCadIdTrail(IdBasedPath<uint> trailToCopy)
        {
            AddPath(trailToCopy.Path);
        }        

        protected override uint ParseIdText(string token)
        {
            return UInt32.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
