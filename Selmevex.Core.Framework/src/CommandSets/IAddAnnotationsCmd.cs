using System.Collections;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Interface for annotations command that holds a list of the PMI created or PMI_MOD_PARENT commands
    /// </summary>
    public interface IAddAnnotationsCmd : ICadFingerprintBasedCmd
    {
        /// <summary>
        /// Returns a list of gdt occurrences created in the given pmi command that match the annotation id provided. 
        /// </summary>
        /// <param name="annot">The occurrence of the PMI_MOD_PARENT command to get the GdtOccurrence for</param>
        /// <returns></returns>
        IEnumerable<ICadGdtOccurrence> FindGdtOccurrencesFromAnnotation(IAnnotation3d annot);

        /// <summary>
        /// Returns the ICadGdtAnnotation held by this document instance that has the given Annotation ID
        /// </summary>
        /// <param name="annot">The Annotation ID to search for in the ICadGdtAnnotations of these Commands</param>
        /// <returns></returns>
        ICadGdtAnnotation FindGdtAnnotationFromAnnotation(IAnnotation3d annot);
    }
}
