using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml; 

namespace Selmevex.Core.Framework.Primitives.Mesh
{
	/// <summary>
	/// A mesh which lives on PartPieces.
	/// </summary>
	public partial class PartMesh
	{
		#region public methods

		public double GetSurfaceArea()
		{
			double area = 0;
			foreach (TriStripFace face in TriStripFaceList)
			{
				foreach (TriStrip strip in face.StripData)
				{
					// A strip with fewer than 3 vertices gives a negative or zero bound, so it
					// adds no area.
					for (int j = 0; j < strip.vertexList.Count - 2; j++)
					{
						Polygon3 triFacet = new Polygon3();
						for (int i = 0; i < 3; i++)
						{
							// Triangle strips alternate their winding. On even j the three points
							// are taken in reverse (j+2, j+1, j), on odd j in order. The area uses
							// only the length of the cross product, so the winding never changes
							// the result.
							int k = j % 2 == 0 ? 2 - i : i;
							int globalVertexIndex = strip.vertexList[j + k];
							int positionIndex = Vertex2PositionMap[globalVertexIndex];
							triFacet.point[i] = PositionList[positionIndex];
						}
						// Area = 1/2 * (P2 - P0) X (P2 - P1)
						// Where X denotes the cross product.
						Vector3d a = new Vector3d(triFacet.point[1].x - triFacet.point[0].x,
							triFacet.point[1].y - triFacet.point[0].y,
							triFacet.point[1].z - triFacet.point[0].z);
						Vector3d b = new Vector3d(triFacet.point[2].x - triFacet.point[0].x,
							triFacet.point[2].y - triFacet.point[0].y,
							triFacet.point[2].z - triFacet.point[0].z);
						// For example, points (0,0,0), (1,0,0) and (0,1,0) give a cross product of
						// length 1, so the area is 0.5.
						area += 0.5 * a.Cross(b).Length();
					}
				}
			}
			return area;
		}

		#endregion

		#region private methods

