using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Framework.Documents
{
    // Overview
    // This class is responsible for setting up the scene for a given SharedView and generating an image of
    // that scene for the selected camera (view).
    //
    // The main function of this class is the @GenerateImage function that will return an in memory image.
    // 
    public interface IViewImageGenerator : IDisposable
    {
        /// <summary>
        /// Renders the current scene. The Bitmap belongs to the caller, who must dispose it.
        /// </summary>
        Bitmap GenerateImage();
        /// <summary>
        /// Renders the given view into a new Bitmap owned by the caller.
        /// </summary>
        Bitmap GenerateImage(INamedView view);
        /// <summary>
        /// Returns JPEG bytes, so no GDI object has to be disposed.
        /// </summary>
        Byte[] GenerateJpgImage(INamedView view);
        /// <summary>
        /// Returns a WPF BitmapSource. transform chooses whether a transform is applied first.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource GenerateImageAsBitmapSource(INamedView view, bool transform);

        /// <summary>
        /// Renders a process step limited to the listed occurrence ids, plus the extra scene data.
        /// </summary>
        Bitmap GenerateImageForProcessStep(IEnumerable<int> occurrenceIdsInBuildout,
            ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo);
        /// <summary>
        /// Background colour used for later renders.
        /// </summary>
        Color BackgroundColor { set; get; }

        // this function is required for purpose of dealing with re-sizing now that we are
        // creating objects at run time with potentially no way to set the size of any options
        void Resize(int width, int height);
    }
}
