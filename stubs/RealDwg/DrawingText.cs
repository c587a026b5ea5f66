// Stand-in for the DWG reader of the drawing library (Autodesk RealDWG), which can't be had here.
// It reads no DWG files: Database.ReadDwgFile loads a plain text drawing of its own form, and
// refuses any other file with a message.
//
// The text drawing. Its first line is exactly "STAND-IN DRAWING 1". Then one entry a line, words
// split by blanks, numbers with a decimal point; blank lines and lines starting with # are
// skipped. Names hold no blanks.
//
//   units <unit>                 Undefined, Inches, Feet, Miles, Millimeters, Meters or
//                                MicroInches: outside a block, the units of the drawing and of
//                                model space; inside a block, that block's.
//   layer <name> <r> <g> <b>     a layer and its colour (0-255 each). Layer 0 is there already,
//                                white; a layer first named by an entity is made white.
//   block <name>                 starts a block definition; the entities up to "endblock" go into
//   endblock                     the block, all others into model space.
//   3dface <layer> x y z x y z x y z [x y z]   a face of three or four corners
//   pface <layer>                a polyface mesh, followed by its lines
//     vertex x y z               its vertices, and
//     face i j k [l]             its faces by vertex number, from 1 (negative: hidden edge)
//   polymesh <layer> <m> <n>     a polygon mesh of m rows of n vertices: m*n "vertex" lines follow
//   subdmesh <layer>             a subdivision mesh: "vertex" lines, and "face" lines by vertex
//                                index from 0
//   circle <layer> cx cy cz radius thickness             in a plane parallel to XY, extruded
//   arc <layer> cx cy cz radius startDeg endDeg thickness along Z by the thickness
//   insert <layer> <block> x y z [rotationDeg [scale]]   a reference to a block defined above,
//                                rotated about Z and scaled
//   solid3d|body|region <layer>  a solid, body or region, without geometry
//
// An entity or face line may end with "color r g b": a colour of its own instead of its layer's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal class DrawingTextReader
    {
        internal const string FirstLine = "STAND-IN DRAWING 1";

        private readonly Database database;
        private readonly BlockTable blocks;
        private readonly LayerTable layers;
        private readonly BlockTableRecord modelSpace;
        private BlockTableRecord target;
        private Entity mesh;
        private string fileName;
        private int lineNumber;

        internal DrawingTextReader(Database database, BlockTable blocks, LayerTable layers)
        {
            this.database = database;
            this.blocks = blocks;
            this.layers = layers;
            modelSpace = target = (BlockTableRecord)blocks[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
        }

        internal void Read(string fileName)
        {
            this.fileName = fileName;
            string[] lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0].Trim() != FirstLine)
            {
                throw new InvalidDataException("'" + fileName + "' can't be read: the stand-in of the drawing library reads no DWG files, only text drawings whose first line is '" + FirstLine + "'.");
            }

            for (lineNumber = 2; lineNumber <= lines.Length; lineNumber++)
            {
                string line = lines[lineNumber - 1].Trim();
                if (line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                {
                    List<string> words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
                    Color color = TakeColor(words);
                    ReadEntry(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), color);
                }
            }
            if (target != modelSpace)
            {
                throw Refuse("the last block has no endblock");
            }
        }

        private void ReadEntry(string kind, string[] args, Color color)
        {
            double[] numbers;
            switch (kind)
            {
                case "units":
                    target.Units = Units(Arg(args, 0));
                    if (target == modelSpace)
                    {
                        database.Insunits = target.Units;
                    }
                    break;
                case "layer":
                    numbers = Numbers(args, 1, 3);
                    layers.Add(new LayerTableRecord(args[0], Color.FromRgb(Byte(numbers[0]), Byte(numbers[1]), Byte(numbers[2]))));
                    break;
                case "block":
                    if (target != modelSpace)
                    {
                        throw Refuse("a block can't be defined inside a block");
                    }
                    target = new BlockTableRecord(Arg(args, 0));
                    blocks.Add(target);
                    break;
                case "endblock":
                    target = modelSpace;
                    break;
                case "3dface":
                    numbers = Numbers(args, 1, 9, 12);
                    var corners = Enumerable.Range(0, 4).Select(i => Point(numbers, 3 * Math.Min(i, numbers.Length / 3 - 1))).ToArray();
                    Add(new Face(corners), args, color);
                    break;
                case "pface":
                    mesh = Add(new PolyFaceMesh(), args, color);
                    break;
                case "polymesh":
                    numbers = Numbers(args, 1, 2);
                    mesh = Add(new PolygonMesh { MSize = (int)numbers[0], NSize = (int)numbers[1] }, args, color);
                    break;
                case "subdmesh":
                    mesh = Add(new SubDMesh(), args, color);
                    break;
                case "vertex":
                    ReadVertex(Point(Numbers(args, 0, 3), 0));
                    break;
                case "face":
                    ReadFace(Numbers(args, 0, 3, 4).Select(n => (short)n).ToArray(), color);
                    break;
                case "circle":
                    numbers = Numbers(args, 1, 5);
                    Add(new Circle { Center = Point(numbers, 0), Radius = numbers[3], Thickness = numbers[4] }, args, color);
                    break;
                case "arc":
                    numbers = Numbers(args, 1, 7);
                    Add(new Arc { Center = Point(numbers, 0), Radius = numbers[3], StartAngle = Radians(numbers[4]), EndAngle = Radians(numbers[5]), Thickness = numbers[6] }, args, color);
                    break;
                case "insert":
                    string block = Arg(args, 1);
                    if (!blocks.Has(block))
                    {
                        throw Refuse("no block '" + block + "' is defined above");
                    }
                    numbers = Numbers(args, 2, 3, 4, 5);
                    Add(new BlockReference(blocks[block], Placement(numbers)), args, color);
                    break;
                case "solid3d":
                    Add(new Solid3d(), args, color);
                    break;
                case "body":
                    Add(new Body(), args, color);
                    break;
                case "region":
                    Add(new Region(), args, color);
                    break;
                default:
                    throw Refuse("'" + kind + "' is no entry of a text drawing");
            }
        }

        private void ReadVertex(Point3d position)
        {
            switch (mesh)
            {
                case PolyFaceMesh polyFaceMesh:
                    polyFaceMesh.SubEntities.Add(new PolyFaceMeshVertex { Position = position, Layer = mesh.Layer }.ObjectId);
                    break;
                case PolygonMesh polygonMesh:
                    polygonMesh.SubEntities.Add(new PolygonMeshVertex { Position = position, Layer = mesh.Layer }.ObjectId);
                    break;
                case SubDMesh subDMesh:
                    subDMesh.Vertices.Add(position);
                    break;
                default:
                    throw Refuse("a vertex belongs to a pface, polymesh or subdmesh");
            }
        }

        private void ReadFace(short[] vertices, Color color)
        {
            switch (mesh)
            {
                case PolyFaceMesh polyFaceMesh:
                    var record = new FaceRecord(vertices.Concat(new short[] { 0 }).Take(4).ToArray()) { Layer = mesh.Layer, Color = color ?? Color.ByLayer };
                    polyFaceMesh.SubEntities.Add(record.ObjectId);
                    break;
                case SubDMesh subDMesh:
                    subDMesh.FaceArray.Add(vertices.Length);
                    subDMesh.FaceArray.AddRange(vertices.Select(v => (int)v));
                    break;
                default:
                    throw Refuse("a face belongs to a pface or subdmesh");
            }
        }

        private T Add<T>(T entity, string[] args, Color color) where T : Entity
        {
            entity.Layer = Arg(args, 0);
            if (!layers.Has(entity.Layer))
            {
                layers.Add(new LayerTableRecord(entity.Layer, Color.FromRgb(255, 255, 255)));
            }
            entity.Color = color ?? Color.ByLayer;
            target.Entities.Add(entity.ObjectId);
            return entity;
        }

        /// <summary>
        /// Takes "color r g b" off the end of a line.
        /// </summary>
        private Color TakeColor(List<string> words)
        {
            int at = words.FindIndex(w => w.Equals("color", StringComparison.OrdinalIgnoreCase));
            if (at < 0)
            {
                return null;
            }
            double[] rgb = Numbers(words.Skip(at + 1).ToArray(), 0, 3);
            words.RemoveRange(at, words.Count - at);
            return Color.FromRgb(Byte(rgb[0]), Byte(rgb[1]), Byte(rgb[2]));
        }

        private static Matrix3d Placement(double[] numbers)
        {
            double angle = numbers.Length > 3 ? Radians(numbers[3]) : 0;
            double scale = numbers.Length > 4 ? numbers[4] : 1;
            double cos = scale * Math.Cos(angle), sin = scale * Math.Sin(angle);
            return new Matrix3d(new CoordinateSystem3d(
                Point(numbers, 0), new Vector3d(cos, sin, 0), new Vector3d(-sin, cos, 0), new Vector3d(0, 0, scale)));
        }

        private static Point3d Point(double[] numbers, int at)
        {
            return new Point3d(numbers[at], numbers[at + 1], numbers[at + 2]);
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private string Arg(string[] args, int at)
        {
            return at < args.Length ? args[at] : throw Refuse("a name is missing");
        }

        private UnitsValue Units(string name)
        {
            return Enum.TryParse(name, true, out UnitsValue units) && Enum.IsDefined(typeof(UnitsValue), units) ? units : throw Refuse("'" + name + "' is no unit");
        }

        private byte Byte(double value)
        {
            return value >= 0 && value <= 255 ? (byte)value : throw Refuse(value + " is no colour value");
        }

        /// <summary>
        /// The numbers after the first words, which must be one of the given counts.
        /// </summary>
        private double[] Numbers(string[] args, int from, params int[] counts)
        {
            string[] words = args.Skip(from).ToArray();
            if (!counts.Contains(words.Length))
            {
                throw Refuse("expected " + string.Join(" or ", counts) + " numbers, not " + words.Length);
            }
            return words.Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : throw Refuse("'" + w + "' is no number")).ToArray();
        }

        private InvalidDataException Refuse(string reason)
        {
            return new InvalidDataException(fileName + " line " + lineNumber + ": " + reason + ".");
        }
    }
}
