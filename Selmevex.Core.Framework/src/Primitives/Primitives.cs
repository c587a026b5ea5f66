using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Runtime.Remoting.Lifetime;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

using System.Runtime.CompilerServices;
using System.Globalization;

namespace Selmevex.Core.Framework.Primitives
{
	/// <summary>
	/// This class represents the graphic primitive data as a collection of primitive groups,
	/// and also provides methods to compress the data to select out all repeated positions and normals
	/// from a non-compressed formatted data (i.e. each incoming triangle or line has its own position and normal)
	/// </summary>
	[Serializable]
	public class Primitives : MarshalByRefObject
	{
		#region Constructors

		/// <summary>
		/// Constructor for an empty Primitives object
		/// </summary>
		public Primitives()
		{
		}

		/// <summary>
		/// Create a copy of the incoming Primitives object
		/// </summary>
		public Primitives DeepCopy()
		{
			// create a copy of this
			Primitives copy = new Primitives();

			//Copy the property of Primitives
			copy.Compressed = Compressed;
			copy.PrimitiveSignature = this.PrimitiveSignature;
			copy.ObjectType = ObjectType;
			copy.FixedSize = FixedSize;
			copy.FixedSizeScaleFactor = FixedSizeScaleFactor;
			copy.FixedSizeOrigin = FixedSizeOrigin;
			// The reference plane is copied so the copy does not share it; the index lists are
			// copied through PrimitiveGroup.Copy.
			copy.ReferencePlane = (this.ReferencePlane != null) ? this.ReferencePlane.Copy() : null;
			copy.showOnTop = showOnTop;
			copy.OverrideShowOnTop = OverrideShowOnTop;
			copy.OverrideLineFont = OverrideLineFont;

			foreach (var coord in Vertices)
				copy.AddVertex(coord);

			foreach (var coord in Normals)
				copy.AddNormal(coord);

			foreach (PrimitiveGroup primitiveGroup in primitiveGroupList)
				copy.AddPrimitiveGroup(primitiveGroup.Copy());

			return copy;
		}

		#endregion

		#region Public properties

		///<summary>
		/// Returns the primitive groups associated with this Primitives object.
		///</summary>
		public IEnumerable<PrimitiveGroup> PrimitiveGroups
		{
			get { return primitiveGroupList.AsReadOnly(); }
		}

		public int PrimitiveGroupCount { get { return primitiveGroupList.Count; } }

		public bool Compressed { get; set; }

		public PrimitiveSignature PrimitiveSignature { get; set; }

		/// <summary>
		/// Changes the color on all primitive groups and saves off the current color
		/// </summary>
		public void ChangeColor(Color4f newColor)
		{
			// Groups are swapped for new copies with the new colour and keep their order; the list
			// is copied first because PrimitiveGroups is a view over the list being cleared.
			var adjustedPrimGroups = new List<PrimitiveGroup>(PrimitiveGroups);
			primitiveGroupList.Clear();

			foreach (PrimitiveGroup pg in adjustedPrimGroups)
				AddPrimitiveGroup(pg.ShallowCopyWithNewColor(newColor));
		}

		/// <summary>
		/// Restores original colors that were previously saved off
		/// </summary>
		public void RevertColor()
		{
			var adjustedPrimGroups = new List<PrimitiveGroup>(PrimitiveGroups);
			primitiveGroupList.Clear();

			foreach (PrimitiveGroup pg in adjustedPrimGroups)
				AddPrimitiveGroup(pg.RestoreOriginalColor());
		}

		/// <summary>
		/// Compress a primitive data if it has not been done yet.
		/// </summary>
		public void Compress()
		{
			// The signature and merging run only on the first call; Compressed is set even for
			// datum and coordinate-system types, so later calls do nothing.
			if (!Compressed)
			{
				// when compress a primitive, added signature too.
				CalcSignature();

				// Datum and CoordSys should never be compressed or color-corrected
				if (ObjectType != ObjectType.DatumPoint &&
					ObjectType != ObjectType.DatumLine &&
					ObjectType != ObjectType.DatumPlane &&
					ObjectType != ObjectType.CoordinateSystem)
				{
					CompressPrimitives();

					// Only supplemental geometry has its line strips joined, and
					// CompressLineStrips returns without change if any group is not Lines or
					// LineStrip.
					if (ObjectType == ObjectType.SupplementalGeometry)
						CompressLineStrips();
				}
			}
			Compressed = true;
		}

		/// <summary>
		/// Returns the last group in the list that matches colour, line font and line width
		/// exactly, or null when none matches.
		/// </summary>
		private PrimitiveGroup FindGroupWithMatchingCFW(IEnumerable<PrimitiveGroup> primitiveGroups, Color4f cgColor, LineFont cgFont, float cgWidth)
		{
			PrimitiveGroup target = null;
			//Find the primGroup that we're joining in the lookup table.
			foreach (PrimitiveGroup pg in primitiveGroups.Where(primitiveGroup =>
																primitiveGroup.Color.Equals(cgColor) &&
																primitiveGroup.LineFont.Equals(cgFont) &&
																primitiveGroup.LineWidth.Equals(cgWidth)))
			{
				target = pg;
			}
			return target;
		}

