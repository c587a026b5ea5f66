/*
 * Fills named views of assembly and part components from the CAD export XML, covering simplified
 * representations, explode states and the supplemental geometry each view should show. Component
 * paths in the XML are strings of space-separated feature ids. FindOccurrenceByPath resolves them
 * to product occurrences by matching depth and each instance's recorded feature id. Simplified-rep
 * items are collected into a per-occurrence action dictionary, which IsOccurrenceVisibleInSimpReps
 * then resolves by walking up the occurrence tree. Explode states pair unexploded and exploded
 * transforms by index and write per-occurrence placements into the view, using a shared placement
 * map so that ancestors' explode offsets feed into their descendants. Supplemental geometry is
 * added through lookup maps keyed by component and quilt, curve or feature id, filtered by hidden
 * and suppressed records and by import preferences.
 */
using System; 
using System.Collections.Generic; 
using System.Globalization; 
using System.Linq; 
using System.Xml.XPath; 
using Selmevex.Core.Framework; 
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
		/// <summary>
		/// Adds the children of every curve feature listed in CurvesEmbeddedInEnvelope to the view,
		/// skipping any geometry recorded in SupplementalGeometryIsHidden; feature ids that have no
		/// entry in PtcFeatureId2SuppGeomMap contribute nothing.
		/// </summary>
		private void AddEmbeddedCurvesToView(INamedView view, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
        {
            foreach (int curveFeatureId in CurvesEmbeddedInEnvelope)
            {
                if (PtcFeatureId2SuppGeomMap.ContainsKey(curveFeatureId))
                {
                    foreach (ICadSupplementalGeometry compositeCurveChild in PtcFeatureId2SuppGeomMap[curveFeatureId])
                    {
                        if (!SupplementalGeometryIsHidden.Contains(compositeCurveChild))
                        {
                            AddSupplementalGeometryToView(compositeCurveChild, view, hiddenComponentOccurrences);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// For each VisibleEntity node, resolves its component path to an occurrence and adds the
		/// quilts and curves it lists, looked up first by the id of the occurrence's referenced
		/// entity and then by quilt or curve id; ids absent from either level of the maps are
		/// silently skipped.
		/// </summary>
		private void AddVisibleEntitiesToView(XPathNavigator csn, INamedView view, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
        {
            foreach (XPathNavigator entityNav in csn.Select("VisibleEntity"))
            {
                string compPath = ReadString(entityNav, "compPath");
                // FindOccurrenceByPath returns an empty list when nothing matches, so an
                // unresolved path simply adds nothing.
                var occurrences = FindOccurrenceByPath(compPath);
                foreach (var occurrence in occurrences)
                {
                    if (occurrence.Instance != null)
                    {
                        foreach (XPathNavigator quiltNav in entityNav.Select("VisibleQuilts/VisibleQuilt"))
                        {
                            int quiltId = ReadInt(quiltNav, "quiltId");
                            if (this.ComponentId2QuiltId2SuppGeomMap.ContainsKey(occurrence.Instance.ReferencedEntity.Id) && this.ComponentId2QuiltId2SuppGeomMap[occurrence.Instance.ReferencedEntity.Id].ContainsKey(quiltId))
                            {
                                ICadSupplementalGeometry supplemental = this.ComponentId2QuiltId2SuppGeomMap[occurrence.Instance.ReferencedEntity.Id][quiltId];
                                AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                            }
                        }
                        // Curves use a separate map from quilts, so a quilt id and a curve id with
                        // the same number never collide.
                        foreach (XPathNavigator curveNav in entityNav.Select("VisibleCurves/VisibleCurve"))
                        {
                            int curveId = ReadInt(curveNav, "curveId");
                            if (this.ComponentId2CurveId2SuppGeomCurveMap.ContainsKey(occurrence.Instance.ReferencedEntity.Id) && this.ComponentId2CurveId2SuppGeomCurveMap[occurrence.Instance.ReferencedEntity.Id].ContainsKey(curveId))
                            {
                                ICadSupplementalGeometry supplemental = this.ComponentId2CurveId2SuppGeomCurveMap[occurrence.Instance.ReferencedEntity.Id][curveId];
                                AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Maps the action string from the XML to the enum. The automatic and assembly-only modes
		/// are both treated as include, so IsOccurrenceVisibleInSimpReps reports them visible. Any
		/// unlisted string throws, which aborts reading of the whole rep.
		/// </summary>
		private static ProSimpRepActionType GetProSimprepActionType(string cond)
        {
            switch (cond)
            {
                case "SIMPREP_NONE":
                    return ProSimpRepActionType.PRO_SIMPREP_NONE;
                case "SIMPREP_REVERSE":
                    return ProSimpRepActionType.PRO_SIMPREP_REVERSE;
                case "SIMPREP_INCLUDE":
                    return ProSimpRepActionType.PRO_SIMPREP_INCLUDE;
                case "SIMPREP_EXCLUDE":
                    return ProSimpRepActionType.PRO_SIMPREP_EXCLUDE;
                case "SIMPREP_SUBSTITUTE":
                    return ProSimpRepActionType.PRO_SIMPREP_SUBSTITUTE;
                case "SIMPREP_GEOM":
                    return ProSimpRepActionType.PRO_SIMPREP_GEOM;
                case "SIMPREP_GRAPHICS":
                    return ProSimpRepActionType.PRO_SIMPREP_GRAPHICS;
                case "SIMPREP_SYMB":
                    return ProSimpRepActionType.PRO_SIMPREP_SYMB;
                case "SIMPREP_BOUNDBOX":
                    return ProSimpRepActionType.PRO_SIMPREP_BOUNDBOX;
                case "SIMPREP_DEFENV":
                    return ProSimpRepActionType.PRO_SIMPREP_DEFENV;
                case "SIMPREP_LIGHT_GRAPH":
                    return ProSimpRepActionType.PRO_SIMPREP_LIGHT_GRAPH;
                // Both this case and the next fold into include rather than having enum values of
                // their own.
                case "SIMPREP_AUTOMATIC":
                    return ProSimpRepActionType.PRO_SIMPREP_INCLUDE;
                case "SIMPREP_ASSEM_ONLY":
                    return ProSimpRepActionType.PRO_SIMPREP_INCLUDE;
                default:
                    throw new Exception("GetProSimprepActionType unrecognized " + cond);
            }
        }

		/// <summary>
		/// Records the action for every AssemblySimpRepItem under simpRep, recursing into nested
		/// assembly reps for substituted items. compPathParent is prefixed so that nested items
		/// resolve against the full path from the product root; the top-level call would pass an
		/// empty prefix.
		/// </summary>
		private void PopulateAssemblySimpRepDictionary(XPathNavigator simpRep, string compPathParent, Dictionary<ICadComponentOccurrence, ProSimpRepActionType> simpRepDictionary)
        {
			foreach (XPathNavigator item in simpRep.Select("AssemblySimpRepItem"))
			{
				string compPath = ReadString(item, "compPath");
				// The two strings are joined with no separator, so the ids split correctly in
				// GetFeatureIdsFromPath only if the XML pieces carry their own spacing.
				string compPathFull = compPathParent + compPath;
				ProSimpRepActionType action = GetProSimprepActionType(ReadString(item, "action"));
                // A substitute item may carry a part rep, an assembly rep or both; each is reduced
                // to a plain action on the same occurrence.
                if (action == ProSimpRepActionType.PRO_SIMPREP_SUBSTITUTE)
                {
                    foreach (XPathNavigator partSimpRep in item.Select("PartSimpRep"))
                    {
                        string repName = ReadString(partSimpRep, "name");
                        string partName = ReadString(partSimpRep, "ownerName");
						logger.LogWarning($"User-defined part-level simplified representations in an assembly are not currently supported in the Creo Advanced MBD translator. " +
							        $"The user-defined rep \"{repName}\" for part \"{partName}\" will be replaced with the part-level master simplified representation (Master Rep).");
						// A substituted part rep is recorded as include, so the occurrence shows
						// with its master bodies instead of the named rep.
						AddOccurrenceFromPathToSimpRepDict(simpRepDictionary, compPathFull, ProSimpRepActionType.PRO_SIMPREP_INCLUDE);
                    }
                    foreach (XPathNavigator assemblySimpRep in item.Select("AssemblySimpRep"))
                    {
                        // The nested assembly rep's default action becomes the action of the
                        // substituted occurrence itself. The recursion then adds its own items
                        // under compPathFull, which are descendants of that occurrence and so are
                        // separate dictionary keys.
                        ProSimpRepActionType assemRepDefaultAction = GetProSimprepActionType(ReadString(assemblySimpRep, "defaultAction"));
                        AddOccurrenceFromPathToSimpRepDict(simpRepDictionary, compPathFull, assemRepDefaultAction);
                        PopulateAssemblySimpRepDictionary(assemblySimpRep, compPathFull, simpRepDictionary);
                    }
                }
                else
				{
					AddOccurrenceFromPathToSimpRepDict(simpRepDictionary, compPathFull, action);
				}
			}
		}

		/// <summary>
		/// Adds or updates the action for the occurrence at fullPath. The first action seen is
		/// kept, a later non-NONE action overwrites it, and a later NONE never overwrites. For
		/// example, INCLUDE followed by NONE stays INCLUDE, while INCLUDE followed by EXCLUDE
		/// becomes EXCLUDE.
		/// </summary>
		private void AddOccurrenceFromPathToSimpRepDict(Dictionary<ICadComponentOccurrence, ProSimpRepActionType> simplifiedRepDictionary, string fullPath, ProSimpRepActionType action)
        {
			var occurrences = FindOccurrenceByPath(fullPath);
			foreach (var occurrence in occurrences)
			{
				// Occurrences without an instance are never keys, so IsOccurrenceVisibleInSimpReps
				// falls through to their parent for them.
				if (occurrence.Instance != null)
                {
					if (!simplifiedRepDictionary.ContainsKey(occurrence))
					{
						simplifiedRepDictionary.Add(occurrence, action);
					}
					else if (action != ProSimpRepActionType.PRO_SIMPREP_NONE)
					{
						// NONE means inherit from the parent, so letting it overwrite would erase
						// an explicit include or exclude recorded earlier.
						simplifiedRepDictionary[occurrence] = action;
					}
				}
			}
        }

		/// <summary>
		/// Shows the part body named "Master Rep" in a part-owned view. Nothing is added when the
		/// owner is not a part, has no bodies, or has no body of that name.
		/// </summary>
		private void AddPartMasterRepBodiesToView(INamedView view)
        {
			ICadPart part = view.OwnerComponent as ICadPart;
			if (part != null && part.BodiesCount > 0)
			{
				ICadBody body = part.BodyByName("Master Rep");
				if (body != null)
				{
					AddBodyOccurrenceToView(view, part, body);
				}
			}
		}

		/// <summary>
		/// Adds one body fingerprint per occurrence of the part, so every placement of the part in
		/// the product shows the body in this view.
		/// </summary>
		private void AddBodyOccurrenceToView(INamedView view, ICadPart part, ICadBody body)
        {
			foreach (ICadComponentOccurrence childOccurrence in part.Occurrences)
			{
				// The id combines the body with the specific occurrence, which keeps each
				// placement distinct in the view.
				CoreEntityId bodyOccurrenceId = CoreEntityIdFactory.CreateCoreEntityId(body, childOccurrence);
				AddEntityToView(view, new EntityIdFingerprint(bodyOccurrenceId));
			}
		}

		/// <summary>
		/// Same lookup as the master-rep case, but the body is found by the rep's own name. The
		/// name is returned even when no matching body was added, so the caller gets the rep name
		/// in every case.
		/// </summary>
		private string AddPartSimplifiedRepBodiesToView(XPathNavigator simpRep, INamedView view)
        {
            string repName = ReadString(simpRep, "name");
			ICadPart part = view.OwnerComponent as ICadPart;
			if (part != null && part.BodiesCount > 0)
			{
				ICadBody body = part.BodyByName(repName);
				if (body != null)
				{
					AddBodyOccurrenceToView(view, part, body);
				}
			}
            return repName;
        }

		/// <summary>
		/// Marks the supplemental geometry of features that the rep or a family table suppresses,
		/// so MissingLayerStateSoAddDefaultComponentSupplementalGeometryToView skips them for this
		/// view. It must therefore run before that method for the same view.
		/// </summary>
		private void RecordSupplementalGeometrySuppressedInPartLevelSimpRep(XPathNavigator simpRep, INamedView view)
        {
			foreach (XPathNavigator featureNav in simpRep.Select("SolidFeatures/Feature"))
			{
				string featStatus = ReadString(featureNav, "featStatus");
				// Only these two statuses count; a feature with any other status leaves its
				// geometry showable.
				if (featStatus == "PRO_FEAT_FAMTAB_SUPPRESSED" || featStatus == "PRO_FEAT_SIMP_REP_SUPPRESSED")
				{
					string ownerName = ReadString(featureNav, "ownerName");
					string ownerType = ReadString(featureNav, "ownerType");
					int ownerId = ReadInt(featureNav, "ownerId");
					// Features whose owner cannot be resolved to a component are skipped without
					// error.
					ICadDagComponent component = FindComponentByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId);
					if (component != null)
					{
						string featureType = ReadString(featureNav, "type");
						string subtype = ReadString(featureNav, "featureType");
						int featureId = ReadInt(featureNav, "id");
						string featureName = ReadString(featureNav, "name");
						var supplementalGeometryElements = this.FindSupplementalGeometryOnComponent(component, featureName, featureId, featureType);
						foreach (var supplemental in supplementalGeometryElements)
						{
							// The inner dictionary is created lazily on the first suppressed item,
							// so a view with none has no entry at all; readers must check both
							// levels.
							if (!this.SupplementalGeometryIsSuppressedInView.ContainsKey(view))
							{
								this.SupplementalGeometryIsSuppressedInView.Add(view, new Dictionary<ICadSupplementalGeometry, bool>());
							}
							if (!this.SupplementalGeometryIsSuppressedInView[view].ContainsKey(supplemental))
							{
								this.SupplementalGeometryIsSuppressedInView[view].Add(supplemental, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Records suppressed annotation features for the view, keyed by feature id alone, so the
		/// owning component does not distinguish entries. Only the same two suppression statuses
		/// are considered.
		/// </summary>
		private void RecordAnnotationFeaturesSuppressedInPartLevelSimpRep(XPathNavigator srn, INamedView view)
        {
			foreach (XPathNavigator featureNav in srn.Select("SolidFeatures/Feature"))
			{
				string featStatus = ReadString(featureNav, "featStatus");
				if (featStatus == "PRO_FEAT_FAMTAB_SUPPRESSED" || featStatus == "PRO_FEAT_SIMP_REP_SUPPRESSED")
				{
					string ownerName = ReadString(featureNav, "ownerName");
					string ownerType = ReadString(featureNav, "ownerType");
					int ownerId = ReadInt(featureNav, "ownerId");
					ICadDagComponent component = FindComponentByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId);
					if (component != null) 
					{
						string subtype = ReadString(featureNav, "featureType");
						int featureId = ReadInt(featureNav, "id");
						// Other feature subtypes are ignored here; their geometry is handled by
						// RecordSupplementalGeometrySuppressedInPartLevelSimpRep.
						if (subtype == "ANNOTATION FEATURE")
						{
							if (!this.AnnotationElemIsSuppressedInView.ContainsKey(view))
							{
								this.AnnotationElemIsSuppressedInView.Add(view, new Dictionary<int, bool>());
							}
							if (!this.AnnotationElemIsSuppressedInView[view].ContainsKey(featureId))
							{
								this.AnnotationElemIsSuppressedInView[view].Add(featureId, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Recursive resolution over the dictionary from PopulateAssemblySimpRepDictionary. For
		/// example, a child with no entry under a parent marked EXCLUDE returns false, and a child
		/// marked NONE under a parent marked INCLUDE returns true. An occurrence marked GEOM,
		/// GRAPHICS, SUBSTITUTE or REVERSE is not inherited from its parent; it falls to the
		/// default check at the end.
		/// </summary>
		private bool IsOccurrenceVisibleInSimpReps(ICadComponentOccurrence occurrence, Dictionary<ICadComponentOccurrence, ProSimpRepActionType> simpRepDictionary, ProSimpRepActionType defaultAction)
        {
			// If there's no action configured for this occurrence, look for it on it's parent/ancestors
			if (!simpRepDictionary.ContainsKey(occurrence))
			{
                // If we've hit the root, use the initial value
				if (occurrence.Parent != null)
				{
					// Recursion ends at the root, whose Parent is null, so the depth of the tree
					// bounds the calls.
					return IsOccurrenceVisibleInSimpReps(occurrence.Parent, simpRepDictionary, defaultAction);
				}
			}
			else
            {
                // Otherwise set the value to the configured action
				ProSimpRepActionType action = simpRepDictionary[occurrence];
                 
                // If this occurrence is explicitly visible, then return true
				if (action == ProSimpRepActionType.PRO_SIMPREP_INCLUDE)
				{
					return true;
				}

				// If this occurrence is explicitly NOT visible, then return false
				if (action == ProSimpRepActionType.PRO_SIMPREP_EXCLUDE)
				{
					return false;
				}

				// NOTE: PRO_SIMPREP_NONE implies the default simp rep state, so check the parent
				if (action == ProSimpRepActionType.PRO_SIMPREP_NONE)
				{
					// If we've reached the product root, use the current initial value, which is representative of the containing Simpified Rep's properties
					if (occurrence.Parent != null)
					{
						return IsOccurrenceVisibleInSimpReps(occurrence.Parent, simpRepDictionary, defaultAction);
					}
				}
				// Reached also by a NONE entry on the root occurrence, which then fails this test
				// and uses the default.
				if (action == ProSimpRepActionType.PRO_SIMPREP_DEFENV)
				{
					return true;
				}
			}

			// Default: As of today on Creo 4.1 and 5.0, the dialog does not allow setting the state of the top-level assembly
			// Our assumption is that this defaults to "Master Rep" (Not Simplified), so that's what this defaults value represents
			return defaultAction == ProSimpRepActionType.PRO_SIMPREP_INCLUDE;
		}

		/// <summary>
		/// Treats two renderings as different when their vertex counts, bounding-box corners (more
		/// than 1E-6 apart), group counts or per-group colors differ. Checks run cheapest first,
		/// and the first difference returns true.
		/// </summary>
		private bool AreAnnotationsRenderedDifferently(Primitives annot1, Primitives annot2)
        {
            if (annot1.VertexCount != annot2.VertexCount)
            {
                return true;
            }
            if (annot1.GetBBox().Min.DistanceBetween(annot2.GetBBox().Min) > 1E-6)
            {
                return true;
            }
            if (annot1.GetBBox().Max.DistanceBetween(annot2.GetBBox().Max) > 1E-6)
            {
                return true;
            }
            if (annot1.PrimitiveGroupCount != annot2.PrimitiveGroupCount)
            {
                return true;
            }
            // Colors are compared by position in the enumeration order of PrimitiveGroups, so the
            // same colors in a different group order count as a difference.
            for (int i = 0; i < annot1.PrimitiveGroupCount; i++)
            {
                if (!annot1.PrimitiveGroups.ToList()[i].Color.Equals(annot2.PrimitiveGroups.ToList()[i].Color))
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Copies an annotation for an explode view. The copy's id and name get a space and the
		/// view name appended, and its published name gets " Copy" appended. The copy is registered
		/// on the same owner component, then given the supplied primitives as its rendering.
		/// </summary>
		private ICadGdtAnnotation DuplicateAnnotation(Primitives primitives, ICadGdtAnnotation annot, string explodeViewName)
        {
            string id = annot.SourceCadId + " " + explodeViewName;
            ICadGdtAnnotation newAnnotation = annot.DeepCopy(id);
            newAnnotation.Name = annot.Name + " " + explodeViewName;
            newAnnotation.PublishedName = annot.PublishedName + " Copy";
            annot.OwnerComponent.AddGdt(newAnnotation);
            newAnnotation.VisualRepresentation = primitives;
            return newAnnotation;
        }

		/// <summary>
		/// Appends one path and transform pair per CompPath child, keeping document order, which
		/// AddExplodeStatesToView relies on to pair entries by index. A null or empty element adds
		/// nothing.
		/// </summary>
		private void BuildCompTransforms(XPathNavigator item, List<CompTransform> listCompTransforms)
        {
            if (item != null && !item.IsEmptyElement)
            {
                foreach (XPathNavigator subItem in item.Select("CompPath"))
                {
                    string path = ReadString(subItem, "compPath");
                    Matrix4x4 trans = GetMatrixFromProETransform(ReadString(subItem, "transformation"));
                    listCompTransforms.Add(new CompTransform(path, trans));
                }
            }
        }

        /// <summary>
        /// Applies one explode state to a named view. Unexploded and exploded component lists are
        /// read separately and must match in length and in path at each index, otherwise an
        /// exception is thrown. Each matched occurrence then receives a placement derived from the
        /// exploded transform.
        /// </summary>
        private void AddExplodeStatesToView (XPathNavigator csn, string ownerName, string ownerType, int ownerId, string viewName)
        {
			INamedView view = GetNamedView(ownerName, ownerType, ownerId, viewName);
			Dictionary<ICadEntity, Matrix4x4> entityPlacementMap = new Dictionary<ICadEntity, Matrix4x4>();
            string explodeStateName = ReadString(csn, "name");
            // Only the first explode-state name per view name is kept, and that name decides which
            // explode lines are shown below.
            if (!this.ExplodeNameDictionary.ContainsKey(viewName))
            {
                this.ExplodeNameDictionary.Add(viewName, explodeStateName);
            }
            List<CompTransform> unexplodedComponentsTransforms = new List<CompTransform>();
			foreach (XPathNavigator unexportedLocations in csn.Select("ProAssemblyUnexplode"))
			{
                BuildCompTransforms(unexportedLocations, unexplodedComponentsTransforms);
			}
            List<CompTransform> explodedComponentsTransforms = new List<CompTransform>();
			foreach (XPathNavigator exportedLocations in csn.Select("ProAssemblyExplode"))
			{
                BuildCompTransforms(exportedLocations, explodedComponentsTransforms);
			}
            if (unexplodedComponentsTransforms.Count != explodedComponentsTransforms.Count)
            {
                throw new Exception("Explode path count mismatch");
            }

            // entityPlacementMap persists across this loop, so an ancestor placed earlier in the
            // list contributes its final transform when GetFullyResolvedTransformForView processes
            // a descendant. Pairs listed before their ancestors do not see those offsets.
            for (int i = 0; i < unexplodedComponentsTransforms.Count; i++)
            {
                if (unexplodedComponentsTransforms[i].Compath != explodedComponentsTransforms[i].Compath)
                {
					throw new Exception("Explode path content mismatch"); 
                }

                CompTransform compTrans = unexplodedComponentsTransforms[i];
                var occurrences = FindOccurrenceByPath(compTrans.Compath);
                foreach (var occurrence in occurrences)
                {
                    ApplyExplodeTransformToOccurrenceInView(entityPlacementMap, view, occurrence, explodedComponentsTransforms[i].Transform);
                }
            }
			// The map only carries state within this explode state; clearing it keeps placements
			// from leaking into the next call's views.
			entityPlacementMap.Clear();
            // Explode lines are shown only in views whose recorded state name matches theirs;
            // AddSuppGeomToViewIfOptionIsChecked keeps them out of the default
            // supplemental-geometry pass.
            foreach (var explodeLine in ExplodeLines)
            {
                if (this.ExplodeNameDictionary.ContainsKey(viewName) && this.ExplodeNameDictionary[viewName] == explodeLine.explodeStateName)
                {
                    view.AddEntityToShow(explodeLine.suppGeom.TemporaryFingerprint);
                }
            }
        }

        /// <summary>
        /// Walks from the occurrence up to the root. At each level the running matrix is multiplied
        /// by any placement already stored for that occurrence in entityPlacementMap, then by its
        /// InstanceTransform. For a leaf with no stored entry under a parent with one, the order is
        /// the leaf instance, then the parent's stored placement, then the parent instance.
        /// </summary>
        private Matrix4x4 GetFullyResolvedTransformForView(ICadComponentOccurrence occurrence, Dictionary<ICadEntity, Matrix4x4> entityPlacementMap)
        {
            // To get the final transform for this occurrence, concantenate itself, parent and all ancestors
            Matrix4x4 productPlacementTransform = new Matrix4x4();
            System.Console.WriteLine("Inside GetFullyResolvedTransformForView for node " + occurrence + " Initial Transform:  " + productPlacementTransform);
            ICadComponentOccurrence currentOccurrence = occurrence;
            while (currentOccurrence != null)
            {
                if (entityPlacementMap.TryGetValue(currentOccurrence, out Matrix4x4 transform))
                {
                    productPlacementTransform.Set(productPlacementTransform.Multiply(transform));
                }
                productPlacementTransform.Set(productPlacementTransform.Multiply(currentOccurrence.InstanceTransform));
                currentOccurrence = currentOccurrence.Parent;
            }
            return productPlacementTransform;
        }

		/// <summary>
        /// Get the fully concanated transform from the trans argument the the top/root of its assembly heiararchy.
        /// Then, premultiplies it by the explodeTransform to get the overall transform inclusive of the explode state 
        /// </summary>
		private void ApplyExplodeTransformToOccurrenceInView(Dictionary<ICadEntity, Matrix4x4> entityPlacementMap, INamedView view, ICadComponentOccurrence occurrence, Matrix4x4 explodeTransform)
        {
			//add any entity placements from the given occurrence to the top of the heiarchy to the occurrenceTransform
            Matrix4x4 productPlacementTransform = GetFullyResolvedTransformForView(occurrence, entityPlacementMap);
            // The combined placement is multiplied by the inverse of the explode transform and the
            // product is inverted again; the result goes to the view and is also kept for
            // descendants.
            Matrix4x4 finalTransform = productPlacementTransform.Multiply(explodeTransform.Inverse()).Inverse();
            ICoreFingerprint fp = new TemporaryOccurrencesFingerprint(occurrence.BreadCrumbPath);
            if (view.GetPlacement(fp) != null)
            {
                System.Console.WriteLine("already present");
            }
            // The placement is keyed by the occurrence's breadcrumb path; only the first matrix of
            // PlacementInfo carries data here.
            view.AddPlacement(fp, new PlacementInfo(finalTransform, new Matrix4x4(), new Matrix4x4(), new Matrix4x4()));
            if (entityPlacementMap.ContainsKey(occurrence))
            {
                System.Console.WriteLine("already present");
                entityPlacementMap.Remove(occurrence);
            }
            // Any earlier entry was removed just above, so Add cannot throw on a duplicate key.
            entityPlacementMap.Add(occurrence, finalTransform);
        }

		/// <summary>
        /// Finds the given NamedView on all ICadDagComponents that satisfy the given owner properties
        /// </summary>
        /// <param name="ownerName">A string that represents the ICadDagComponent's CAD-provided name.</param>
        /// <param name="ownerType">A string that represents the ICadDagComponent's Model Type and subtype.</param>
        /// <param name="ownerId">An int value that represents the ICadDagComponent's CAD-provided ID.</param>
        /// <param name="viewName">A string that represents the NamedView's name</param>
        /// <returns>A INamedView with the given name on the ICadDagComponent(s) with the given ownerName, ownerType, and ownerId</returns>
		private INamedView GetNamedView(string ownerName, string ownerType, int ownerId, string viewName)
        {
			// Components are searched in the order returned, and the first view with an exactly
			// matching name wins; null comes back when none matches.
			IEnumerable<ICadDagComponent> components = this.FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId);

            foreach (var component in components)
            {
                foreach (INamedView view in component.Views)
                {
                    if (view.Name == viewName)
                    {
                        return view;
                    }
                }
            }

            return null;
        }

		/// <summary>
		/// Scans the product's occurrences and returns a list holding only the first one that
		/// matches the path, or an empty list when there is no CAD document or no match.
		/// </summary>
		private IEnumerable<ICadComponentOccurrence> FindOccurrenceByPath(string path)
        {
			if (this.featurePathCadDoc != null)
			{
				foreach (var occurrence in featurePathCadDoc.GetProduct().Occurrences)
				{
					if (this.OccurrenceMatchesPath(occurrence, path))
					{
						return new List<ICadComponentOccurrence>() { occurrence };
					}
				}
			}

			return new List<ICadComponentOccurrence>();
        }

		/// <summary>
        /// Walks up the parents until the product root is hit, incrementing the value until it is returned
        /// </summary>
        /// <param name="occurrence">The ICadComponentOccurrence to get Depth Value from</param>
        /// <returns>An int value representing the occurrence's depth in the ICadComponentOccurrence tree.</returns>
		private int GetOccurrenceDepth(ICadComponentOccurrence occurrence)
        {
            // The root counts as depth 0. For example, root to A to B gives B a depth of 2.
            int depthCount = 0;
            ICadComponentOccurrence currentOccurrence = occurrence;
            while (currentOccurrence.Parent != null)
            {
                currentOccurrence = currentOccurrence.Parent;
                depthCount++;
            }
            return depthCount;
        }

		/// <summary>
		/// True when the occurrence has an instance, its depth is one more than the number of ids
		/// in the path, and the ids read from the end of the path match the feature ids of the
		/// occurrence and its ancestors in turn.
		/// </summary>
		private bool OccurrenceMatchesPath(ICadComponentOccurrence occurrence, string path)
        {
            if (occurrence.Instance == null)
            {
                return false;
            }
			List<int> featureIdsInPath = this.GetFeatureIdsFromPath(path);

            // For example, path "12 34" has two ids, so only occurrences at depth 3 can match;
            // depth 3 means three levels below the root.
            if (featureIdsInPath.Count + 1 != this.GetOccurrenceDepth(occurrence))
            {
                return false;
            }

            // Matching runs from the last id up: the occurrence itself must map to 34, then its
            // parent to 12. The remaining ancestor is not compared.
            int nextFeatureId = featureIdsInPath.Count - 1;
            ICadComponentOccurrence currentOccurrence = occurrence;
            while(nextFeatureId >= 0)
            {
                // An instance missing from Instance2FeatureIdMap fails the match rather than
                // throwing.
                if (!this.Instance2FeatureIdMap.TryGetValue(currentOccurrence.Instance, out int currentId))
                {
                    return false;
                }

                if (currentId != featureIdsInPath[nextFeatureId])
                {
                    return false;
                }

                --nextFeatureId;

                currentOccurrence = currentOccurrence.Parent;
            }

			return true;
        }

		private List<int> GetFeatureIdsFromPath(string path)
        {
            // Splits on spaces and drops empty entries, so "12  34" gives [12, 34] and an empty
            // path gives an empty list. A non-numeric token makes Convert.ToInt32 throw.
            return path.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(strId => Convert.ToInt32(strId, CultureInfo.InvariantCulture)).ToList();
        }

		/// <summary>
		/// Same lookup as the quilt part of AddVisibleEntitiesToView, but the quilts are direct
		/// VisibleQuilt children rather than nested under VisibleQuilts, and no curves are read.
		/// </summary>
		private void AddVisibleQuiltsToView(XPathNavigator eqn, INamedView view, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
        {
            foreach (XPathNavigator entityNav in eqn.Select("VisibleEntity"))
            {
                string compPath = ReadString(entityNav, "compPath");
                var occurrences = FindOccurrenceByPath(compPath);
                foreach (var occurrence in occurrences)
                {
                    if (occurrence.Instance != null)
                    {
                        foreach (XPathNavigator quiltNav in entityNav.Select("VisibleQuilt"))
                        {
                            int quiltId = ReadInt(quiltNav, "quiltId");
                            if (this.ComponentId2QuiltId2SuppGeomMap.ContainsKey(occurrence.Instance.ReferencedEntity.Id) && this.ComponentId2QuiltId2SuppGeomMap[occurrence.Instance.ReferencedEntity.Id].ContainsKey(quiltId))
                            {
                                ICadSupplementalGeometry supplemental = this.ComponentId2QuiltId2SuppGeomMap[occurrence.Instance.ReferencedEntity.Id][quiltId];
                                AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Default pass used when a view has no layer state. For every matching component it first
		/// shows the geometry tied to visible annotations, then offers all geometry of the
		/// component and its children to the preference filter.
		/// </summary>
		private void MissingLayerStateSoAddDefaultComponentSupplementalGeometryToView(INamedView view, string ownerName, string ownerType, int ownerId, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
        {
			foreach (ICadDagComponent component in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
			{
                ViewShowSuppGeomThatIsAssociatedToVisibleGdt(component, view, hiddenComponentOccurrences);

				IEnumerable<ICadSupplementalGeometry> allSuppGeom = this.AllSupplementalGeometryInComponentAndItsChildComponents(component, hiddenComponentOccurrences);
				foreach (ICadSupplementalGeometry supplemental in allSuppGeom)
				{
					// Hidden geometry is skipped first; geometry that
					// RecordSupplementalGeometrySuppressedInPartLevelSimpRep marked for this view
					// is skipped next.
					if (this.SupplementalGeometryIsHidden.Contains(supplemental))
					{
						continue;
					}
					if (this.SupplementalGeometryIsSuppressedInView.ContainsKey(view) && this.SupplementalGeometryIsSuppressedInView[view].ContainsKey(supplemental))
					{
						continue;
					}
                    AddSuppGeomToViewIfOptionIsChecked(view, supplemental, hiddenComponentOccurrences);
				}
			}
		}

		/// <summary>
		/// Adds the geometry only when the import preference for its type is enabled. Types not
		/// listed in the switch are never added here.
		/// </summary>
		private void AddSuppGeomToViewIfOptionIsChecked(INamedView view, ICadSupplementalGeometry supplemental, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
        {
            switch (supplemental.SupplementalGeometryType)
            {
                case SupplementalGeometryType.ReferencePlane:
                {
                    if (importPreferences.DisplayDatumPlanes)
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
                case SupplementalGeometryType.ReferenceAxis:
                {
                    if (importPreferences.DisplayDatumAxes)
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
                case SupplementalGeometryType.ReferencePoint:
                {
                    if (importPreferences.DisplayDatumPoints)
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
                case SupplementalGeometryType.CoordSystem:
                {
                    if (importPreferences.DisplayDatumCsys)
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
                case SupplementalGeometryType.Surface:
                {
                    if (importPreferences.DisplayQuilts)
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
                case SupplementalGeometryType.ReferenceGeometry:
                {
                    // Curves also used as explode lines are withheld so that they appear only
                    // through AddExplodeStatesToView, in views of the matching explode state.
                    if (importPreferences.DisplayCurves && !ExplodeLinesContainsSuppGeom(supplemental))
                    {
                        AddSupplementalGeometryToView(supplemental, view, hiddenComponentOccurrences);
                    }
                    break;
                }
            }
            
        }

        /// <summary>
        /// Linear scan of ExplodeLines. The == on an interface type compares references, so only
        /// the same object matches.
        /// </summary>
        private bool ExplodeLinesContainsSuppGeom(ICadSupplementalGeometry supplemental)
        {
            foreach (var curve in ExplodeLines)
            {
                if (curve.suppGeom == supplemental)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