		/// <summary>
		/// In the process of every faceted body we end up with vertices that are so close to eachother as not to need both of them.
		/// These end up messing up the eventual drill holes as well as taking up space for no reason.
		/// This function will take a list of 3d points and weld any of the points that are too close together to eachother
		/// (where too close is a function of both the closeness of the points and the size of the common tolerance)
		/// </summary>
		/// <param name="coord3fList">IN/OUT list of points that will be welded as a result of this function.</param>
		/// <param name="indexMap">IN/OUT currently active vertex index maps affected by this weld.  Must point exactly into the coord3fList.</param>
		/// <remarks>
		/// WARNING: The index maps provided MUST point exactly into the coord3fList provided.  Otherwise we will only catch points that we find in it.
		/// This function will change the number of points held in the coord3fList provided, and will sift all of the other provided preconfigured indexMaps to point at the appropriate locations in them.
		/// </remarks>
		/// <param name="tolerance">the tolerance within which two points are deemed the same point</param>
		private static void WeldCoord3fListAndVertexMap(IList<Coords3f> coord3fList,
			IList<int> vertexMap,
			List<List<int>> otherVertexMaps,
			double tolerance) //Solidworks uses 1e-08
		{
			//A temporary list with which we can store the data while we sort and weed out points that are too close together
			List<Coords3fWithIndex> coords3fWithIndexList = new List<Coords3fWithIndex>();
			//a temporary dictionary which we can use to replay where we moved to after the sort.
			Dictionary<uint, Coords3fWithIndex> lookupDict = new Dictionary<uint, Coords3fWithIndex>();

			//A temporary list of the points we will ultimately end up keeping that is a cleaner copy of the old list.
			List<Coords3f> cleanList = new List<Coords3f>();

			int uncleanCount = coord3fList.Count;
			// An empty point list or an empty primary map leaves everything untouched. Every later
			// step needs at least one point.
			if (uncleanCount == 0 || vertexMap.Count == 0)
				return;

			// track which points we are concerned with
			var pIndicesContained = new HashSet<int>();
			foreach(var index in vertexMap)
				pIndicesContained.Add(index);

			// The other maps add their indices to the kept set and are rewritten below. Without
			// this, edge indices would point at old slots after the list shrinks.
			if (otherVertexMaps != null)
			{
				foreach (var vertexMapInList in otherVertexMaps)
				{
					foreach (var index in vertexMapInList)
						pIndicesContained.Add(index);
				}
			}

			//populate the vertex list with the coordinates (no need to copy because since this is a struct it's already value based.
			Coords3fWithIndex newCoords3fWithIndex = new Coords3fWithIndex();
			// Only points referenced by some map are copied. Points that nothing references are
			// dropped from the welded list.
			for (int i = 0; i < uncleanCount; i++)
			{
				if (pIndicesContained.Contains(i))
				{
					var coord = coord3fList[i];
					newCoords3fWithIndex = new Coords3fWithIndex(coord.x, coord.y, coord.z, i);
					coords3fWithIndexList.Add(newCoords3fWithIndex);
				}
			}
			uncleanCount = coords3fWithIndexList.Count;

			//sort the vertex list as dictated by the icomparer of the points class
			coords3fWithIndexList.Sort(new Coords3fWithIndex.Comparer());

			//add the zeroth point to the clean list (if there were more points we would have exited early)
			cleanList.Add(coords3fWithIndexList[0].coord);

			//examine all the remaining points in succession
			bool enoughOfAMatchFound;
			bool pointWasWithinTolerance;
			int searchDistance;
			Coords3f otherPoint;

			float distance;
			Coords3fWithIndex tempCoords3fWithIndex;


			for (int i = 1; i < uncleanCount; i++)
			{
				//assume the point does not have a match to start out with.
				enoughOfAMatchFound = false;
				pointWasWithinTolerance = false;
				searchDistance = 1;

				//grab the new point we want to determine if there's a match for
				Coords3f newPoint = coords3fWithIndexList[i].coord;

				//as long as we didn't find a match, and there's reason to keep looking
				while (!pointWasWithinTolerance && !enoughOfAMatchFound)
				{
					// Walks backwards through the sorted list from the current point. A point
					// merges with the first earlier point that lies within tolerance on all three
					// axes.
					otherPoint = coords3fWithIndexList[i - searchDistance].coord;

					distance = Math.Abs(otherPoint.x - newPoint.x);
					//the further we go down the list, the stricter we have to be about our check.
					if ((distance < tolerance) && (Math.Abs(otherPoint.y - newPoint.y) < tolerance) && (Math.Abs(otherPoint.z - newPoint.z) < tolerance))
					{
						pointWasWithinTolerance = true;
					}
					else
					{
						searchDistance++;
						//if we've run off the end of the list or we are too far away -- stop it, we're done.
						if ((searchDistance >= i) || (distance > tolerance))
						{
							enoughOfAMatchFound = true;
						}
					}
				}
				//if there was essentially a match, place the match in there.
				if (pointWasWithinTolerance)
				{
					// The merged point takes the coordinates of the point it matched but keeps its
					// own original index. Later points that match it therefore reach the same
					// survivor, so chains of close points collapse onto one.
					tempCoords3fWithIndex.coord.x = coords3fWithIndexList[i - searchDistance].coord.x;
					tempCoords3fWithIndex.coord.y = coords3fWithIndexList[i - searchDistance].coord.y;
					tempCoords3fWithIndex.coord.z = coords3fWithIndexList[i - searchDistance].coord.z;
					tempCoords3fWithIndex.index = coords3fWithIndexList[i].index;

					coords3fWithIndexList[i] = tempCoords3fWithIndex;
				}
				//if not, add it to our clean list.
				else
					cleanList.Add(newPoint);
			}

			//at this point cleanList contains our pruned list of points, and coords3fWithIndexList has a sorted version of the old points attached to original indices.

			//We have to load this into a dictionary we can examine by index to figure out where this is going to jump
			for (int i=0; i<uncleanCount; i++)
				lookupDict.Add((uint)(coords3fWithIndexList[i].index), coords3fWithIndexList[i]);

			//that will let us find the indexes to move to and reload the vertex map with the mapped indices.

			//note -- the sort will also have sorted the cleanList
			coord3fList.Clear();

			//put all the clean points back into the original list to overwrite that list and get it cleaned up.
			for (int i = 0; i < cleanList.Count; i++)
			{
				Coords3f coord = cleanList[i];
				coord3fList.Add(coord);
			}


			//walk the whole vertex map
			for (int i = 0; i < vertexMap.Count; i++)
			{
				//pull out the index
				int theIndex = vertexMap[i];
				//pull out the corresponding point from the lookupDict (what used to live at that index before sorting)
				Coords3f nextCoord = lookupDict[(uint)theIndex].coord;
				//find where that point now lives after cleaning.
				int newIndex = cleanList.BinarySearch(nextCoord, new Coords3f.Comparer());
				//if it's overflowing print a string to the console.
                if (newIndex >= coord3fList.Count)
				{
					Console.WriteLine("Overflow at " + theIndex);
				}
				//update our vertex map to have it point to the appropriate location in the clean list.
				vertexMap[i] = newIndex;
			}

			if (otherVertexMaps != null)
			{
				foreach(var vertexMapInList in otherVertexMaps)
				{
					for (int i = 0; i < vertexMapInList.Count; i++)
					{
						//pull out the index
						int theIndex = vertexMapInList[i];
						//pull out the corresponding point from the lookupDict (what used to live at that index before sorting)
						Coords3f nextCoord = lookupDict[(uint)theIndex].coord;
						//find where that point now lives after cleaning.
						int newIndex = cleanList.BinarySearch(nextCoord, new Coords3f.Comparer());
						//if it's overflowing print a string to the console.
						if (newIndex >= coord3fList.Count)
						{
							Console.WriteLine("Overflow at " + theIndex);
						}
						//update our vertex map to have it point to the appropriate location in the clean list.
						vertexMapInList[i] = newIndex;
					}
				}
			}
		}

