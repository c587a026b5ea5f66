/*
 * Contract shared by bodies, GDT annotations and overlay text boxes: a visual representation, a
 * settable IsDeleted flag, a geometric signature, published and original names, and an owner
 * component.
 */
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDisplayableChild : ICadEntity
  {
    
    #region ICadDEntity3D Members

    Primitives.Primitives VisualRepresentation { get; set; }


    bool IsDeleted { get; set; }


    CadGeometricSignature GeometricSignature { get; }
    string PublishedName { get; set; }
    string OriginalPublishedName { get; set; }
    ICadDagComponent OwnerComponent { get; set; }

    #endregion ICadDEntity3D Members
  }
}
