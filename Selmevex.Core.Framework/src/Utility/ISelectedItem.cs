namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// One selected item. For faces, ParentOccurrenceId plus Pid identify the face.
    /// </summary>
    public interface ISelectedItem
    {
        int EntityId { get; }
        EntityType TypeOfEntity { get; }
        /// <summary>
        /// Check this before reading ParentOccurrenceId or Pid.
        /// </summary>
        bool HasFaceInfo { get; }
        int ParentOccurrenceId { get; } // only valid if this is a face
        int Pid { get; } // only valid if this is a face
    }
}
