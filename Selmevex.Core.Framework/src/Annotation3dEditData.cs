/*
 * Reads an annotation's editable geometry into public fields: the leader-line end, two text-box
 * vertices used as handles, the plane normal and up direction, text height, text location and
 * outline width, plus a flag marking a newly created annotation.
 */
namespace Selmevex.Core.Framework
{
    using Selmevex.Core.Framework.Documents;
    using Selmevex.Core.Framework.Utility.Math;

    public class Annotation3dEditData
    {
        public Annotation3dEditData(IAnnotation3d annotation3d, bool isNewAnnotation3d)
        {
            this.newAnnotation3d = isNewAnnotation3d;
            this.leaderLineEndLocation = annotation3d.LeaderLineEndLocation;
            // The resize handle takes text-box vertex 1 and the move handle takes vertex 0.
            this.resizeHandleLocation = annotation3d.TextBoxVertex1;
            this.moveHandleLocation = annotation3d.TextBoxVertex0;
            this.planeNormal = annotation3d.AnnotationPlaneNormal;
            this.textHeightInMeters = annotation3d.TextHeightInMeters;
            this.textLocation = annotation3d.TextLocation;
            this.upDirection = annotation3d.AnnotationPlaneUpDirection;
            this.outlineWidth = annotation3d.OutlineWidth;
        }

        public bool newAnnotation3d;
        /// <summary>
        /// The constructor never sets this field, so it starts false.
        /// </summary>
        public bool initAnnotation3dEditData;
        public Vector3d leaderLineEndLocation;
        public Vector3d resizeHandleLocation;
        public Vector3d moveHandleLocation;
        public Vector3d planeNormal;
        public float textHeightInMeters;
        public Vector3d textLocation;
        public Vector3d upDirection;
        public float outlineWidth;
    }
}