		/// <summary>
		/// CompressLineStrips combines line adjacent line strips. Line strips must have the same color/font/width
		///  to be compressed together.  The incoming line strips are treated as undirected - the first vertex of a line
		///  strip may be in the middle of a resulting line strip.
		/// </summary>
		private void CompressLineStrips()
		{
			// step 0 - validate the data to verify that it is, as assumed, of type
			//	either GL_LINES or GL_LINE_STRIP
			if (PrimitiveGroups.Any(primitiveGroup => primitiveGroup.GroupPrimitiveType != PrimitiveType.LineStrip && primitiveGroup.GroupPrimitiveType != PrimitiveType.Lines))
				return; // data isn't what was assumed

			// Assume that the data really are line strips - make sure a GL_Lines doesn't sneak through - if it does, count will > 1  checking for this is an optimization so that
			// GL_Lines don't go through this step for nothing - this wont stop the process
			bool bFoundMultipleIndicesSets = false;
			// A Lines group keeps one index list per segment, so any group with more than one list
			// means segments must first be split into single-list LineStrip groups; groups that
			// are already single strips skip the split.
			foreach (PrimitiveGroup pg in primitiveGroupList)
			{
				bFoundMultipleIndicesSets = pg.VertexIndexData.Count() > 1;
				if (bFoundMultipleIndicesSets)
					break;
			}

			// Change all GL_LINES into multiple GL_LINE_STRIPS
			if (bFoundMultipleIndicesSets)
			{
				var t_newPrimGroupList = new List<PrimitiveGroup>();

				foreach (PrimitiveGroup pg in primitiveGroupList)
				{
					foreach (IList<int> vertexIndexList in pg.VertexIndexData)
					{
						// Each segment becomes its own LineStrip group with the colour, group
						// type, line width and line font carried over; a null colour falls back
						// to the default colour so the later colour match in
						// FindGroupWithMatchingCFW has a value to compare.
						var newPrimGroup = new PrimitiveGroup(PrimitiveType.LineStrip, pg.Color ?? Color4f.DefaultColor, pg.GroupType, 0, pg.LineWidth, pg.LineFont);
						newPrimGroup.AddVertexIndexList2(vertexIndexList.ToList());
						t_newPrimGroupList.Add(newPrimGroup);
					}
				}

				primitiveGroupList.Clear();
				primitiveGroupList.AddRange(t_newPrimGroupList);
			}

			// For optimization we'll make two lookup tables. These tables will allow us to look into
			//  a vertex and check of that vertex is at the beginning or end of a primitive group.
			//  the data will be stored in a hierarchy 
			//  Index -> CfW -> PrimitiveGroups
			// Create dictionary that stores PrimitivesGroups by their first vertex index
			var primGroupStartVertLookup = new Dictionary<int, List<PrimitiveGroup>>();
			// then , create another dictionary that stores PrimitivesGroups by their last vertex index
			var primGroupEndVertLookup = new Dictionary<int, List<PrimitiveGroup>>();
			foreach (PrimitiveGroup pg in primitiveGroupList)
			{
				// We just added only one index list per primitive group (a change on 11/20/07)
				//  In addition to that, we use the assumption that there is at least one indices list
				//  and the one that matters is the first one
				var cgVertexIndices = pg.VertexIndexData.First().ToList();
				List<PrimitiveGroup> pgList;
				int firstPgVertexIndex = cgVertexIndices[0];
				int lastPgVertexIndex = cgVertexIndices[cgVertexIndices.Count - 1];

				// add pg to first grid of position table
				if (primGroupStartVertLookup.TryGetValue(firstPgVertexIndex, out pgList))
				{
					pgList.Add(pg);
				}
				else
				{
					// Doesnt exist, create it
					pgList = new List<PrimitiveGroup> { pg };
					primGroupStartVertLookup.Add(firstPgVertexIndex, pgList);
				}

				// add pg to second grid of position table
				if (primGroupEndVertLookup.TryGetValue(lastPgVertexIndex, out pgList))
				{
					pgList.Add(pg);
				}
				else
				{
					// Doesnt exist, create it
					pgList = new List<PrimitiveGroup> { pg };
					primGroupEndVertLookup.Add(lastPgVertexIndex, pgList);
				}
			}

			// We'll store the line strips that we were unable to compress with anything
			//  so that we can refer to those later when we need them, and so that we can
			//  remove the compressed line strips from the lookup tables.
			var uncompressedLineStrips = new List<PrimitiveGroup>();

			// step 1: go through all the line strips, trying to compress them with other ones
			//  test each line strip, checking to see if its beginning or end have joining point.
			//  if no joining point is found - then add the entire line strip to the nonjoining storage
			//  and move on.  When a joining point is found - check for 
			//	to see that the colors and linewidths match
			//	then join the line strips.
			// The line strips can have a vertex in one line strip's location vertex index, another line strip's location 
			//  in the middle of its visit, and another linestrip's location at its end.
			// Do not add the line strip to the nonjoining storage until we've tested it on both ends, in case
			//  someone tries to join it later (whereby it would be removed from the storage)

			while (primitiveGroupList.Count > 0)
			{
				// Taking from the end keeps removal cheap; the taken group is grown in place and
				// every group merged into it is removed from primitiveGroupList, so each group is
				// either merged once or survives once.
				var initial_pg = primitiveGroupList.Last();
				primitiveGroupList.Remove(initial_pg);

				// Get the starting and ending point indexs of the primGroup we're going to match
				// Primgroups arent supposed to be in multiple index sets, we'll assume that is true
				//  and again, use index list 0 as the one that matters
				List<int> initialVertexIndices = initial_pg.VertexIndexData.First() is List<int> ? (List<int>)initial_pg.VertexIndexData.First() : null;
				if (initialVertexIndices == null)
				{
					throw new Exception("Should have been able to look at cgVertexIndices as a List");
				}

				int firstInitialVertexIndex = initialVertexIndices[0];
				int lastInitialVertexIndex = initialVertexIndices[initialVertexIndices.Count - 1];

				Color4f cgInitialColor = initial_pg.Color;
				LineFont cgInitialFont = initial_pg.LineFont;
				float cgInitialWidth = initial_pg.LineWidth;

				// remove the primGroup from the lookup table now -
				// so that we don't rejoin it to itself
				List<PrimitiveGroup> otherPgList;
				// The group must leave both lookups before searching, or its own start or end
				// would match itself and it would be joined to itself.
				if (primGroupStartVertLookup.TryGetValue(firstInitialVertexIndex, out otherPgList))
				{
					otherPgList.Remove(initial_pg);
					if (otherPgList.Count < 1)
						primGroupStartVertLookup.Remove(firstInitialVertexIndex);
				}
				if (primGroupEndVertLookup.TryGetValue(lastInitialVertexIndex, out otherPgList))
				{
					otherPgList.Remove(initial_pg);
					if (otherPgList.Count < 1)
						primGroupEndVertLookup.Remove(lastInitialVertexIndex);
				}

				bool foundJoinableBackOfLineStrip = false;
				bool foundLoop = false;

				// Keep looking for line strips that match the beginning or ending
				//  until we've done an entire test with no (successful) tests on either end.
				while (lastInitialVertexIndex != firstInitialVertexIndex && !(foundLoop && foundJoinableBackOfLineStrip))
				{
					if (!foundLoop)
					{
						// Check to see if we can match up the beginning of our line strip with 
						//  the beginning of some other line strip
						PrimitiveGroup matchingPrimGroup; //Primgroup we're going to join up
						// Front against another strip's start: the other strip is reversed and
						// placed before this one. Example: other [5,8,9], this [5,2] gives
						// [9,8,5,2] and the new front is 9.
						if (primGroupStartVertLookup.TryGetValue(firstInitialVertexIndex, out otherPgList) &&
							(matchingPrimGroup = FindGroupWithMatchingCFW(otherPgList, cgInitialColor, cgInitialFont, cgInitialWidth)) != null)
						{
							// remove matchPrimGroup start point from lookup table
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupStartVertLookup.Remove(firstInitialVertexIndex);

							// Retrieve the vertex indices from the matchingPrimGroup
							// check for Primgroups having more than one indices sets doesnt really matter
							//  (the one that does matter is the first one)
							var cgJointedVertexIndexList = matchingPrimGroup.VertexIndexData.First().ToList();

							// add matching vertex indices in front of initial vertex indices
							//  and clear out VertexIndices and refill it
							var joinedVertexIndices = new List<int>();
							// The loop stops above index 0 so the shared vertex is not added
							// twice; it comes from initialVertexIndices.
							for (int i = cgJointedVertexIndexList.Count - 1; i > 0; i--)
								joinedVertexIndices.Add(cgJointedVertexIndexList[i]);

							// copy all the new first indices from original or joinedVertexIndexList 
							joinedVertexIndices.AddRange(initialVertexIndices);

							// Save the beginning and end points of initialVertexIndices
							int lastNewIndex = cgJointedVertexIndexList[cgJointedVertexIndexList.Count - 1];

							// remove matchPrimGroup endpoints from lookup table
							otherPgList = primGroupEndVertLookup[lastNewIndex];
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupEndVertLookup.Remove(lastNewIndex);

							// Change beginning position of initialVertexIndices
							firstInitialVertexIndex = lastNewIndex;

							// We'll assume that we can only look at the first set of 
							//  indices - hopefully all line strips will only have one 
							//  set of indices
							initialVertexIndices.Clear();
							initialVertexIndices.AddRange(joinedVertexIndices);

							// remove matchPrimGroup from primGroupList
							//  and don't erase matchPrimGroup
							primitiveGroupList.Remove(matchingPrimGroup);
						}

						else if (primGroupEndVertLookup.TryGetValue(firstInitialVertexIndex, out otherPgList) &&
								(matchingPrimGroup = FindGroupWithMatchingCFW(otherPgList, cgInitialColor, cgInitialFont, cgInitialWidth)) != null)
						{
							// remove the connected PrimitvesGroup from the matching end lookup table
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupEndVertLookup.Remove(firstInitialVertexIndex);

							// Retrieve the vertex indices from the matchingPrimGroup
							// check for Primgroups having more than one indices sets doesnt really matter
							//  (the one that does matter is the first one)
							var cgMatchVertex = matchingPrimGroup.VertexIndexData.First().ToList();

							var joinedVertexIndices = new List<int>();
							for (int i = 0; i < cgMatchVertex.Count - 1; i++)
								joinedVertexIndices.Add(cgMatchVertex[i]);

							joinedVertexIndices.AddRange(initialVertexIndices);

							// Save the beginning and end points of initialVertexIndices
							int firstNewIndex = cgMatchVertex[0];

							// remove the connected PrimitvesGroup from the matching lookup table
							otherPgList = primGroupStartVertLookup[firstNewIndex];
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupStartVertLookup.Remove(firstNewIndex);

							// update the beginning indices
							firstInitialVertexIndex = firstNewIndex;

							// update theVertice
							initialVertexIndices.Clear();
							initialVertexIndices.AddRange(joinedVertexIndices);

							// remove the PrimitvesGroup from the storage
							primitiveGroupList.Remove(matchingPrimGroup);
						} // end check initialVertexIndex first versus matchingPrimGroup last
						else
						{
							foundLoop = true;
						}
					}

					// check whether we can take the last indice of the initial line strip and
					//  connect it with the other primitivesgroup

					// check to see if the endpoint has a connectable line strip

					if (!foundJoinableBackOfLineStrip)
					{
						PrimitiveGroup matchingPrimGroup;
						// Back against another strip's start: the other strip is added after this
						// one from its second vertex. Example: this [1,4], other [4,6,7] gives
						// [1,4,6,7].
						if (primGroupStartVertLookup.TryGetValue(lastInitialVertexIndex, out otherPgList) &&
							(matchingPrimGroup = FindGroupWithMatchingCFW(otherPgList, cgInitialColor, cgInitialFont, cgInitialWidth)) != null)
						{
							// remove its primGroup from the start lookup
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupStartVertLookup.Remove(lastInitialVertexIndex);

							// Retrieve the vertex indices from the matchingPrimGroup
							// check for Primgroups having more than one indices sets doesnt really matter
							//  (the one that does matter is the first one)
							List<int> cgMatchVertexIndices = matchingPrimGroup.VertexIndexData.First().ToList();

							var joinedVertexIndices = new List<int>();
							joinedVertexIndices.AddRange(initialVertexIndices);

							// Copy from second vertex
							for (int i = 1; i < cgMatchVertexIndices.Count; i++)
								joinedVertexIndices.Add(cgMatchVertexIndices[i]);

							// save the ending indice
							int lastMatchVertexIdx = cgMatchVertexIndices[cgMatchVertexIndices.Count - 1];

							// remove its primGroup from the hash lookup
							otherPgList = primGroupEndVertLookup[lastMatchVertexIdx];
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupEndVertLookup.Remove(lastMatchVertexIdx);

							// change the ending point
							lastInitialVertexIndex = lastMatchVertexIdx;

							// modify Vertices
							initialVertexIndices.Clear();
							initialVertexIndices.AddRange(joinedVertexIndices);

							// remove from primGroupList
							primitiveGroupList.Remove(matchingPrimGroup);
							// After a back-end join, continue goes straight to the loop test so
							// the new end is tried again, and the front is tried again unless it
							// has already failed.
							continue;
						}// end check initialVertexIndex last versus matchingPrimGroup first

						else if (primGroupEndVertLookup.TryGetValue(lastInitialVertexIndex, out otherPgList) &&
								(matchingPrimGroup = FindGroupWithMatchingCFW(otherPgList, cgInitialColor, cgInitialFont, cgInitialWidth)) != null)
						{
							// remove its primGroup from the end lookup
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupEndVertLookup.Remove(lastInitialVertexIndex);

							// Retrieve the vertex indices from the matchingPrimGroup
							// check for Primgroups having more than one indices sets doesnt really matter
							//  (the one that does matter is the first one)
							var cgMatchVertexIndices = matchingPrimGroup.VertexIndexData.First().ToList();

							var joinedVertexIndices = new List<int>();
							joinedVertexIndices.AddRange(initialVertexIndices);

							for (int i = cgMatchVertexIndices.Count - 2; i >= 0; i--)
								joinedVertexIndices.Add(cgMatchVertexIndices[i]);

							// save the starting indice which will become the END indice
							int indexOfBeginning = cgMatchVertexIndices[0];

							// remove its primGroup from the hash lookup
							otherPgList = primGroupStartVertLookup[indexOfBeginning];
							otherPgList.Remove(matchingPrimGroup);
							if (otherPgList.Count == 0)
								primGroupStartVertLookup.Remove(indexOfBeginning);

							// change the END point
							lastInitialVertexIndex = indexOfBeginning;

							// modify Vertices
							initialVertexIndices.Clear();
							initialVertexIndices.AddRange(joinedVertexIndices);

							// remove from primGroupList
							primitiveGroupList.Remove(matchingPrimGroup);
							continue; // A match was found with the back end of the linestrip
						}// end check initialVertexIndex last versus matchingPrimGroup last
						else
						{
							// we couldnt match ends - try once more in case the line strip loop into itself
							foundJoinableBackOfLineStrip = true;
						}
					}
				}

				// Place the initial_pg into the list of uncompressed
				//  line strips since we can't compress it anymore
				uncompressedLineStrips.Add(initial_pg);
			}

			if (uncompressedLineStrips.Count > 0)
			{
				// add them all back in quickly
				foreach (PrimitiveGroup pg in uncompressedLineStrips)
					primitiveGroupList.Add(pg);
			}
		}

