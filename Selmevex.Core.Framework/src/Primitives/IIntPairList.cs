using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// Maintains a collection of integer pairs.
   /// </summary>
   public interface IIntPairList
   {
      /// <summary>
      /// Gets the number of pairs.
      /// </summary>
      int Count { get; }

      /// <summary>
      /// Gets the list of pairs.
      /// </summary>
      List<IntPair> PairList { get; }

      /// <summary>
      /// Gets a pair by index.
      /// </summary>
      /// <param name="index">The index of the pair to retrieve</param>
      IntPair GetPair(int index);

      /// <summary>
      /// Adds a pair to the list.
      /// </summary>
      /// <param name="pair">The pair to add</param>
      int AddPair(IntPair pair);

      /// <summary>
      /// Adds a pair built from two values to the list.
      /// </summary>
      int AddPair(int first, int second);

      /// <summary>
      /// Clear resets Count to zero. Indices that were returned earlier become invalid.
      /// </summary>
      void Clear();
   }
}
