/*
 * Holds one group of drawing primitives: a primitive type, group type and line font packed into
 * one uint, plus a color, line width, entity id and any number of vertex index lists. The
 * constructors and Copy build groups with their own index lists. ShallowCopyWithNewColor and
 * RestoreOriginalColor make member-wise clones that swap the color and keep the color from before
 * the highlight in originalColor. ReadXml and WriteXml carry the same state as XML attributes.
 * WriteXml emits the index lists last as i0, i1, …, and ReadXml relies on that order when it walks
 * the remaining attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using Selmevex.Core.Framework.Utility.Math;
using PointF = System.Drawing.PointF;

namespace Selmevex.Core.Framework.Primitives
{
    [Serializable]
    public class PrimitiveGroup : MarshalByRefObject
    {
        /// <summary>
        /// Each inner list holds indices to vertices that this class does not store;
        /// AddVertexIndexList2 and the list-taking constructor keep the caller's list object as
        /// given.
        /// </summary>
        private readonly List<IList<int>> vertexIndexData = new List<IList<int>>();

        /// <summary>
        /// Gets the Linewidth value. Default value 0.25.
        /// </summary>
        public float LineWidth { get; private set; } = 0.25f;

        // For serialization
        public PrimitiveGroup()
        {
            // EnumInfo starts at 0, so the primitive type, group type and line font all read as
            // enum value 0 until set, and LineWidth keeps its 0.25 default.
            this.Color = Color4f.DefaultColor;
            
        }
        public PrimitiveGroup(PrimitiveType primitiveType)
        {
            this.Color = Color4f.DefaultColor;
            this.GroupPrimitiveType = primitiveType;
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color, LineFont lineFont)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
            this.LineFont = lineFont;
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color, LineFont lineFont, float lineWidth)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
            this.LineFont = lineFont;
            this.LineWidth = lineWidth;
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color, GroupType groupType)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
            this.GroupType = groupType;
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color, GroupType groupType, List<int> vertexIndexList)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
            this.GroupType = groupType;
            // The list is stored without copying, so later changes the caller makes to it show up
            // in this group.
            this.vertexIndexData.Add(vertexIndexList);
        }
        /// <summary>
        /// Copying EnumInfo takes over primitive type, group type and line font in one step. Each
        /// index list is copied into a new List&lt;int&gt;, so the two groups don't share index
        /// storage. originalColor and InvisibleHighlight are not taken over.
        /// </summary>
        public PrimitiveGroup(PrimitiveGroup other) 
        {
            this.Color = other.Color;
            this.EnumInfo = other.EnumInfo;
            this.LineWidth = other.LineWidth;
            this.EntityId = other.EntityId;
            foreach (var imList in other.VertexIndexData)
            {
                this.AddVertexIndexList2(new List<int>(imList));
            }
        }
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f Color, GroupType groupType, uint entityId, float lineWidth, LineFont lineFont)
        {
            this.Color = Color;
            this.GroupPrimitiveType = primitiveType;
            this.GroupType = groupType;
            this.EntityId = entityId;
            this.LineWidth = lineWidth;
            this.LineFont = lineFont;
        }

        /// <summary>
        /// Retrieves the collection of vertex index lists associated with this primitive group.
        /// </summary>
        /// <remarks>
        /// Use this to retrieve lists of indices that refer to the vertices used to construct this primitive group.
        /// </remarks>
        public IList<IList<int>> VertexIndexData
        {
            get
            {
                // AsReadOnly blocks adding or removing lists through this property, but the inner
                // lists it hands out are the stored ones, not copies.
                return vertexIndexData.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets e int value from the lower 32 bits containing information 
        /// about LineFont, GroupType and the PrimitiveType.
        /// </summary>
        public uint EnumInfo { get; private set; }

        /// <summary>
        /// Bits 16–23 of EnumInfo. The setter keeps bits 0–15 and clears everything from bit 16 up
        /// before or-ing in the new byte. For example, EnumInfo 0x00000301 with primitive type 2
        /// becomes 0x00020301.
        /// </summary>
        public PrimitiveType GroupPrimitiveType
        {
            get { return (PrimitiveType)((EnumInfo >> 16) & 0xFF); }
            private set { this.EnumInfo = ((uint)((byte)value) << 16) | (EnumInfo & 0x0000FFFF); }
        }

        /// <summary>
        /// Bits 8–15 of EnumInfo. The setter keeps bits 16–23 and 0–7, and the (byte) cast cuts any
        /// value above 255 to its low byte.
        /// </summary>
        public GroupType GroupType
        {
            get { return (GroupType)((EnumInfo >> 8) & 0xFF); }
            private set { this.EnumInfo = ((uint)((byte)value) << 8) | (EnumInfo & 0x00FF00FF); }
        }

        /// <summary>
        /// Bits 0–7 of EnumInfo, and the setter keeps bits 8–23. For example, setting line font 1
        /// on 0x00020300 gives 0x00020301.
        /// </summary>
        public LineFont LineFont
        {
            get { return (LineFont)(EnumInfo & 0xFF); }
            private set { this.EnumInfo = (byte)value | (EnumInfo & 0x00FFFF00); }
        }

        public uint EntityId { get; private set; }
        public Color4f Color { get; private set; }
        public bool InvisibleHighlight { get; set; }

        /// <summary>
        /// Color in effect before the first highlight. Null means this group is not a highlighted
        /// clone. It is written as or/og/ob.
        /// </summary>
        private Color4f originalColor = null;

        public PrimitiveGroup ShallowCopyWithNewColor(Color4f newColor)
        {
            // MemberwiseClone copies field references, so the clone shares this group's list of
            // vertex index lists.
            var clone = (PrimitiveGroup)this.MemberwiseClone();
            clone.Color = newColor;
            
            // When this group is already a highlighted clone, the member-wise copy has already
            // carried its originalColor over, so the color from before the first highlight
            // survives repeated highlighting.
            if (this.originalColor == null)
            {
                // Note: Highlighting an already highlighted element will highlight the original color
                clone.originalColor = this.Color;
            }

            return clone;
        }

        /// <summary>
        /// Reverses ShallowCopyWithNewColor. A group that was never highlighted is returned as
        /// itself. Otherwise the result is a shallow clone with the remembered color and a cleared
        /// originalColor, so a second call on that result returns it unchanged.
        /// </summary>
        public PrimitiveGroup RestoreOriginalColor()
        {
            if (this.originalColor == null)
            {
                return this;
            }
            else
            {
                var clone = (PrimitiveGroup)this.MemberwiseClone();
                clone.Color = this.originalColor;
                clone.originalColor = null;

                return clone;
            }
        }

        /// <summary>
        /// Unlike the clone methods, gives the copy its own index lists, and it keeps
        /// originalColor, so a copied highlighted group can still be restored. InvisibleHighlight
        /// is not set on the copy.
        /// </summary>
        public PrimitiveGroup Copy()
        {
            // Passing GroupType to the constructor and then setting LineFont in the initializer
            // fills all three parts of EnumInfo.
            var copy = new PrimitiveGroup(this.GroupPrimitiveType, this.Color, this.GroupType)
            {
                LineFont = this.LineFont,
                LineWidth = this.LineWidth,
                EntityId = this.EntityId,
                originalColor = this.originalColor
            };

            foreach (var vertexIndexList in this.vertexIndexData)
            {
                copy.vertexIndexData.Add(new List<int>(vertexIndexList));
            }

            return copy;
        }

        /// <summary>
        /// Reads the attributes WriteXml writes. r, g and b are read every time; the other
        /// attributes are optional, and fields keep their current values when an attribute is
        /// absent.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("r");
            var r = reader.ReadContentAsFloat();

            reader.MoveToAttribute("g");
            var g = reader.ReadContentAsFloat();

            reader.MoveToAttribute("b");
            var b = reader.ReadContentAsFloat();

            this.Color = new Color4f(r, g, b);

            // or/og/ob are present only when the writer had an originalColor, so finding them
            // restores the highlighted state.
            if(reader.MoveToAttribute("or"))
            {
                r = reader.ReadContentAsFloat();

                reader.MoveToAttribute("og");
                g = reader.ReadContentAsFloat();

                reader.MoveToAttribute("ob");
                b = reader.ReadContentAsFloat();

                this.originalColor = new Color4f(r, g, b);
            }

            if (reader.MoveToAttribute("LineFont"))
            {
                // Matches the enum names that WriteXml writes through ToString. Two spellings map
                // to DotDotDotDash, and any unknown name falls back to Solid instead of failing.
                switch (reader.ReadContentAsString())
                {
                    case "Solid":
                        this.LineFont = LineFont.Solid;
                        break;
                    case "Dashed":
                        this.LineFont = LineFont.Dashed;
                        break;
                    case "Phantom":
                        this.LineFont = LineFont.Phantom;
                        break;
                    case "Centerline":
                        this.LineFont = LineFont.Centerline;
                        break;
                    case "Dotted":
                        this.LineFont = LineFont.Dotted;
                        break;
                    case "LongDashed":
                        this.LineFont = LineFont.LongDashed;
                        break;
                    case "DottedDashed":
                        this.LineFont = LineFont.DottedDashed;
                        break;
                    case "DotDotDotDashed":
                    case "DotDotDotDash":
                        this.LineFont = LineFont.DotDotDotDash;
                        break;
                    default:
                        this.LineFont = LineFont.Solid;
                        break;
                }
            }

            if (reader.MoveToAttribute("LineWidth"))
            {
                this.LineWidth = reader.ReadContentAsFloat();
            }
            if (reader.MoveToAttribute("EntityId"))
            {
                // Parsed with the invariant culture to match the writer; a non-numeric or negative
                // value throws.
                this.EntityId = UInt32.Parse(reader.ReadContentAsString(), CultureInfo.InvariantCulture);
            }
            if (reader.MoveToAttribute("InvisibleHighlight"))
            {
                // Boolean.Parse accepts True/False in any case, which covers what bool.ToString
                // writes.
                this.InvisibleHighlight = Boolean.Parse(reader.ReadContentAsString());
            }

            // Walks forward from i0 through the remaining attributes and takes only the next
            // expected name each time. For example, i0, i1 and i2 yield three lists in that order,
            // and other attribute names after i0 are passed over.
            if (reader.MoveToAttribute("i0"))
            {
                int indexListCounter = 0;
                do
                {
                    if (reader.Name == "i" + indexListCounter.ToString())
                    {
                        // Reads the attribute text as a whitespace-separated list of ints, so the
                        // space WriteXml leaves after each index does no harm.
                        var vertexIndexList = (int[])reader.ReadContentAs(typeof(int[]), null);
                        this.AddVertexIndexList2(new List<int>(vertexIndexList));
                        indexListCounter++;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }

        /// <summary>
        /// Appends the list object itself, without copying.
        /// </summary>
        public void AddVertexIndexList2(List<int> vertexIndexList)
        {
            this.vertexIndexData.Add(vertexIndexList);
        }

        /// <summary>
        /// Writes attributes only, so the caller must have an element open. WriteValue formats the
        /// color channels and indices in XML's culture-independent form, which ReadContentAsFloat
        /// and ReadContentAs read back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartAttribute("r");
            writer.WriteValue(this.Color.R);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("g");
            writer.WriteValue(this.Color.G);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("b");
            writer.WriteValue(this.Color.B);
            writer.WriteEndAttribute();

            if (this.originalColor != null)
            {
                writer.WriteStartAttribute("or");
                writer.WriteValue(this.originalColor.R);
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("og");
                writer.WriteValue(this.originalColor.G);
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("ob");
                writer.WriteValue(this.originalColor.B);
                writer.WriteEndAttribute();
            }

            writer.WriteAttributeString("LineFont", this.LineFont.ToString());

            writer.WriteAttributeString("LineWidth", this.LineWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EntityId", this.EntityId.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("InvisibleHighlight", this.InvisibleHighlight.ToString(CultureInfo.InvariantCulture));

            // Each list becomes one attribute i<n> with a space after every index. For example,
            // lists [4,5,6] and [7] give i0="4 5 6 " and i1="7 ".
            for (int i = 0; i < this.vertexIndexData.Count; i++)
            {
                var attributeName = "i" + i;

                writer.WriteStartAttribute(attributeName);
                foreach (var vertexIndex in this.vertexIndexData[i])
                {
                    writer.WriteValue(vertexIndex);
                    writer.WriteWhitespace(" ");
                }
                writer.WriteEndAttribute();
            }
        }
    }
}
