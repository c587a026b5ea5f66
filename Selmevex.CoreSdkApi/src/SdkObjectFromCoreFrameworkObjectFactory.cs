/*
 * Converts core framework objects into SDK entities: vectors, points, colors, bounding boxes,
 * entity handles, instance transforms, named views and primitive sets. The class is static and
 * keeps no state between calls. For geometry, ConvertVerticesForGeometryGroups resolves each
 * primitive group's index runs into vertex lists through a caller-supplied translator (a 2D
 * projection or a 3D transform). A switch on the group's primitive type then cuts each run into
 * SDK primitives, and the group's color is attached.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Math;
using Selmevex.CoreSdkApi.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using FWPrimitiveType = Selmevex.Core.Framework.Primitives.PrimitiveType;

namespace Selmevex.CoreSdkApi
{
    static class SdkObjectFromCoreFrameworkObjectFactory
    {
        public static ISdkVector3D CreateVector3D(Vector3d vector)
        {
            return new SdkVector3D(vector.X, vector.Y, vector.Z);
        }

        public static ISdkVertex3D CreateVertex3D(Vector3d point)
        {
            return new SdkVertex3D(point.X, point.Y, point.Z);
        }

        public static ISdkVertex3D CreateVertex3D(Selmevex.Core.Framework.Primitives.Mesh.Coords3f coords)
        {
            return new SdkVertex3D(coords.x, coords.y, coords.z);
        }

        public static ISdkColor4F CreateColor4F(Color4f color)
        {
            return new SdkColor4F(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Flattens a named view into an SdkView. Camera values are read from the same object
        /// viewed as ICameraSettings. Clipping planes and visible occurrences are converted and
        /// materialized into arrays.
        /// </summary>
        public static SdkView CreateSdkView(INamedView namedView, bool isUserDefined, bool isTopLevel, ICadDocument cadDocument,
            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            // This is an explicit cast, so a named view that does not implement ICameraSettings
            // throws InvalidCastException before anything is built.
            var cameraSettings = (ICameraSettings)namedView;
            // The document and the occurrence subtree map are used only to work out which
            // occurrences are visible. Their handles form the last argument.
            var evaluatedNamedView = new EvaluatedNamedView(namedView, cadDocument, occurrenceIdToSubTreeMap);
            return new SdkView(new SdkViewHandle(namedView.ViewId.Id), namedView.PublishedName, isUserDefined, isTopLevel,
                cameraSettings.Projection == EViewProjectionMode.Orthogonal,
                CreateVertex3D(cameraSettings.Position),
                CreateVector3D(cameraSettings.UpVector),
                CreateVector3D(cameraSettings.ViewDirection),
                cameraSettings.TargetDistance,
                cameraSettings.WindowSize,
                cameraSettings.FieldOfView,
                namedView.ClippingPlanes.Select(p => (ISdkPlane3D)new SdkPlane3D(CreateVertex3D(p.PointOnPlane), CreateVector3D(p.NormalVector))).ToArray(),
                CreateBoundingBox(namedView.CapturedSelectionBoundingBox),
                evaluatedNamedView.GetAllVisibleOccurrences().Select(CreateSdkEntityHandle).ToArray());
        }

        public static ISdk3DBoundingBox CreateBoundingBox(BBox bBox)
        {
            // An empty framework box maps to a zero-size box at the origin without reading Min and
            // Max. This matches what Sdk3DBoundingBox.CreateBoundingBox returns when it sees no
            // vertices.
            return bBox.IsEmpty()
                ? new Sdk3DBoundingBox(new SdkVertex3D(0, 0, 0), new SdkVertex3D(0, 0, 0))
                : (ISdk3DBoundingBox)new Sdk3DBoundingBox(CreateVertex3D(bBox.Min), CreateVertex3D(bBox.Max));
        }

        /// <summary>
        /// The same method is used as the selector that turns visible occurrences into handles in
        /// CreateSdkView.
        /// </summary>
        public static ISdkEntityHandle CreateSdkEntityHandle(ICadEntity cadEntity)
        {
            return new SdkEntityHandle(cadEntity.Id, cadEntity.TypeOfEntity);
        }

        /// <summary>
        /// Projects a primitive set onto a plane by taking each vertex's dot products with xVec and
        /// yVec. With the default world X and Y axes, (2,3,5) becomes (2,3). The axes are not
        /// normalized, so a non-unit axis scales its coordinate. Every group gets the given layer.
        /// </summary>
        public static List<ISdk2DGeometryGroup> CreateSdk2DGeometryGroups(Selmevex.Core.Framework.Primitives.Primitives primitives, Vector3d xVec = null,
            Vector3d yVec = null, int layer = 0)
        {
            // Null stands for the default axis, because a default parameter value must be a
            // compile-time constant.
            if (xVec == null)
            {
                xVec = new Vector3d(1.0, 0.0, 0.0);
            }

            if (yVec == null)
            {
                yVec = new Vector3d(0.0, 1.0, 0.0);
            }

            var geometryGroups = new List<ISdk2DGeometryGroup>();
            foreach (var group in primitives.PrimitiveGroups)
            {
                var sdkPrimitives = new List<ISdk2DGeometryPrimitive>();
                var vertices = ConvertVerticesForGeometryGroups(primitives, group, (v3) => new SdkVertex2D(v3.Dot(xVec), v3.Dot(yVec)));
                foreach (var v in vertices)
                {
                    // In 2D only lines, line strips, triangles, triangle lists and triangle strips
                    // are handled. Any other type throws, but only inside the run loop, so a group
                    // of another type with no index runs yields an empty group.
                    var primitiveType = group.GroupPrimitiveType;
                    switch (primitiveType)
                    {
                        case FWPrimitiveType.Line:
                        case FWPrimitiveType.LineStrip:
                            sdkPrimitives.Add(new Sdk2DLineStrip(v));
                            break;
                        case FWPrimitiveType.Triangle:
                        case FWPrimitiveType.TriangleList:
                            // Lists are cut into separate triangles three indices at a time. A
                            // count that is not a multiple of 3 throws
                            // ArgumentOutOfRangeException on the last partial triangle.
                            for (var i = 0; i < v.Count; i += 3)
                            {
                                sdkPrimitives.Add(new Sdk2DTriangle(v[i], v[i + 1], v[i + 2]));
                            }

                            break;
                        case FWPrimitiveType.TriangleStrip:
                            // Each run of three consecutive indices forms a triangle, with the
                            // winding kept consistent by swapping the first two on odd steps.
                            for (var i = 0; i + 2 < v.Count; i++)
                            {
                                // A run of 5 entries gives (0,1,2), (2,1,3) and (2,3,4). A run
                                // shorter than three gives no triangle.
                                sdkPrimitives.Add(i % 2 == 0
                                    ? new Sdk2DTriangle(v[i], v[i + 1], v[i + 2])
                                    : new Sdk2DTriangle(v[i + 1], v[i], v[i + 2]));
                            }

                            break;
                        default:
                            throw new Exception("Unable to convert group of primitive type \"" + group.GroupPrimitiveType +
                                                "\" to Sdk geometry group");
                    }
                }

                geometryGroups.Add(new Sdk2DGeometryGroup(new SdkColor4F(group.Color.R, group.Color.G, group.Color.B, group.Color.A), sdkPrimitives, layer));
            }

            return geometryGroups;
        }

        /// <summary>
        /// Builds 3D groups, passing each vertex through transform.TransformPosition first, so the
        /// output is in the transformed space. Beyond the 2D cases, it also handles line lists,
        /// polygon strips, quad lists, fans and point sets.
        /// </summary>
        public static List<ISdk3DGeometryGroup> CreateSdk3DGeometryGroups(Selmevex.Core.Framework.Primitives.Primitives primitives, Matrix4x4 transform)
        {
            var geometryGroups = new List<ISdk3DGeometryGroup>();
            foreach (var group in primitives.PrimitiveGroups)
            {
                var sdkPrimitives = new List<ISdk3DGeometryPrimitive>();
                var vertices = ConvertVerticesForGeometryGroups(primitives, group, v => (SdkVertex3D)CreateVertex3D(transform.TransformPosition(v)));
                foreach (var v in vertices)
                {
                    var primitiveType = group.GroupPrimitiveType;
                    switch (primitiveType)
                    {
                        case FWPrimitiveType.Line:
                        case FWPrimitiveType.LineStrip:
                            sdkPrimitives.Add(new Sdk3DLineStrip(v));
                            break;
                        case FWPrimitiveType.LineList:
                            // Each pair of indices becomes a two-vertex strip: a run of 4 gives
                            // segments (0,1) and (2,3).
                            for (var i = 0; i < v.Count; i += 2)
                            {
                                sdkPrimitives.Add(new Sdk3DLineStrip(new List<ISdkVertex3D>() { v[i], v[i + 1] }));
                            }
                            break;
                        case FWPrimitiveType.Triangle:
                        case FWPrimitiveType.TriangleList:
                            // Triangle lists are cut into triangles three indices at a time.
                            for (var i = 0; i < v.Count; i += 3)
                            {
                                // Each triangle becomes its own three-vertex strip, so one
                                // triangle list yields many primitives.
                                sdkPrimitives.Add(new Sdk3DTriangleStrip(new List<ISdkVertex3D>() { v[i], v[i + 1], v[i + 2] }));
                            }
                            break;
                        // The whole run goes to the strip constructor, which throws
                        // ArgumentException for fewer than three entries. The TriangleStrip case
                        // below behaves the same way.
                        case FWPrimitiveType.PolygonStrip:
                            // A polygon strip covers the same area as a triangle strip over the
                            // same vertex order.
                            sdkPrimitives.Add(new Sdk3DTriangleStrip(v));
                            break;
                        case FWPrimitiveType.QuadList:
                            // Each quad of four indices is split into two triangles.
                            for (var i = 0; i + 3 < v.Count; i += 4)
                            {
                                // A run of 6 gives one quad, split into (0,1,2) and (0,2,3). The
                                // loop bound leaves out the two trailing entries, which do not
                                // fill a quad.
                                sdkPrimitives.Add(new Sdk3DTriangleStrip(new List<ISdkVertex3D>() { v[i], v[i + 1], v[i + 2] }));
                                sdkPrimitives.Add(new Sdk3DTriangleStrip(new List<ISdkVertex3D>() { v[i], v[i + 2], v[i + 3] }));
                            }
                            break;
                        case FWPrimitiveType.TriangleFan:
                            // Every triangle shares entry 0: a run of 5 gives (0,1,2), (0,2,3) and
                            // (0,3,4). Runs of fewer than three give none.
                            for (var i = 1; i < v.Count - 1; i++)
                            {
                                sdkPrimitives.Add(new Sdk3DTriangleStrip(v[0], v[i], v[i + 1]));
                            }
                            break;
                        case FWPrimitiveType.TriangleStrip:
                            sdkPrimitives.Add(new Sdk3DTriangleStrip(v));
                            break;
                        case FWPrimitiveType.Points:
                            // The whole run becomes a single point set.
                            sdkPrimitives.Add(new Sdk3DPoints(v));
                            break;
                        default:
                            throw new Exception("Unable to convert group of primitive type \"" + group.GroupPrimitiveType +
                                                "\" to Sdk geometry group");
                    }
                }

                geometryGroups.Add(new Sdk3DGeometryGroup(new SdkColor4F(group.Color.R, group.Color.G, group.Color.B, group.Color.A), sdkPrimitives));
            }

            return geometryGroups;
        }

        /// <summary>
        /// Looks up each index of each run of the group in the primitives' vertex table and applies
        /// the translator. The output has one list per run and keeps the index order within each
        /// run. Being generic lets the 2D projection and the 3D transform share this lookup.
        /// </summary>
        private static List<List<TVertex>> ConvertVerticesForGeometryGroups<TVertex>(Selmevex.Core.Framework.Primitives.Primitives primitives,
            PrimitiveGroup group, Func<Vector3d, TVertex> vertexTranslatorFunc)
        {
            var vertices = new List<List<TVertex>>();
            foreach (var triangleStrip in group.VertexIndexData)
            {
                var triangleStripPoints = new List<TVertex>();
                foreach (var vertexIndex in triangleStrip)
                {
                    var vertex = primitives.GetVertex(vertexIndex);
                    var v3 = new Vector3d(vertex.X, vertex.Y, vertex.Z);
                    var transformedPoint = vertexTranslatorFunc(v3);
                    triangleStripPoints.Add(transformedPoint);
                }

                vertices.Add(triangleStripPoints);
            }

            return vertices;
        }

        public static SdkMatrix4X4 CreateMatrix4X4(ICadInstance cadInstance)
        {
            return new SdkMatrix4X4(cadInstance.Transform.ToDoubles());
        }
    }
}
