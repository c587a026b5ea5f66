/*
 * Keeps the lookup tables built while JT views and their annotations are read. Views are keyed by
 * JT component and view id, and AddView and AddViewGdtId may fill them in either order. Each view
 * gathers the GD&T ids and types it lists. AddViewTransform places an instance in the view that
 * lists its transform id, or queues it in incompletePlacements until AddViewGdtId adds that id
 * with type 118. GetBBox combines the stored breadcrumb and fingerprint boxes of everything a view
 * shows, and JtViewUtil rotates an annotation's vertices so it faces a view.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    public partial class ViewInfo {
        /// <summary>
        /// Maps a JT id string to its CAD instance; AddViewTransform reads it using the componentId
        /// it is given.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadInstance> jtId2CadInstanceDictionary;
        /// <summary>
        /// One entry per component/view pair; AddViewGdtId may create an entry before AddView
        /// supplies its view.
        /// </summary>
        public System.Collections.Generic.Dictionary<JtViewKey, ViewInstance> viewDictionary;
        /// <summary>
        /// Maps a transform id to the component ids still waiting for a view that lists that id.
        /// The same id may be queued more than once, and the entry is dropped when AddViewGdtId
        /// adds the id with type 118.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>> incompletePlacements;
        /// <summary>
        /// Keyed by the breadcrumb path's ToString(), so paths that print the same text share one
        /// box.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Utility.Math.BBox> breadCrumbBoundingBoxDictionary;
        public System.Collections.Generic.Dictionary<Selmevex.Core.Framework.Utility.ICoreFingerprint, Selmevex.Core.Framework.Utility.Math.BBox> fingerprintBoundingBoxDictionary;
        public System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadGdtAnnotation> pidToGdtMap;
        public System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadSupplementalGeometry> pidToSupplementalGeometryMap;
        public System.Collections.Generic.Dictionary<string, ViewClippingPlanes> clippingPlaneDictionary;
        public System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.CadDocBreadCrumbPath> gdtBreadCrumbDictionary;
        /// <summary>
        /// Holds the matrix for a placement, looked up by the same integer transform id that
        /// incompletePlacements uses.
        /// </summary>
        public System.Collections.Generic.Dictionary<Int32, Selmevex.Core.Framework.Utility.Math.Matrix4x4> pmiIdToTransformMap;

        public ViewInfo() {
            viewDictionary = new System.Collections.Generic.Dictionary<JtViewKey, ViewInstance>();
            incompletePlacements = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>();
            gdtBreadCrumbDictionary = new System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.CadDocBreadCrumbPath>();
            breadCrumbBoundingBoxDictionary = new System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Utility.Math.BBox>();
            fingerprintBoundingBoxDictionary = new System.Collections.Generic.Dictionary<Selmevex.Core.Framework.Utility.ICoreFingerprint, Selmevex.Core.Framework.Utility.Math.BBox>();
            pidToGdtMap = new System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadGdtAnnotation>();
            pidToSupplementalGeometryMap = new System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadSupplementalGeometry>();
            clippingPlaneDictionary = new System.Collections.Generic.Dictionary<string, ViewClippingPlanes>();
            jtId2CadInstanceDictionary = new System.Collections.Generic.Dictionary<string, Selmevex.Core.Framework.Documents.ICadInstance>();
            pmiIdToTransformMap = new System.Collections.Generic.Dictionary<Int32, Selmevex.Core.Framework.Utility.Math.Matrix4x4>();
        }

        /// <summary>
        /// Scans every view in turn. The first view of this component, in dictionary enumeration
        /// order, whose gdtIds holds the id as an invariant-culture string wins; for example, 42
        /// matches the entry "42". Each view of another component logs a warning along the way, and
        /// null is returned when nothing matches.
        /// </summary>
        unsafe public JtViewKey FindViewKeyWithPartTransformId(JtkUnitHierarchy* jtComponent, int partTransformId) {
            var componentId = JtOpen.GetJtkId((JtkHierarchy*)jtComponent);
            var transformId = partTransformId.ToString(CultureInfo.InvariantCulture);
            foreach (var viewKey in viewDictionary.Keys) {
                if (viewKey.componentId.Equals(componentId)) {
                    if (viewDictionary[viewKey].gdtIds.Contains(transformId)) {
                        string viewIdStr = "viewDictionary[" + viewKey + "] contained partTransformId " + transformId;
                        JtOpen.logger.Log(LogLevel.Debug, viewIdStr);
                        GC.KeepAlive(this);
                        return viewKey;
                    }
                } else {
                    var wrongId = "viewKey " + viewKey + " had Incorrect ComponentId: " + viewKey.componentId + " != " + componentId;
                    JtOpen.logger.Log(LogLevel.Warning, wrongId);
                }
            }
            string errMsg = "viewDictionary didn't contain partTransformId " + partTransformId;
            JtOpen.logger.Log(LogLevel.Warning, errMsg);
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// A repeat call with the same view object (compared by reference), view id and component
        /// id returns without logging. Any other existing entry is overwritten but keeps the
        /// GD&amp;T ids already collected for it. namedView must not be null, because its Name goes
        /// into the log message.
        /// </summary>
        unsafe public void AddView(int selmevexComponentId, JtkUnitHierarchy* jtComponent, string viewId, INamedView namedView) {
            ViewInstance viewInstance = null;
            JtViewKey key = new JtViewKey(jtComponent, viewId);
            viewInstance = null;
            if (!viewDictionary.TryGetValue(key, out viewInstance)) {
                viewInstance = new ViewInstance();
                viewDictionary.Add(key, viewInstance);
            } else if (viewInstance.view == namedView && viewInstance.viewId == viewId && viewInstance.selmevexComponentId == selmevexComponentId) {
                GC.KeepAlive(this);
                return;
            }
            viewInstance.view = namedView;
            viewInstance.viewId = viewId;
            viewInstance.selmevexComponentId = selmevexComponentId;
            var msg = "Adding view: " + namedView.Name + " with view id " + viewId + " to selmevexComponentId: " + selmevexComponentId;
            JtOpen.logger.Log(LogLevel.Debug, msg);
            GC.KeepAlive(this);
        }

        unsafe public bool ContainsKey(JtkUnitHierarchy* jtComponent, string viewId) {
            bool returnValue;
            JtViewKey key = (new JtViewKey(jtComponent, viewId));
            returnValue = viewDictionary.ContainsKey(key);
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>
        /// Duplicate gdtId strings are ignored, including their type, so gdtIds and gdtTypes grow
        /// together and index i of each list describes the same GD&amp;T.
        /// </summary>
        unsafe public void AddViewGdtId(JtkUnitHierarchy* jtComponent, string viewId, int gdtType, string gdtId) {
            ViewInstance viewInstance = null;
            List<string> tfs = null;
            viewInstance = null;
            JtViewKey key = (new JtViewKey(jtComponent, viewId));
            if (!viewDictionary.TryGetValue(key, out viewInstance)) {
                viewInstance = new ViewInstance();
                viewDictionary.Add(key, viewInstance);
            }
            if (!viewInstance.gdtIds.Contains(gdtId)) {
                viewInstance.gdtIds.Add(gdtId);
                viewInstance.gdtTypes.Add(gdtType);
                var msg = "Adding GdtId " + gdtId + " of type " + gdtType + " to viewId " + viewId;
                JtOpen.logger.Log(LogLevel.Debug, msg);
                Int32 transformId;
                // Ids that do not parse as integers, such as ones starting with "(", are stored
                // but can never release waiting placements.
                if (Int32.TryParse(gdtId, out transformId)) {
                    tfs = null;
                    // The id is already in gdtIds at this point, which lets
                    // FindViewKeyWithPartTransformId, called through AddViewTransform, find this
                    // view. Example: with incompletePlacements[42] = ["a", "b"], adding "42" of
                    // type 118 places a and b and then removes key 42.
                    if (gdtType == 118) {
                        if (this.incompletePlacements.TryGetValue(transformId, out tfs)) {
                            foreach (var componentId in tfs) {
                                AddViewTransform(jtComponent, transformId, componentId);
                            }
                        }
                        this.incompletePlacements.Remove(transformId);
                    }
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Places the instance (its JT id) in the view that lists the transform id, by the transform
        /// of that id. Until a view of the component lists the id, the instance waits for it in
        /// incompletePlacements.
        /// </summary>
        unsafe public void AddViewTransform(JtkUnitHierarchy* jtComponent, int transformId, string componentId) {
            var viewKey = FindViewKeyWithPartTransformId(jtComponent, transformId);
            if (viewKey == null) {
                List<string> waiting = null;
                if (!incompletePlacements.TryGetValue(transformId, out waiting)) {
                    waiting = new List<string>();
                    incompletePlacements.Add(transformId, waiting);
                }
                waiting.Add(componentId);
                GC.KeepAlive(this);
                return;
            }
            ICadInstance instance = null;
            Matrix4x4 transform = null;
            ICadComponentOccurrence occurrence = null;
            // Only the first occurrence of the instance is used. If the JT id has no instance, the
            // transform id has no matrix, or the instance has no occurrences, a warning is logged
            // and nothing is placed; the placement is not queued again.
            if (jtId2CadInstanceDictionary.TryGetValue(componentId, out instance) && pmiIdToTransformMap.TryGetValue(transformId, out transform)) {
                foreach (var instanceOccurrence in instance.InstanceOccurrences) {
                    occurrence = instanceOccurrence;
                    break;
                }
            }
            if (occurrence == null) {
                JtOpen.logger.Log(LogLevel.Warning, "No placement for " + componentId + " with transform " + transformId);
            } else {
                // The placement is keyed by a temporary fingerprint of that occurrence's
                // breadcrumb path and carries the matrix stored for the transform id.
                viewDictionary[viewKey].view.AddPlacement(new TemporaryOccurrencesFingerprint(occurrence.BreadCrumbPath), new PlacementInfo { Placement = transform });
            }
            GC.KeepAlive(this);
        }

        public void ViewAddEntityToShow(INamedView view, ICoreFingerprint fingerprint) {
            // The fallback name only feeds the debug message; the fingerprint is passed on to the
            // view unchanged.
            var targetName = "unknownName";
            if (!string.IsNullOrEmpty(fingerprint.GetTargetName())) {
                targetName = fingerprint.GetTargetName();
            }

            var viewName = view.Name;
            var msg = "Adding visible entity " + targetName + " of type " + fingerprint.GetType().ToString() + " to view " + viewName;
            JtOpen.logger.Log(LogLevel.Debug, msg);
            view.AddEntityToShow(fingerprint);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The first path stored for a pid wins. A later, different path is only logged at debug
        /// level, and an equal one is ignored without a message.
        /// </summary>
        public void AddGdtBreadCrumb(string pid, CadDocBreadCrumbPath crumbPath) {
            CadDocBreadCrumbPath dictCrumbPath = null;
            if (!gdtBreadCrumbDictionary.TryGetValue(pid, out dictCrumbPath)) {
                gdtBreadCrumbDictionary.Add(pid, crumbPath);
            } else if (!dictCrumbPath.Equals(crumbPath)) {
                var line = "BreadCrumbDictionary[" + pid + "]" + " First    : " + dictCrumbPath + " Collision: " + crumbPath;
                JtOpen.logger.Log(LogLevel.Debug, line);
            }
            GC.KeepAlive(this);
        }

        public CadDocBreadCrumbPath GetGdtBreadCrumb(string pid) {
            if (gdtBreadCrumbDictionary.ContainsKey(pid)) {
                var returnValue = gdtBreadCrumbDictionary[pid];
                GC.KeepAlive(this);
                return returnValue;
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// The first box for a path is stored as a new BBox built from the given corners, not as
        /// the caller's object. Later boxes for the same path have both their corners added to that
        /// stored box.
        /// </summary>
        public void AddBreadCrumbBoundingBox(CadDocBreadCrumbPath crumbPath, BBox bBox) {
            BBox componentBBox = null;
            var crumbPathString = crumbPath.ToString();
            componentBBox = null;
            if (!breadCrumbBoundingBoxDictionary.TryGetValue(crumbPathString, out componentBBox)) {
                componentBBox = new BBox(bBox.Min, bBox.Max);
                breadCrumbBoundingBoxDictionary.Add(crumbPathString, componentBBox);
            } else {
                var bBoxMin = bBox.Min;
                componentBBox.Add(bBoxMin);
                var bBoxMax = bBox.Max;
                componentBBox.Add(bBoxMax);
            }
            GC.KeepAlive(this);
        }

        public BBox GetBreadCrumbBoundingBox(CadDocBreadCrumbPath crumbPath) {
            if (breadCrumbBoundingBoxDictionary.ContainsKey(crumbPath.ToString())) {
                var returnValue = breadCrumbBoundingBoxDictionary[crumbPath.ToString()];
                GC.KeepAlive(this);
                return returnValue;
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// Unlike breadcrumb boxes, only the first box for each fingerprint is kept, and it is the
        /// caller's object itself; later boxes are dropped. Matching relies on the fingerprint's
        /// Equals and GetHashCode.
        /// </summary>
        public void AddFingerprintBoundingBox(ICoreFingerprint fingerprint, BBox bBox) {
            if (!fingerprintBoundingBoxDictionary.ContainsKey(fingerprint)) {
                fingerprintBoundingBoxDictionary.Add(fingerprint, bBox);
            }
            GC.KeepAlive(this);
        }

        public BBox GetFingerprintBoundingBox(ICoreFingerprint fingerprint) {
            if (fingerprintBoundingBoxDictionary.ContainsKey(fingerprint)) {
                var returnValue = fingerprintBoundingBoxDictionary[fingerprint];
                GC.KeepAlive(this);
                return returnValue;
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// The first annotation for a pid wins and later ones are ignored; AddSupplementalGeometry
        /// below works the same way.
        /// </summary>
        public void AddGdt(string pid, ICadGdtAnnotation gdt) {
            if (!pidToGdtMap.ContainsKey(pid)) {
                pidToGdtMap.Add(pid, gdt);
            }
            GC.KeepAlive(this);
        }

        public void AddSupplementalGeometry(string pid, ICadSupplementalGeometry supplementalGeometry) {
            if (!pidToSupplementalGeometryMap.ContainsKey(pid)) {
                pidToSupplementalGeometryMap.Add(pid, supplementalGeometry);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Planes accumulate per pid in call order; nothing here removes or deduplicates them.
        /// </summary>
        public void AddClippingPlane(string pid, Vector3d point, Vector3d normal) {
            ViewClippingPlanes planes = null;
            if (!clippingPlaneDictionary.TryGetValue(pid, out planes)) {
                planes = new ViewClippingPlanes();
                clippingPlaneDictionary.Add(pid, planes);
            }
            var plane = new ViewClippingPlane(point, normal);
            planes.Add(plane);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns null, not an empty set, for a pid that has no planes.
        /// </summary>
        public ViewClippingPlanes GetClippingPlanes(string pid) {
            ViewClippingPlanes planes = null;
            clippingPlaneDictionary.TryGetValue(pid, out planes);
            GC.KeepAlive(this);
            return planes;
        }

        /// <summary>
        /// Starts from an empty BBox and adds corners to it; if nothing below is found, the empty
        /// box is returned.
        /// </summary>
        public BBox GetBBox(INamedView view, string componentId, List<string> gdtIds, List<int> gdtTypes) {
            BBox returnValue = new BBox();
            foreach (var entity in view.EntitiesToShow) {
                // Only occurrence fingerprints contribute here, through the boxes stored by
                // AddBreadCrumbBoundingBox; other shown entities are ignored.
                if (typeof(TemporaryOccurrencesFingerprint).IsInstanceOfType(entity)) {
                    var toFingerprint = (entity as TemporaryOccurrencesFingerprint);
                    var breadCrumbPath = toFingerprint.BreadCrumbPath;
                    var componentBBox = GetBreadCrumbBoundingBox(breadCrumbPath);
                    if (componentBBox != null) {
                        returnValue.Add(componentBBox.Min);
                        returnValue.Add(componentBBox.Max);
                    }
                }
            }

            // gdtIds and gdtTypes are read at the same index, so gdtTypes must be at least as long
            // as gdtIds.
            for ( int i = 0; i < gdtIds.Count; ++i ) {
                string gdtId = gdtIds[i];
                // Ids starting with "(" are skipped; every other id must parse as an integer, or
                // Int32.Parse throws.
                if (gdtId.StartsWith("(")) {
                    continue;
                }
                int transformGdtId = Int32.Parse(gdtId, CultureInfo.InvariantCulture);
                int gdtType = gdtTypes[i];
                // The pmi id built here must match the pid keys given to AddGdt and
                // AddGdtBreadCrumb, because both lookups below use it. A missing annotation,
                // breadcrumb or box simply skips this GD&T.
                string targetId = JtGlobalFunctions.MakePmiId(gdtType, componentId, transformGdtId);
                var gdt = FindPmiAnnotationById(targetId);
                if (gdt != null) {
                    var crumbs = GetGdtBreadCrumb(targetId);
                    if (crumbs != null) {
                        // The cast throws if the annotation's temporary fingerprint is of another
                        // type. This occurrence-specific fingerprint is the key
                        // AddFingerprintBoundingBox must have been given.
                        var id = ((TemporaryGdtFingerprint)gdt.TemporaryFingerprint).WithSpecifiedOccurrence(crumbs);
                        var componentBBox = GetFingerprintBoundingBox(id);
                        if (componentBBox != null) {
                            returnValue.Add(componentBBox.Min);
                            returnValue.Add(componentBBox.Max);
                        }
                    }
                }
            }
            GC.KeepAlive(this);
            return returnValue;
        }

        public ICadGdtAnnotation FindPmiAnnotationById(string pid) {
            ICadGdtAnnotation pmiAnnotation = null;
            pidToGdtMap.TryGetValue(pid, out pmiAnnotation);
            GC.KeepAlive(this);
            return pmiAnnotation;
        }

        public ICadSupplementalGeometry FindSupplementalGeometryById(string pid) {
            ICadSupplementalGeometry supplementalGeometry = null;
            pidToSupplementalGeometryMap.TryGetValue(pid, out supplementalGeometry);
            GC.KeepAlive(this);
            return supplementalGeometry;
        }
    }

    public class JtViewUtil {
        public JtViewUtil() {
        }

        /// <summary>
        /// Turns the annotation about the centre of its display until its plane faces the view
        /// (its normal against the view direction) and its up direction is the view's up as seen
        /// in that plane. An annotation without an orientation is left as it is.
        /// </summary>
        public static void OrientGdtForView(ICadGdtAnnotation gdtAnnotation, INamedView view) {
            var orientation = gdtAnnotation.Orientation;
            if (orientation == null) {
                return;
            }
            // The annotation plane must face the viewer, so its normal is the reverse of the view
            // direction.
            var normal = view.ViewDirection.Negative().Normalize();
            var up = new Vector3d(orientation.PlaneUpDirection);
            var primitives = gdtAnnotation.VisualRepresentation;
            // Uses the centre of the vertex box, or the origin when there are no vertices; the
            // rotations below turn the points about this centre.
            var center = primitives.VertexCount == 0 ? new Vector3d(0d, 0d, 0d) : primitives.GetBBox().Center();
            var points = new List<Vector3d>();
            for (int i = 0; i < primitives.VertexCount; i++) {
                // Points are kept relative to the centre so that rotations, which take only an
                // axis direction, turn them about the centre.
                points.Add(JtGlobalFunctions.ToVector3d(primitives.GetVertex(i).ToCoords3f()).Subtract(center));
            }
            // The first turn takes the plane normal onto the view normal. If the two are opposite,
            // the current up becomes the fallback axis, and a half turn about it leaves up itself
            // unchanged.
            Turn(orientation.PlaneNormal, normal, up, ref up, points);
            // Projects the view up into the new plane by removing its part along the normal; for
            // example, normal (0,0,1) and view up (0,1,1) give (0,1,0).
            var viewUp = view.UpVector.Subtract(normal.Scale(view.UpVector.Dot(normal)));
            // When the view up is parallel to the normal there is no in-plane target, so up stays
            // where the first turn left it.
            if (viewUp.Length() > 1e-9) {
                // Both directions lie in the plane, so the turn axis runs along the normal and the
                // plane keeps facing the view; the normal is also the fallback axis when the two
                // are opposite.
                Turn(up, viewUp, normal, ref up, points);
            }
            orientation.PlaneNormal = normal;
            orientation.PlaneUpDirection = up.Normalize();
            // Vertices are written back only when there are any, shifted back by the centre and
            // narrowed to single-precision coordinates.
            if (points.Count > 0) {
                primitives.ReplaceVertices(points.ConvertAll(point => new Selmevex.Core.Framework.Primitives.Mesh.Coords3f(point.Add(center))));
            }
        }

        /// <summary>
        /// Rotates the up direction and the points by the turn that takes one direction onto the
        /// other; about the fallback axis when they are opposite.
        /// </summary>
        private static void Turn(Vector3d from, Vector3d to, Vector3d fallbackAxis, ref Vector3d up, List<Vector3d> points) {
            // Converts AngleBetween's result from degrees to radians.
            double angle = JtGlobalFunctions.AngleBetween(from, to) * System.Math.PI / 180d;
            var axis = from.Cross(to);
            // A near-zero cross product means the directions are parallel or opposite. An angle
            // under 1 radian is taken as parallel, and nothing turns. Otherwise, for example
            // (0,0,1) to (0,0,-1) with an angle of π, the turn uses the fallback axis.
            if (axis.Length() < 1e-9) {
                if (angle < 1d) {
                    return;
                }
                axis = new Vector3d(fallbackAxis);
            }
            // up and every point get the same rotation, so the points keep their position relative
            // to up.
            up = JtGlobalFunctions.RotateAboutAxis(up, angle, new Vector3d(axis));
            for (int i = 0; i < points.Count; i++) {
                points[i] = JtGlobalFunctions.RotateAboutAxis(points[i], angle, new Vector3d(axis));
            }
        }
    }
}
