/*
 * Reads and writes lists of 3D float coordinates, integer lists and single double points as
 * whitespace-separated text in XML. Callers pass the document version so documents at or below
 * 2.0.0.2073 are parsed in one call as typed arrays, while newer ones stream the element text in
 * 4096-character chunks. The writers put a space after every value, and the streaming readers rely
 * on this because they only finish a value when they see whitespace. GetMostExtreme is a
 * standalone tolerant comparison of two coordinates.
 */
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Useful functions used by primitives
    /// </summary>
    public static class PrimitiveHelpers
    {
        public static void ReadListOfCoords3f(XmlReader inXmlReader, int inCoordCount, ICollection<Coords3f> outCoordsList, Version inCadDocVersion)
        {
            // The old path reads the reader's next attribute, not element text. Values are grouped
            // into x, y, z triples, and any one or two values left over at the end are dropped.
            if (inCadDocVersion <= new Version( "2.0.0.2073"))
            {
                // Must be special case where this is an old document
                // Use the original parsing
                inXmlReader.MoveToNextAttribute();
                float[] coords = (float[])inXmlReader.ReadContentAs(typeof(float[]), null);
                Coords3f curCoord = new Coords3f();
                for (int i = 0; i < coords.Length; i++)
                {
                    if (i % 3 == 0)
                        curCoord.x = coords[i];
                    else if (i % 3 == 1)
                        curCoord.y = coords[i];
                    else if (i % 3 == 2)
                    {
                        curCoord.z = coords[i];
                        outCoordsList.Add(curCoord);
                    }
                }
            }
            else
                ReadListOfCoords3f(inXmlReader, inCoordCount, outCoordsList);

            // The count includes any items already in the collection, so callers are expected to
            // pass an empty one.
            if (outCoordsList.Count != inCoordCount)
                throw new Exception("3D Coord count does not match the count " + inCoordCount + " in the CGX file.");
        }

        /// <summary>
        /// Compares x first, then y, then z, each with a tolerance of 1e-6, and returns p2 when all
        /// three are within tolerance. Example: p1=(1,5,0) and p2=(1.0000005,2,0) have x within
        /// tolerance, so y decides and p1 is returned.
        /// </summary>
        public static Coords3f GetMostExtreme(Coords3f p1, Coords3f p2)
        {
            // use some slop in case roundoff bumps us off
            if (p1.x > p2.x + 0.000001)
                return p1;
            else if (p1.x < p2.x - 0.000001)
                return p2;
            else if (p1.y > p2.y + 0.000001)
                return p1;
            else if (p1.y < p2.y - 0.000001)
                return p2;
            else if (p1.z > p2.z + 0.000001)
                return p1;
            else
                return p2;
        }

        public static void ReadListOfCoords3f(XmlReader inXmlReader, int inCoordCount, ICollection<Coords3f> outCoordsList)
        {
            // Moves from the start element onto its text content, which ReadValueChunk needs.
            inXmlReader.Read();
            const int chunkSize = 4096;
            char[] buffer = new char[chunkSize];
            Coords3f curCoord = new Coords3f();
            int coordCounter = 0;
            int numberRead = 0;
            string lastString = null;
            // A value cut by a chunk boundary is kept in lastString and put in front of the next
            // token. For example, "1.2" at the end of one chunk and "5 " at the start of the next
            // parse as 1.25.
            while ((numberRead = inXmlReader.ReadValueChunk(buffer, 0, chunkSize)) > 0)
            {
                int startIndex = 0;
                for (int i = 0; i < numberRead; ++i)
                {
                    if (Char.IsWhiteSpace(buffer[i]))
                    {
                        // Every whitespace character ends a value, so a last value with no
                        // whitespace after it is never parsed.
                        coordCounter++;
                        string valueString = new string(buffer, startIndex, i - startIndex);

                        if (lastString != null)
                        {
                            valueString = lastString + valueString;
                            lastString = null;
                        }
                        startIndex = i + 1;

                        if (coordCounter == 1)
                            curCoord.x = ReadCoord(valueString);
                        else if (coordCounter == 2)
                            curCoord.y = ReadCoord(valueString);
                        else if (coordCounter == 3)
                        {
                            curCoord.z = ReadCoord(valueString);

                            outCoordsList.Add(curCoord);
                            // Resetting the counter makes each group of three values form one
                            // coordinate.
                            coordCounter = 0;
                        }
                    }
                }
                if (startIndex <= numberRead - 1)
                    lastString = new string(buffer, startIndex, numberRead - startIndex);
            }
            // Moves past the end element so the caller continues after this list.
            inXmlReader.Read();

            if (outCoordsList.Count != inCoordCount)
                throw new Exception("3D Coord count does not match the count " + inCoordCount + " in the CGX file.");
        }

        /// <summary>
        /// Handles the special tokens that XmlConvert writes for infinite and NaN floats, which
        /// float.Parse with the invariant culture would not read in this form.
        /// </summary>
        private static float ReadCoord (string coordString)
        {
            if (coordString == "-INF")
                return Single.NegativeInfinity;
            else if (coordString == "INF")
                return Single.PositiveInfinity;
            else if (coordString == "NaN")
                return Single.NaN;
            else
                return float.Parse(coordString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The element name comes from inCoordsListAttrib. A space follows every value, including
        /// the last, so the streaming reader sees whitespace after every value.
        /// </summary>
        public static void WriteListOfCoords3f(XmlWriter inXmlWriter, String inCoordsListAttrib, IEnumerable<Coords3f> inCoordsList)
        {
            inXmlWriter.WriteStartElement(inCoordsListAttrib);

            foreach (Coords3f curCoord in inCoordsList)
            {
                inXmlWriter.WriteValue(curCoord.x);
                inXmlWriter.WriteWhitespace(" ");
                inXmlWriter.WriteValue(curCoord.y);
                inXmlWriter.WriteWhitespace(" ");
                inXmlWriter.WriteValue(curCoord.z);
                inXmlWriter.WriteWhitespace(" ");
            }
            inXmlWriter.WriteEndElement();
        }

        public static void ReadListOfInts(XmlReader inXmlReader, ICollection<int> outIntList, Version inCadDocVersion)
        {
            if (inCadDocVersion <= new Version("2.0.0.2073"))
            {
                int[] vertexIndices = (int[])inXmlReader.ReadContentAs(typeof(int[]), null);
                for (int i = 0; i < vertexIndices.Length; i++)
                    outIntList.Add(vertexIndices[i]);
            }
            else
            {
                // Unlike the coordinate reader, the whitespace character is appended to the token.
                // XmlConvert.ToInt32 trims it, and the StringBuilder carries a token across chunk
                // boundaries. No count is checked here.
                inXmlReader.Read();
                const int chunkSize = 4096;
                char[] buffer = new char[chunkSize];
                StringBuilder valueString = new StringBuilder();
                int numberRead = 0;
                while ((numberRead = inXmlReader.ReadValueChunk(buffer, 0, chunkSize)) > 0)
                {
                    for (int i = 0; i < numberRead; ++i)
                    {
                        valueString.Append(buffer[i]);

                        if (Char.IsWhiteSpace(buffer[i]))
                        {
                            string st = valueString.ToString();
                            outIntList.Add(System.Xml.XmlConvert.ToInt32(st));
                            valueString.Remove(0, valueString.Length);
                        }
                    }
                    Array.Clear(buffer, 0, chunkSize);
                }
                inXmlReader.Read();
            }
        }

        /// <summary>
        /// Writes a trailing space after each integer so ReadListOfInts finishes every value,
        /// including the last.
        /// </summary>
        public static void WriteListOfInts(XmlWriter inXmlWriter, String inListAttribute, IEnumerable<int> inIntList)
        {
            inXmlWriter.WriteStartElement(inListAttribute);

            foreach (int curInt in inIntList)
            {
                inXmlWriter.WriteValue(curInt);
                inXmlWriter.WriteWhitespace(" ");
            }
            inXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes an attribute, not an element, with three space-separated doubles.
        /// </summary>
        public static void WritePoint3d(XmlWriter inXmlWriter, String inPointAttrib, Vector3d point)
        {
            inXmlWriter.WriteStartAttribute(inPointAttrib);
            inXmlWriter.WriteValue(point.X);
            inXmlWriter.WriteWhitespace(" ");
            inXmlWriter.WriteValue(point.Y);
            inXmlWriter.WriteWhitespace(" ");
            inXmlWriter.WriteValue(point.Z);
            inXmlWriter.WriteWhitespace(" ");
            inXmlWriter.WriteEndAttribute();
        }

        /// <summary>
        /// The reader must be positioned where ReadContentAs returns the point text, such as on the
        /// attribute written by WritePoint3d. Any values after the first three are ignored, and
        /// fewer than three throw an index error.
        /// </summary>
        public static Vector3d ReadPoint3d(XmlReader inXmlReader)
        {
            double[] pt = (double[])inXmlReader.ReadContentAs(typeof(double[]), null);
            return new Vector3d(pt[0], pt[1], pt[2]);
        }
    }
}