		///<summary>
		/// Compress a primitive data if it has not been done yet.
		/// Unlike Compress(), CompressWithSignature will perform a compress with
		/// position normal pairs if it hasnt already been compressed.
		///</summary>
		public void CompressWithPositionNormalIndexPairs()
		{
			// added for backward compatibility
			if (!Compressed)
			{
				// when compress a primitive, added signature too.
				CalcSignature();

				// Datum and CoordSys should never be compressed or color-corrected
				if (ObjectType != ObjectType.DatumPoint &&
					ObjectType != ObjectType.DatumLine &&
					ObjectType != ObjectType.DatumPlane &&
					ObjectType != ObjectType.CoordinateSystem)
				{
					CompressPrimitivesWithPositionNormalIndexPairs();
				}
			}
			Compressed = true;
		}

		/// <summary>
		/// Each index is replaced by its new normal index, when normals exist, followed by its new
		/// vertex index, so index lists double in length. Example: [3,7] with normals becomes
		/// [n3,v3,n7,v7]. Old normals and vertices are read by the same old index, so the two lists
		/// must be parallel.
		/// </summary>
		private void CompressPrimitives()
		{
			// Bundle a subset of the vertex/normal up with the index pair.
			// Then compress with a dictionary on the pair
			// use both!

			// Original lists
			ICoordList oldVertexLookupList = vertexList;
			ICoordList oldNormalLookupList = normalList;

			// Compressed lists
			vertexList = new CompressedCoordList();
			normalList = new CompressedCoordList();

			// Foreach primitiveGroup
			//	Foreach index set
			//		create copy of set
			//		clear current set
			//		loop through the original index set
			//			put the actual vertex and normal in the list
			//			reindex new index set (based on set size of 2) 
			// 

			foreach (PrimitiveGroup primGroup in primitiveGroupList)
			{
				foreach (IList<Int32> vertexIndexList in primGroup.VertexIndexData)
				{
					var originalIndexList = vertexIndexList.ToList();

					// The list is cleared and refilled in place because the group owns it;
					// originalIndexList is a copy, so the old indices are still there to read
					// while the list is refilled.
					vertexIndexList.Clear();

					foreach (int oldIndex in originalIndexList)
					{
						if (oldNormalLookupList.Count > 0)
						{
							var oldNormal = oldNormalLookupList.GetCoord(oldIndex);

							vertexIndexList.Add(normalList.AddCoord(oldNormal)); // Keeping track of how many actual use places we have for this normal
						}
						var oldVertex = oldVertexLookupList.GetCoord(oldIndex);

						vertexIndexList.Add(vertexList.AddCoord(oldVertex)); // Keeping track of how many actual use places we have for this vertex
					}
					originalIndexList.Clear();
				}
			}

			oldVertexLookupList.Clear();
		}

