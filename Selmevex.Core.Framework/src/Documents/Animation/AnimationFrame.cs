using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// A frame of an animation sequence: the view it shows (its name is the frame's name) and how
    /// long, in seconds, the move to it takes.
    /// </summary>
    public class AnimationFrame : IAnimationFrame
    {
        private double time = 1;
        private bool isDirty;
        private bool useThisCamera;
        private bool hasAnimationProblem;

        public AnimationFrame(INamedView containedView)
        {
            ContainedView = containedView;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public INamedView ContainedView { get; }

        public string ContainedViewName
        {
            get => ContainedView.Name;
            set
            {
                if (ContainedView.Name == value)
                    return;
                ContainedView.Name = value;
                ContainedView.PublishedName = value;
                OnPropertyChanged();
            }
        }

        public double Time { get => time; set => Set(ref time, value); }

        /// <summary>
        /// The 3D view has been changed since the frame was shown; for display only.
        /// </summary>
        public bool IsDirty { get => isDirty; set => Set(ref isDirty, value); }

        /// <summary>
        /// The frame moves the camera to its view's camera; else it keeps the camera of the frame
        /// before it.
        /// </summary>
        public bool UseThisCamera { get => useThisCamera; set => Set(ref useThisCamera, value); }

        public bool HasAnimationProblem { get => hasAnimationProblem; set => Set(ref hasAnimationProblem, value); }

        public IAnimationFrame DeepCopy(ICadDocument document, bool preserveId)
        {
            var view = ContainedView.DeepCopy(document);
            if (!preserveId)
                view.GenerateNewId();
            return new AnimationFrame(view) { time = time, useThisCamera = useThisCamera };
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