		private static uint GetHash(Coords3f p1)
		{
			// Weighted sum of the three floats cast to uint. Nearby points can land on different
			// hashes and far points can collide, so a hash hit is re-checked with
			// IsWithinTolerance. The origin (0,0,0) hashes to 0.
			return (uint)(p1.x * 179425017f + p1.y * 373587683f + p1.z * 776531399f);
		}

		/// <summary>
		/// Only positions are scaled. Normals are left as they are.
		/// </summary>
		public void Scale(float factor)
		{
			List<Coords3f> tempList = new List<Coords3f>();
			tempList.AddRange(PositionList);
			PositionList.Clear();
			foreach (Coords3f point in tempList)
			{
				PositionList.Add(new Coords3f(point.x * factor, point.y * factor, point.z * factor));
			}
		}


		/// <summary>
		/// Reports the first NaN or infinite value found, checking positions before normals.
		/// </summary>
		public bool MeshHasNaN()
		{
			foreach (Coords3f point in PositionList)
			{
				if (float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z))
				{
					Console.WriteLine("Point NaN");
					return true;
				}
				else if (float.IsInfinity(point.x) || float.IsInfinity(point.y) || float.IsInfinity(point.z))
				{
					Console.WriteLine("Point Infinity");
					return true;
				}

			}

