using Selmevex.Core.Framework.Primitives.Mesh;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// Maintains a collection of coords and control of coords passed to a derived class.
   /// </summary>
   /// <remarks>Deriving classes cannot externally modify the Coord list.</remarks>
   public interface ICoordList
   {
      /// <summary>
      /// Gets the Count of italic coords.
      /// </summary>
      int Count { get; }
      /// <summary>
      /// Gets a shallow copy of the CoordList.
      /// </summary>
      /// <remarks>Mainly for debug checking the list, not for externals to mutate</remarks>
      List<ImmutablePrimitiveCoord> CoordList { get; }

      /// <summary>
      /// Gets an ImmutablePrimitiveCoord by index
      /// </summary>
      /// <param name="index">The index of the list to retreive</param>
      /// <returns>A copy of the coord</returns>
      ImmutablePrimitiveCoord GetCoord(int index);

      /// <summary>
      /// Adds an immutable coord to this group's list.
      /// </summary>
      /// <param name="coord">The coord to add</param>
      /// <returns>The index of the inserted coord</returns>
      int AddCoord(ImmutablePrimitiveCoord coord);
      /// <summary>
      /// Adds an immutable coord to this group's list.
      /// </summary>
      /// <param name="coord"></param>
      /// <returns></returns>
      int AddCoord(Coords3f coord);

      /// <summary>
      /// Replaces the whole list with the given coordinates. Indices returned by earlier AddCoord
      /// calls no longer apply.
      /// </summary>
      void Replace(List<Coords3f> replacementCoordList);

      void Clear();

   }
}
