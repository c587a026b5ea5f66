/*
 * Declares the cap operations on a CAD document: testing whether caps exist, adding caps to
 * lightweight or heavyweight views with a cap color, optional use of part occurrence colors and
 * compression of clipping-plane caps under a progress tracker, compressing polygon lists, and
 * deleting temporary lightweight caps.
 */
using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework
{
    public interface ICapTool
    {
        bool DocumentContainsCaps(ICadDocument document);
        void AddLightWeightViewCaps(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker createSubtracker);
        void AddHeavyWeightViewCaps(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker createSubtracker);
        List<List<Vector3d>> CompressPoly(List<List<Vector3d>> polygons);
        void DeleteTemporaryLightWeightViewCaps(ICadDocument document);
    }
}