			foreach (Coords3f normal in NormalList)
			{
				if (float.IsNaN(normal.x) || float.IsNaN(normal.y) || float.IsNaN(normal.z))
				{
					Console.WriteLine("Normal NaN");
					return true;
				}
				else if (float.IsInfinity(normal.x) || float.IsInfinity(normal.y) || float.IsInfinity(normal.z))
				{
					Console.WriteLine("Normal Infinity");
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Works on a copy and returns it, so this mesh is never changed. When any position or
		/// normal is NaN or infinite, the copy comes back unwelded.
		/// </summary>
		public PartMesh WeldVertices(double toleranceInMeters)
		{
			var partMesh = Copy();

			// if the mesh has NaN values, then welding fails, so stop processing it
			if (MeshHasNaN())
			{
				return partMesh;
			}

			var edgePositionIndices = partMesh.EdgeList.Select(edgeCurve => edgeCurve.EdgePositionIndices).ToList();
			
			// Weld positions prior to mapping dictionary calculation, since welding updates position indices
			WeldCoord3fListAndVertexMap(partMesh.PositionList, partMesh.Vertex2PositionMap, edgePositionIndices, toleranceInMeters);

			// Weld normals
			WeldCoord3fListAndVertexMap(partMesh.NormalList, partMesh.Vertex2NormalMap, null, 0.000001D);

			Dictionary<int, int> vertices2VerticesDict = new Dictionary<int, int>();

			var hashToIndex = new Dictionary<uint, int>();
			var resultPositionMap = new List<int>();
			var resultNormalMap = new List<int>();

			int count = 0;
			for (int i = 0; i < partMesh.Vertex2NormalMap.Count; i++)
			{
				var positionProp = partMesh.PositionList[partMesh.Vertex2PositionMap[i]];
				var normalProp = partMesh.NormalList[partMesh.Vertex2NormalMap[i]];

				//potentially a bad idea ==========

				uint hash = PartMesh.GetHash(positionProp) + PartMesh.GetHash(normalProp);
				bool matchFound = hashToIndex.ContainsKey(hash);

				bool profileMatches = true;
				if (matchFound)
				{
					var prev = hashToIndex[hash];
					var p1 = partMesh.PositionList[resultPositionMap[prev]];
					var n1 = partMesh.NormalList[resultNormalMap[prev]];

					profileMatches = PartMesh.IsWithinTolerance(toleranceInMeters, positionProp, normalProp, p1, n1);
				}

				int value = count;
				// On a hash hit whose profile differs, a new vertex is still added, but the hash
				// keeps pointing at the first vertex. Later matches are then only tested against
				// that first vertex.
				if (matchFound && profileMatches)
				{
					value = hashToIndex[hash];
				}
				else
				{
					resultPositionMap.Add(partMesh.Vertex2PositionMap[i]);
					resultNormalMap.Add(partMesh.Vertex2NormalMap[i]);
					if (!matchFound)
					{
						hashToIndex.Add(hash, count);
						value = count;
					}
					count++;
				}

				// Maps each old vertex id to its new, compacted id. The strips below are rewritten
				// through it, so every strip index must be below Vertex2NormalMap.Count.
				vertices2VerticesDict.Add(i, value);
			}

			foreach (TriStripFace face in partMesh.TriStripFaceList)
			{
				foreach (TriStrip strip in face.StripData)
				{
					for (int j = 0; j < strip.vertexList.Count; j++)
					{
						strip.vertexList[j] = vertices2VerticesDict[strip.vertexList[j]];
					}
				}
			}

			partMesh.Vertex2PositionMap.Clear();
			partMesh.Vertex2PositionMap.AddRange(resultPositionMap);
			partMesh.Vertex2NormalMap.Clear();
			partMesh.Vertex2NormalMap.AddRange(resultNormalMap);

			return partMesh;
		}

		/// <summary>
		/// checks if theprovided points and Coords echo that they are within a given tolerance of eachother.
		/// </summary>
		private static bool IsWithinTolerance(double tolerance,
			Coords3f posn1, Coords3f norm1,
			Coords3f posn2, Coords3f norm2)
		{
			// Uses open intervals, so a difference exactly equal to the tolerance counts as
			// different. The same tolerance is applied to the normal components.
			if (posn2.x <= posn1.x - tolerance || posn2.x >= posn1.x + tolerance)
				return false;
			if (posn2.y <= posn1.y - tolerance || posn2.y >= posn1.y + tolerance)
				return false;
			if (posn2.z <= posn1.z - tolerance || posn2.z >= posn1.z + tolerance)
				return false;

			if (norm2.x <= norm1.x - tolerance || norm2.x >= norm1.x + tolerance)
				return false;
			if (norm2.y <= norm1.y - tolerance || norm2.y >= norm1.y + tolerance)
				return false;
			if (norm2.z <= norm1.z - tolerance || norm2.z >= norm1.z + tolerance)
				return false;

			return true;
		}


		#endregion

		#region Serialize

		public void ReadXml(XmlReader reader, Version cadDocVersion)
		{
			// Check xmlns attribute & version
			String xmlns = reader.GetAttribute("v");
			if (reader.MoveToAttribute("partMeshType"))
				PartMeshType = (PartMeshType)reader.ReadContentAsInt();

			reader.MoveToAttribute("faceCount");
			int faceCount = reader.ReadContentAsInt();
			// Files saved at this version or earlier keep the counts and index maps as attributes
			// and the faces as MeshData elements. Later files use child elements.
			if (cadDocVersion <= new Version("2.0.0.2073"))
			{
				reader.MoveToAttribute("positionCount");
				int positionCount = reader.ReadContentAsInt();
				PrimitiveHelpers.ReadListOfCoords3f(reader, positionCount, PositionList, cadDocVersion);

				reader.MoveToAttribute("normalCount");
				int normalCount = reader.ReadContentAsInt();
				PrimitiveHelpers.ReadListOfCoords3f(reader, normalCount, NormalList, cadDocVersion);

				reader.MoveToAttribute("positionMap");
				PrimitiveHelpers.ReadListOfInts(reader, Vertex2PositionMap, cadDocVersion);

				reader.MoveToAttribute("normalMap");
				PrimitiveHelpers.ReadListOfInts(reader, Vertex2NormalMap, cadDocVersion);

				reader.MoveToElement();
				if (reader.ReadToDescendant("MeshData"))
				{
					do
					{
						Color4f color = null;
						if (reader.MoveToAttribute("color"))
						{
							double[] colorKomponents = (double[])reader.ReadContentAs(typeof(double[]), null);
							if (colorKomponents.Length == 3)
								color = new Color4f(colorKomponents[0], colorKomponents[1], colorKomponents[2]);
							else if (colorKomponents.Length == 4)
								color = new Color4f(colorKomponents[0], colorKomponents[1], colorKomponents[2], colorKomponents[3]);
						}

						TriStripFace face;
						if (color != null)
							face = new TriStripFace(color) { HasColorAttribute = true };
						else
							face = new TriStripFace(Color4f.DefaultColor) { HasColorAttribute = false };

						face.FacePid = -1;
						if (reader.MoveToAttribute("facePid"))
						{
							face.FacePid = reader.ReadContentAsInt();
						}

						face.ReadXml(reader);
						TriStripFaceList.Add(face);
					}
					while (reader.ReadToNextSibling("MeshData"));

					// Throws when the number of faces read differs from the stored faceCount.
					if (TriStripFaceList.Count != faceCount)
						throw new Exception("MeshData node count does not match the faceCount.");
				}
			}
			else
			{
				reader.MoveToAttribute("positionCount");
				int positionCount = reader.ReadContentAsInt();

				reader.MoveToAttribute("normalCount");
				int normalCount = reader.ReadContentAsInt();

				// <E ...> doesn't show for parts, but does for solid assy & solid body
				// Old Assembly saves always have SharableMeshData, new ones don't
				reader.MoveToElement();
				if (reader.ReadToDescendant("Positions"))
				{
					if (!reader.IsEmptyElement)
						PrimitiveHelpers.ReadListOfCoords3f(reader, positionCount, PositionList, cadDocVersion);
					if (reader.ReadToNextSibling("Normals"))
					{
						if (!reader.IsEmptyElement)
							PrimitiveHelpers.ReadListOfCoords3f(reader, normalCount, NormalList, cadDocVersion);
						if (reader.ReadToNextSibling("PositionMap"))
						{
							if (!reader.IsEmptyElement)
								PrimitiveHelpers.ReadListOfInts(reader, Vertex2PositionMap, cadDocVersion);

							if (reader.ReadToNextSibling("NormalMap"))
							{
								if (!reader.IsEmptyElement)
									PrimitiveHelpers.ReadListOfInts(reader, Vertex2NormalMap, cadDocVersion);

								// WriteXml always writes v="1", so the presence of that attribute
								// selects the compact M/F face format.
								ReadTriStrips(reader, faceCount, xmlns != null);

								ReadEdgeCurves(reader);
							}
						}
					}
				}
			}
		}

		private void ReadStripFace(XmlReader reader, Color4f color)
		{
			TriStripFace face = new TriStripFace();

			// A colour passed in comes from the enclosing M. Without one, the face's own c
			// attribute is used, and if that is also absent the face is marked as having no
			// colour.
			if (color != null)
			{
				// Saw Mesh Tags that explicitly defined //
				face.HasColorAttribute = true;
				face.Color = color;
			}
			else
			{
				string colorStr = reader.GetAttribute("c");
				if (null == colorStr)
				{
					// Saw no mesh tag - no explicit color defined
					face.HasColorAttribute = false;
				}
				else
				{
					color = ParseColor(colorStr);
					face.HasColorAttribute = true;
					face.Color = color;
				}
			}
			reader.MoveToAttribute("p");
			face.FacePid = reader.ReadContentAsInt();

			face.SetXmlValue(reader.ReadElementString());
			TriStripFaceList.Add(face);
		}

		private void ReadTriStrips(XmlReader reader, int theFaceCount, bool isLaterVersion)
		{
			if (isLaterVersion)
			{
				// Reads until the end tag of SharableMeshData or Body. Faces appear either alone
				// as F or grouped under M with a shared colour.
				while (!(reader.NodeType == XmlNodeType.EndElement && (reader.Name == "SharableMeshData" || reader.Name == "Body")))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						if (reader.Name == "M")
						{
							// Within an M group, every child F gets the group colour, which takes
							// precedence over any colour on the F itself.
							Color4f color = ParseColor(reader.GetAttribute("c"));
							reader.ReadToDescendant("F");
							do
							{
								ReadStripFace(reader, color);
							} while (reader.ReadToNextSibling("F"));
						}
						else if (reader.Name == "F")
						{
							ReadStripFace(reader, null);
						}
						else if (reader.Name == "E")
						{
							// Finished with TriStrips. Time to read edges
							return;
						}
					}
					reader.Read();
				}

				if (TriStripFaceList.Count != theFaceCount)
					throw new Exception("MeshData node count does not match the faceCount.");

			}
			// Old Format
			else if(reader.ReadToNextSibling("MeshData"))
			{				
				do
				{
					Color4f color = null;
					if (reader.MoveToAttribute("color"))
					{
						double[] colorKomponents = (double[])reader.ReadContentAs(typeof(double[]), null);
						if (colorKomponents.Length == 3)
							color = new Color4f(colorKomponents[0], colorKomponents[1], colorKomponents[2]);
						else if (colorKomponents.Length == 4)
							color = new Color4f(colorKomponents[0], colorKomponents[1], colorKomponents[2], colorKomponents[3]);
					}

					TriStripFace face;
					if (color != null)
						face = new TriStripFace(color) { HasColorAttribute = true };
					else
						face = new TriStripFace(Color4f.DefaultColor) { HasColorAttribute = false };

					face.FacePid = -1;
					if (reader.MoveToAttribute("facePid"))
					{
						face.FacePid = reader.ReadContentAsInt();
					}

					face.ReadXml(reader);
					TriStripFaceList.Add(face);
				} while (reader.ReadToNextSibling("MeshData"));

				if (TriStripFaceList.Count != theFaceCount)
					throw new Exception("MeshData node count does not match the faceCount.");
			}

		}

