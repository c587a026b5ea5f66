using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.CommandSets
{
    using Selmevex.Core.Framework.Documents;

    /// <summary>
    /// Holds information about the scene used in command testing and process planning.  This is additional scene
    /// information that is stored on the Query command.  This scene information will be used to restore the scene
    /// for the additional evaluation.
    /// </summary>
    public class ProcessStepAdditionalSceneInfo
    {
        public ProcessStepAdditionalSceneInfo(
            ICameraSettings cameraSettings,
            ICoreFingerprint[] visibleChildOccurrences,
            KeyValuePair<ICoreFingerprint, PlacementInfo>[] placementInfo,
            KeyValuePair<ICoreFingerprint, Color4f>[] colorInfo)
        {
            CameraSettings = cameraSettings;
            VisibleChildOccurrences = visibleChildOccurrences;
            PlacementInfo = placementInfo;
            ColorInfo = colorInfo;
        }

        /// <summary>
        /// Gets the settings defining the camera.
        /// </summary>
        public ICameraSettings CameraSettings { get; private set; }

        /// <summary>
        /// Gets fingerprints for child occurrences which are visible at the step to be Evaluated.  All
        /// other occurrences are not visible.
        /// </summary>
        public ICoreFingerprint[] VisibleChildOccurrences { get; private set; }

        /// <summary>
        /// Gets the placement info for every component occurrence in the scene at the time of the query.  This placement information
        /// is applied to the components before restoring the other scene information.
        /// <remarks>
        /// Since, the other commands remove duplicate occurrences, the number of occurrences in this placer array  - which was saved
        /// as part of the command - will not necessarily match the number of occurrences in the currently decorated scene.  This is 
        /// not a problem though because the placement information for the original component can get applied to multiple occurrences
        /// after the replacement occurs.
        /// </remarks>
        /// </summary>
        public KeyValuePair<ICoreFingerprint, PlacementInfo>[] PlacementInfo { get; private set; }

        /// <summary>
        /// Gets the color information for every component occurrence in the scene at the time of the query.  This color information
        /// is applied to the components before restoring the other scene information.
        /// </summary>
        /// <see cref="PlacementInfo"/>
        /// <remarks>
        /// Since, the other commands remove duplicate occurrences, the number of occurrences in this placer array  - which was saved
        /// as part of the command - will not necessarily match the number of occurrences in the currently decorated scene.  This is 
        /// not a problem though because the placement information for the original component can get applied to multiple occurrences
        /// after the replacement occurs.
        /// </remarks>
        public KeyValuePair<ICoreFingerprint, Color4f>[] ColorInfo { get; private set; }
    }

    /// <summary>
    /// The same scene data as ProcessStepAdditionalSceneInfo, but resolved to live occurrences
    /// instead of fingerprints.
    /// </summary>
    public class ProcessStepEvaluatedAdditionalSceneInfo
    {
        public ProcessStepEvaluatedAdditionalSceneInfo(
            ICameraSettings cameraSettings,
            ICadChildOccurrence[] visibleChildOccurrences,
            IEnumerable<KeyValuePair<ICadComponentOccurrence, PlacementInfo>> placementInfo,
            KeyValuePair<ICadPartOccurrence, Color4f>[] colorInfo)
        {
            CameraSettings = cameraSettings;
            VisibleChildOccurrences = visibleChildOccurrences;
            PlacementInfo = placementInfo;
            ColorInfo = colorInfo;
        }

        /// <summary>
        /// Gets the settings defining the camera.
        /// </summary>
        public ICameraSettings CameraSettings { get; private set; }

        /// <summary>
        /// Gets the child occurrences which are visible at the step to be Evaluated.  All
        /// other occurrences are not visible.
        /// </summary>
        public ICadChildOccurrence[] VisibleChildOccurrences { get; private set; }

        /// <summary>
        /// Gets the placement info for every component occurrence in the scene at the time of the query.  This placement information
        /// is applied to the components before restoring the other scene information.
        /// <remarks>
        /// Since, the other commands remove duplicate occurrences, the number of occurrences in this placer array  - which was saved
        /// as part of the command - will not necessarily match the number of occurrences in the currently decorated scene.  This is 
        /// not a problem though because the placement information for the original component can get applied to multiple occurrences
        /// after the replacement occurs.
        /// </remarks>
        /// </summary>
        public IEnumerable<KeyValuePair<ICadComponentOccurrence, PlacementInfo>> PlacementInfo { get; private set; }

        /// <summary>
        /// Gets the color information for every component occurrence in the scene at the time of the query.  This color information
        /// is applied to the components before restoring the other scene information.
        /// </summary>
        /// <see cref="PlacementInfo"/>
        /// <remarks>
        /// Since, the other commands remove duplicate occurrences, the number of occurrences in this placer array  - which was saved
        /// as part of the command - will not necessarily match the number of occurrences in the currently decorated scene.  This is 
        /// not a problem though because the placement information for the original component can get applied to multiple occurrences
        /// after the replacement occurs.
        /// </remarks>
        public KeyValuePair<ICadPartOccurrence, Color4f>[] ColorInfo { get; private set; }

        /// <summary>
        /// Builds new scene info for a collapsed product. Deleted occurrences are dropped.
        /// Occurrences missing from the maps are looked up again by breadcrumb path, and if one
        /// can't be found the method throws instead of silently losing scene state. Camera settings
        /// are shared with the copy, not cloned.
        /// </summary>
        public ProcessStepEvaluatedAdditionalSceneInfo CopyAndFixupForCollapse(
                                ICadProduct collapsedProduct,
                                Dictionary<ICadComponentOccurrence, ICadComponentOccurrence> occurrencesInCollapsedDoc,
                                Dictionary<ICadChildOccurrence, ICadChildOccurrence> childOccurrencesInCollapsedDoc)
        {
            // Make copies of scene information
            var copyOfVisibleChildOccurrences = new List<ICadChildOccurrence>(VisibleChildOccurrences.Length);

            foreach (var childOccurrence in VisibleChildOccurrences.Where(o => !o.IsDeleted))
            {
                // An occurrence that is a key in the map is kept as is. The map's value is not
                // used.
                if (!childOccurrencesInCollapsedDoc.ContainsKey(childOccurrence))
                {
                    // Not there - try to find a child occurrence under the parent with the same breadcrumb (i.e. new parent under same path as original parent)
                    ICadChildOccurrence replacement = null;
                    // Looks up the parent's old path in the collapsed tree, then looks under that
                    // parent for a child with the same referenced entity Id. The first match wins.
                    ICadComponentOccurrence newParent = collapsedProduct.RootOccurrence.FindByPath(childOccurrence.Parent.BreadCrumbPath.Path);
                    if (newParent != null)
                    {
                        // See if there is a child node/occurrence underneath the new parent referencing the same entity as the original child occurrence
                        int entityId = childOccurrence.ReferencedEntity.Id;
                        foreach (ICadChildOccurrence candidate in newParent.ChildNodes)
                        {
                            if (candidate.ReferencedEntity.Id == entityId)
                            {
                                replacement = candidate;
                                break;
                            }
                        }
                    }
                    if (replacement != null)
                    {
                        copyOfVisibleChildOccurrences.Add(replacement);
                    }
                    else
                    {
                        throw new System.Exception("Unable to find new child occurrence in collapsed document!");
                    }
                }
                else
                {
                    copyOfVisibleChildOccurrences.Add(childOccurrence);
                }
            }


            var copyOfPlacementInfo = new List<KeyValuePair<ICadComponentOccurrence, PlacementInfo>>();

            // PlacementInfo may be a lazy sequence, so it is read fresh each time it is
            // enumerated.
            foreach (var pair in this.PlacementInfo.Where(p => !p.Key.IsDeleted))
            {
                var occurrence = pair.Key;

                if (!occurrencesInCollapsedDoc.ContainsKey(occurrence))
                {
                    var newCollapsedOccurrence = collapsedProduct.RootOccurrence.FindByPath(occurrence.BreadCrumbPath.Path);
                    if (newCollapsedOccurrence != null)
                    {
                        copyOfPlacementInfo.Add(new KeyValuePair<ICadComponentOccurrence, PlacementInfo>(newCollapsedOccurrence, pair.Value));
                    }
                    else
                    {
                        throw new System.Exception("Unable to find new occurrence in collapsed document!");
                    }
                }
                else
                {
                    copyOfPlacementInfo.Add(pair);
                }
            }

            var copyOfColorInfo = new List<KeyValuePair<ICadPartOccurrence, Color4f>>(this.ColorInfo.Length);

            foreach (var pair in this.ColorInfo.Where(c => !c.Key.IsDeleted))
            {
                var occurrence = pair.Key;

                if (!occurrencesInCollapsedDoc.ContainsKey(occurrence))
                {
                    // This is a direct cast, so if the path resolves to a component that is not a
                    // part, it throws InvalidCastException instead of returning null.
                    var part = (ICadPartOccurrence)collapsedProduct.RootOccurrence.FindByPath(occurrence.BreadCrumbPath.Path);
                    if (part != null)
                    {
                        copyOfColorInfo.Add(new KeyValuePair<ICadPartOccurrence, Color4f>(part, pair.Value));
                    }
                    else
                    {
                        throw new System.Exception("Unable to find new occurrence in collapsed document!");
                    }
                }
                else
                {
                    copyOfColorInfo.Add(pair);
                }
            }

            // Create and return modified info
            return new ProcessStepEvaluatedAdditionalSceneInfo(this.CameraSettings, copyOfVisibleChildOccurrences.ToArray(), copyOfPlacementInfo, copyOfColorInfo.ToArray());
        }

        /// <summary>
        /// Removes all instances of the given occurrence in the lists of scene info.
        /// 
        /// This happens when occurrences are deleted during evaluation.  This is okay because the command will also remove
        /// the occurrence from the document so it will not be evaluated during a subsequent query evaluation.
        /// </summary>
        /// <param name="occurrence">The occurrence to remove.</param>
        public void RemoveOccurrence(ICadOccurrence occurrence)
        {
            if (occurrence is ICadChildOccurrence)
            {
                // Occurrences are matched by reference. ToArray makes a new snapshot each time.
                VisibleChildOccurrences = VisibleChildOccurrences.Where(item => item != occurrence).ToArray();
            }
            else if (occurrence is ICadComponentOccurrence)
            {
                // Because of the else, an occurrence that is a child occurrence is never removed
                // from PlacementInfo, even if it is also a component occurrence.
                PlacementInfo = PlacementInfo.Where(item => item.Key != occurrence).ToList();
            }

            // This is checked on its own, apart from the if/else above, so a part is always
            // removed from ColorInfo as well.
            if (occurrence is ICadPartOccurrence)
            {
                ColorInfo = ColorInfo.Where(item => item.Key != occurrence).ToArray();
            }
        }
    }
}
