/*
 * Converts SDK vectors, vertices, colors, matrices, boxes, planes and enum values into their core
 * framework equivalents, mostly by copying fields or by one-to-one switch mappings.
 * CreatePrimitives lays 2D annotation geometry onto a plane in world space. It builds an in-plane
 * basis from the orientation and plane normal and maps each 2D vertex through a local transform.
 * Line strips are emitted as they are read, while triangles are collected per color and emitted
 * afterwards. BuildGroup is the shared step that turns a list of world points into a primitive
 * group with its vertex indices.
 */
using System;
using System.Collections.Generic;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Math;
using Selmevex.CoreSdkApi.Query;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.CoreSdkApi
{
    internal static class CoreObjectFromSdkObjectFactory
    {
        public static Vector3d CreateVector3D(ISdkVector3D sdkVector)
        {
            return new Vector3d(sdkVector.X, sdkVector.Y, sdkVector.Z);
        }

        public static Vector3d CreatePoint3D(ISdkVertex3D sdkVertex)
        {
            return new Vector3d(sdkVertex.X, sdkVertex.Y, sdkVertex.Z);
        }

        public static Core.Framework.Utility.Math.Color4f CreateColor4F(ISdkColor4F sdkColor)
        {
            return new Core.Framework.Utility.Math.Color4f(sdkColor.R, sdkColor.G, sdkColor.B, sdkColor.A);
        }

        /// <summary>
        /// Entity maps to the occurrence type and Pmi maps to the GD&amp;T type, so the names on
        /// the two sides do not always match. Any value without a case falls through to a
        /// NotImplementedException.
        /// </summary>
        public static DynamicObjectTypeId CreateObjectTypeId(SdkEntityType sdkEntityType)
        {
            switch (sdkEntityType)
            {
                case SdkEntityType.Invalid:
                    {
                        return DynamicObjectTypeId.InvalidId;
                    }
                case SdkEntityType.Workspace:
                    {
                        return StandardDynamicObjectTypes.WorkspaceType.Id;
                    }
                case SdkEntityType.Component:
                    {
                        return StandardDynamicObjectTypes.ComponentType.Id;
                    }
                case SdkEntityType.ComponentInstance:
                    {
                        return StandardDynamicObjectTypes.InstanceType.Id;
                    }
                case SdkEntityType.ComponentOccurrence:
                    {
                        return StandardDynamicObjectTypes.ComponentOccurrenceType.Id;
                    }
                case SdkEntityType.Entity:
                    {
                        return StandardDynamicObjectTypes.OccurrenceType.Id;
                    }
                case SdkEntityType.Pmi:
                    {
                        return StandardDynamicObjectTypes.GdtType.Id;
                    }
                case SdkEntityType.SupplementalGeometry:
                    {
                        return StandardDynamicObjectTypes.SupplementalGeometryType.Id;
                    }
                case SdkEntityType.View:
                    {
                        return StandardDynamicObjectTypes.ViewType.Id;
                    }
                case SdkEntityType.Document:
                    {
                        return StandardDynamicObjectTypes.DocumentType.Id;
                    }
                case SdkEntityType.DocumentPage:
                    {
                        return StandardDynamicObjectTypes.DocumentPageType.Id;
                    }
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each SDK relationship maps to the core value of the same name. A value with no case
        /// throws ArgumentOutOfRangeException instead of returning a default.
        /// </summary>
        public static QueryRelationship GetQueryRelationship(SdkQueryRelationship sdkQueryRelationship)
        {
            switch (sdkQueryRelationship)
            {
                case SdkQueryRelationship.Self:
                    {
                        return QueryRelationship.Self;
                    }
                case SdkQueryRelationship.Parent:
                    {
                        return QueryRelationship.Parent;
                    }
                case SdkQueryRelationship.AllAncestors:
                    {
                        return QueryRelationship.AllAncestors;
                    }
                case SdkQueryRelationship.AnyAncestor:
                    {
                        return QueryRelationship.AnyAncestor;
                    }
                case SdkQueryRelationship.AllDescendants:
                    {
                        return QueryRelationship.AllDescendants;
                    }
                case SdkQueryRelationship.AnyDescendant:
                    {
                        return QueryRelationship.AnyDescendant;
                    }
                case SdkQueryRelationship.AllChildren:
                    {
                        return QueryRelationship.AllChildren;
                    }
                case SdkQueryRelationship.AnyChild:
                    {
                        return QueryRelationship.AnyChild;
                    }
                case SdkQueryRelationship.AllSiblings:
                    {
                        return QueryRelationship.AllSiblings;
                    }
                case SdkQueryRelationship.AnySibling:
                    {
                        return QueryRelationship.AnySibling;
                    }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Uses the same pattern as GetQueryRelationship: each SDK operator returns the core
        /// operator of the same name, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static QueryOperator GetQueryOperator(SdkQueryOperator sdkQueryOperator)
        {
            switch (sdkQueryOperator)
            {
                case SdkQueryOperator.Equals:
                    {
                        return QueryOperator.Equals;
                    }
                case SdkQueryOperator.GreaterThan:
                    {
                        return QueryOperator.GreaterThan;
                    }
                case SdkQueryOperator.LessThan:
                    {
                        return QueryOperator.LessThan;
                    }
                case SdkQueryOperator.StartsWith:
                    {
                        return QueryOperator.StartsWith;
                    }
                case SdkQueryOperator.EndsWith:
                    {
                        return QueryOperator.EndsWith;
                    }
                case SdkQueryOperator.Contains:
                    {
                        return QueryOperator.Contains;
                    }
                case SdkQueryOperator.IsNull:
                    {
                        return QueryOperator.IsNull;
                    }
                case SdkQueryOperator.RegularExpression:
                    {
                        return QueryOperator.RegularExpression;
                    }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Scale multiplies both the 2D coordinates and the layer spacing. layerDepthFactor sets
        /// how far each layer sits off the plane, as a fraction of the scaled geometry height.
        /// </summary>
        public static Primitives CreatePrimitives(ISdkAnnotationGeometry geometry, ISdkVertex3D location, ISdkVector3D orientation, ISdkVector3D planeNormal, float scale, float layerDepthFactor = .0001f)
        {
            // Compute vector operations to transform from our 2D coordinates to 3D world
            Vector3d coreLocation = CreatePoint3D(location);
            // Normalizing a freshly created Vector3d leaves the SDK inputs untouched, and xVec
            // becomes the unit 2D X axis in world space.
            Vector3d xVec = CreateVector3D(orientation).NormalizeInPlace();
            Vector3d tempNormal = CreateVector3D(planeNormal).NormalizeInPlace();
            // The 2D Y axis is normal × x, so a normal of (0,0,1) with an orientation of (1,0,0)
            // gives (0,1,0), a right-handed in-plane frame. yVec has unit length only when the
            // orientation is perpendicular to the normal.
            Vector3d yVec = tempNormal.Cross(xVec);

            // Compute a vector offset to use for depth for layers so that we don't get z-fighting.
            // The offset is always in the direction of our plane normal.
            double layerNormalOffsetDist = layerDepthFactor * geometry.Height * scale;
            // Example: the default factor 0.0001 with height 10 and scale 2 gives 0.002, so layer
            // 3 is lifted 0.006 along the normal and layer 0 lies on the plane.
            Vector3d layerOffset = tempNormal.Scale(layerNormalOffsetDist);

            // Local function that transforms a 2D vertex to a 3D spot in the world.
            Vector3d TransformVertex(Selmevex.CoreSdkApi.Math.SdkVertex2D cd, int layer)
            {
                // A vertex (u,v) maps to location + (u·xVec + v·yVec)·scale + layer·layerOffset.
                // Only the new vectors returned by Scale and ScaleAndAdd are changed in place.
                // coreLocation, xVec, yVec and layerOffset are shared by every vertex and must
                // stay unchanged between calls.
                return coreLocation
                       .ScaleAndAdd(xVec.Scale(cd.X).ScaleAndAddInPlace(yVec, cd.Y), scale)
                       .ScaleAndAddInPlace(layerOffset, layer);
            }

            Primitives primitives = new Selmevex.Core.Framework.Primitives.Primitives();
            // Triangles from all groups are pooled by group.Color, whatever their layer. Groups
            // whose color keys compare equal under ISdkColor4F's Equals and GetHashCode end up in
            // one Triangles group.
            var deferedTriangles = new Dictionary<ISdkColor4F, List<Vector3d>>();
            foreach (ISdk2DGeometryGroup group in geometry.Geometry)
            {
                // The exact GetType comparisons below skip a subclass of Sdk2DTriangle or
                // Sdk2DLineStrip, as well as any other primitive type.
                foreach (ISdk2DGeometryPrimitive prim in group.Primitives)
                {
                    // Shaded triangles with the same color can be combined into a single group.
                    if (prim.GetType() == typeof(Selmevex.CoreSdkApi.Entities.Sdk2DTriangle))
                    {
                        if (!deferedTriangles.ContainsKey(group.Color))
                        {
                            deferedTriangles.Add(group.Color, new List<Vector3d>());
                        }
                        List<Vector3d> verts = deferedTriangles[group.Color];
                        foreach (Selmevex.CoreSdkApi.Math.SdkVertex2D cd in prim.Vertices)
                        {
                            // The list is a flat run of vertices, so triangle boundaries come only
                            // from the order in which the primitives supply them.
                            verts.Add(TransformVertex(cd, group.Layer));
                        }
                    }
                    // We add our line rendering as we get the data back.  Two SDK LineStrips won't result in
                    // one Core Framework LineStrip.
                    else if (prim.GetType() == typeof(Selmevex.CoreSdkApi.Entities.Sdk2DLineStrip))
                    {
                        var vertices = new List<Vector3d>();
                        foreach (Selmevex.CoreSdkApi.Math.SdkVertex2D cd in prim.Vertices)
                        {
                            vertices.Add(TransformVertex(cd, group.Layer));
                        }
                        // Because line strips are built during the loop, every line group lands in
                        // primitives before any triangle group.
                        BuildGroup(primitives, vertices, Core.Framework.Primitives.PrimitiveType.LineStrip, CreateColor4F(group.Color));
                    }
                }
            }

            // Add our defered shaded triangles that share the same color.
            foreach (KeyValuePair<ISdkColor4F, List<Vector3d>> entry in deferedTriangles)
            {
                // One Triangles group is built for each distinct color key.
                BuildGroup(primitives, entry.Value, Core.Framework.Primitives.PrimitiveType.Triangles, CreateColor4F(entry.Key));
            }

            return primitives;
        }

        /// <summary>
        /// Creates a group of the given type and color and registers the group and its index list
        /// with primitives before the list is filled. It then appends each point as a vertex and
        /// records the returned index, so the indices run in vertex order. Coordinates are narrowed
        /// from double to float here.
        /// </summary>
        private static PrimitiveGroup BuildGroup(Primitives primitives, List<Vector3d> vertices, PrimitiveType pType, Core.Framework.Utility.Math.Color4f color)
        {
            PrimitiveGroup group = new PrimitiveGroup(pType, color);
            List<int> inds = new List<int>();
            primitives.AddPrimitiveGroup(group);
            primitives.AddVertexIndexList(group, inds);
            foreach (var point in vertices)
            {
                inds.Add(primitives.AddVertex((float)point.X, (float)point.Y, (float)point.Z));
            }
            return group;
        }

        public static Matrix4x4 CreateMatrix4X4(ISdkMatrix4X4 transformMatrix)
        {
            return new Selmevex.Core.Framework.Utility.Math.Matrix4x4(transformMatrix.ToDoubles());
        }

        /// <summary>
        /// Min and Max are copied as given, with no reordering.
        /// </summary>
        public static Selmevex.Core.Framework.Utility.Math.BBox CreateBoundingBox(ISdk3DBoundingBox bbox)
        {
            return new Core.Framework.Utility.Math.BBox(CreatePoint3D(bbox.Min), CreatePoint3D(bbox.Max));
        }

        /// <summary>
        /// The normal is passed as supplied; it is not normalized the way CreatePrimitives
        /// normalizes its vectors.
        /// </summary>
        public static Core.Framework.Utility.Math.Plane3d CreatePlane3D(ISdkPlane3D plane)
        {
            return new Selmevex.Core.Framework.Utility.Math.Plane3d(CreatePoint3D(plane.PointOnPlane), CreateVector3D(plane.NormalVector));
        }
    }
}
