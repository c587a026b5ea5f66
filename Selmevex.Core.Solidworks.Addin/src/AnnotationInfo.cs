/*
 * Holds a sequence of string key/value pairs and a dictionary that maps an int to a list of ints,
 * as two fields that other code fills and reads.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;

namespace Selmevex.Core.Solidworks.Addin
{
    internal class AnnotationInfo
    {
        internal IEnumerable<KeyValuePair<string, string>> semanticDataCollection;
        internal Dictionary<int, List<int>> associatedFaceIds;
    }
}
