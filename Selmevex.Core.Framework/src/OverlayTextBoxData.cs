/*
 * Carries one overlay text box keyed by occurrenceId: box and leader-line types, border and
 * background styling as strings, rich text, width, a 2D end point, and a 3D leader anchor that is
 * flagged by hasLeaderLine3dAnchorPoint.
 */
namespace Selmevex.Core.Framework
{
    using Selmevex.Core.Framework.Utility.Math;

    public class OverlayTextBoxData
    {
        public int occurrenceId;
        public string textBoxBoxType;
        public string textBoxLeaderLineType;
        public string textBoxBorderWidth;
        public string textBoxBorderColor;
        public string textBoxBackgroundColor;
        public bool hasLeaderLine3dAnchorPoint;
        public Vector3d leaderLine3dAnchorPoint;
        public Vector2d end;
        public float width;
        public string richText;
    }
}
