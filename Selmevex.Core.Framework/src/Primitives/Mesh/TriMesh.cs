/*
 * Defines mesh vertex types: a coordinate paired with an index, and a triangle strip stored as a
 * list of vertex indices. A strip can be copied as is or with its winding reversed. UnsafeTriStrip
 * wraps an existing strip's list without copying it and hashes on the count and end vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
	[Serializable]
	public struct Coords3fWithIndex
	{
		public Coords3fWithIndex(float inX, float inY, float inZ, int index)
		{
			coord.x = inX;
			coord.y = inY;
			coord.z = inZ;
            this.index = index;
		}

		public Coords3f coord;
		public int index;

		/// <summary>
		/// Orders entries by coordinate only; the index plays no part in the comparison.
		/// </summary>
		public class Comparer : IComparer<Coords3fWithIndex>
        {
            public int Compare(Coords3fWithIndex x, Coords3fWithIndex y)
            {
                return x.coord.CompareWith(y.coord);
            }
        }
    }

    [Serializable]
	public class TriStrip
	{
		public List <int> vertexList;

		public TriStrip()
		{
			vertexList = new List <int>();
		}

		public TriStrip(List <int> vertexList)
		{
			this.vertexList = vertexList;
		}

        public TriStrip Copy()
        {
            TriStrip copy = new TriStrip();
            copy.vertexList.AddRange(vertexList);
            return copy;
        }

        /// <summary>
        /// Prepending a copy of the first vertex adds a degenerate triangle that shifts the parity
        /// of every later triangle, so each original triangle's winding flips. For example, 4,5,6
        /// becomes 4,4,5,6, whose triangle 4,5,6 is now read as 5,4,6.
        /// </summary>
        public TriStrip CopyWithFlippedNormals()
        {
            TriStrip copy = new TriStrip();
            if (vertexList.Count > 0)
            {
                copy.vertexList.Add(vertexList[0]);
            }
            copy.vertexList.AddRange(vertexList);
            return copy;
        }

        [Serializable]
		public class UnsafeTriStrip : TriStrip
		{
			/// <summary>
			/// Shares the given strip's list, so changes made through either object show in both.
			/// </summary>
			public UnsafeTriStrip(TriStrip triStrip)
			{
				vertexList = triStrip.vertexList;
			}

			/// <summary>
			/// Hash built from the count and the first and last vertex indices.
			/// </summary>
			public override int GetHashCode()
			{
				int v = vertexList.Count;
				int hash = v;
				if(v > 0)
				{
					hash = (hash * 397) ^ vertexList[0];
				}

				if (v > 1)
				{
					hash = (hash * 397) ^ vertexList[v-1];
				}
				return hash;
			}

			/// <summary>
			/// Equal only when both wrap the same list instance, since List&lt;T&gt;.Equals
			/// compares references.
			/// </summary>
			public override bool Equals(object obj)
			{
				UnsafeTriStrip ot = obj as UnsafeTriStrip;
				return (ot != null) && (ot.vertexList.Count == this.vertexList.Count)
					&& (this.vertexList.Equals(ot.vertexList));
			}
		}
	}
}
