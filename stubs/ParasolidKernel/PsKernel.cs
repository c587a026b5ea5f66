// Stand-in for the Parasolid geometry kernel, which can't be had: a plain kernel session behind
// 015's ICadKernel. It reads and writes a part file form of its own (below) instead of Parasolid
// transmit files, keeps what it loads in a session of numbered entities, and works on bodies
// made of planar polygon faces and straight edges: it tessellates faces into triangles, cuts them
// by clipping planes, gives bounding boxes, attributes and transforms. Modelling operations that
// a real kernel does (healing, shelling, mass properties) are not done and throw.
//
// The part file form (also the B-rep bytes of a part, as UTF-8 text). One entry a line, fields
// separated by blanks; blank lines and lines starting with # are skipped. Numbers use '.'.
//
//   assembly <id>                                the first assembly is the root
//   part <id>                                    a body; face, box and edge lines below belong to it
//   instance <id> <assembly id> <part or assembly id> <placement>
//                                                placement: I (identity) or the 16 values of the
//                                                Matrix4x4 row by row, comma separated
//   face <persistent id> <x,y,z> <x,y,z> <x,y,z> ...   a planar polygon, counter-clockwise seen
//                                                from outside
//   box <persistent id> <x,y,z> <x,y,z>          the six faces of the box between two corners,
//                                                persistent ids id .. id+5 for -X, +X, -Y, +Y, -Z, +Z
//   edge <persistent id> <x,y,z> <x,y,z> ...     a polyline; a part with edges and no faces is a wire
//   name <text>                                  the name of the entities of the line before
//   color <r> <g> <b>                            their colour, 0 to 1
//   attribute <name> <text>                      an attribute of theirs (an integer for id attributes;
//                                                SELMEVEX_ID holds the id GetSelmevexIdAttribute reads)
//
// The ids of the file are its own; loading gives every entity a new session id. A file without an
// assembly loads as a root assembly holding one identity instance of each part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace ParasolidKernel
{
    public class PsKernel : ICadKernel
    {
        private readonly Dictionary<int, PsEntity> session = new Dictionary<int, PsEntity>();
        private readonly PsFactory factory = new PsFactory();
        private int lastId;
        private bool stopped;

        internal int NewId() => ++lastId;

        internal void Add(PsEntity entity) => session[entity.Id] = entity;

        internal T Find<T>(int id) where T : PsEntity => session.TryGetValue(id, out PsEntity entity) ? entity as T : null;

        public IOutputArgs LoadFile(string inFileName, EInteropFormats inFormat, ImportOptions inImportOptions, out IKernelAssembly outRootAssembly)
        {
            outRootAssembly = null;
            try
            {
                outRootAssembly = new PsPartFile(this, File.ReadAllLines(inFileName)).Root(inImportOptions != null && inImportOptions.IgnoreWireframes);
                return CoreOutputArgs.Succeed();
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                return CoreOutputArgs.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Every part is one body already, so there is nothing to combine.
        /// </summary>
        public int CombineDisjointBodiesInSamePart(ArrayList inPartIds) => 0;

        public ArrayList FilterUnwantedParts(ArrayList inPartIds, ImportOptions inImportSettings)
        {
            return new ArrayList(inPartIds.Cast<int>().Where(id => Find<PsPart>(id) is PsPart part && !(inImportSettings.IgnoreWireframes && part.IsWire())).ToList());
        }

        public IOutputArgs SaveFile(string inFileName, EInteropFormats inFormat, IKernelComponent inRootComponent, ExportOptions inExportOptions)
        {
            return inRootComponent.WriteToFile(inFileName);
        }

        public void DeleteRootAssembly(IKernelAssembly inRootAssembly)
        {
            var root = (PsAssembly)inRootAssembly;
            foreach (var entity in root.Reached())
                session.Remove(entity.Id);
            session.Remove(root.Id);
        }

        public void DeleteEntity(int inEntityId) => session.Remove(inEntityId);

        public void Clear() => session.Clear();

        public IKernelFactory GetFactory() => factory;

        public void KernelShutdown(bool inStartSession)
        {
            session.Clear();
            stopped = true;
        }

        public void KernelStartup(bool inStartSession) => stopped = false;

        public void KernelReStartup()
        {
            KernelShutdown(true);
            KernelStartup(true);
        }

        public bool IsKernelStopped() => stopped;

        /// <summary>
        /// The bytes of the parts in the session, in the part file form.
        /// </summary>
        public int GetParasolidMemoryUsage() => session.Values.OfType<PsPart>().Sum(part => part.GetBrepData(out _).Length);

        public int GetNumberOfParasolidPartsInSession() => session.Values.OfType<PsPart>().Count();

        /// <summary>
        /// The session holds no half-made entities, so there is nothing to tidy.
        /// </summary>
        public void SessionTidy()
        {
        }
    }

    public class PsFactory : IKernelFactory
    {
        private static PsKernel Ps(ICadKernel kernel) => (PsKernel)kernel;

        public IKernelAssembly CreateKernelAssembly(ICadKernel inKernel) => new PsAssembly(Ps(inKernel));

        public IKernelAssembly CreateKernelAssembly(ICadKernel inKernel, IKernelId inAssemblyId) => Ps(inKernel).Find<PsAssembly>(inAssemblyId.Id);

        public IKernelInstance CreateKernelInstance(ICadKernel inKernel, IKernelAssembly inOwnerAssy, IKernelId inReferencedEntity, Matrix4x4 inPlacement)
        {
            return new PsInstance(Ps(inKernel), (PsAssembly)inOwnerAssy, Ps(inKernel).Find<PsEntity>(inReferencedEntity.Id), inPlacement);
        }

        public IKernelInstance CreateKernelInstance(ICadKernel inKernel, IKernelId inInstanceId) => Ps(inKernel).Find<PsInstance>(inInstanceId.Id);

        public IKernelPart CreateKernelPart(ICadKernel inKernel, IKernelId inPartId) => Ps(inKernel).Find<PsPart>(inPartId.Id);

        /// <summary>
        /// The bytes are the part file form whatever the format type says; the first part in them
        /// is loaded into the session.
        /// </summary>
        public IKernelPart CreateKernelPart(ICadKernel inKernel, byte[] inBrepData, int inDataSize, EParasolidFormatType inParasolidFormatType)
        {
            var lines = Encoding.UTF8.GetString(inBrepData, 0, inDataSize).Split('\n');
            return new PsPartFile(Ps(inKernel), lines).Parts.FirstOrDefault();
        }

        public IKernelPart CreateEmptyKernelPart(ICadKernel inKernel) => new PsPart(Ps(inKernel));
    }

    /// <summary>
    /// Reads and writes the part file form described at the top of this file.
    /// </summary>
    internal class PsPartFile
    {
        private static readonly char[] Blanks = { ' ', '\t' };
        private readonly PsKernel kernel;
        private readonly Dictionary<int, PsEntity> byFileId = new Dictionary<int, PsEntity>();
        private readonly List<Tuple<PsInstance, int, int>> unresolvedInstances = new List<Tuple<PsInstance, int, int>>();
        private PsPart part;
        public readonly List<PsAssembly> Assemblies = new List<PsAssembly>();
        public readonly List<PsPart> Parts = new List<PsPart>();

        public PsPartFile(PsKernel kernel, IEnumerable<string> lines)
        {
            this.kernel = kernel;
            var last = new List<PsEntity>();
            int number = 0;
            foreach (var line in lines.Select(text => text.Trim()))
            {
                number++;
                if (line.Length == 0 || line[0] == '#')
                    continue;
                try
                {
                    last = ReadLine(line, line.Split(Blanks, StringSplitOptions.RemoveEmptyEntries), last);
                }
                catch (Exception ex)
                {
                    throw new FormatException("Line " + number + " of the part file: " + ex.Message, ex);
                }
            }

            foreach (var unresolved in unresolvedInstances)
            {
                if (!byFileId.TryGetValue(unresolved.Item2, out PsEntity owner) || !(owner is PsAssembly) || !byFileId.TryGetValue(unresolved.Item3, out PsEntity referenced))
                    throw new FormatException("An instance of the part file names an unknown assembly or entity: " + unresolved.Item2 + " " + unresolved.Item3);
                unresolved.Item1.Owner = (PsAssembly)owner;
                unresolved.Item1.Owner.Instances.Add(unresolved.Item1);
                unresolved.Item1.Referenced = referenced;
            }
        }

        private List<PsEntity> ReadLine(string line, string[] fields, List<PsEntity> last)
        {
            switch (fields[0])
            {
                case "assembly":
                    var assembly = new PsAssembly(kernel);
                    Assemblies.Add(assembly);
                    return Declare(fields[1], assembly);
                case "part":
                    part = new PsPart(kernel);
                    Parts.Add(part);
                    return Declare(fields[1], part);
                case "instance":
                    var instance = new PsInstance(kernel, null, null, ReadPlacement(fields[4]));
                    unresolvedInstances.Add(Tuple.Create(instance, Int(fields[2]), Int(fields[3])));
                    return new List<PsEntity> { instance };
                case "face":
                    return new List<PsEntity> { new PsFace(PartOfLine(), Int(fields[1]), fields.Skip(2).Select(Point)) };
                case "edge":
                    return new List<PsEntity> { new PsEdge(PartOfLine(), Int(fields[1]), fields.Skip(2).Select(Point)) };
                case "box":
                    return Box(PartOfLine(), Int(fields[1]), Point(fields[2]), Point(fields[3]));
                case "name":
                    last.ForEach(entity => entity.Name = Rest(line, 1));
                    return last;
                case "color":
                    var color = new Color4f(Double(fields[1]), Double(fields[2]), Double(fields[3]));
                    last.ForEach(entity => entity.Color = color);
                    return last;
                case "attribute":
                    last.ForEach(entity => entity.Attributes[fields[1]] = Rest(line, 2));
                    return last;
                default:
                    throw new FormatException("Unknown part file entry: " + line);
            }
        }

        private List<PsEntity> Declare(string fileId, PsEntity entity)
        {
            byFileId.Add(Int(fileId), entity);
            return new List<PsEntity> { entity };
        }

        private PsPart PartOfLine() => part ?? throw new FormatException("A face, box or edge comes before any part.");

        /// <summary>
        /// The faces of an axis-aligned box: for each axis the low face, then the high face, each
        /// wound so that its normal points out.
        /// </summary>
        private static List<PsEntity> Box(PsPart owner, int firstPid, Vector3d corner0, Vector3d corner1)
        {
            var low = new[] { Math.Min(corner0.X, corner1.X), Math.Min(corner0.Y, corner1.Y), Math.Min(corner0.Z, corner1.Z) };
            var high = new[] { Math.Max(corner0.X, corner1.X), Math.Max(corner0.Y, corner1.Y), Math.Max(corner0.Z, corner1.Z) };
            var faces = new List<PsEntity>();
            for (int axis = 0; axis < 3; axis++)
            {
                for (int side = 0; side < 2; side++)
                {
                    var corners = new[] { 0, 1, 3, 2 }.Select(corner =>
                    {
                        var point = new double[3];
                        point[axis] = side == 0 ? low[axis] : high[axis];
                        point[(axis + 1) % 3] = (corner & 1) == 0 ? low[(axis + 1) % 3] : high[(axis + 1) % 3];
                        point[(axis + 2) % 3] = (corner & 2) == 0 ? low[(axis + 2) % 3] : high[(axis + 2) % 3];
                        return new Vector3d(point);
                    });
                    faces.Add(new PsFace(owner, firstPid + 2 * axis + side, side == 0 ? corners.Reverse() : corners));
                }
            }

            return faces;
        }

        /// <summary>
        /// The root assembly of the file. Wire parts are left out, with the instances of them,
        /// when wireframes are ignored.
        /// </summary>
        public PsAssembly Root(bool ignoreWireframes)
        {
            foreach (var wire in Parts.Where(candidate => ignoreWireframes && candidate.IsWire()).ToList())
            {
                kernel.DeleteEntity(wire.Id);
                Parts.Remove(wire);
                foreach (var owner in Assemblies)
                {
                    foreach (var instance in owner.Instances.Where(instance => instance.Referenced == wire).ToList())
                    {
                        owner.Instances.Remove(instance);
                        kernel.DeleteEntity(instance.Id);
                    }
                }
            }

            if (Assemblies.Count > 0)
                return Assemblies[0];
            var root = new PsAssembly(kernel);
            Parts.ForEach(body => new PsInstance(kernel, root, body, new Matrix4x4()));
            return root;
        }

        /// <summary>
        /// The entity in the file form, with everything an assembly reaches, its ids the session
        /// ids.
        /// </summary>
        public static string Write(PsEntity root)
        {
            var text = new StringBuilder();
            foreach (var entity in new[] { root }.Concat((root as PsAssembly)?.Reached() ?? Enumerable.Empty<PsEntity>()))
            {
                switch (entity)
                {
                    case PsAssembly assembly:
                        WriteEntry(text, assembly, "assembly", assembly.Id);
                        break;
                    case PsInstance instance:
                        WriteEntry(text, instance, "instance", instance.Id, instance.Owner.Id, instance.Referenced.Id,
                            instance.Placement.IsIdentity() ? Matrix4x4.IdentityString : string.Join(",", instance.Placement.ToDoubles().Select(value => value.ToString("R", CultureInfo.InvariantCulture))));
                        break;
                    case PsPart body:
                        WriteEntry(text, body, "part", body.Id);
                        body.Faces.ForEach(face => WriteEntry(text, face, new object[] { "face", face.Pid }.Concat(face.Points.Select(point => point.ToCommaSeparatedString())).ToArray()));
                        body.Edges.ForEach(edge => WriteEntry(text, edge, new object[] { "edge", edge.Pid }.Concat(edge.Points.Select(point => point.ToCommaSeparatedString())).ToArray()));
                        break;
                }
            }

            return text.ToString();
        }

        private static void WriteEntry(StringBuilder text, PsEntity entity, params object[] fields)
        {
            text.AppendLine(string.Join(" ", fields));
            if (entity.Name.Length > 0)
                text.AppendLine("name " + entity.Name);
            if (entity.Color != null)
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "color {0} {1} {2}", entity.Color.R, entity.Color.G, entity.Color.B));
            foreach (var attribute in entity.Attributes)
                text.AppendLine("attribute " + attribute.Key + " " + attribute.Value);
        }

        private static string Rest(string line, int fieldCount)
        {
            var parts = line.Split(Blanks, fieldCount + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > fieldCount ? parts[fieldCount].Trim() : "";
        }

        private static Matrix4x4 ReadPlacement(string text)
        {
            var placement = new Matrix4x4();
            placement.FromString(text);
            return placement;
        }

        private static int Int(string text) => int.Parse(text, CultureInfo.InvariantCulture);

        private static double Double(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static Vector3d Point(string text)
        {
            var values = text.Split(',');
            if (values.Length != 3)
                throw new FormatException("A point is x,y,z: " + text);
            return new Vector3d(values.Select(Double).ToArray());
        }
    }
}
