/*
 * Turns strings into flat 3D geometry. GDI+ lays a string out as a GraphicsPath at a fixed
 * 10-point size, the path is flattened into closed outline loops, and the loops are triangulated.
 * Every point is then scaled and mapped onto a plane given by a position and two direction
 * vectors. Triangulation normally reuses a per-font, per-character mesh cache, copying each
 * glyph's mesh to where that glyph sits in the string. Text with characters from blacklisted
 * Unicode ranges is instead triangulated whole through FillMesh. Every build writes into the same
 * static lists, so a Build...Data call must run before the step that turns those lists into
 * Primitives groups, and each call replaces what the previous one left. Annotations get text, then
 * a box with leader arrow and fill, then a centering shift and box corners; balloons get text plus
 * a ring or diamond.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Utility.Extensions;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Component.Render.TextRendererManaged;

namespace Selmevex.Core.Framework.Primitives.TextGeneration
{
    public static class TextGenerator
    {
        /// <summary>
        /// Selects which groups BuildTextGroups emits: Fill gives one triangle group, Outline gives
        /// one line strip per outline loop, Both gives both.
        /// </summary>
        public enum TextGeneratorMode
        {
            Fill = 0,
            Outline = 1,
            Both = 2,
            // Other names the SDK uses for the kinds above.
            Tessellated3D = Fill,
            /// <summary>
            /// These aliases share numeric values with Fill and Outline, so every comparison in
            /// this class treats Tessellated3D exactly as Fill and Lines3D exactly as Outline.
            /// </summary>
            Lines3D = Outline,
        }

        /// <summary>
        /// Parallel to TriangleCoords: entry n is the position, in the concatenated vertex sequence
        /// of all outlines, of the vertex copied into TriangleCoords[n].
        /// </summary>
        public static List<int> TriangleIndices { get; private set; } = new List<int>();
        /// <summary>
        /// Non-indexed triangle list: each run of three consecutive points is one triangle, so
        /// BuildGroup can emit it without TriangleIndices. Tesselate overwrites the existing arrays
        /// in place and trims the excess.
        /// </summary>
        public static List<double[]> TriangleCoords { get; private set; } = new List<double[]>();
        /// <summary>
        /// One closed loop per path figure, with its first point repeated at the end. It is in unit
        /// font space after BuildUnitText and in world space once BuildTextData has transformed it.
        /// </summary>
        public static List<List<double[]>> LineCoords { get; private set; } = new List<List<double[]>>();
        /// <summary>
        /// Box outline plus leader arrow for annotations, or the single ring for balloons; drawn as
        /// outline strips.
        /// </summary>
        public static List<List<double[]>> DecorationCoords { get; private set; } = new List<List<double[]>>();

        /// <summary>
        /// Every Font is created at this size, and BuildTextData scales by height / 10. A requested
        /// height of 0.02 therefore gives a factor of 0.002 per unit.
        /// </summary>
        private const double fontSize = 10;
        /// <summary>
        /// Multiplied by the annotation's text height; for a height of 0.01 the box extends 0.0015
        /// past the text on each side.
        /// </summary>
        private const double annotationSideMargin = (0.15);
        /// <summary>
        /// Added below the measured text height; for a text height of 0.01 that is 0.004 of extra
        /// box height.
        /// </summary>
        private const double annotationBottomMargin = (0.4);
        /// <summary>
        /// Used by the axis labels and balloons, which ignore any annotation font.
        /// </summary>
        public const string DefaultFontName = "Arial";
        
        /// <summary>
        /// Its FillMesh triangulates outline loops, both for per-glyph cache entries and for the
        /// whole-string fallback.
        /// </summary>
        private static readonly TextRendererManaged textRenderer = new TextRendererManaged();

        
        /// <summary>
        /// Used to trim annotation text and, in Justify, to detect where a word starts and where a
        /// line ends with a hard break.
        /// </summary>
        private static readonly char[] whiteSpaceChars = { ' ', '\t', '\r', '\n' };
        /// <summary>
        /// Box and arrowhead fill produced by BuildDecorationDataFromAnnotation and read only by
        /// BuildCoreFormatAnnotation. fillIndices addresses these points by position.
        /// </summary>
        private static List<double[]> fillCoords = new List<double[]>();
        private static List<int> fillIndices = new List<int>();

        // cache state
        private static IAnnotation3d previousAnnotation = null;
        /// <summary>
        /// Together with previousAnnotation these describe the last annotation build.
        /// BuildTextDataFromAnnotation and BuildCoreFormatAnnotationData compare against them to
        /// decide whether the static text lists can be reused unchanged.
        /// </summary>
        private static bool previousScootZ = false;
        private static bool previousLowRes = false;
        /// <summary>
        /// Set only at the end of a successful annotation text build. It is cleared by
        /// BuildTextData, so any other text build marks the static lists as no longer holding
        /// annotation text.
        /// </summary>
        private static bool generatedFromAnnotation = false;
        /// <summary>
        /// Remembers whether the previous annotation had a forced box size. A reused mesh that was
        /// never centered can then still get its centering shift.
        /// </summary>
        private static bool previousForceBoxSize = false;

        // tesselation cache
        private static Dictionary<Tuple<string, double>, TesselationData> fontTesselations
            = new Dictionary<Tuple<string, double>, TesselationData>();

        // A mesh of the fonts are only generated once per font so some caching on fonts are welcome
        private static PrivateFontCollection fontCollection = new PrivateFontCollection();
        /// <summary>
        /// Maps the requested font string to the family loaded from that file. Entries are never
        /// removed, so each file is added to fontCollection at most once per name.
        /// </summary>
        private static Dictionary<string, FontFamily> fontsForFiles = new Dictionary<string, FontFamily>();

        // No need to create a new path for every char in a string of text. Create and keep it around.
        private static GraphicsPath cachedGraphicsPath = new GraphicsPath();

        /// <summary>
        /// Static field initializers run before this body, so problemCharacters already exists even
        /// though it is declared further down. The ranges must not overlap, because a repeated key
        /// makes Dictionary.Add throw and the type would fail to initialize.
        /// </summary>
        static TextGenerator()
        {
            // blacklist problem unicode blocks

            // Devanagari Extended
            BlacklistUnicodeBlock(43232, 43263);

            // Arabic
            BlacklistUnicodeBlock(1536, 1791);
            BlacklistUnicodeBlock(1872, 1919);
            BlacklistUnicodeBlock(2208, 2303);

            // Indic stuff
            BlacklistUnicodeBlock(2304, 3583);
            BlacklistUnicodeBlock(3584, 4255);

            // Combining Diacritical Marks for Symbols
            BlacklistUnicodeBlock(8400, 8447);

            // Arabic Presentation forms
            BlacklistUnicodeBlock(64336, 65023);

            // Ligatures
            BlacklistUnicodeBlock(65136, 65279);
        }

        /// <summary>
        /// Used as a set: only key presence is checked; the bool value is never read.
        /// </summary>
        private static Dictionary<char, bool> problemCharacters = new Dictionary<char, bool>();
        /// <summary>
        /// Adds every code point from start to end, both inclusive. A 48-wide range such as
        /// 8400..8447 adds 48 keys.
        /// </summary>
        private static void BlacklistUnicodeBlock(int start, int end)
        {
            for (int i = start; i <= end; i++)
            {
                // ConvertFromUtf32 gives a one-char string only inside the Basic Multilingual
                // Plane, and char.Parse needs exactly one char. A block above 0xFFFF, or one
                // touching the surrogate range, would throw here.
                problemCharacters.Add(char.Parse(char.ConvertFromUtf32(i)), true);
            }
        }

        /// <summary>
        /// Linear scan that stops at the first blacklisted char. An empty string returns false and
        /// so goes through the cached per-glyph path.
        /// </summary>
        private static bool ContainsProblemCharacters(string str)
        {
            foreach (var ch in str)
            {
                if (problemCharacters.ContainsKey(ch))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// GDI+ substitutes a fallback family when the name is not installed, so a returned name
        /// that differs (ignoring case) means the font must come from a file. The file is loaded
        /// into the private collection once, and a Font is built from the family found there.
        /// </summary>
        public static Font RegisterCustomFontIfNeeded(string fontName, string fontFile)
        {
            Font font = new Font(fontName, (float) fontSize);

            if (font.Name.ToUpper() != fontName.ToUpper())
            {
                // We are attempting to use a custom font.
                // In that case we'll load the font and create the font collection on our own.
                if (!fontsForFiles.ContainsKey(fontName))
                {
                    try
                    {
                        // Snapshot of the family names before the file is added, so the family the
                        // file introduced can be told apart from earlier ones.
                        List<string> familiesBefore = fontCollection.Families.Select(f => f.Name).ToList();
                        // A missing file surfaces here as FileNotFoundException and is rethrown
                        // below as FontNotFoundException; any other failure from AddFontFile
                        // propagates unchanged.
                        fontCollection.AddFontFile(fontFile);
                        // The family that was not present before the file was added is registered;
                        // a file holding several new families registers the first of them.
                        fontsForFiles.Add(fontName, fontCollection.Families.FirstOrDefault(f => !familiesBefore.Contains(f.Name)) ?? fontCollection.Families.Last());
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        throw new FontNotFoundException(fontName);
                    }
                }

                // The substituted Font from above is dropped and replaced by one built from the
                // cached family at the same fixed size.
                font = new Font(fontsForFiles[fontName], (float) fontSize);
            }

            return font;
        }

        /// <summary>
        /// Validates input, lays the text out in unit font space through BuildUnitText, then maps
        /// TriangleCoords and every LineCoords loop onto the plane. The results stay in the static
        /// lists for BuildTextGroups, BuildDecorationDataFromAnnotation or
        /// BuildCoreFormatAnnotation to read.
        /// </summary>
        public static void BuildTextData(string text, string fontName, Vector3d textPosition, Vector3d xVector, Vector3d yVector, double height,
                                 StringAlignment textAlignment = StringAlignment.Near, Color4f color = null, double meshFidelity = 1.0F / 20.0F,
                                 TextGeneratorMode mode = TextGeneratorMode.Fill, StringAlignment verticalAlignment = StringAlignment.Near
            , RectangleF bounds = new RectangleF(), bool justified = false)
        {
            // BuildCoreFormatAnnotationData recognises this exact message text, so rewording it
            // changes how empty annotations are handled.
            if (text == "")
            {
                throw new Exception("Cannot build text geometry with empty string");
            }

            // The same string is passed as family name and as file path. A value that is not an
            // installed family is therefore treated as a font file and cached under that string.
            Font textFont = RegisterCustomFontIfNeeded(fontName, fontName);
            double xVectorLength = xVector.Length();
            double yVectorLength = yVector.Length();
            // A zero or NaN length would make the normalisation below divide by zero or spread NaN
            // into every vertex.
            if (xVectorLength == 0 || double.IsNaN(xVectorLength))
            {
                throw new Exception("Invalid xVector: " + xVector.X.ToString() + ", " + xVector.Y.ToString() + ", " + xVector.Z.ToString());
            }
            if (yVectorLength == 0 || double.IsNaN(yVectorLength))
            {
                throw new Exception("Invalid yVector: " + yVector.X.ToString() + ", " + yVector.Y.ToString() + ", " + yVector.Z.ToString());
            }
            // Only direction is kept from both vectors; size comes solely from height through
            // scalingFactor.
            xVector = xVector.Scale(1 / xVectorLength);
            yVector = yVector.Scale(1 / yVectorLength);
            // BuildCoreFormatAnnotationData also matches this message prefix, treating a
            // non-positive height like empty text.
            if (height <= 0)
            {
                throw new Exception("Invalid text height: " + height.ToString());
            }
            // Zero width or height is accepted. An all-zero rectangle later selects unbounded
            // layout from a point instead of a layout box.
            if (bounds.Width < 0 || bounds.Height < 0 || double.IsNaN(bounds.Width) || double.IsNaN(bounds.Height))
            {
                throw new Exception("Invalid bounds: " + bounds.Width.ToString() + ", " + bounds.Height.ToString());
            }
            
            // Example: a height of 0.05 with the 10-point font gives 0.005 world units per font
            // unit.
            double scalingFactor = height / textFont.Size;
            // Bounds are converted into font units so GDI+ wraps and aligns in the same space as
            // the glyphs. A width of 0.1 at factor 0.002 becomes a 50-unit box.
            RectangleF unscaledBounds = new RectangleF(bounds.X / (float)scalingFactor, bounds.Y / (float)scalingFactor, bounds.Width / (float)scalingFactor, bounds.Height / (float)scalingFactor);
            BuildUnitText(text, textFont, meshFidelity, textAlignment, verticalAlignment, unscaledBounds, justified);
            // On the cached path Tesselate copies vertex values into separate arrays, so
            // TriangleCoords and the outline loops are transformed independently.
            TransformInPlace(TriangleCoords, textPosition, xVector, yVector, scalingFactor);
            foreach (List<double[]> loop in LineCoords)
            {
                TransformInPlace(loop, textPosition, xVector, yVector, scalingFactor);
            }

            // Clearing the flag stops BuildTextDataFromAnnotation from treating this
            // non-annotation text as a reusable annotation mesh.
            generatedFromAnnotation = false;
        }

        // Makes text out of external text generators (not for use in Annotations and PMI and such)
        public static Primitives BuildText(string text, string fontName, Vector3d textPosition, Vector3d xVector, Vector3d yVector,
                                   double height, Primitives primitives = null, StringAlignment textAlignment = StringAlignment.Near, Color4f color = null,
                                   double meshFidelity = 1.0F / 20.0F, TextGeneratorMode mode = TextGeneratorMode.Fill, StringAlignment verticalAlignment = StringAlignment.Near
                    , RectangleF bounds = new RectangleF(), bool justified = false)
        {
            // The same colour is passed as both fill and edge colour to BuildTextGroups.
            color = color ?? Color4f.Black;
            BuildTextData(text, fontName, textPosition, xVector, yVector, height, textAlignment, color, meshFidelity, mode, verticalAlignment, bounds, justified);
            // When the caller supplies a Primitives object the new groups are appended to it.
            primitives = primitives ?? new Primitives();
            BuildTextGroups(primitives, mode, color, color);

            return primitives;
        }

        /// <summary>
        /// Reads the static lists as they stand, so it must follow a data build; each outline loop
        /// becomes its own line-strip group.
        /// </summary>
        private static void BuildTextGroups(Primitives primitives, TextGeneratorMode mode, Color4f fillColor, Color4f edgeColor)
        {
            if (mode == TextGeneratorMode.Fill || mode == TextGeneratorMode.Both)
            {
                BuildGroup(TriangleCoords, primitives, PrimitiveType.Triangles, fillColor);
            }

            if (mode == TextGeneratorMode.Outline || mode == TextGeneratorMode.Both)
            {
                foreach (List<double[]> loop in LineCoords)
                {
                    BuildGroup(loop, primitives, PrimitiveType.LineStrip, edgeColor);
                }
                
            }
        }

        /// <summary>
        /// Triangulates caller-supplied loops through FillMesh into TriangleCoords. Outline groups
        /// come from LineCoords, which this method does not replace.
        /// </summary>
        public static Primitives FillLineLoops(List<List<double[]>> lineStripList, Primitives primitives, Color4f fillColor, TextGeneratorMode mode = TextGeneratorMode.Both, Color4f edgeColor = null)
        {
            if (edgeColor == null)
            {
                edgeColor = fillColor;
            }
            BruteForceTesselate(lineStripList);
            BuildTextGroups(primitives, mode, fillColor, edgeColor);

            return primitives;
        }

        /// <summary>
        /// Builds the label in the XY plane at the origin, centred both ways, at height 0.035, and
        /// returns its vertex positions. An empty name yields an empty list.
        /// </summary>
        public static List<Vector3d> AxisCoordinateText(string axisName)
        {
            Primitives primitives;
            List<Vector3d> outVertexData = new List<Vector3d>(); ;
            double height = 0.035;
            Vector3d xVec = new Vector3d(1, 0, 0);
            Vector3d yVec = new Vector3d(0, 1, 0);

            if (axisName != "")
            {
                primitives = BuildText(axisName, DefaultFontName, Vector3d.Zero, xVec, yVec, height, null,
                                                  StringAlignment.Center, null, 1.0 / 20.0,
                                                  TextGeneratorMode.Fill, StringAlignment.Center);
            }
            else
            {
                primitives = new Primitives();
            }
            
            foreach (PrimitiveGroup group in primitives.PrimitiveGroups)
            {
                // Visits every index list of every group and adds one vector per entry.
                for (int i = 0; i < group.VertexIndexData.Count; i++)
                {
                    for (int j = 0; j < group.VertexIndexData[i].Count; j++)
                    {
                        var k = primitives.GetVertex(group.VertexIndexData[i].IndexOf(j));
                        outVertexData.Add(new Vector3d(k.X, k.Y, k.Z));
                    }
                }
            }

            return outVertexData;

        }

        /// <summary>
        /// Builds annotation text into the static lists, or returns at once when the last build
        /// came from an annotation equal to the stored copy with the same scootZ and lowRes
        /// settings. In that case the lists are reused as they stand.
        /// </summary>
        public static void BuildTextDataFromAnnotation(IAnnotation3d annotation, bool scootZ = false, bool lowRes = false)
        {
            if (generatedFromAnnotation && lowRes == previousLowRes && scootZ == previousScootZ && annotation.Equals(previousAnnotation))
            {
                return;
            }

            // Stored before building, so the cache fields describe this call even if BuildTextData
            // later throws.
            previousAnnotation = (IAnnotation3d)annotation.DeepCopy();
            previousScootZ = scootZ;
            previousLowRes = lowRes;

            // StringAlignment has Near = 0, Center = 1 and Far = 2, so Center maps to centred
            // text, Right to Far, and Left or Justify to Near.
            StringAlignment textAlignment = (StringAlignment) 
                (annotation.HorizontalAlignment == TextHorizontalAlignment.Center ? 1 :
                annotation.HorizontalAlignment == TextHorizontalAlignment.Right ? 2 : 0);
            // Justified text is laid out left-aligned and then spread by Justify.
            bool justify = annotation.HorizontalAlignment == TextHorizontalAlignment.Justify;

            // Center maps to centred, Bottom to Far, and every other value to Near.
            StringAlignment verticalAlignment = (StringAlignment)
                (annotation.VerticalAlignment == TextVerticalAlignment.Center ? 1 :
                annotation.VerticalAlignment == TextVerticalAlignment.Bottom ? 2 : 0);

            Vector3d up = annotation.AnnotationPlaneUpDirection;
            // up × normal gives the reading direction: up (0,1,0) with normal (0,0,1) gives right
            // (1,0,0).
            Vector3d right = up.Cross(annotation.AnnotationPlaneNormal);
            Vector3d textLocation = annotation.TextLocation;
            
            
            // Text that is only whitespace trims to an empty string, which BuildTextData rejects
            // with the empty-string exception.
            string text = annotation.AnnotationText.TrimStart(whiteSpaceChars).TrimEnd(whiteSpaceChars);

            if (scootZ)
            {
                // Lifts the text 2% of its height along the plane normal; a height of 0.01 moves
                // it 0.0002.
                double scoot = 0.02 * annotation.TextHeightInMeters;
                textLocation = textLocation.ScaleAndAdd(annotation.AnnotationPlaneNormal, scoot);
            }
            // Converts the 0–255 byte channels to the 0–1 range Color4f takes.
            Color4f textColor = new Color4f(annotation.TextColor.R / 255.0, annotation.TextColor.G / 255.0, annotation.TextColor.B / 255.0, annotation.TextColor.A / 255.0);
            // Only the width is set. A non-zero TextBoundsWidth makes GDI+ wrap within it; a zero
            // width makes the rectangle equal RectangleF.Empty, so the text is laid out from a
            // point without wrapping.
            RectangleF textBoundsRectF = new RectangleF(0, 0, annotation.TextBoundsWidth, 0);


            // generate text
            BuildTextData(text, annotation.Font.Name, textLocation, right, up,
                          annotation.TextHeightInMeters, textAlignment, textColor,
                          lowRes ? 1.0F : 1.0F / 16.0F,
                          TextGeneratorMode.Fill, verticalAlignment, textBoundsRectF, justify);

            // Set only after a successful build, so the next identical request can return early.
            generatedFromAnnotation = true;
        }

        /// <summary>
        /// Must run after the text build, because the box size is measured from the world-space
        /// LineCoords. Returns the box in plane coordinates relative to TextLocation, with x along
        /// right and y measured downward from TextLocation.
        /// </summary>
        public static RectangleF BuildDecorationDataFromAnnotation(IAnnotation3d annotation)
        {
            DecorationCoords = new List<List<double[]>>();
            Vector3d up = annotation.AnnotationPlaneUpDirection;
            Vector3d planeNormal = annotation.AnnotationPlaneNormal;
            Vector3d right = annotation.AnnotationPlaneUpDirection.Cross(annotation.AnnotationPlaneNormal);
            Vector3d textLocation = annotation.TextLocation;

            // The fill is built from the border corners plus this offset, so it sits 0.005·h
            // beyond the border along the normal. The border itself sits 0.002·h off the plane.
            double fillOffset = 0.005 * annotation.TextHeightInMeters;
            double decorationOffset = 0.002 * annotation.TextHeightInMeters;

            // Text extent along up plus the bottom margin. Example: text spanning 0.012 at height
            // 0.01 gives 0.012 + 0.004 = 0.016.
            double height = getWidthOnAxis(LineCoords, up) + (annotationBottomMargin * annotation.TextHeightInMeters);
            double side = (annotation.TextHeightInMeters * annotationSideMargin);
            // Forced boxes take OutlineWidth instead of the measured text width, plus both side
            // margins. Example: 0.05 of text at height 0.01 gives 0.053.
            double width = (annotation.ForceBoxSize ? annotation.OutlineWidth : getWidthOnAxis(LineCoords, right)) + (side * 2);
            
            // Starts one side margin left of TextLocation and at TextLocation's row, extending
            // down by height.
            RectangleF innerRect = new RectangleF((float)-side, 0, (float)width, (float)height);
            // Top-left, top-right, bottom-right, bottom-left and top-left again, so the strip
            // closes the box.
            var boxVecs = new Vector3d[]
            {
                textLocation.ScaleAndAdd(right, innerRect.X).ScaleAndAdd(up, -innerRect.Y).ScaleAndAdd(planeNormal, decorationOffset),
                textLocation.ScaleAndAdd(right, innerRect.X + innerRect.Width).ScaleAndAdd(up, -innerRect.Y).ScaleAndAdd(planeNormal, decorationOffset),
                textLocation.ScaleAndAdd(right, innerRect.X + innerRect.Width).ScaleAndAdd(up, -(innerRect.Y + innerRect.Height)).ScaleAndAdd(planeNormal, decorationOffset),
                textLocation.ScaleAndAdd(right, innerRect.X).ScaleAndAdd(up, -(innerRect.Y + innerRect.Height)).ScaleAndAdd(planeNormal, decorationOffset),
                textLocation.ScaleAndAdd(right, innerRect.X).ScaleAndAdd(up, -innerRect.Y).ScaleAndAdd(planeNormal, decorationOffset)
            };

            DecorationCoords.Add(VecsToDouble3s(boxVecs));

            // Fill Box
            fillCoords = VecsToDouble3s(boxVecs.Take(boxVecs.Length - 1).Select((x) => x.ScaleAndAdd(planeNormal, fillOffset)));
            // The fill takes the four distinct corners (the repeated closing point dropped), and
            // these two triangles cover the quad.
            fillIndices = new List<int> { 0, 1, 2,
                                          0, 2, 3 };

            Vector3d lead = annotation.LeaderLineEndLocation;
            Vector3d leadAttach;
            // The leader end's offsets from the top-left corner along right and up; a point below
            // that corner has a negative up offset.
            double zeroInBoxX = lead.Subtract(boxVecs[0]).Dot(right);
            double zeroInBoxY = lead.Subtract(boxVecs[0]).Dot(up);
            // Picks one of the four corners by comparing these offsets with half the box size; the
            // arrow starts from that corner.
            if (zeroInBoxX < innerRect.X + width / 2)
            {
                if (zeroInBoxY < -height / 2)
                {
                    leadAttach = boxVecs[3];
                }
                else
                {
                    leadAttach = boxVecs[0];
                }
            }
            else
            {
                if (zeroInBoxY < -height / 2)
                {
                    leadAttach = boxVecs[2];
                }
                else
                {
                    leadAttach = boxVecs[1];
                }
            }
            // When the leader end falls inside this rectangle test no arrow is drawn, but a
            // placeholder strip is still added below, so DecorationCoords always holds two loops.
            if (!innerRect.Contains((float)zeroInBoxX, (float)-zeroInBoxY))
            {
                // add leadLine
                Vector3d toAttach = lead.Subtract(leadAttach).NormalizeInPlace();
                // Perpendicular to the arrow within the plane; it sets the sideways spread of the
                // arrowhead barbs.
                Vector3d normalToAttach = toAttach.Cross(planeNormal);
                // One arrow unit is h/8. At h = 0.01 the shaft stops 4 units (0.005) before the
                // tip, and the barbs sit 5 units back and 1.5 units (0.001875) to each side.
                toAttach.ScaleInPlace(annotation.TextHeightInMeters / 8.0f);
                normalToAttach.ScaleInPlace(annotation.TextHeightInMeters / 8.0f);
                // Corner, shaft end, barb, tip, other barb, shaft end: a strip that draws the
                // shaft and the arrowhead outline.
                var lineVecs = new Vector3d[]
                {
                    leadAttach.ScaleAndAdd(planeNormal, decorationOffset),
                    lead.ScaleAndAdd(toAttach, -4).ScaleAndAdd(planeNormal, decorationOffset),
                    lead.ScaleAndAdd(toAttach, -5).ScaleAndAddInPlace(normalToAttach, -1.5).ScaleAndAdd(planeNormal, decorationOffset),
                    lead.ScaleAndAdd(planeNormal, decorationOffset),
                    lead.ScaleAndAdd(toAttach, -5).ScaleAndAddInPlace(normalToAttach, 1.5).ScaleAndAdd(planeNormal, decorationOffset),
                    lead.ScaleAndAdd(toAttach, -4).ScaleAndAdd(planeNormal, decorationOffset)
                };

                DecorationCoords.Add(VecsToDouble3s(lineVecs));

                // Add some fill for good measure
                fillCoords.AddRange(VecsToDouble3s(lineVecs.Take(lineVecs.Length - 1).Skip(1).Select((x) => x.ScaleAndAdd(planeNormal, fillOffset))));
                // Skipping the first and last strip points adds shaft end, barb, tip and barb as
                // fill points 4–7 after the four box corners. Triangles 4-5-6 and 4-7-6 cover the
                // arrowhead.
                fillIndices.AddRange(new int[] { 4, 5, 6,
                                                 4, 7, 6 });


            } else
            {
                // Six copies of the attach point keep the same strip length as a real arrow while
                // drawing nothing visible.
                var lineVecs = new Vector3d[]
                {
                    leadAttach, leadAttach, leadAttach, leadAttach, leadAttach, leadAttach
                };

                DecorationCoords.Add(VecsToDouble3s(lineVecs));
            }

            return innerRect;
        }

        /// <summary>
        /// Assigns new empty lists rather than clearing the old ones, so list references obtained
        /// earlier keep their contents.
        /// </summary>
        public static void BuildEmptyData()
        {
            LineCoords = new List<List<double[]>>();
            DecorationCoords = new List<List<double[]>>();
            TriangleCoords = new List<double[]>();
            TriangleIndices = new List<int>();
            fillCoords = new List<double[]>();
            fillIndices = new List<int>();
        }

        /// <summary>
        /// Builds text, decoration and any centering shift for an annotation, and writes the four
        /// box corners back onto it. The box is returned through calculatedBox.
        /// </summary>
        public static void BuildCoreFormatAnnotationData(IAnnotation3d annotation, out RectangleF calculatedBox, bool lowRes = false)
        {
            
            // Computed before the text build, with the same test the early return uses for scootZ
            // = true. Afterwards the cache fields already describe this annotation and the test
            // would always pass.
            bool cachedMeshAvailable = generatedFromAnnotation && lowRes == previousLowRes &&
                                       previousScootZ && annotation.Equals(previousAnnotation);

            
            // Empty text or a non-positive height yields empty text lists instead of an error; the
            // box and leader are still built from them.
            try
            {
                BuildTextDataFromAnnotation(annotation, true, lowRes);
            }
            catch(Exception e)
            {
                // This error is thrown when there is no text,
                // or the font is too tiny because everything automatically scales with font height.
                // don't build anything in those cases.
                if (e.Message.Contains("Cannot build text geometry with empty string") ||
                    e.Message.Contains("Invalid text height"))
                {
                    BuildEmptyData();
                }
                else
                {
                    throw;
                }
            }

            
            
            
            // Measured from the text before any centering shift, so the box position follows the
            // unshifted layout.
            calculatedBox = BuildDecorationDataFromAnnotation(annotation);
            
            
            // Center text if applicable
            if ((!cachedMeshAvailable && !annotation.ForceBoxSize ) ||
                (cachedMeshAvailable && previousForceBoxSize && !annotation.ForceBoxSize))
            {
                // center text if necessary
                double translateRight = 0;
                // Centering is applied in place, so it must not run again on a mesh reused from
                // cache. The condition shifts fresh meshes when the box is not forced, and reused
                // meshes only when the previous build had a forced box and this one does not.
                switch (annotation.HorizontalAlignment)
                {
                    case TextHorizontalAlignment.Center:
                        // Half the laid-out bounds (text bounds plus both margins) minus half the
                        // measured box. Bounds 0.1 at height 0.01 give 0.103 / 2 = 0.0515; a box
                        // of 0.053 gives a shift of 0.025.
                        translateRight = (annotation.TextBoundsWidth + (annotationSideMargin * 2 * annotation.TextHeightInMeters)) / 2 -
                                         calculatedBox.Width / 2;
                        break;
                    case TextHorizontalAlignment.Right:
                        // Full laid-out bounds minus the measured box; bounds 0.103 and box 0.053
                        // give 0.05.
                        translateRight = annotation.TextBoundsWidth + (annotationSideMargin * 2 * annotation.TextHeightInMeters) - calculatedBox.Width;
                        break;
                }
                if (translateRight != 0)
                {
                    // Scales the right direction by the negated shift, so the text moves opposite
                    // to right by translateRight.
                    Vector3d rightVector = annotation.AnnotationPlaneUpDirection.Cross(annotation.AnnotationPlaneNormal).ScaleInPlace(-translateRight);
                    TranslateInPlace(TriangleCoords, rightVector);
                    foreach (List<double[]> loop in LineCoords)
                    {
                        TranslateInPlace(loop, rightVector);
                    }
                }
            }

            // Recorded after the centering decision, so the next call compares against this
            // annotation's setting.
            previousForceBoxSize = annotation.ForceBoxSize;

            // The corners follow the box loop order: top-left, top-right, bottom-right and
            // bottom-left, with box y measured downward along up.
            Vector3d rightVec = annotation.AnnotationPlaneUpDirection.Cross(annotation.AnnotationPlaneNormal);
            annotation.TextBoxVertex0 =
                annotation.TextLocation.Add(rightVec.Scale(calculatedBox.X))
                          .Subtract(annotation.AnnotationPlaneUpDirection.Scale(calculatedBox.Y));
            annotation.TextBoxVertex1 =
                annotation.TextLocation.Add(rightVec.Scale(calculatedBox.X + calculatedBox.Width))
                          .Subtract(annotation.AnnotationPlaneUpDirection.Scale(calculatedBox.Y));
            annotation.TextBoxVertex2 =
                annotation.TextLocation.Add(rightVec.Scale(calculatedBox.X + calculatedBox.Width))
                          .Subtract(annotation.AnnotationPlaneUpDirection.Scale(calculatedBox.Y + calculatedBox.Height));
            annotation.TextBoxVertex3 =
                annotation.TextLocation.Add(rightVec.Scale(calculatedBox.X))
                          .Subtract(annotation.AnnotationPlaneUpDirection.Scale(calculatedBox.Y + calculatedBox.Height));
        }

        /// <summary>
        /// Groups are added in a fixed order: text triangles, the optional fill, text outlines,
        /// then decoration strips. Decoration uses the border colour when the annotation has one
        /// and the text colour otherwise.
        /// </summary>
        public static Primitives BuildCoreFormatAnnotation(IAnnotation3d annotation, bool forceBoxSize, out RectangleF calculatedBox)
        {
            BuildCoreFormatAnnotationData(annotation, out calculatedBox);
            var borderColor = new Color4f(annotation.BorderColor.R / 255.0, annotation.BorderColor.G / 255.0, annotation.BorderColor.B / 255.0, annotation.BorderColor.A / 255.0);
            var textColor = new Color4f(annotation.TextColor.R / 255.0, annotation.TextColor.G / 255.0, annotation.TextColor.B / 255.0, annotation.TextColor.A / 255.0);
            var fillColor = new Color4f(annotation.FillColor.R / 255.0, annotation.FillColor.G / 255.0, annotation.FillColor.B / 255.0, annotation.FillColor.A / 255.0);


            Primitives primitives = new Primitives();
            
            // Build text stuff
            BuildGroup(TriangleCoords, primitives, PrimitiveType.Triangles, textColor);
            if (annotation.HasFillColor)
            {
                // The fill uses the indexed overload, which expands the six fill indices into six
                // separate vertices.
                BuildGroup(fillCoords, fillIndices, primitives, PrimitiveType.Triangles, fillColor, invisibleHighlight: true);
            }
            foreach (List<double[]> loop in LineCoords)
            {
                BuildGroup(loop, primitives, PrimitiveType.LineStrip, textColor);
            }

            foreach (List<double[]> loop in DecorationCoords)
            {
                BuildGroup(loop, primitives, PrimitiveType.LineStripOutline, annotation.HasBorderColor ? borderColor : textColor);
            }
            return primitives;
        }

        /// <summary>
        /// Convenience overload that discards the computed box.
        /// </summary>
        public static Primitives BuildCoreFormatAnnotation(IAnnotation3d annotation)
        {
            RectangleF rect;
            return BuildCoreFormatAnnotation(annotation, false, out rect);
        }

        /// <summary>
        /// Builds centred balloon text and a ring around Position into the static lists. Text wider
        /// than 1.2 text heights is rebuilt smaller to fit.
        /// </summary>
        public static void BuildBalloonData(IBalloon balloon)
        {
            
            double textHeight = 2.0 / 3.0 * balloon.TextHeightInMeters; // magic number 2/3 is there to convert from the social standard of '12' to the font size of 12 
            // The 2/3 conversion is undone and 0.68 applied, so the radius is 0.68 ×
            // TextHeightInMeters; a height of 0.01 gives 0.0068.
            double circleHeight = textHeight / (2.0 / 3.0) * 0.68;



            Vector3d position = balloon.Position;
            Vector3d up = balloon.UpVector;
            Vector3d right = balloon.UpVector.Cross(balloon.PlaneNormal);

            #region text 

            // Zero height or empty text skips the text and only clears the lists, so the ring is
            // still built.
            if (textHeight > 0 && balloon.Text != string.Empty)
            {
                BuildTextData(balloon.Text, DefaultFontName, position, right, up,
                                                  textHeight, StringAlignment.Center, null, 1.0 / 64.0, TextGeneratorMode.Fill, StringAlignment.Center);

                // When the first layout is too wide, height is scaled by maxWidth/width. Max 0.012
                // against a width of 0.018 rebuilds at two thirds of the height.
                double maxWidth = balloon.TextHeightInMeters * 1.2;
                double width = getWidthOnAxis(LineCoords, right);
                if (width > maxWidth)
                {
                    BuildTextData(balloon.Text, DefaultFontName, position, right, up,
                                                  textHeight * maxWidth/width, StringAlignment.Center, null, 1.0 / 64.0, TextGeneratorMode.Fill, StringAlignment.Center);
                }
            }
            else
            {
                BuildEmptyData();
                // Done after BuildEmptyData because the text path clears this flag inside
                // BuildTextData, and the empty path must clear it as well.
                generatedFromAnnotation = false;
            }

            #endregion

            #region balloon

            double radius = circleHeight;
            int numDivisions = 32;
            // A key characteristic gets a radius 20% larger and only four points, at 0°, 90°, 180°
            // and 270°, which draws a diamond instead of a circle.
            if (balloon.IsKeyCharacteristic)
            {
                radius = radius * 1.2;
                numDivisions = 4;
            }

            List<double[]> ringList = new List<double[]>();
            // Running to numDivisions inclusive repeats the starting point at 360°, closing the
            // loop: 33 points for the circle and 5 for the diamond.
            for (int i = 0; i <= numDivisions; i++)
            {
                double angle = i / (double)numDivisions * Math.PI * 2;
                double cos = Math.Cos(angle) * radius;
                double sin = Math.Sin(angle) * radius;
                ringList.Add(new double[] { position.X + cos * right.X + sin * up.X,
                                            position.Y + cos * right.Y + sin * up.Y,
                                            position.Z + cos * right.Z + sin * up.Z });
                
            }
            // Replaces DecorationCoords entirely, so any annotation box from an earlier call is
            // dropped.
            DecorationCoords = new List<List<double[]>>() { ringList };

            #endregion 
        }

        /// <summary>
        /// Every group is drawn in red, whatever the balloon's settings.
        /// </summary>
        public static Primitives BuildBalloon(IBalloon balloon, Primitives primitives = null)
        {
            BuildBalloonData(balloon);

            primitives = primitives ?? new Primitives();

            BuildGroup(TriangleCoords, primitives, PrimitiveType.Triangles, Color4f.Red);
            foreach (List<double[]> loop in LineCoords)
            {
                BuildGroup(loop, primitives, PrimitiveType.LineStrip, Color4f.Red);
            }
            foreach (List<double[]> loop in DecorationCoords)
            {
                BuildGroup(loop, primitives, PrimitiveType.LineStripOutline, Color4f.Red);
            }

            return primitives;
        }

        /// <summary>
        /// Returns 0 when there are no vertices, since getMinMaxOnAxis then leaves its infinities
        /// unchanged.
        /// </summary>
        private static double getWidthOnAxis(List<List<double[]>> vertexLists, Vector3d axis)
        {
            double min;
            double max;
            getMinMaxOnAxis(vertexLists, axis, out min, out max);
            if (double.IsPositiveInfinity(min) && double.IsNegativeInfinity(max))
            {
                return 0;
            }

            return max - min;
        }

        /// <summary>
        /// The axis is normalised so each dot product is a true distance along it. An empty outer
        /// list returns the infinities at once, and outlines with no points leave them unchanged
        /// too.
        /// </summary>
        private static void getMinMaxOnAxis(List<List<double[]>> vertexLists, Vector3d axis, out double min, out double max)
        {
            
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            if (vertexLists.Count() == 0)
            {
                return;
            }
            axis = axis.Normalize();
            foreach (List<double[]> outline in vertexLists)
            {
                foreach (double[] v in outline)
                {
                    double along = axis.X * v[0] +
                                   axis.Y * v[1] +
                                   axis.Z * v[2];
                    min = Math.Min(min, along);
                    max = Math.Max(max, along);
                }
            }
        }

        private static void BuildUnitText(string text, Font font, double meshFidelity,
                                                   StringAlignment alignment = StringAlignment.Near,
                                                   StringAlignment verticalAlignment = StringAlignment.Near, 
                                                   RectangleF bounds = new RectangleF(), 
                                                   bool justified = false)
        {
            
            // Layout uses the typographic format with the requested alignments inside the layout
            // box or around the origin point.
            StringFormat format = StringFormat.GenericTypographic;
            format.LineAlignment = verticalAlignment;
            format.Alignment = alignment;

            // An all-zero rectangle means no bounds, so the text is laid out from the origin
            // point; any other rectangle makes GDI+ wrap and align inside it.
            GraphicsPath gp = bounds == RectangleF.Empty ? GetStringPath(text, font, format)
                                                         : GetStringPath(text, font, format, bounds);

            // Replaces curves with straight segments whose deviation stays within meshFidelity
            // font units; smaller values give more points, such as 1/64 for balloons against 1.0
            // for low-resolution annotations.
            gp.Flatten(null, (float)meshFidelity);
            gp.CloseAllFigures();
            
            // The points are copied out of the shared path here, before Justify or Tesselate,
            // because generating an uncached glyph resets that same path.
            List<List<double[]>> outlines = ExtractOutlines(gp);
            // use manual triangulation as a very slow backup if there are known problem characters
            if (ContainsProblemCharacters(text))
            {
                // This path triangulates the whole string at once; justification is not applied on
                // it.
                BruteForceTesselate(outlines);
            }
            else
            {
                if (justified)
                {
                    // Runs before Tesselate because Tesselate places each glyph from its first
                    // outline vertex, so the moved outlines carry their triangles along.
                    Justify(outlines, text, bounds.Width, font, meshFidelity);
                }
                Tesselate(outlines, text, font, meshFidelity);
            }
            
            // The same lists that Tesselate rewrote, so outlines and triangles share their vertex
            // values.
            LineCoords = outlines;
        }

        /// <summary>
        /// Maps unit font space onto the plane: x runs along xVec, and y is negated along yVec
        /// because GDI+ y grows downward. Example: (10, 5) at scale 0.002, xVec (1,0,0), yVec
        /// (0,1,0) and origin position becomes (0.02, -0.01, 0).
        /// </summary>
        private static void TransformInPlace(List<double[]> points, Vector3d position, Vector3d xVec, Vector3d yVec, double scale)
        {
            double dx = position.X;
            double dy = position.Y;
            double dz = position.Z;
            double m00 = xVec.X;
            double m10 = xVec.Y;
            double m20 = xVec.Z;

            double m01 = yVec.X;
            double m11 = yVec.Y;
            double m21 = yVec.Z;

            int j = points.Count;
            for (int i = 0; i < j; ++i)
            {
                double x = points[i][0];
                double y = points[i][1];

                points[i][0] = dx + scale * (x * m00 - y * m01);
                points[i][1] = dy + scale * (x * m10 - y * m11);
                points[i][2] = dz + scale * (x * m20 - y * m21);
            }
        }

        /// <summary>
        /// Adds the same offset to every point in place.
        /// </summary>
        private static void TranslateInPlace(List<double[]> points, Vector3d offset)
        {
            double dx = offset.X;
            double dy = offset.Y;
            double dz = offset.Z;

            int j = points.Count;
            for (int i = 0; i < j; ++i)
            {
                points[i][0] += dx;
                points[i][1] += dy;
                points[i][2] += dz;
            }
        }

        /// <summary>
        /// Spreads lines of wrapped text to the widest line's right edge by moving glyph outlines
        /// along x in unit space. Characters map to outline ranges through the cached symbol data,
        /// so its outline counts must match the string's outlines.
        /// </summary>
        private static void Justify(List<List<double[]>> outlines, string text, float boxWidth, Font font, double meshFidelity)
        {
           
            TesselationData tesselationData = FetchTesselationData(font, meshFidelity);

            // Outline Index of the first char in the line
            List<int> lineIndices = new List<int> { };
            // Outline index at which each word or line begins; the leading 0 covers the start of
            // the text.
            List<int> nonSpaceEntryIndices = new List<int> { 0 };
            List<int> charOutlineIndices = new List<int> { };
            List<int> lastNonSpaceChars = new List<int> { };

            int outlineIndex = 0;
            int lastLine = -1;
            char lastChar = ' ';
            int lastNonSpaceChar = -1;

            // charOutlineIndices gets one entry per character plus a final total, so character c
            // owns outlines [entry c, entry c+1).
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                SymbolData data = FetchSymbolData(tesselationData, c);
                charOutlineIndices.Add(outlineIndex);
                // skip over spaces
                if (data.outlineCount != 0)
                {
                    // is this outline on the same line as the previous outline?
                    double outlineY = outlines[outlineIndex][0][1];
                    double charVertexYOffset = data.firstVertexOffset[1];

                    int outlineLine = (int)Math.Floor((outlineY - charVertexYOffset) / font.Size);
                    // A word starts at a visible character that follows whitespace; zero-outline
                    // characters such as spaces never record an entry.
                    bool newNonWord = whiteSpaceChars.Contains(lastChar) && !whiteSpaceChars.Contains(c);
                    bool newLine = outlineLine > lastLine;
                    if (newNonWord || newLine)
                    {
                        nonSpaceEntryIndices.Add(outlineIndex);
                    }
                    if (newLine)
                    {
                        // Records the last visible character of the line just finished, then
                        // starts tracking the new line.
                        lastNonSpaceChars.Add(lastNonSpaceChar);
                        lastNonSpaceChar = -1;
                        lineIndices.Add(outlineIndex);
                        lastLine = outlineLine;
                    }
                }
                if (!whiteSpaceChars.Contains(c))
                {
                    lastNonSpaceChar = i;
                }
                outlineIndex += data.outlineCount;
                lastChar = c;
            }
            // Closing entries turn the last line, word and character into ranges ending at the
            // total outline count.
            lineIndices.Add(outlineIndex);
            nonSpaceEntryIndices.Add(outlineIndex);
            charOutlineIndices.Add(outlineIndex);
            lastNonSpaceChars.Add(lastNonSpaceChar);
            // The first line start records the "line" before any text, always -1; removing it
            // makes entry i describe line i.
            lastNonSpaceChars.RemoveAt(0);

            // On each line, find the max extent in the unit direction
            List<double> lineUnits = new List<double>(lineIndices.Count - 1);
            double maxUnit = 0;
            for (int i = 0; i < lineIndices.Count - 1; i++)
            {
                // A line with no visible character keeps width 0 and is shifted by the full
                // maxUnit if it reaches the spreading step.
                if (lastNonSpaceChars[i] == -1)
                {
                    lineUnits.Add(0);
                    continue;
                }

                // The outline range of the line's last visible character; its maximum x is the
                // line's right edge.
                int outlineStart = charOutlineIndices[lastNonSpaceChars[i]];
                int outlineEnd = charOutlineIndices[lastNonSpaceChars[i] + 1];
                double min;
                double max;
                getMinMaxOnAxis(outlines.GetRange(outlineStart, outlineEnd - outlineStart), Vector3d.UnitX, out min, out max);
                
                lineUnits.Add(max); 
                maxUnit = Math.Max(max, maxUnit);
            }

            // Do the following lines contain spaces or newlines to move?
            int nonSpaceIndex = 0;
            int i2 = 0;
            // lineIndices has one entry per line plus the terminator, so stopping at Count - 2
            // leaves the last line unjustified.
            for (int i = 0; i < lineIndices.Count - 2; i++)
            {
                int lineEndIndex = lineIndices[i + 1];
                int i2Start = i2;
                List<int> indices = new List<int>();
                List<int> charIndices = new List<int>();
                // Collects word starts up to and including the next line's start. Stepping back
                // one afterwards lets the next line reuse that boundary entry as its own first
                // word.
                while (nonSpaceIndex < nonSpaceEntryIndices.Count && nonSpaceEntryIndices[nonSpaceIndex] <= lineEndIndex)
                {
                    indices.Add(nonSpaceEntryIndices[nonSpaceIndex++]);
                }
                while (i2 < charOutlineIndices.Count && charOutlineIndices[i2]<= lineEndIndex)
                {
                    charIndices.Add(charOutlineIndices[i2++]);
                }
                // After stepping back, i2 is the first character of the next line, so scanning
                // from i2 - 1 walks back over the whitespace separating the lines.
                i2--;
                nonSpaceIndex--;
                
                // index of last non-whitespace char
                int lastCharIndex = i2 - 1;
                bool endsInLineBreak = false;
                // A CR or LF met in that trailing whitespace marks a hard break, and such a line
                // keeps its natural width.
                for (; lastCharIndex >= i2Start && whiteSpaceChars.Contains(text[lastCharIndex]); lastCharIndex--)
                {
                    if (text[lastCharIndex] == '\r' || text[lastCharIndex] == '\n')
                    {
                        // There are no spaces here, onto the next line.
                        endsInLineBreak = true;
                        break;
                    }
                }
                if (endsInLineBreak)
                {
                    continue;
                }
                // if line only has 1 or fewer words
                if (indices.Count - 1 == 0)
                {
                    continue;
                }
                
                // How far this line's right edge must move to reach the widest line; e.g. 50
                // against 44 gives 6.
                double unitShift = maxUnit - lineUnits[i];
                // A single word is spread by characters instead: character j moves unitShift × j /
                // (lastCharIndex - i2Start), so the last visible character moves the full amount.
                // The check above keeps that divisor positive.
                if (indices.Count - 1 == 1)
                {
                    if (lastCharIndex - i2Start > 0)
                    {
                        for (int j = 0; j < charIndices.Count - 1; j++)
                        {
                            for (int k = charIndices[j]; k < charIndices[j + 1]; k++)
                            {
                                 TranslateInPlace(outlines[k], new Vector3d(unitShift * (j / (float)(lastCharIndex - i2Start)), 0, 0));
                            }
                        }
                    }

                } else // more than 2 words
                {
                    // Each outline range between recorded word starts moves by unitShift × j /
                    // (indices.Count - 2), so the range reaching the line end moves the full
                    // unitShift.
                    for (int j = 1; j < indices.Count - 1; j++)
                    {
                        for (int k = indices[j]; k < indices[j + 1]; k++)
                        {
                            TranslateInPlace(outlines[k], new Vector3d(unitShift * (j / (float)(indices.Count - 2)), 0, 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses one static path and resets it, so a returned path is valid only until the next
        /// GetStringPath call.
        /// </summary>
        private static GraphicsPath GetStringPath(string s, Font font, StringFormat format)
        {
            var graphicsPath = cachedGraphicsPath;
            graphicsPath.Reset();

            // The font's point size is passed as the em size, so glyphs come out in the same
            // 10-unit space BuildTextData scales from.
            graphicsPath.AddString(s, font.FontFamily, (int)font.Style, font.Size, new Point(0, 0), format);

            return graphicsPath;
        }

        private static GraphicsPath GetStringPath(string s, Font font, StringFormat format, RectangleF bounds)
        {
            GraphicsPath graphicsPath = cachedGraphicsPath;
            graphicsPath.Reset();

            // The layout-box overload lets GDI+ wrap lines and apply both alignments inside the
            // bounds.
            graphicsPath.AddString(s, font.FontFamily, (int)font.Style, font.Size, bounds, format);


            return graphicsPath;
        }

        /// <summary>
        /// Adds each point as a new vertex with no sharing, and the group's index list records the
        /// position AddVertex returns for each. Coordinates are narrowed to float.
        /// </summary>
        private static PrimitiveGroup BuildGroup(IEnumerable<double[]> verts, Primitives primitives,
            PrimitiveType type, Color4f color, bool invisibleHighlight = false)
        {
            PrimitiveGroup group = new PrimitiveGroup(type, color);
            group.InvisibleHighlight = invisibleHighlight;
            List<int> inds = new List<int>();
            primitives.AddPrimitiveGroup(group);
            primitives.AddVertexIndexList(group, inds);

            foreach (double[] vert in verts)
            {
                inds.Add(primitives.AddVertex((float)vert[0], (float)vert[1], (float)vert[2]));
            }

            return group;
        }

        /// <summary>
        /// Each index fetches a point and adds it as its own vertex, so repeated indices duplicate
        /// vertices; six fill indices give six vertices.
        /// </summary>
        private static PrimitiveGroup BuildGroup(List<double[]> verts, List<int> inputIndices, Primitives primitives,
            PrimitiveType type, Color4f color, bool invisibleHighlight = false)
        {
            List<int> inds = new List<int>();
            PrimitiveGroup group = new PrimitiveGroup(type, color);
            group.InvisibleHighlight = invisibleHighlight;
            primitives.AddPrimitiveGroup(group);
            primitives.AddVertexIndexList(group, inds);

            foreach (int index in inputIndices)
            {
                inds.Add(primitives.AddVertex((float)verts[index][0], (float)verts[index][1], (float)verts[index][2]));
            }

            return group;
        }

        /// <summary>
        /// Copies each vector into a new three-element array.
        /// </summary>
        private static List<double[]> VecsToDouble3s(IEnumerable<Vector3d> vecs)
        {
            List<double[]> double3s = new List<double[]>();
            foreach (Vector3d vec in vecs)
            {
                double[] double3 = new double[3];
                double3[0] = vec.X;
                double3[1] = vec.Y;
                double3[2] = vec.Z;
                double3s.Add(double3);
            }
            return double3s;
        }

        /// <summary>
        /// For each character, the cached glyph outlines are shifted to where that glyph sits in
        /// the string and overwrite the string's outlines, and the glyph's triangles are copied
        /// through those outlines. Triangles are written into the existing TriangleCoords arrays
        /// and then trimmed.
        /// </summary>
        private static void Tesselate(List<List<double[]>> outlines, string text, Font font, double meshFidelity)
        {
            TesselationData tesselationData = FetchTesselationData(font, meshFidelity);

            // Index of outline of first vertex of each char in the `outlines` array
            int charOutlineIndex = 0;
            int indexOffset = 0;
            int outIndexOffset = 0;
            // Works directly on the public lists, overwriting arrays left by the previous build
            // instead of allocating new ones.
            List<double[]> outVertices = TriangleCoords;
            List<int> outIndices = TriangleIndices;
            foreach (char c in text)
            {
                // A character with no outlines, such as a space, still gets a cache entry with
                // outlineCount 0 and adds no vertices.
                SymbolData data = FetchSymbolData(tesselationData, c);

                // offset all vertices in outlines of this char to their position in the string
                double xOffset = 0;
                double yOffset = 0;
                // The glyph's position in the string is its first outline vertex, matching the
                // origin every cached glyph was shifted to.
                if (data.outlineCount != 0)
                {
                    xOffset = outlines[charOutlineIndex][0][0];
                    yOffset = outlines[charOutlineIndex][0][1];
                }
                for (
                       int outlineIndex = 0;
                       outlineIndex < data.outlineCount;
                       outlineIndex++
                   )
                {
                    List<double[]> outlineToTranslate = outlines[charOutlineIndex + outlineIndex];
                    List<double[]> dataOutlineToCopy = data.vertexOffsets[outlineIndex];
                    // The glyph flattened inside the string can have a different point count than
                    // the glyph flattened alone. The string outline is trimmed or extended so
                    // cached indices address the same vertex layout.
                    if (dataOutlineToCopy.Count < outlineToTranslate.Count)
                    {
                        outlineToTranslate.RemoveRange(dataOutlineToCopy.Count, outlineToTranslate.Count - dataOutlineToCopy.Count);
                    }
                    for (int i = 0; i < dataOutlineToCopy.Count; i++)
                    {
                        double[] targetVertex = dataOutlineToCopy[i];
                        // extend outlineToTranslate if necessary
                        double[] destVertex;
                        if (i < outlineToTranslate.Count)
                        {
                            destVertex = outlineToTranslate[i];
                        }
                        else
                        {
                            destVertex = new double[3];
                            outlineToTranslate.Add(destVertex);

                        }
                        destVertex[0] = targetVertex[0] + xOffset;
                        destVertex[1] = targetVertex[1] + yOffset;
                        // Outlines are flat; z is reset here and set by TransformInPlace later.
                        destVertex[2] = 0;
                    }
                }
                // copy the offset vertices to the vertices array
                // copy the indices to the verts array, offset the ones for dupes
                foreach (int index in data.triangleIndices)
                {
                    // Locates the index among the character's outlines by subtracting outline
                    // sizes: with outlines of 12 and 5 points, index 14 is point 2 of the second.
                    int outlinedIndex = index;
                    int whichOutline = charOutlineIndex;
                    // Which outline is the vertex with this index in?
                    for (; (whichOutline + 1) < outlines.Count && outlinedIndex >= outlines[whichOutline].Count; outlinedIndex -= outlines[whichOutline++].Count)
                    {
                    }
                    // if the index matches an outline, this char appears on screen, and the triangle should be drawn
                    if (outlinedIndex < outlines[whichOutline].Count)
                    {
                        double[] vertex = outlines[whichOutline][outlinedIndex];
                        // Reuses an existing output array where one remains and appends only
                        // beyond that, so TriangleCoords and TriangleIndices grow together.
                        if (outIndexOffset < outVertices.Count)
                        {
                            double[] targetVertex = outVertices[outIndexOffset];
                            targetVertex[0] = vertex[0];
                            targetVertex[1] = vertex[1];
                            targetVertex[2] = vertex[2];
                            outIndices[outIndexOffset] = indexOffset + index;
                        }
                        else
                        {
                            outVertices.Add(new double[] { vertex[0], vertex[1], vertex[2] });
                            outIndices.Add(indexOffset + index);
                        }
                        outIndexOffset++;
                    }
                }
                // Update indices
                for (int i = 0; i < data.outlineCount; i++)
                {
                    // indexOffset accumulates the sizes of outlines already handled, making the
                    // stored indices positions in the whole string's vertex sequence.
                    indexOffset += outlines[charOutlineIndex + i].Count;
                }
                charOutlineIndex += data.outlineCount;
            }
            // Removes arrays left from a longer previous build so only this text's triangles
            // remain.
            outVertices.RemoveRange(outIndexOffset, outVertices.Count - outIndexOffset);
            outIndices.RemoveRange(outIndexOffset, outIndices.Count - outIndexOffset);
        }

        private static TesselationData FetchTesselationData(Font font, double meshFidelity)
        {
            // The cache key is the font name and flatness only; one set of glyph meshes is kept
            // per pair.
            Tuple<string, double> fontInfo = new Tuple<string, double>(font.Name, meshFidelity);
            return fontTesselations.GetOrAdd(fontInfo, () => new TesselationData(font, meshFidelity));
        }

        private static SymbolData FetchSymbolData(TesselationData fontData, char symbol)
        {
            // Each character's mesh is generated the first time it is requested from this font
            // data and then served from the dictionary.
            return fontData.tesselationDict.GetOrAdd(symbol, () => GenerateTesselation(symbol, fontData.font, fontData.meshFidelity));
        }

        // Use slow tesselation. Should be used as a backup and little else.
        private static void BruteForceTesselate(List<List<double[]>> outlines)
        {
            if (outlines.Count == 0)
            {
                TriangleCoords = new List<double[]>();
                TriangleIndices = new List<int>();
            }
            // Triangulates all loops together, then matches the triangle corners back to outline
            // positions and orients each triangle.
            List<double[]> tris = textRenderer.FillMesh(outlines);
            List<int> inds = IndicesFromVertices(outlines, tris);
            SetWinding(inds, tris);
            TriangleCoords = tris;
            TriangleIndices = inds;
        }

        /// <summary>
        /// Lays a single character out at the origin and flattens it. Its outlines are shifted so
        /// the first vertex sits at (0,0), and the triangulation is cached. The removed offset is
        /// kept so Justify can recover a glyph's baseline from its string position.
        /// </summary>
        private static SymbolData GenerateTesselation(char symbol, Font font, double meshFidelity)
        {
            // This resets the shared path, which is why callers copy string outlines out of it
            // first.
            GraphicsPath gp = GetStringPath(symbol.ToString(), font, StringFormat.GenericTypographic);
            gp.Flatten(null, (float)meshFidelity);
            gp.CloseAllFigures();

            List<List<double[]>> outlines = ExtractOutlines(gp);
            // Whitespace and other characters with no outline get an empty entry with zero
            // offsets.
            if (outlines.Count == 0)
            {
                return new SymbolData() { firstVertexOffset = new double[3], vertexOffsets = outlines, triangleIndices = new List<int>(), outlineCount = 0 };
            }

            var firstVert = outlines[0][0];
            var xOffset = firstVert[0];
            var yOffset = firstVert[1];
            var zOffset = firstVert[2];

            // find offset so the symbol will be in its proper position in the string (insert spaces here)
            foreach (List<double[]> v in outlines)
            {
                foreach (double[] v2 in v)
                {
                    v2[0] -= xOffset;
                    v2[1] -= yOffset;
                }
            }

            // Triangulated after the shift, so triangle corners match the stored relative outline
            // points.
            List<double[]> triangles = textRenderer.FillMesh(outlines);
            List<int> indices = IndicesFromVertices(outlines, triangles);
            SetWinding(indices, triangles);

            return new SymbolData()
            {
                firstVertexOffset = new double[3] { xOffset, yOffset, zOffset },
                vertexOffsets = outlines,
                triangleIndices = indices,
                outlineCount = outlines.Count()
            };
        }

        /// <summary>
        /// For each triangle corner, searches every outline in order for the first point within
        /// 0.01 on every axis and records its position in the concatenated sequence. With outlines
        /// of 12 and 5 points, a match at point 3 of the second yields 15.
        /// </summary>
        private static List<int> IndicesFromVertices(List<List<double[]>> outlines, List<double[]> triangles)
        {
            double epsilon = 0.01f;
            List<int> indices = new List<int>();
            foreach (double[] triVert in triangles)
            {
                int i = 0;
                bool found = false;
                foreach (List<double[]> outline in outlines)
                {
                    foreach (double[] outlineVert in outline)
                    {
                        if (Math.Abs(triVert[0] - outlineVert[0]) < epsilon &&
                            Math.Abs(triVert[1] - outlineVert[1]) < epsilon &&
                            Math.Abs(triVert[2] - outlineVert[2]) < epsilon)
                        {
                            found = true;
                            break;
                        }
                        // Counts every point passed, across outline boundaries, so the final value
                        // is a global position.
                        i++;
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (found)
                {
                    // The fallback branch below repeats the previous index, and LastOrDefault
                    // gives 0 when no index exists yet.
                    indices.Add(i);
                }
                else
                {
                    // should never reach here in correct operation 
                    indices.Add(indices.LastOrDefault());
                }
            }

            return indices;
        }

        private static void SetWinding(List<int> indices, List<double[]> tris, bool shouldBeClockwise = false)
        {
            // Works on consecutive triples, so indices and tris must hold a multiple of three
            // entries.
            for (int i = 0; i < indices.Count; i += 3)
            {
                // To find the winding, take the cross product of the first two edges
                var edge1 = new double[]
                {
                    tris[i + 1][0] - tris[i][0],
                    tris[i + 1][1] - tris[i][1]
                };

                var edge2 = new double[]
                {
                    tris[i + 2][0] - tris[i + 1][0],
                    tris[i + 2][1] - tris[i + 1][1]
                };

                // z of the 2D cross product of the first two edges. For (0,0), (1,0), (0,1) it is
                // 1, so with the default that triangle is left as is.
                var result = edge1[0] * edge2[1] - edge1[1] * edge2[0];

                // Reverse the indices if the result isn't what we want
                if ((result < 0) != shouldBeClockwise)
                {
                    // Swapping the first and third index reverses the triangle's orientation.
                    var temp = indices[i];
                    indices[i] = indices[i + 2];
                    indices[i + 2] = temp;
                }
            }
        }

        
        /// <summary>
        /// Splits a flattened path into closed loops, starting a new loop at every start point and
        /// closing each loop with a copy of its first point. Start, line, line, start, line, line
        /// gives [p0,p1,p2,p0] and [p3,p4,p5,p3].
        /// </summary>
        private static List<List<double[]>> ExtractOutlines(GraphicsPath path)
        {
            List<List<double[]>> outlines = new List<List<double[]>>();
            List<double[]> verts = new List<double[]>();

            // An empty path, such as a whitespace-only string, yields no outlines.
            if (path.PathData.Points.Length == 0)
            {
                return outlines;
            }

            // Create the first vertex from the first point
            double[] firstPos;
            var points = path.PathData.Points;
            // Read from the same path as the points, so entry i of each describes the same point.
            var types = path.PathTypes;

            bool hasFirst = false;
            var x1 = 0.0;
            var y1 = 0.0;
            var z1 = 0.0;

            double y, x, z;

            for (int i = 0; i < points.Length; ++i)
            {
                x = points[i].X;
                y = points[i].Y;
                z = 0;

                // The low three bits are the GDI+ point type, and 0 marks the start of a figure.
                if ((types[i] & 0x07) == 0x00)
                {
                    // Before a new figure begins, the loop in progress is closed by repeating its
                    // first point.
                    if (hasFirst)
                    {
                        firstPos = new[] { x1, y1, z1 };
                        verts.Add(firstPos);
                        hasFirst = false;
                    }

                    verts = new List<double[]>();
                    outlines.Add(verts);
                    x1 = x;
                    y1 = y;
                    z1 = z;
                    hasFirst = true;
                }

                firstPos = new[] { x, y, z };
                verts.Add(firstPos);
            }

            // The last loop is closed only when the path holds more than two points.
            if (hasFirst && points.Length > 2)
            {
                firstPos = new[] { x1, y1, z1 };
                verts.Add(firstPos);
            }

            return outlines;
        }
    }
}