		private void ReadEdgeCurve(XmlReader reader)
		{
			EdgeCurve edgeCurve = new EdgeCurve();

			reader.MoveToAttribute("p");
			edgeCurve.EdgePid = reader.ReadContentAsInt();
			edgeCurve.ReadXml(reader);

			EdgeList.Add(edgeCurve);
		}

		private void ReadEdgeCurves(XmlReader reader)
		{
			if (reader.Name == "E")
			{
				do
				{
					ReadEdgeCurve(reader);
				} while (reader.ReadToNextSibling("E"));
			}
		}


		private static Color4f ParseColor(string colorText)
		{
			string[] tokens = colorText.Split(' ');

			// Three tokens give RGB, otherwise the first four give RGBA. Invariant culture keeps
			// '.' as the decimal separator in every locale. Fewer than three tokens throws.
			if (tokens.Length == 3)
			{
				return new Color4f(
					double.Parse(tokens[0], CultureInfo.InvariantCulture),
					double.Parse(tokens[1], CultureInfo.InvariantCulture),
					double.Parse(tokens[2], CultureInfo.InvariantCulture));
			}
			return new Color4f(
				double.Parse(tokens[0], CultureInfo.InvariantCulture),
				double.Parse(tokens[1], CultureInfo.InvariantCulture),
				double.Parse(tokens[2], CultureInfo.InvariantCulture),
				double.Parse(tokens[3], CultureInfo.InvariantCulture));
		}


		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("v", "1");

