// Stand-in for the Parasolid geometry kernel (see PsKernel.cs): the entities of its session.
// Assemblies, instances and parts are the IKernel* objects the kernel hands out; a part's faces
// are planar polygons and its edges polylines, each with a session id, a persistent id (which is
// also its entity id in the part file), a name, a colour and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace ParasolidKernel
{
    public abstract class PsEntity
    {
        protected PsEntity(PsKernel kernel, bool inSession = true)
        {
            Kernel = kernel;
            Id = kernel.NewId();
            if (inSession)
                kernel.Add(this);
        }

        internal PsKernel Kernel { get; }

        public int Id { get; }

        public string Name { get; set; } = "";

        public Color4f Color { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public string GetName() => Name;

        public void SetName(string inName) => Name = inName ?? "";

        public void SetColor(float inR, float inG, float inB) => Color = new Color4f(inR, inG, inB);

        public void GetColor(out float outR, out float outG, out float outB)
        {
            var color = Color ?? Color4f.DefaultColor;
            outR = color.R;
            outG = color.G;
            outB = color.B;
        }

        public bool HasColorAttribute() => Color != null;

        public IOutputArgs WriteToFile(string inFilename)
        {
            File.WriteAllText(inFilename, PsPartFile.Write(this));
            return CoreOutputArgs.Succeed();
        }

        protected static BBox BoxOf(IEnumerable<Vector3d> points)
        {
            var box = new BBox();
            foreach (var point in points)
                box.Add(point);
            return box;
        }

        /// <summary>
        /// The greatest point by X, then Y, then Z; null without points.
        /// </summary>
        protected static Vector3d ExtremeOf(IEnumerable<Vector3d> points)
        {
            var coords = points.Select(point => new Coords3f(point)).ToList();
            return coords.Count == 0 ? null : coords.Aggregate((most, point) => PrimitiveHelpers.GetMostExtreme(point, most)).ToVector3D();
        }

        /// <summary>
        /// The centre of the bounding box goes into the vector given; the box's diagonal is returned.
        /// </summary>
        protected static double BoxedCentroidOf(IEnumerable<Vector3d> points, Vector3d outCentroid)
        {
            var box = BoxOf(points);
            outCentroid.Set(box.Center());
            return box.Size();
        }
    }

    public class PsAssembly : PsEntity, IKernelAssembly
    {
        public PsAssembly(PsKernel kernel) : base(kernel)
        {
        }

        public List<PsInstance> Instances { get; } = new List<PsInstance>();

        public int AssemblyId => Id;

        public List<IKernelInstance> GetInstances() => Instances.Cast<IKernelInstance>().ToList();

        public void ClearAllInstances() => Instances.Clear();

        public System.Collections.ArrayList GetAllAssemblyIds() => IdsOf(Reached().OfType<PsAssembly>());

        public System.Collections.ArrayList GetAllAssemblyInstanceIds() => IdsOf(Reached().OfType<PsInstance>());

        public System.Collections.ArrayList GetAllPartIds() => IdsOf(Reached().OfType<PsPart>());

        public IKernelPart ConvertAssemblyToPart() => throw new NotSupportedException("The kernel stand-in does not convert assemblies to parts.");

        private static System.Collections.ArrayList IdsOf(IEnumerable<PsEntity> entities) => new System.Collections.ArrayList(entities.Select(entity => entity.Id).ToList());

        /// <summary>
        /// Every instance below this assembly, and every assembly and part they refer to, each
        /// once, this assembly left out.
        /// </summary>
        internal List<PsEntity> Reached()
        {
            var found = new List<PsEntity>();
            var seen = new HashSet<PsEntity> { this };
            var assemblies = new Queue<PsAssembly>(new[] { this });
            while (assemblies.Count > 0)
            {
                foreach (var instance in assemblies.Dequeue().Instances)
                {
                    found.Add(instance);
                    if (!seen.Add(instance.Referenced))
                        continue;
                    found.Add(instance.Referenced);
                    if (instance.Referenced is PsAssembly subAssembly)
                        assemblies.Enqueue(subAssembly);
                }
            }

            return found;
        }
    }

    public class PsInstance : PsEntity, IKernelInstance
    {
        public PsInstance(PsKernel kernel, PsAssembly owner, PsEntity referenced, Matrix4x4 placement) : base(kernel)
        {
            Owner = owner;
            Referenced = referenced;
            Placement = new Matrix4x4(placement ?? new Matrix4x4());
            owner?.Instances.Add(this);
        }

        public PsAssembly Owner { get; set; }

        public PsEntity Referenced { get; set; }

        public Matrix4x4 Placement { get; private set; }

        public int InstanceId => Id;

        public IKernelAssembly GetInstancedAssembly() => Referenced as PsAssembly;

        public IKernelPart GetInstancedPart() => Referenced as PsPart;

        public int GetInstancedEntityId() => Referenced.Id;

        public void SetInstancedEntityId(int inReferencedPartId) => Referenced = Kernel.Find<PsEntity>(inReferencedPartId);

        public IKernelAssembly GetParentAssembly() => Owner;

        public Matrix4x4 GetPlacement() => new Matrix4x4(Placement);

        public void SetPlacement(Matrix4x4 inMatrix) => Placement = new Matrix4x4(inMatrix);
    }

    public class PsPart : PsEntity, IKernelPart
    {
        /// <summary>
        /// The attribute that holds an entity's Selmevex id.
        /// </summary>
        public const string SelmevexIdAttribute = "SELMEVEX_ID";

        public PsPart(PsKernel kernel) : base(kernel)
        {
        }

        public List<PsFace> Faces { get; } = new List<PsFace>();

        public List<PsEdge> Edges { get; } = new List<PsEdge>();

        public int BrepId => Id;

        public int TryGetBrepId() => Id;

        private IEnumerable<PsTopology> Topology => Faces.Cast<PsTopology>().Concat(Edges);

        private IEnumerable<Vector3d> Points => Topology.SelectMany(entity => entity.Points);

        public List<IKernelEdge> GetKernelEdges() => Edges.Cast<IKernelEdge>().ToList();

        public List<IKernelFace> GetKernelFaces() => Faces.Cast<IKernelFace>().ToList();

        public IOutputArgs Tessellate(MeshControls inMeshSettings, ref PartMesh outMesh, out uint outTimeStamp, out bool outIsDoubleSided)
        {
            return TessellateAfterIntersectingWithClippingPlanes(inMeshSettings, new List<Plane3d>(), ref outMesh, out outTimeStamp, out outIsDoubleSided);
        }

        /// <summary>
        /// Each face, cut by the planes (what lies on the side a plane's normal points to goes),
        /// becomes a mesh face of a fan of triangles with the face's persistent id, and its colour
        /// (or the part's) unless face colours are ignored. The time stamp is the number of mesh
        /// faces; an open body is double sided.
        /// </summary>
        public IOutputArgs TessellateAfterIntersectingWithClippingPlanes(MeshControls inMeshSettings, IList<Plane3d> clippingPlanes, ref PartMesh outMesh, out uint outTimeStamp, out bool outIsDoubleSided)
        {
            outTimeStamp = 0;
            foreach (var face in Faces)
            {
                var polygon = clippingPlanes.Aggregate((IList<Vector3d>)face.Points, Clip);
                if (polygon.Count < 3)
                    continue;
                var meshFace = new TriStripFace { FacePid = face.Pid };
                var color = inMeshSettings.IgnoreFaceColors ? null : face.Color ?? Color;
                if (color != null)
                {
                    meshFace.Color = color;
                    meshFace.HasColorAttribute = true;
                }

                int first = outMesh.Vertex2PositionMap.Count;
                outMesh.NormalList.Add(new Coords3f(NormalOf(polygon)));
                foreach (var point in polygon)
                {
                    outMesh.Vertex2PositionMap.Add(outMesh.PositionList.Count);
                    outMesh.PositionList.Add(new Coords3f(point));
                    outMesh.Vertex2NormalMap.Add(outMesh.NormalList.Count - 1);
                }

                for (int corner = 1; corner + 1 < polygon.Count; corner++)
                    meshFace.StripData.Add(new TriStrip(new List<int> { first, first + corner, first + corner + 1 }));
                outMesh.AddFace(meshFace);
                outTimeStamp++;
            }

            outIsDoubleSided = !IsSolid();
            return CoreOutputArgs.Succeed();
        }

        private static IList<Vector3d> Clip(IList<Vector3d> polygon, Plane3d plane)
        {
            var kept = new List<Vector3d>();
            for (int index = 0; index < polygon.Count; index++)
            {
                Vector3d from = polygon[index], to = polygon[(index + 1) % polygon.Count];
                double fromSide = from.Subtract(plane.PointOnPlane).Dot(plane.NormalVector);
                double toSide = to.Subtract(plane.PointOnPlane).Dot(plane.NormalVector);
                if (fromSide <= 0)
                    kept.Add(from);
                if (fromSide * toSide < 0)
                    kept.Add(Vector3d.LerpPoint(from, to, fromSide / (fromSide - toSide)));
            }

            return kept;
        }

        /// <summary>
        /// Newell's normal of a planar polygon.
        /// </summary>
        private static Vector3d NormalOf(IList<Vector3d> polygon)
        {
            var normal = new Vector3d(0, 0, 0);
            for (int index = 0; index < polygon.Count; index++)
            {
                Vector3d a = polygon[index], b = polygon[(index + 1) % polygon.Count];
                normal.AddInPlace(new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y)));
            }

            return normal.Normalize();
        }

        public BBox GetBoundIngBox() => BoxOf(Points);

        public bool GetPointOn(Vector3d outPoint)
        {
            var point = Points.FirstOrDefault();
            if (point != null)
                outPoint.Set(point);
            return point != null;
        }

        public Vector3d GetExtremePoint() => ExtremeOf(Points);

        public double GetBoxedCentroid(Vector3d outCentroid) => BoxedCentroidOf(Points, outCentroid);

        public IKernelFace FindFaceByPersistentId(int inPersistentId) => Faces.FirstOrDefault(face => face.Pid == inPersistentId);

        public void Delete() => Kernel.DeleteEntity(Id);

        public byte[] GetBrepData(out int outDataSize)
        {
            var data = Encoding.UTF8.GetBytes(PsPartFile.Write(this));
            outDataSize = data.Length;
            return data;
        }

        /// <summary>
        /// The part file form has one version only.
        /// </summary>
        public byte[] UpgradeBrepData() => GetBrepData(out _);

        /// <summary>
        /// Always true in this stub, as are the two checks after it; the Parasolid kernel checks
        /// the body and can report faults.
        /// </summary>
        public bool IsValid() => true;

        public bool PassesGeometryChecks() => true;

        public bool PassesCorruptionChecks() => true;

        public bool CullFaces(List<int> inFacePids) => Faces.RemoveAll(face => inFacePids.Contains(face.Pid)) > 0;

        public bool ColorFaces(List<int> inFacePids, Color4f color)
        {
            var faces = Faces.Where(face => inFacePids.Contains(face.Pid)).ToList();
            faces.ForEach(face => face.Color = color);
            return faces.Count > 0;
        }

        public List<int> GetFacePids() => Faces.Select(face => face.Pid).ToList();

        public List<int> GetEdgePids() => Edges.Select(edge => edge.Pid).ToList();

        /// <summary>
        /// A body is solid when every side of every face is shared with exactly one other face.
        /// </summary>
        public bool IsSolid()
        {
            return Faces.Count > 0 && Faces
                .SelectMany(face => face.Points.Select((point, index) => SideKey(point, face.Points[(index + 1) % face.Points.Count])))
                .GroupBy(side => side).All(uses => uses.Count() == 2);
        }

        private static string SideKey(Vector3d a, Vector3d b)
        {
            string first = a.ToString(9), second = b.ToString(9);
            return string.CompareOrdinal(first, second) < 0 ? first + "|" + second : second + "|" + first;
        }

        public bool IsShell() => Faces.Count > 0 && !IsSolid();

        public bool IsWire() => Faces.Count == 0 && Edges.Count > 0;

        public bool IsMinimum() => Faces.Count == 0 && Edges.Count == 0;

        /// <summary>
        /// The body-type queries from here on give fixed answers in this stub. A body is only ever
        /// reported as solid, shell, wire or minimum, never as one of these kinds, which the kernel
        /// does report.
        /// </summary>
        public bool IsAcorn() => false;

        public bool IsNonManifold() => false;

        public bool IsGeneral() => false;

        public bool IsMixedDimension() => false;

        public int GetNumberOfSolidRegions() => IsSolid() ? 1 : 0;

        public int GetNumberOfShellRegions() => IsShell() ? 1 : 0;

        public IKernelPart CreateEmptyBody() => new PsPart(Kernel);

        public void ApplyTransform(Matrix4x4 transform)
        {
            foreach (var entity in Topology)
                entity.Points = entity.Points.Select(transform.TransformPosition).ToList();
        }

        public void DetachSelmevexPersistentIdAttributes()
        {
            foreach (var entity in Topology)
                entity.Attributes.Remove(SelmevexIdAttribute);
        }

        /// <summary>
        /// The entity ids of faces and edges are their persistent ids already.
        /// </summary>
        public void CreateXtEntityIdsFromFaceAndEdgePids()
        {
        }

        private PsEntity FindEntity(Func<PsEntity, bool> match) => new PsEntity[] { this }.Concat(Topology).FirstOrDefault(match);

        private static int IdAttribute(PsEntity entity, string inAttribute)
        {
            return entity != null && entity.Attributes.TryGetValue(inAttribute, out string value) && int.TryParse(value, out int id) ? id : -1;
        }

        /// <summary>
        /// The integer attribute of the part, face or edge with the persistent id (the part's own
        /// id stands for the part); -1 when there is none.
        /// </summary>
        public int GetIdAttribute(int inTag, string inAttribute)
        {
            return IdAttribute(FindEntity(entity => (entity as PsTopology)?.Pid == inTag || entity == this && Id == inTag), inAttribute);
        }

        public int GetIdAttributeFromPsTag(int psTag, string inAttribute) => IdAttribute(FindEntity(entity => entity.Id == psTag), inAttribute);

        public string GetSelmevexIdAttribute(int psTag)
        {
            string value = null;
            FindEntity(entity => entity.Id == psTag)?.Attributes.TryGetValue(SelmevexIdAttribute, out value);
            return value;
        }

        /// <summary>
        /// The edges as line strips.
        /// </summary>
        public Primitives TessellateAsPolyline()
        {
            var primitives = new Primitives();
            var lines = new PrimitiveGroup(PrimitiveType.LineStrip, Color ?? Color4f.DefaultColor);
            foreach (var edge in Edges)
                lines.AddVertexIndexList2(edge.Points.Select(primitives.AddVertex).ToList());
            primitives.AddPrimitiveGroup(lines);
            return primitives;
        }

        /// <summary>
        /// The solid-modelling calls below always throw in this stub, whereas the kernel computes
        /// mass properties and distances and converts bodies.
        /// </summary>
        public Matrix4x4 GetMassProperties() => throw NotDone();

        public double ClosestDistanceFromPoint(Vector3d inPoint) => throw NotDone();

        public List<int> MakeDisjointBodies() => throw NotDone();

        public IKernelPart ConvertToShell(List<int> inExcludedFacePids) => throw NotDone();

        public void MakeVoidShell() => throw NotDone();

        public void ConvertToSolid() => throw NotDone();

        private static NotSupportedException NotDone() => new NotSupportedException("The kernel stand-in does no solid modelling.");
    }

    public abstract class PsTopology : PsEntity
    {
        protected PsTopology(PsPart part, int pid, IEnumerable<Vector3d> points) : base(part.Kernel, false)
        {
            Part = part;
            Pid = pid;
            Points = points.ToList();
        }

        public PsPart Part { get; }

        public int Pid { get; }

        public List<Vector3d> Points { get; set; }

        public BBox GetBoundIngBox() => BoxOf(Points);

        public Vector3d GetExtremePoint() => ExtremeOf(Points);

        public double GetBoxedCentroid(Vector3d outCentroid) => BoxedCentroidOf(Points, outCentroid);
    }

    public class PsFace : PsTopology, IKernelFace
    {
        public PsFace(PsPart part, int pid, IEnumerable<Vector3d> points) : base(part, pid, points)
        {
            part.Faces.Add(this);
        }

        public int FaceId => Id;

        public int FacePersistentId => Pid;

        public int FaceXTEntityId => Pid;

        /// <summary>
        /// The persistent id of the part's edge that runs between the two points, or -1.
        /// </summary>
        public int FindEdgePidByTwoPoints(Vector3d p0, Vector3d p1)
        {
            var edge = Part.Edges.FirstOrDefault(candidate => candidate.Points.Count > 1 &&
                (candidate.Points[0].Equals(p0) && candidate.Points.Last().Equals(p1) || candidate.Points[0].Equals(p1) && candidate.Points.Last().Equals(p0)));
            return edge?.Pid ?? -1;
        }
    }

    public class PsEdge : PsTopology, IKernelEdge
    {
        public PsEdge(PsPart part, int pid, IEnumerable<Vector3d> points) : base(part, pid, points)
        {
            part.Edges.Add(this);
        }

        public int EdgeId => Id;

        public int EdgePersistentId => Pid;

        public int EdgeXTEntityId => Pid;
    }
}
