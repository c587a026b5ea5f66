/*
 * Holds cap polygons for one plane normal and reduces their point count. Compress can first thin
 * each polygon itself, close it and drop rings that are too small, and then hands the set to the
 * ICapTool's CompressPoly. Afterwards polygons holds the compressed result and
 * uncompressedPolygons holds the list that was there before. A second call would therefore treat
 * the compressed set as the original.
 */
namespace Selmevex.Core.Framework
{
    using System.Collections.Generic;

    using Selmevex.Core.Framework.Utility.Math;

    public class CapInData
    {
        public CapInData(Vector3d planeNormal)
        {
            this.planeNormal = planeNormal;
        }

        public void Compress(ICapTool captool, bool fullCompression)
        {
            List<List<Vector3d>> compressedPolygons = new List<System.Collections.Generic.List<Vector3d>>();

            if (fullCompression)
            {
                foreach (List<Vector3d> polygon in polygons)
                {
                    List<Vector3d> vts = new System.Collections.Generic.List<Vector3d>();
                    double edgeLength = 0;
                    double angle = 0;
                    // Starting prev at a copy of the last point makes the first edge the closing
                    // edge from last to first. An empty polygon throws at this index.
                    Vector3d prev = new Vector3d(polygon[polygon.Count - 1]);
                    // revPrev is null only on the first pass, so the first point is always kept.
                    Vector3d revPrev = null;
                    for (int i = 0; i < polygon.Count; i++)
                    {
                        Vector3d curr = polygon[i];
                        edgeLength += prev.DistanceBetween(curr);
                        if (revPrev != null)
                        {
                            // tempAngle is 180 minus Vector3d.Angle of the three points, so Angle
                            // below 170 and tempAngle above 10 are the same test. When it passes,
                            // both blocks fire: angle jumps to 360 and the corner point prev is
                            // kept.
                            double tempAngle = 180.0 - Vector3d.Angle(revPrev, prev, curr);
                            angle += tempAngle;
                            if (Vector3d.Angle(revPrev, prev, curr) < 170.0)
                            {
                                angle = 360;
                            }
                            if (tempAngle > 10.0)
                            {
                                angle = 360;
                                vts.Add(new Vector3d(prev));
                            }
                            // A point is kept once the summed edge length since the last kept
                            // point exceeds 0.001. For example, three steps of 0.0004 sum to
                            // 0.0012 and keep the third point. The last index is always kept.
                            if (edgeLength > 0.001 || i == polygon.Count - 1)
                            {
                                vts.Add(new Vector3d(curr));
                                edgeLength = 0;
                                angle = 0;
                            }
                            else if (angle > 10.0 || i == polygon.Count - 1)
                            {
                                vts.Add(new Vector3d(curr));
                                edgeLength = 0;
                                angle = 0;
                            }
                        }
                        else
                        {
                            vts.Add(new Vector3d(curr));
                            edgeLength = 0;
                            angle = 0;
                        }
                        revPrev = prev;
                        prev = curr;
                    }
                    // The first point is appended again so each ring ends closed.
                    prev = new Vector3d(polygon[0]);
                    vts.Add(new Vector3d(prev));
                    // Rings with two or fewer entries, counting the closing point, are dropped.
                    if (vts.Count > 2)
                    {
                        compressedPolygons.Add(vts);
                    }
                }
                compressedPolygons = captool.CompressPoly(compressedPolygons);
            }
            else
            {
                // Without full compression, the raw polygons go straight to CompressPoly.
                compressedPolygons = captool.CompressPoly(polygons);
            }

            uncompressedPolygons = polygons;
            polygons = compressedPolygons;
        }

        public Vector3d planeNormal;
        public List<List<Vector3d>> polygons = new System.Collections.Generic.List<System.Collections.Generic.List<Vector3d>>();

        public List<List<Vector3d>> uncompressedPolygons = new System.Collections.Generic.List<System.Collections.Generic.List<Vector3d>>();
    }
}