			writer.WriteStartAttribute("partMeshType");
			writer.WriteValue((int)PartMeshType);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("faceCount");
			writer.WriteValue(TriStripFaceList.Count);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("positionCount");
			writer.WriteValue(PositionList.Count);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("normalCount");
			writer.WriteValue(NormalList.Count);
			writer.WriteEndAttribute();

			PrimitiveHelpers.WriteListOfCoords3f(writer, "Positions", PositionList);
			PrimitiveHelpers.WriteListOfCoords3f(writer, "Normals", NormalList);
			PrimitiveHelpers.WriteListOfInts(writer, "PositionMap", Vertex2PositionMap);
			PrimitiveHelpers.WriteListOfInts(writer, "NormalMap", Vertex2NormalMap);


			WriteTristrips(writer);

			WriteEdgeCurves(writer);
		}
		private void WriteTristrips(XmlWriter writer)
		{
			ListMap<Color4f, TriStripFace> colorFaceMap = new ListMap<Color4f, TriStripFace>(TriStripFaceList.Count);

			List<TriStripFace> noColorFaces = new List<TriStripFace>();

			foreach (TriStripFace face in TriStripFaceList)
			{
				if (face.HasColorAttribute)
				{
					colorFaceMap.Add(face.Color, face);
				}
				else
				{
					noColorFaces.Add(face);
				}
			}


			// A colour used by one face is written as a single F with its own c. Faces that share
			// a colour are grouped under one M. Uncoloured faces come last, so reading back can
			// change the face order from TriStripFaceList.
			foreach (var color in colorFaceMap.Keys)
			{
				List<TriStripFace> faces = colorFaceMap.GetList(color);
				if (faces.Count == 1)
				{
					WriteStripFace(writer, faces[0], color);
				}
				else
				{
					writer.WriteStartElement("M");
					writer.WriteAttributeString("c", color.ToString());
					foreach (TriStripFace face in faces)
					{
						WriteStripFace(writer, face, null);
					}
					writer.WriteEndElement();
				}
			}

			foreach (TriStripFace face in noColorFaces)
			{
				WriteStripFace(writer, face, null);
			}


		}

		private static void WriteStripFace(XmlWriter writer, TriStripFace stripFace, Color4f color)
		{
			writer.WriteStartElement("F");
			if (color != null)
			{
				writer.WriteAttributeString("c", color.ToString());
			}
			writer.WriteAttributeString("p", stripFace.FacePid.ToString(CultureInfo.InvariantCulture));
			stripFace.WriteXmlElementValue(writer);
			writer.WriteEndElement();
		}

