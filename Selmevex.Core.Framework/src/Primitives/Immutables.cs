/*
 * Float 3D points that count as equal within a fixed per-axis tolerance, held in lists that either
 * keep every point or merge coinciding ones and return indices, plus a list of int pairs that
 * merges exact duplicates. Adding returns the slot number a caller uses later to refer to that
 * point or pair. The merging lists keep a dictionary from value to first index next to the list,
 * and each of their methods updates both together. Replace swaps coordinates in place only when
 * the count matches, so indices already handed out keep their slots.
 */
using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A point of three floats that equals another when each axis differs by no more than the
    /// tolerance.
    /// </summary>
    [Serializable]
    public class ImmutablePrimitiveCoord : ImmutableCoords<float>
    {
        /// <summary>
        /// One millionth: points closer than this on every axis count as the same point.
        /// </summary>
        private const float _tolerance = (float) 1e-6;

        public static float Tolerance()
        {
            return _tolerance;
        }

        public ImmutablePrimitiveCoord(float x, float y, float z) : base(x, y, z)
        {

        }

        /// <summary>
        /// Each axis is checked separately, so (0,0,0) equals (0.0000005,0,0.0000005), while a gap
        /// of 0.00001 on any one axis makes them differ.
        /// </summary>
        protected override bool Equals(ImmutableCoords<float> other)
        {
            return (Math.Abs(other.X - X) <= _tolerance &&
                Math.Abs(other.Y - Y) <= _tolerance &&
                Math.Abs(other.Z - Z) <= _tolerance);
        }

        public override int GetHashCode()
        {
            // Each axis is rounded to four decimals and scaled to an integer before the three
            // values are XORed; for X = 1.23456 this gives 1.2346 * 1000000 = 1234600.
            return ((int) (Math.Round(X, 4) * 1000000)) ^ ((int)(Math.Round(Y, 4) * 1000000)) ^ ((int)(Math.Round(Z, 4) * 1000000));
        }
        
        public Coords3f ToCoords3f()
        {
            return new Coords3f(X, Y, Z);
        }
        
        public Vector3d ToPoint3d()
        {
            return new Vector3d(X, Y, Z);
        }
    }
    
    /// <summary>
    /// Keeps every added point, duplicates included, so each AddCoord returns a new index.
    /// </summary>
    [Serializable]
    public class UncompressedCoordList : ICoordList
    {
        public List<ImmutablePrimitiveCoord> CoordList { get; } = new List<ImmutablePrimitiveCoord>();
        
        public int Count => CoordList.Count;
        
        public ImmutablePrimitiveCoord GetCoord(int index)
        {
            return CoordList[index];
        }

        public int AddCoord(ImmutablePrimitiveCoord coord)
        {
            CoordList.Add(coord);
            // The new point is last, so its index is Count - 1; the first add returns 0.
            return CoordList.Count - 1;
        }

        public int AddCoord(Coords3f coord)
        {
            return AddCoord(new ImmutablePrimitiveCoord(coord.x, coord.y, coord.z));
        }

        public void Replace(List<Coords3f> replacementCoordList)
        {
            // The size check runs before clearing, so a list of the wrong size throws and leaves
            // the stored points untouched.
            if (replacementCoordList.Count != CoordList.Count)
            {
                throw new Exception("Attempt to replace vertex list with new list of different size");
            }
            CoordList.Clear();
            foreach (var coord in replacementCoordList)
            {
                AddCoord(coord);
            }
        }
        
        public void Clear()
        {
            CoordList.Clear();
        }
    }
    
    /// <summary>
    /// Holds a centroid, a length and a point, which are set only through the constructor.
    /// </summary>
    [Serializable]
    public class PrimitiveSignature
    {
        public PrimitiveSignature(Coords3f centroid, float length, Coords3f pointOn)
        {
            Centroid = centroid;
            Length = length;
            PointOn = pointOn;
        }

        public Coords3f Centroid { get; private set; }
        public float Length { get; private set; }
        public Coords3f PointOn { get; private set; }
    }
    
    /// <summary>
    /// Merges points that compare equal, so repeated adds of one position share an index.
    /// </summary>
    [Serializable]
    public class CompressedCoordList : ICoordList
    {
        /// <summary>
        /// Maps each stored point to the index it was first added at.
        /// </summary>
        private readonly Dictionary<ImmutablePrimitiveCoord, int> coordListDictionary = new Dictionary<ImmutablePrimitiveCoord, int>();
        public List<ImmutablePrimitiveCoord> CoordList { get; } = new List<ImmutablePrimitiveCoord>();

        /// <summary>
        /// Gives the same tolerance the points use, so callers can match the merging threshold.
        /// </summary>
        public static float Tolerance()
        {
            return ImmutablePrimitiveCoord.Tolerance();
        }

        public int Count => CoordList.Count;
        
        public ImmutablePrimitiveCoord GetCoord(int index)
        {
            return CoordList[index];
        }

        public int AddCoord(ImmutablePrimitiveCoord coord)
        {
            int index;
            // A hit returns the existing index without growing the list: adding (0,0,0) twice
            // yields 0 both times and Count stays 1.
            if (!coordListDictionary.TryGetValue(coord, out index))
            {
                CoordList.Add(coord);
                coordListDictionary.Add(coord, CoordList.Count - 1);
                return CoordList.Count - 1;
            }
            return index;
        }

        public int AddCoord(Coords3f coord)
        {
            return AddCoord(new ImmutablePrimitiveCoord(coord.x, coord.y, coord.z));
        }

        /// <summary>
        /// The new points are stored in the same order without merging, so Count and existing
        /// indices stay as before; the dictionary keeps the first index of coinciding points.
        /// </summary>
        public void Replace(List<Coords3f> replacementCoordList)
        {
            // Checked before anything is cleared, so a throw leaves both the list and the
            // dictionary as they were.
            if (replacementCoordList.Count != CoordList.Count)
            {
                throw new Exception("Attempt to replace vertex list with new list of different size");
            }
            CoordList.Clear();
            coordListDictionary.Clear();
            foreach (var coord in replacementCoordList)
            {
                var primitiveCoord = new ImmutablePrimitiveCoord(coord.x, coord.y, coord.z);
                CoordList.Add(primitiveCoord);
                // Dictionary.Add throws on a key already present, so later coinciding points go
                // into the list but are not mapped.
                if (!coordListDictionary.ContainsKey(primitiveCoord))
                {
                    coordListDictionary.Add(primitiveCoord, CoordList.Count - 1);
                }
            }
        }

        public void Clear()
        {
            CoordList.Clear();
            coordListDictionary.Clear();
        }
    }
    
    /// <summary>
    /// Two ints in fixed order: (1,2) and (2,1) are different pairs.
    /// </summary>
    [Serializable]
    public struct IntPair
    {
        private readonly int i;
        private readonly int j;
        
        public IntPair(int first, int second)
        {
            i = first;
            j = second;
        }

        public int First()
        {
            return i;
        }
        public int Second()
        {
            return j;
        }

        public bool Equals(IntPair other)
        {
            return i == other.First() && j == other.Second();
        }

        public override int GetHashCode()
        {
            // Only the first value feeds the hash; pairs that share it are still told apart by
            // Equals, which checks both values.
            return i;
        }
    }
    
    /// <summary>
    /// Merges pairs equal in both values and returns one index per distinct pair.
    /// </summary>
    [Serializable]
    public class CompressedIntPairList : IIntPairList
    {
        private readonly Dictionary<IntPair, int> pairListDictionary = new Dictionary<IntPair, int>();
        public List<IntPair> PairList { get; } = new List<IntPair>();
        
        public int Count => PairList.Count;
        
        public IntPair GetPair(int index)
        {
            return PairList[index];
        }

        public int AddPair(IntPair pair)
        {
            int index = -1;
            if (!pairListDictionary.TryGetValue(pair, out index))
            {
                // The index is taken before Add, so the first new pair gets 0 and the next gets 1.
                index = PairList.Count;
                PairList.Add(pair);
                pairListDictionary.Add(pair, index);
            }
            return index;
        }

        public int AddPair(int first, int second)
        {
            return AddPair(new IntPair(first, second));
        }

        public void Clear()
        {
            PairList.Clear();
            pairListDictionary.Clear();
        }
    }
    
    /// <summary>
    /// Three corner points, any of which may be null.
    /// </summary>
    [Serializable]
    public class ReferencePlane
    {
        public Vector3d Origin { get; set; }
        public Vector3d LowerRight { get; set; }
        public Vector3d UpperLeft { get; set; }

        public ReferencePlane Copy()
        {
            // Only non-null corners are passed to the Vector3d constructor, and null corners stay
            // null in the copy.
            return new ReferencePlane()
            { 
                Origin = Origin != null ? new Vector3d(Origin) : null,
                LowerRight = LowerRight != null ? new Vector3d(LowerRight) : null,
                UpperLeft = UpperLeft != null ? new Vector3d(UpperLeft) : null
            };
        }
    }
    
}