		/// <summary>
		/// Unlike CompressPrimitives, the input lists here already alternate normal index and
		/// vertex index when normals exist. Example: [n0,v0,n1,v1] reads normal n0 then vertex v0.
		/// </summary>
		private void CompressPrimitivesWithPositionNormalIndexPairs()
		{
			// Bundle a subset of the vertex/normal up with the index pair.
			// Then compress with a dictionary on the pair
			// use both!

			// Original lists
			ICoordList oldVertexLookupList = vertexList;
			ICoordList oldNormalLookupList = normalList;

			// Compressed lists
			vertexList = new CompressedCoordList();
			normalList = new CompressedCoordList();

			// Foreach primitiveGroup
			//	Foreach index set
			//		create copy of set
			//		clear current set
			//		loop through the original index set
			//			put the actual vertex and normal in the list
			//			reindex new index set (based on set size of 2) 
			// 

			foreach (PrimitiveGroup primGroup in primitiveGroupList)
			{
				foreach (IList<Int32> vertexIndexList in primGroup.VertexIndexData)
				{
					var originalIndexList = vertexIndexList.ToList();

					vertexIndexList.Clear();

					for (int i = 0; i < originalIndexList.Count; i++)
					{
						// Store old indexes from list
						int oldIndex = originalIndexList[i];
						if (oldNormalLookupList.Count > 0)
						{
							var oldNormal = oldNormalLookupList.GetCoord(oldIndex);

							vertexIndexList.Add(normalList.AddCoord(oldNormal)); // Keeping track of how many actual use places we have for this normal

							// Skips to the paired vertex index. With an odd count the last index
							// is used again as the vertex index and not read past the end.
							i++;
							if (i >= originalIndexList.Count)
								i = originalIndexList.Count - 1;
							oldIndex = originalIndexList[i];
						}
						var oldVertex = oldVertexLookupList.GetCoord(oldIndex);

						vertexIndexList.Add(vertexList.AddCoord(oldVertex)); // Keeping track of how many actual use places we have for this vertex
					}
					originalIndexList.Clear();
				}
			}

			oldVertexLookupList.Clear();
		}