		private void WriteEdgeCurves(XmlWriter writer)
		{
			foreach (EdgeCurve edgeCurve in EdgeList)
			{
				writer.WriteStartElement("E");
				writer.WriteAttributeString("p", edgeCurve.EdgePid.ToString(CultureInfo.InvariantCulture));
				edgeCurve.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		
		#endregion

		public void compressPositionsAndNormals()
		{
			List<int> newPositionMap = new List<int>();   // this is the map from the ordinal number of the id to the new vertex2position index
			List<int> newNormalMap = new List<int>();     // this is the map from the ordinal number of the id to the new vertex2normal index
			CompressedCoordList newPositionList = new CompressedCoordList();
			CompressedCoordList newNormalList = new CompressedCoordList();

			// compress positionList
			foreach (Coords3f pos in PositionList)
			{
				// The returned slot replaces every old index that pointed at this point, so equal
				// coordinates can end up sharing one entry.
				int retVal = newPositionList.AddCoord(pos);
				newPositionMap.Add(retVal);
			}

			// compress normalList
			foreach (Coords3f norm in NormalList)
			{
				int retVal = newNormalList.AddCoord(norm);
				newNormalMap.Add(retVal);
			}

			// update the vertex2position indices
			for (int i = 0; i < Vertex2PositionMap.Count; i++)
			{
				int oldIndex = Vertex2PositionMap[i];       // uncompressed position index
				int newIndex = newPositionMap[oldIndex];
				Vertex2PositionMap[i] = newIndex;
			}

			// update the vertex2normal indices
			for (int i = 0; i < Vertex2NormalMap.Count; i++)
			{
				int oldIndex = Vertex2NormalMap[i];
				int newIndex = newNormalMap[oldIndex];
				Vertex2NormalMap[i] = newIndex;
			}

			// update the posiitonist
			PositionList.Clear();
			for (int i = 0; i < newPositionList.Count; i++)
			{
				ImmutablePrimitiveCoord cord = newPositionList.GetCoord(i);
				Coords3f pos = new Coords3f(cord.X, cord.Y, cord.Z);
				PositionList.Add(pos);
			}

			// update the normalist
			NormalList.Clear();
			for (int i = 0; i < newNormalList.Count; i++)
			{
				ImmutablePrimitiveCoord cord = newNormalList.GetCoord(i);
				Coords3f pos = new Coords3f(cord.X, cord.Y, cord.Z);
				NormalList.Add(pos);
			}
		}

		public void CompressAndMergeFaceAndEdgeIndices(bool joinVertexData)
		{
			// Welding here always uses a fixed 1e-6 for both positions and normals.
			double tolerance = 0.000001d;
			var edgePositionIndices = EdgeList?.Select(edgeCurve => edgeCurve.EdgePositionIndices).ToList();
			WeldCoord3fListAndVertexMap(PositionList, Vertex2PositionMap, edgePositionIndices, tolerance);
			WeldCoord3fListAndVertexMap(NormalList, Vertex2NormalMap, null, tolerance);

			//Below here, the code was a more optimal version of Primitives.CompressWithPositionNormalIndexPairs.
			//It will collapse the vertex data down from the global info to whatever it needs, as well as shrinking the lists where appropriate.

			//This has been simplified a bit for serialization because we have other mechanisms that are executed when we do in memory manipulation of this mesh so we only need this for serialize/deserialize.

			//There is duplicated code between here and the Primitives version.  We want this to go as fast as it can, but we want to guarantee correct behavior between the two things.
			//As a result I'm leaving this copy here instead of a per vertex basis.

			if (joinVertexData)
			{
				//While it doesn't necessarily make sense to talk about a face being subset of a mesh object I am reusing that term here.
				List<int> newPositionMap = new List<int>(); // this is the map from the id to the new vertex2position index
				List<int> newNormalMap = new List<int>(); // continue on to normal...
				Dictionary<int, int> newVertexIndexMap = new Dictionary<int, int>();
				List<int> newFaceVertexMap = new List<int>();

				foreach (TriStripFace face in TriStripFaceList)
				{
					// The lookup is reset per face, so vertices are never shared between faces.
					// Within a face it is keyed by position only, so the first normal seen for a
					// position is kept.
					newVertexIndexMap.Clear();
					foreach (TriStrip strip in face.StripData)
					{
						newFaceVertexMap.Clear();
						foreach (int index in strip.vertexList)
						{
							int posIndex = Vertex2PositionMap[index];
							int normIndex = Vertex2NormalMap[index];

							if (!newVertexIndexMap.TryGetValue(posIndex, out int newFaceVertexIndex))
							{
								newFaceVertexIndex = newPositionMap.Count;
								newVertexIndexMap.Add(posIndex, newFaceVertexIndex);
								newPositionMap.Add(posIndex);
								newNormalMap.Add(normIndex);
							}

							newFaceVertexMap.Add(newFaceVertexIndex);
						}
						
						strip.vertexList.Clear();
						strip.vertexList.AddRange(newFaceVertexMap);
					}
				}
				Vertex2PositionMap.Clear();
				Vertex2PositionMap.AddRange(newPositionMap);

				Vertex2NormalMap.Clear();
				Vertex2NormalMap.AddRange(newNormalMap);
			}
		}


		public void MergeFaceIndices()
		{
			List<int> newPositionMap = new List<int>();		// this is the map from the id to the new vertex2position index
			List <int> newNormalMap = new List<int>();		// continue on to normal...
			Dictionary<int, int> newVertexIndexMap = new Dictionary<int, int>();
			List<int> newFaceVertexMap = new List<int>();

			foreach (TriStripFace face in TriStripFaceList)
			{
				// Same rule as in CompressAndMergeFaceAndEdgeIndices: one vertex per position per
				// face, and the first normal wins.
				newVertexIndexMap.Clear();
				foreach (TriStrip strip in face.StripData )
				{
					newFaceVertexMap.Clear();
					foreach (int index in strip.vertexList)
					{
						int posIndex = Vertex2PositionMap[index];
						int normIndex = Vertex2NormalMap[index];

						int newFaceVertexIndex;
						if (!newVertexIndexMap.TryGetValue(posIndex, out newFaceVertexIndex))
						{
							newFaceVertexIndex = newPositionMap.Count;
							newVertexIndexMap.Add(posIndex, newFaceVertexIndex);
							newPositionMap.Add(posIndex);
							newNormalMap.Add(normIndex);
						}

						newFaceVertexMap.Add(newFaceVertexIndex);
					}

					strip.vertexList.Clear();
					strip.vertexList.AddRange(newFaceVertexMap);
				}
			}

			Vertex2PositionMap.Clear();
			Vertex2PositionMap.AddRange(newPositionMap);

			Vertex2NormalMap.Clear();
			Vertex2NormalMap.AddRange(newNormalMap);
		}

		private void DebugPartMesh(string str)
		{
			TextWriter tw = new StreamWriter(@"D:\Selmevex\debug_partMesh.txt", true);

			tw.WriteLine("=====================================");
			tw.WriteLine(str);
			tw.WriteLine("=====================================");

			tw.WriteLine(@"PartMesh Total Memory usage: " + MeshMemoryUsage);

			tw.WriteLine(@"positionList.count = " + PositionList.Count);
			tw.WriteLine(@"normalList.count = " + NormalList.Count);
			tw.WriteLine(@"vertex2positionMap.count = " + Vertex2PositionMap.Count);
			tw.WriteLine(@"vertex2normalMap.count = " + Vertex2NormalMap.Count);
			tw.WriteLine(@"TriStripFaceList.count = " + TriStripFaceList.Count);
			foreach (TriStripFace face in TriStripFaceList)
			{
				tw.WriteLine(@"face id = " + face.FacePid);
				tw.WriteLine(@"face.color = " + face.Color);
				tw.Write(@"    has " + face.StripData.Count + " triStrips");
				int numTriangles = face.StripData.Sum(triStrip => triStrip.vertexList.Count - 2);
				tw.WriteLine(@" representing " + numTriangles + " facets.");

				foreach (TriStrip triStrip in face.StripData)
				{
					tw.Write("          ");
					foreach (int index in triStrip.vertexList)
					{
						tw.Write(index + "  ");
					}
					tw.WriteLine();
				}
			}
			tw.WriteLine(@"************************************");

			tw.Close();
		}

		private int getVertex2PosNormFaceIndex(int posId, int normId, int faceId, CompressedIntPairList posIdFaceIdPairList)
		{
			int newFaceVertexIndex = posIdFaceIdPairList.AddPair(posId, faceId);
			// The pair list returns its count for a new (position, face) pair. Only then are new
			// map entries appended, so both maps stay aligned with the returned index.
			if (newFaceVertexIndex == Vertex2PositionMap.Count)
			{
				Vertex2PositionMap.Add(posId);
				Vertex2NormalMap.Add(normId);
			}
			return newFaceVertexIndex;
		}

		public void Compress()
		{
			Primitives primitives = ToPrimitives();
			primitives.CompressWithPositionNormalIndexPairs();
			PopulateFaceDataFromPrimitives(primitives);
		}

		public uint GetLargestFaceId()
		{
			uint max = 0;
			foreach (TriStripFace face in TriStripFaceList)
			{
				// The comparison is done in long, so a FacePid of -1 is never larger. An empty
				// list or only negative ids give 0.
				if (max < face.FacePid)
				{
					max = (uint)face.FacePid;
				}
			}

			return max;
		}

		private void PopulateFaceDataFromPrimitives(Primitives primitives)
		{
			// Wipe next layer data and prepare for refill
			PositionList.Clear();
			NormalList.Clear();
			Vertex2PositionMap.Clear();
			Vertex2NormalMap.Clear();

			CompressedIntPairList posIdFaceIdPairList = new CompressedIntPairList();

			// Staple the Vertex2PositionMap/Vertex2NormalMap together with the face ID
			//   and fill the PositionList and NormalList

			// Put the primitives's position list into the partPiece
			for (int i = 0; i < primitives.VertexCount; i++)
			{
				PositionList.Add(primitives.GetVertex(i).ToCoords3f());
			}

			// Put the primitives's normal list into the partPiece
			for (int i = 0; i < primitives.NormalCount; i++)
			{
				NormalList.Add(primitives.GetNormal(i).ToCoords3f());
			}

			// Loop through the primitives's primitive groups
			int faceCount = 0;
			foreach (PrimitiveGroup primGrp in primitives.PrimitiveGroups)
			{
				// Groups are matched to faces by order. There must be exactly one group per face,
				// otherwise this throws.
				if (faceCount >= TriStripFaceList.Count)
				{
					throw new Exception("Number of primitive groups disagrees with number of faces");
				}

				TriStripFace face = TriStripFaceList[faceCount];

				// Lose the old stripData
				face.StripData.Clear();

				// Groups of any other type leave the face with no strips.
				if (primGrp.GroupPrimitiveType == PrimitiveType.TrianglesWithNormals)
				{
					// This loop processes one tristrip at a time
					foreach (IList<int> indexList in primGrp.VertexIndexData)
					{
						TriStrip tristrip = new TriStrip();

						// Walk down the primitive's indices array - each iteration is 2 ints - one for position and one for the normal,
						//   they are interleaved in the array
						for (int j = 0; j < indexList.Count; j += 2)
						{
							// Indices are interleaved with the normal first, then the position.
							// Reading them in the other order would swap the two maps.
							int normalIndex = indexList[j];
							int positionIndex = indexList[j + 1];

							// faceVertexIndex is the new triangle vertex index.  I'm using this function
							//   to simultaneously create it and insert entries/indices in the 
							//   Vertex2PositionMap/Vertex2NormalMap
							int faceVertexIndex = getVertex2PosNormFaceIndex(positionIndex, normalIndex, faceCount, posIdFaceIdPairList);

							tristrip.vertexList.Add(faceVertexIndex);
						}
						// Add the new tristrip to to the face's stripdata
						face.StripData.Add(tristrip);
					}
				}

				faceCount++;
			}

			// Make sure we used all the primitive groups
			if (faceCount != TriStripFaceList.Count)
			{
				throw new Exception("Number of primitive groups disagrees with number of faces");
			}
		}
	}
}
