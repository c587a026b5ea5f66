/*
 * Describes a drag-and-drop between two tree items identified by integer ids, with copy flags
 * fixed at construction. AllowDrop is the only settable member; it starts true, so a handler must
 * set it false to refuse the drop.
 */
using System;

namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
  public class SelmevexTreeDragDropEventArgs : EventArgs
  {
    public SelmevexTreeDragDropEventArgs(int sourceId, int targetId, bool isCopy, bool isDeepCopy)
    {
      this.SourceId = sourceId;
      this.TargetId = targetId;
      this.IsCopy = isCopy;
      this.IsDeepCopy = isDeepCopy;
    }
    public bool AllowDrop { get; set; } = true;
    public int SourceId { get; }
    public int TargetId { get; }
    public bool IsCopy { get; }
    public bool IsDeepCopy { get; }
  }
}
