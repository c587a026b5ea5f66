// Stand-in for the entities of the drawing library (Autodesk RealDWG), which can't be had here:
// the kinds the DWG import (009) reads, with only the members it calls. The faceter meshes the
// thickened circles and arcs (and surfaces made from them); it meshes nothing else.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        public string Layer { get; set; }

        public Color Color { get; set; } = Color.ByLayer;

        /// <summary>
        /// The stand-in's database has no current layer or colour of its own: layer 0, by layer.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            Layer = "0";
            Color = Color.ByLayer;
        }
    }

    /// <summary>
    /// A face of three or four corners; a triangle repeats its third corner.
    /// </summary>
    public class Face : Entity
    {
        private readonly Point3d[] corners;

        internal Face(Point3d[] corners)
        {
            this.corners = corners;
        }

        public Point3d GetVertexAt(short index)
        {
            return corners[index];
        }
    }

    /// <summary>
    /// A mesh kept as a list of sub-entities (vertices, face records); enumerating it gives their ids.
    /// </summary>
    public abstract class MeshEntity : Entity, IEnumerable
    {
        internal List<ObjectId> SubEntities { get; } = new List<ObjectId>();

        public IEnumerator GetEnumerator()
        {
            return SubEntities.GetEnumerator();
        }
    }

    public class PolyFaceMesh : MeshEntity
    {
    }

    public class PolyFaceMeshVertex : Entity
    {
        public Point3d Position { get; internal set; }
    }

    /// <summary>
    /// A face of a polyface mesh: four vertex numbers from 1, negative for a hidden edge, the
    /// fourth 0 for a triangle.
    /// </summary>
    public class FaceRecord : Entity
    {
        private readonly short[] vertices;

        internal FaceRecord(short[] vertices)
        {
            this.vertices = vertices;
        }

        public short GetVertexAt(short index)
        {
            return vertices[index];
        }
    }

    public enum PolyMeshType
    {
        SimpleMesh,
    }

    /// <summary>
    /// A grid of MSize rows of NSize vertices; the stand-in's meshes are simple meshes.
    /// </summary>
    public class PolygonMesh : MeshEntity
    {
        public PolyMeshType PolyMeshType => PolyMeshType.SimpleMesh;

        public int MSize { get; internal set; }

        public int NSize { get; internal set; }

        public int MSurfaceDensity { get; }

        public int NSurfaceDensity { get; }
    }

    public class PolygonMeshVertex : Entity
    {
        public Point3d Position { get; internal set; }
    }

    /// <summary>
    /// A circle or arc in the XY plane through its centre, extruded along Z by its thickness.
    /// </summary>
    public abstract class Curve : Entity
    {
        internal Point3d Center { get; set; }

        internal double Radius { get; set; }

        public double Thickness { get; internal set; }

        internal abstract double Start { get; }

        internal abstract double Sweep { get; }
    }

    public class Circle : Curve
    {
        internal override double Start => 0;

        internal override double Sweep => 2 * Math.PI;
    }

    public class Arc : Curve
    {
        internal double StartAngle { get; set; }

        internal double EndAngle { get; set; }

        internal override double Start => StartAngle;

        /// <summary>
        /// Counter-clockwise from the start angle to the end angle, at most one turn.
        /// </summary>
        internal override double Sweep
        {
            get
            {
                double sweep = (EndAngle - StartAngle) % (2 * Math.PI);
                return sweep <= 0 ? sweep + 2 * Math.PI : sweep;
            }
        }
    }

    public class Surface : Entity
    {
        internal Curve Profile { get; private set; }

        /// <summary>
        /// The surface swept by a thickened curve.
        /// </summary>
        public static Surface CreateFrom(Entity from)
        {
            if (!(from is Curve curve) || curve.Thickness == 0)
            {
                throw new ArgumentException("The stand-in of the drawing library makes surfaces only from circles and arcs with a thickness.");
            }
            return new Surface { Layer = from.Layer, Color = from.Color, Profile = curve };
        }
    }

    public class Solid3d : Entity
    {
    }

    public class Body : Entity
    {
    }

    public class Region : Entity
    {
    }

    public class MeshFaceterData
    {
        public int FaceterMeshType { get; set; }

        /// <summary>
        /// The largest angle, in degrees, between the normals of neighbouring facets.
        /// </summary>
        public double FaceterDevNormal { get; set; }
    }

    /// <summary>
    /// Vertices, and faces as a vertex count followed by that many vertex indices.
    /// </summary>
    public class MeshDataCollection
    {
        public Point3dCollection VertexArray { get; } = new Point3dCollection();

        public Int32Collection FaceArray { get; } = new Int32Collection();
    }

    public class SubDMesh : Entity
    {
        public Point3dCollection Vertices { get; private set; } = new Point3dCollection();

        public Int32Collection FaceArray { get; private set; } = new Int32Collection();

        /// <summary>
        /// The stand-in keeps the control mesh as given; it does not smooth it.
        /// </summary>
        public void SetSubDMesh(Point3dCollection vertexArray, Int32Collection indexArray, int smoothLevel)
        {
            Vertices = vertexArray;
            FaceArray = indexArray;
        }

        /// <summary>
        /// Facets a thickened circle or arc, or a surface made from one, into quads around its wall:
        /// as many as keep neighbouring normals within FaceterDevNormal degrees. The mesh type is
        /// not used. Other entities are refused.
        /// </summary>
        public static MeshDataCollection GetObjectMesh(Entity entity, MeshFaceterData faceterData)
        {
            Curve curve = entity as Curve ?? (entity as Surface)?.Profile;
            if (curve == null || curve.Thickness == 0)
            {
                throw new ArgumentException("The stand-in of the drawing library facets only circles and arcs with a thickness, not " + entity.GetType().Name + ".");
            }

            int segments = Math.Max(1, (int)Math.Ceiling(curve.Sweep * 180 / Math.PI / faceterData.FaceterDevNormal));
            int ringSize = curve is Circle ? segments : segments + 1;
            var mesh = new MeshDataCollection();
            for (int level = 0; level < 2; level++)
            {
                for (int i = 0; i < ringSize; i++)
                {
                    double angle = curve.Start + curve.Sweep * i / segments;
                    mesh.VertexArray.Add(new Point3d(
                        curve.Center.X + curve.Radius * Math.Cos(angle),
                        curve.Center.Y + curve.Radius * Math.Sin(angle),
                        curve.Center.Z + level * curve.Thickness));
                }
            }
            for (int i = 0; i < segments; i++)
            {
                int next = (i + 1) % ringSize;
                mesh.FaceArray.AddRange(new[] { 4, i, next, ringSize + next, ringSize + i });
            }
            return mesh;
        }
    }

    /// <summary>
    /// A placement of a block definition.
    /// </summary>
    public class BlockReference : Entity
    {
        internal BlockReference(ObjectId blockTableRecord, Matrix3d blockTransform)
        {
            BlockTableRecord = blockTableRecord;
            BlockTransform = blockTransform;
        }

        public ObjectId BlockTableRecord { get; }

        public Matrix3d BlockTransform { get; }
    }
}