		public IEnumerable<ImmutablePrimitiveCoord> Vertices { get { return vertexList.CoordList; } }

		public IEnumerable<ImmutablePrimitiveCoord> Normals { get { return normalList.CoordList; } }

		/// <summary>
		/// Gets a vertex at a given index
		/// </summary>
		public ImmutablePrimitiveCoord GetVertex(int index)
		{
			return vertexList.GetCoord(index);
		}

		/// <summary>
		/// Gets a normal at a given index
		/// </summary>
		public ImmutablePrimitiveCoord GetNormal(int index)
		{
			return normalList.GetCoord(index);
		}

		public int VertexCount { get { return vertexList.Count; } }

		public int NormalCount { get { return normalList.Count; } }

		#endregion

		#region Public methods

		/// <summary>
		/// Add a primitive group into this Primitives.
		/// </summary>
		/// <param name="primitiveGroup">The PrimitiveGroup object.</param>
		public void AddPrimitiveGroup(PrimitiveGroup primitiveGroup)
		{
			primitiveGroupList.Add(primitiveGroup);
		}

		///<summary>
		/// Add a Vertex corrd to this Primitives
		///</summary>
		///<param name="coord">The vector3 coord(double).</param>
		///<returns>Returns the index of the added vertex</returns>
		public int AddVertex(ImmutablePrimitiveCoord coord)
		{
			return vertexList.AddCoord(coord);
		}

		///<summary>
		/// Add a normal corrd to this Primitives
		///</summary>
		///<param name="coord">The vector3 coord(double).</param>
		public int AddNormal(ImmutablePrimitiveCoord coord)
		{
			return normalList.AddCoord(coord);
		}

		///<summary>
		/// Add a Vertex corrd to this Primitives
		///</summary>
		///<param name="coord">The vector3 coord(float).</param>
		///<returns>Returns the index of the added vertex</returns>
		public int AddVertex(Coords3f coord)
		{
			return vertexList.AddCoord(coord);
		}

		///<summary>
		/// Add a normal corrd to this Primitives
		///</summary>
		///<param name="coord">The vector3 coord(float).</param>
		public int AddNormal(Coords3f coord)
		{
			return normalList.AddCoord(coord);
		}

		///<summary>
		/// Add a Vertex corrd to this Primitives
		///</summary>
		///<param name="point">The vector3 coord(double).</param>
		///<returns>Returns the index of the added vertex</returns>
		public int AddVertex(Vector3d point)
		{
			return vertexList.AddCoord(new ImmutablePrimitiveCoord((float)point.X, (float)point.Y, (float)point.Z));
		}

		///<param name="normal">The vector3 coord(double).</param>
		public int AddNormal(Vector3d normal)
		{
			return normalList.AddCoord(new ImmutablePrimitiveCoord((float)normal.X, (float)normal.Y, (float)normal.Z));
		}

		///<summary>
		/// Add a Vertex corrd to this Primitives
		///</summary>
		///<param name="x">The x coordinate.</param>
		///<param name="y">The y coordinate.</param>
		///<param name="z">The z coordinate.</param>
		///<returns>Returns the index of the added vertex</returns>
		public int AddVertex(float x, float y, float z)
		{
			return AddVertex(new ImmutablePrimitiveCoord(x, y, z));
		}

		///<summary>
		/// Add a normal corrd to this Primitives
		///</summary>
		///<param name="x">The x coordinate.</param>
		///<param name="y">The y coordinate.</param>
		///<param name="z">The z coordinate.</param>
		public int AddNormal(float x, float y, float z)
		{
			return AddNormal(new ImmutablePrimitiveCoord(x, y, z));
		}

		public void ReplaceVertices(List<Coords3f> replacementCoordList)
		{
			vertexList.Replace(replacementCoordList);
		}

		public void ReplaceNormals(List<Coords3f> replacementCoordList)
		{
			normalList.Replace(replacementCoordList);
		}

		///<summary>
		/// Get the model's bounding box.
		///</summary>
		public BBox GetBBox()
		{
			var bbox = new BBox();
			foreach (ImmutablePrimitiveCoord aCoord in vertexList.CoordList)
			{
				var curVertex = new Vector3d(aCoord.X, aCoord.Y, aCoord.Z);
				bbox.Add(curVertex);
			}
			return bbox;
		}

