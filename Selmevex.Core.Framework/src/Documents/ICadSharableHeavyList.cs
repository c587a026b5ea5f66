using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// This interface defines a simple collection object that can hold either a sharable mesh or a sharable brep
    /// for a specific variant key;
    /// </summary>
    public interface ICadSharableHeavyList<T>
    {
        /// <summary>
        /// This method reeturns the collection of sharable objects. 
        /// </summary>
        IEnumerable<T> DataList { get; }
    }
}
