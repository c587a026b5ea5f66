using System;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// ICadSharableHeavyData is the base class that defines a sharable object that can reside with a part.  This protocol
    /// defines the interface for sharable mesh and and brep data.  It also supplies a convenience method to enable client
    /// to signal when all referring data has been orphaned.
    /// </summary>
    public interface ICadSharableHeavyData
    {
        /// <summary>
        /// This method returns a string that uniquely signatures a set of tessellation directives the For a simple example
        /// a brep represent a surface data that does not change while various meshes can be computed that represent the
        /// surface of the brep.
        /// </summary>
        string ProcessKey { get; }

        /// <summary>
        /// This method increments the reference count of the sharable mesh.  
        /// </summary>
        void IncrementRefCount( ICadPart part );

        /// <summary>
        /// This method decrements the reference count of the sharable mesh.  If the reference count is 0, the
        /// client must delete all sharable objects that are defined by this notification.
        /// </summary>
        void DecrementRefCount(ICadPart inOwner );

        /// <summary>
        /// Because values stored by referenece are brought back from persistence before the parts are translated, we need
        /// to be able to resolve the breadcurmbs of the data.
        /// </summary>
        void ResolveBreadcrumbs( ICadDocument inOwnerDoc );


        /// <summary>
        /// Find he ref count.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// This event will inform when a sharable mesh has been deleted.  This is so a part
        /// can do any appropriate necessary cleanup.  
        /// </summary>
        event EventHandler SharableHeavyDataDeleted;

        /// <summary>
        /// This method returns the owner id of the part that creates this data.
        /// </summary>
        int OwnerPartId { get; }

        /// <summary>
        /// Raises SharableHeavyDataDeleted so owning parts can release their references.
        /// </summary>
        void OnShareAbleHeavyDataDeleted();
        

    }
}