		private void CalcSignature()
		{
			// Calculate some information for LOD computations.
			//
			//  Calculate the signature of this prim data:
			//     o  Centroid. This will be used during ray-casting perhaps
			//			instead of using the more expense bounding box data.
			//     o  Closest and farthest points from the centroid. This
			//			will be used by the LOD logic (and perhaps the ray-
			//			casting logic as well.

			// Approach:
			//	  This method will gather this data along with the bounding box. 

			// Step 1:	Build an iterator
			//   1A.	Set the bounding box and centroid so that
			//			the first pass in the loop below will be correct.

			var bbox = GetBBox();
			float aPrimDataLength = (float)bbox.DiagonalSize;

			var modelCentroid = new Coords3f(0.0f, 0.0f, 0.0f);
			var modelPointOn = new Coords3f(0.0f, 0.0f, 0.0f);

			if (vertexList.Count > 0)
			{
				// Calculate the centroid.
				// To be fair, we should calculate the area of each triangle, but won't for now.
				var sumVertices = new Coords3f(0.0f, 0.0f, 0.0f);

				modelPointOn = vertexList.GetCoord(0).ToCoords3f();

				foreach (ImmutablePrimitiveCoord aPrimCoord in vertexList.CoordList)
				{
					sumVertices.x += aPrimCoord.X;
					sumVertices.y += aPrimCoord.Y;
					sumVertices.z += aPrimCoord.Z;

					// The extreme point starts from the first vertex so there is always a point to
					// compare against; with no vertices the centroid and point stay at the origin.
					modelPointOn = PrimitiveHelpers.GetMostExtreme(aPrimCoord.ToCoords3f(), modelPointOn);
				}

				// This is an unweighted mean of the distinct stored vertices. Example: (0,0,0) and
				// (2,4,0) give (1,2,0).
				modelCentroid = new Coords3f(
					sumVertices.x / vertexList.Count,
					sumVertices.y / vertexList.Count,
					sumVertices.z / vertexList.Count);
			}

			PrimitiveSignature = new PrimitiveSignature(modelCentroid, aPrimDataLength, modelPointOn);
		}

		public void GetCentroidLengthPointOn(out Coords3f centroid, out float length, out Coords3f pointOn)
		{
			// A compressed object keeps its signature from Compress or from ReadXml's "signature"
			// attribute; an uncompressed one always gets it freshly calculated.
			if (!Compressed)
				CalcSignature();

			if (PrimitiveSignature != null)
			{
				centroid = PrimitiveSignature.Centroid;
				length = PrimitiveSignature.Length;
				pointOn = PrimitiveSignature.PointOn;
			}
			else
			{
				centroid = new Coords3f(0.0f, 0.0f, 0.0f);
				length = (float)GetBBox().DiagonalSize;
				pointOn = new Coords3f();
			}
		}

		public void AppendPrimitives(Primitives primitives1)
		{
			// An object with no vertices adds no groups at all, even if it has groups.
			if (primitives1.VertexCount == 0)
				return;

			foreach (PrimitiveGroup pg in primitives1.PrimitiveGroups)
			{
				var newPg = new PrimitiveGroup(pg.GroupPrimitiveType, pg.Color);
				foreach (List<int> vertexIndexList in pg.VertexIndexData)
				{
					var newVertexIndexList = new List<int>();
					newPg.AddVertexIndexList2(newVertexIndexList);
					// Every index is copied as a new vertex appended to this object, so shared
					// vertices are repeated and normals are not carried over. The list is
					// registered before it is filled.
					newVertexIndexList.AddRange(vertexIndexList.Select(vert => AddVertex(primitives1.GetVertex(vert))));
				}
				AddPrimitiveGroup(newPg);
			}
		}

		/// <summary>
		/// Reuses the last primitive group when its type, line font, line width
		/// and color match, else creates and adds a new primitive group.
		/// </summary>
		/// <returns>The primitive group to use.</returns>
		public PrimitiveGroup NewOrReusePrimitiveGroup(PrimitiveType primType, Color4f color)
		{
			// The default overload uses line font 0 and width 0.25.
			return NewOrReusePrimitiveGroup(primType, color, 0, 0.25f);
		}

		/// <summary>
		/// NewOrReusePrimitiveGroup
		/// </summary>
		public PrimitiveGroup NewOrReusePrimitiveGroup(PrimitiveType primType, Color4f color, LineFont lineFont, float lineWidth)
		{
			PrimitiveGroup reusedPrimitivesGroup = null;
			// Only the last group can be reused, so adding alternating types or colours creates a
			// new group each time.
			foreach (PrimitiveGroup primitiveGroup in PrimitiveGroups)
				reusedPrimitivesGroup = primitiveGroup;

			if (reusedPrimitivesGroup != null && reusedPrimitivesGroup.GroupPrimitiveType == primType
				&& reusedPrimitivesGroup.LineFont == lineFont && Math.Abs(reusedPrimitivesGroup.LineWidth - lineWidth) < 0.01
				&& reusedPrimitivesGroup.Color.ToUint32() == color.ToUint32())
			{
				return reusedPrimitivesGroup;
			}
			var newPrimitiveGroup = new PrimitiveGroup(primType, color, GroupType.Primitives, 0, lineWidth, lineFont);
			AddPrimitiveGroup(newPrimitiveGroup);
			return newPrimitiveGroup;
		}

		/// <summary>
		/// This is true of this primitive is in view space and not
		/// model space. Labels for example are in view space.
		/// </summary>
		public bool FixedSize { get; private set; }

		/// <summary>
		/// This is only valid if FixedSize is true. This is the
		/// view space(?) where the item is rendered in view space
		/// coordinates.
		/// </summary>
		public Vector3d FixedSizeOrigin { get; private set; }

		/// <summary>
		/// This is only valid if FixedSize is true. The scale factor
		/// is applied along with the wrapper's matrix transformation
		/// to make the item appear a specific size regardless of the
		/// View.
		/// </summary>
		public float FixedSizeScaleFactor { get; private set; }

		/// <summary>
		/// Setting this to true will render the primitive in view space,
		/// instead of its CoordinateSpace. It will also disable depth
		/// bufferring so that the primitive will appear on top of everything
		/// else.
		/// </summary>
		public void MakeFixedSize(Vector3d origin, float scaleFactor)
		{
			FixedSize = true;
			FixedSizeOrigin = origin;
			FixedSizeScaleFactor = scaleFactor;
		}

		public ReferencePlane ReferencePlane { get; set; }

		public ObjectType ObjectType { get; set; }

