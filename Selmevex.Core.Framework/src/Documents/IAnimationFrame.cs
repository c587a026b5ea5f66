/*
 * One animation frame: a contained named view at a time value, with dirty, camera-use and problem
 * flags, change notification, and a deep copy that can keep the id.
 */
using System.ComponentModel;

namespace Selmevex.Core.Framework.Documents
{
    public interface IAnimationFrame : INotifyPropertyChanged
    {
        INamedView ContainedView { get; }
        string ContainedViewName { get; set; }

        double Time { get; set; }
        IAnimationFrame DeepCopy(ICadDocument document, bool preserveId);

        bool IsDirty { get; set; }
        bool UseThisCamera { get; set; }
        bool HasAnimationProblem { get; set; }
    }
}
