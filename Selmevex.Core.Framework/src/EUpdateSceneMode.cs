/*
 * Names the kinds of scene change, such as adding or removing occurrences, moving them, or
 * recoloring faces and views.
 */
namespace Selmevex.Core.Framework
{
    public enum EUpdateSceneMode
    {
        ModifyOccurrence,
        ModifyOccurrenceColors,
        AddOccurrence,
        RemoveOccurrence,
        TransformModified,
        ModifyFaceColors,
        ModifyFlashing,
        ModifyViewColors,
    }
}