		/// <summary>
		/// Reads the primitive data from an XML element.
		/// </summary>
		public void ReadXml(XmlReader inXmlReader)
		{
			// About fixed size primitives
			//	  FixedSize is a boolean where true means the primitive is rendered in 3D
			//	  like a 2D screen or overlay. If FixedSize is true, FixedSizeOrigin will
			//	  specify the ScreenSpace location where the object is rendered, and
			//	  FixedSizeScale factor will be a scale applied to the primitive so that
			//	  it is rendered at a fixed size in NDC space.
			//	  Take care to always verify that FixedSize is true before accesing
			//	  FixedSizeOrigin and FixedSizeScale

			string xmlData;
			// Read in Signature data.
			if (inXmlReader.MoveToAttribute("signature"))
			{
				// The signature attribute holds seven numbers: centroid x, y and z, length, then
				// the point x, y and z; its presence marks the data as compressed, so Compress at
				// the end leaves it unchanged.
				Compressed = true;
				double[] doubleArrayData = (double[])(inXmlReader.ReadContentAs(typeof(double[]), null));
				PrimitiveSignature = new PrimitiveSignature(new Coords3f((float)doubleArrayData[0], (float)doubleArrayData[1], (float)doubleArrayData[2]),
					(float)doubleArrayData[3],
					new Coords3f((float)doubleArrayData[4], (float)doubleArrayData[5], (float)doubleArrayData[6]));
			}
			else
			{
				Compressed = false;
			}

			// Read in FixedSize, and other data if it is true (optional)
			if (inXmlReader.MoveToAttribute("fixedSize"))
			{
				FixedSize = inXmlReader.ReadContentAsBoolean();
				if (FixedSize)
				{
					// When fixedSize is true, both fixedSizeOrigin and fixedSizeScaleFactor are
					// read without checking that they exist.
					inXmlReader.MoveToAttribute("fixedSizeOrigin");
					FixedSizeOrigin = PrimitiveHelpers.ReadPoint3d(inXmlReader);

					inXmlReader.MoveToAttribute("fixedSizeScaleFactor");
					FixedSizeScaleFactor = inXmlReader.ReadContentAsFloat();
				}
			}

			if (inXmlReader.MoveToAttribute("showOnTop"))
			{
				showOnTop = inXmlReader.ReadContentAsBoolean();
			}
			else
			{
				showOnTop = false;
			}

			// Read in OverrideShowOnTop, and other data if it is true (optional)
			if (inXmlReader.MoveToAttribute("overrideShowOnTop"))
			{
				OverrideShowOnTop = inXmlReader.ReadContentAsBoolean();
			}
			else
			{
				OverrideShowOnTop = null;
			}

			// Read in OverrideLineStyle, and other data if it is not empty (optional)
			if (inXmlReader.MoveToAttribute("overrideLineFont"))
			{
				OverrideLineFont = (LineFont)inXmlReader.ReadContentAsInt();
			}

			// Read in object type
			xmlData = inXmlReader.GetAttribute("objectType");
			if (xmlData != null)
			{
				ObjectType = (ObjectType)Int32.Parse(xmlData);
			}
			else
			{
				// If no object type specified, set it to general.
				Console.WriteLine(@"Primitives has no object type - defaulting to ObjectType.General");
				ObjectType = ObjectType.General;
			}

			// primitiveGroupCount and vertexCount are required; the group count is checked against
			// the groups actually read at the end.
			inXmlReader.MoveToAttribute("primitiveGroupCount");
			int expectedPrimGroupCount = inXmlReader.ReadContentAsInt();

			inXmlReader.MoveToAttribute("vertexCount");
			int expectedVertexCount = inXmlReader.ReadContentAsInt();

			int expectedNormalCount = 0;
			if (inXmlReader.MoveToAttribute("normalCount"))
			{
				expectedNormalCount = inXmlReader.ReadContentAsInt();
			}

			// Going back to the element is required before ReadToDescendant, since the reader is
			// still on an attribute.
			inXmlReader.MoveToElement();

			// Read in Vertices
			if (inXmlReader.ReadToDescendant("Verticies") && !inXmlReader.IsEmptyElement)
			{
				// Create a temp vertexlist to allow data validation
				var tempCoordList = new List<Coords3f>();
				PrimitiveHelpers.ReadListOfCoords3f(inXmlReader, expectedVertexCount, tempCoordList);
				foreach (Coords3f _coord in tempCoordList)
				{
					bool needToReplaceWith0 = false;
					Coords3f newCoordValue = new Coords3f();

					// NaNs cause caps to appear when rendering. It may be possible to trap these in 
					// the render method, but we trap them here since and report the error.
					if (Double.IsNaN(_coord.x) || Double.IsInfinity(_coord.x))
					{
						needToReplaceWith0 = true;
						newCoordValue.x = 0.0f;
					}
					else
					{
						newCoordValue.x = _coord.x;
					}

					if (Double.IsNaN(_coord.y) || Double.IsInfinity(_coord.y))
					{
						needToReplaceWith0 = true;
						newCoordValue.y = 0.0f;
					}
					else
					{
						newCoordValue.y = _coord.y;
					}

					if (Double.IsNaN(_coord.z) || Double.IsInfinity(_coord.z))
					{
						needToReplaceWith0 = true;
						newCoordValue.z = 0.0f;
					}
					else
					{
						newCoordValue.z = _coord.z;
					}

					if (needToReplaceWith0)
					{
						Console.WriteLine(String.Format("Got invalid coord [{0}, {1}, {2}], replaced invalid values with 0", _coord.x, _coord.y, _coord.z));
					}

					vertexList.AddCoord(newCoordValue);
				}
			}

			// Read in Normals
			if (expectedNormalCount > 0 && inXmlReader.ReadToNextSibling("Normals") && !inXmlReader.IsEmptyElement)
			{
				var tempNormalList = new List<Coords3f>();
				PrimitiveHelpers.ReadListOfCoords3f(inXmlReader, expectedNormalCount, tempNormalList);
				foreach (Coords3f _coord in tempNormalList)
					normalList.AddCoord(_coord);
			}

			// Read in Groups
			if (inXmlReader.ReadToNextSibling("Groups"))
			{
				inXmlReader.MoveToElement();
				inXmlReader.MoveToElement();
				if (inXmlReader.ReadToDescendant("Data"))
				{
					do
					{
						inXmlReader.MoveToAttribute("groupPrimitiveType");
						// The group type has to be known to build the group, so it is read from
						// the Data element before the group reads its own content.
						var primitiveGroup = new PrimitiveGroup((PrimitiveType)inXmlReader.ReadContentAsInt());
						primitiveGroup.ReadXml(inXmlReader);
						AddPrimitiveGroup(primitiveGroup);
					} while (inXmlReader.ReadToNextSibling("Data"));
				}
			}

			if (PrimitiveGroupCount != expectedPrimGroupCount)
				throw new Exception("PrimitivesData node count does not match the theGroupCount.");

			// Compress after reading is used to allow codependency between objecttypes
			//	and compression status, and to do any necessary post-read data hardening.
			Compress();
		}

