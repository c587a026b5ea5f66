/*
 * Contract for an overlay text box owned by a component: box, leader line and border styling as
 * strings, an optional leader line with a 3D start and 2D end, and a width and rich text for its
 * content.
 */
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadOverlayTextBox : ICadDisplayableChild
  {
    int OwnerComponentId { get; }

    string TextBoxBoxType { get; set; }


    string TextBoxLeaderLineType { get; set; }


    string TextBoxBorderWidth { get; set; }


    string TextBoxBorderColor { get; set; }


    string TextBoxBackgroundColor { get; set; }

    #region Conditional Leader Line Related

    bool HasLeaderLineStart { get; set; }

    Vector3d LeaderLineStart { get; set; }


    Vector2d LeaderLineEnd { get; set; }

    #endregion Conditional Leader Line Related

    #region Conditional Text Box Related

    float TextBoxWidth { get; set; }

    string RichText { get; set; }

    #endregion Conditional Text Box Related
  }
}
