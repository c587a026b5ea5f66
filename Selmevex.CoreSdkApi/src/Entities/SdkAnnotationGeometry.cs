/*
 * Wraps 2D geometry groups together with a bounding box that is computed once, in the constructor,
 * and reports width and height from that box. Translating or scaling maps every group and builds a
 * new instance, so the box is computed again for the result.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.CoreSdkApi.Math;
using DrawingRectangle = System.Drawing.Rectangle;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkAnnotationGeometry : ISdkAnnotationGeometry
    {
        public SdkAnnotationGeometry(IEnumerable<ISdk2DGeometryGroup> geometry)
        {
            // Materializing the input once lets the stored Geometry and the bounding box see the
            // same groups, and any deferred group query runs only here.
            var geometryArray = geometry.ToArray();

            Geometry = geometryArray;
            BoundingBox = Sdk2DBoundingBox.CreateBoundingBox(geometryArray);
        }

        public IEnumerable<ISdk2DGeometryGroup> Geometry { get; }

        public ISdk2DBoundingBox BoundingBox { get; }

        public double Height => BoundingBox.Height;

        public double Width => BoundingBox.Width;

        public ISdkAnnotationGeometry CreateTransformedGeometry(ISdkVector2D translationVector) =>
            new SdkAnnotationGeometry(Geometry.Select(group => group.Transform(translationVector.X, translationVector.Y)));

        public ISdkAnnotationGeometry CreateScaledGeometry(ISdkVector2D scaleVector) =>
            new SdkAnnotationGeometry(Geometry.Select(group => group.Scale(scaleVector.X, scaleVector.Y)));

        /// <summary>
        /// Passes the same factor to both axes, so a factor of 2 acts like the vector overload with
        /// (2, 2).
        /// </summary>
        public ISdkAnnotationGeometry CreateScaledGeometry(double scale) =>
          new SdkAnnotationGeometry(Geometry.Select(group => group.Scale(scale, scale)));
    }
}