		///<summary>
		/// Writes the primitive data as attributes and child elements of the current XML element.
		///</summary>
		public void WriteXml(XmlWriter inXmlWriter)
		{
			// Always write out the version
			inXmlWriter.WriteAttributeString("version", "2");

			if (PrimitiveSignature != null)
			{
				// Invariant culture keeps the decimal point fixed so ReadXml can read the same
				// seven numbers back.
				string data = String.Format(CultureInfo.InvariantCulture,
					"{0} {1} {2} {3} {4} {5} {6}",
					PrimitiveSignature.Centroid.x,
					PrimitiveSignature.Centroid.y,
					PrimitiveSignature.Centroid.z,
					PrimitiveSignature.Length,
					PrimitiveSignature.PointOn.x,
					PrimitiveSignature.PointOn.y,
					PrimitiveSignature.PointOn.z);
				inXmlWriter.WriteStartAttribute("signature");
				inXmlWriter.WriteString(data);
				inXmlWriter.WriteEndAttribute();
			}

			inXmlWriter.WriteStartAttribute("fixedSize");
			inXmlWriter.WriteValue(FixedSize);
			inXmlWriter.WriteEndAttribute();
			if (FixedSize)
			{
				PrimitiveHelpers.WritePoint3d(inXmlWriter, "fixedSizeOrigin", FixedSizeOrigin);

				inXmlWriter.WriteStartAttribute("fixedSizeScaleFactor");
				inXmlWriter.WriteValue(FixedSizeScaleFactor);
				inXmlWriter.WriteEndAttribute();
			}

			inXmlWriter.WriteStartAttribute("showOnTop");
			inXmlWriter.WriteValue(showOnTop);
			inXmlWriter.WriteEndAttribute();

            if(OverrideShowOnTop != null)
            {
				inXmlWriter.WriteStartAttribute("overrideShowOnTop");
				inXmlWriter.WriteValue(OverrideShowOnTop);
				inXmlWriter.WriteEndAttribute();
			}

            if (OverrideLineFont != null)
            {
                inXmlWriter.WriteStartAttribute("overrideLineFont");
                inXmlWriter.WriteValue((int)OverrideLineFont.Value);
                inXmlWriter.WriteEndAttribute();
            }


			inXmlWriter.WriteStartAttribute("objectType");
			inXmlWriter.WriteValue((int)ObjectType);
			inXmlWriter.WriteEndAttribute();

			inXmlWriter.WriteStartAttribute("primitiveGroupCount");
			inXmlWriter.WriteValue(PrimitiveGroupCount);
			inXmlWriter.WriteEndAttribute();
			
			inXmlWriter.WriteStartAttribute("vertexCount");
			inXmlWriter.WriteValue(vertexList.Count);
			inXmlWriter.WriteEndAttribute();
			
			inXmlWriter.WriteStartAttribute("normalCount");
			inXmlWriter.WriteValue(normalList.Count);
			inXmlWriter.WriteEndAttribute();

			List<Coords3f> tempVerticeCoordList = vertexList.CoordList.Select(coord => coord.ToCoords3f()).ToList();
			PrimitiveHelpers.WriteListOfCoords3f(inXmlWriter, "Verticies", tempVerticeCoordList);
			
			List<Coords3f> tempNormalCoordList = normalList.CoordList.Select(coord => coord.ToCoords3f()).ToList();
			PrimitiveHelpers.WriteListOfCoords3f(inXmlWriter, "Normals", tempNormalCoordList);

			inXmlWriter.WriteStartElement("Groups");

			foreach (PrimitiveGroup aGroup in PrimitiveGroups)
			{
				// Start of data
				inXmlWriter.WriteStartElement("Data");
				inXmlWriter.WriteStartAttribute("groupPrimitiveType");
				inXmlWriter.WriteValue((int)aGroup.GroupPrimitiveType);
				inXmlWriter.WriteEndAttribute();

				// Write the primitive group.
				aGroup.WriteXml(inXmlWriter);

				// End of data
				inXmlWriter.WriteEndElement();
			}
			// End of Groups
			inXmlWriter.WriteEndElement();
		}

		public void AddVertexIndexList(PrimitiveGroup group, List<int> indexList)
		{
			group.AddVertexIndexList2(indexList);
		}

		public bool ShowOnTop
		{
			// A set OverrideShowOnTop always wins over the stored value; the setter only changes
			// the stored value.
			get { return OverrideShowOnTop ?? showOnTop; }
			set { showOnTop = value; }
		}

		public bool? OverrideShowOnTop { get; set; }

		public LineFont? OverrideLineFont { get; set; }

		#endregion

		#region Private data members

		///<summary>
		/// As new primitive groups are created, they are stored in this list
		///</summary>
		private readonly List<PrimitiveGroup> primitiveGroupList = new List<PrimitiveGroup>();

		/// <summary>
		/// Both lists start uncompressed and are swapped for compressed lists by
		/// CompressPrimitives.
		/// </summary>
		private ICoordList vertexList = new UncompressedCoordList();

		private ICoordList normalList = new UncompressedCoordList();
		private bool showOnTop;

		private readonly RemoteObjectSponsor sponsor = new RemoteObjectSponsor();
		private ILease primitivesLease;

		#endregion

		#region Remoting

		public override object InitializeLifetimeService()
		{
			primitivesLease = (ILease)base.InitializeLifetimeService();
			// The sponsor is registered only while the lease is still in its initial state.
			if (primitivesLease.CurrentState == LeaseState.Initial)
			{
				primitivesLease.Register(sponsor);
			}
			return primitivesLease;
		}

		public void UnRegisterSponsor()
		{
			// Throws if InitializeLifetimeService has not run, since primitivesLease is only set
			// there.
			primitivesLease.Unregister(sponsor);
		}

		#endregion

	}
}
