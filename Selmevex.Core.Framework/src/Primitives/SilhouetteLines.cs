/*
 * Maps each occurrence id to one IPrimitives set and exposes that live dictionary.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives
{
    public class SilhouetteLines
    {
        private readonly Dictionary<int, IPrimitives> silhouetteLinesDictionary;

        public SilhouetteLines()
        {
            this.silhouetteLinesDictionary = new Dictionary<int, IPrimitives>();
        }

        public void AddSilhouetteLines(int occurrenceId, IPrimitives primitives)
        {
            // Add throws ArgumentException if the id is already present.
            this.silhouetteLinesDictionary.Add(occurrenceId, primitives);
        }

        public Dictionary<int, IPrimitives> SilhouetteLinesDictionary => this.silhouetteLinesDictionary;
    }
}
