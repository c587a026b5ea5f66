using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Can attach user-generated process steps to <see cref="ICadOccurrence"/>s in an <see cref="ICadProduct"/>.
    /// </summary>
    public class ProcessPlanningInfo
    {
        /// <summary>
        /// The ID of the process plan table to use -- either referencing a dynamic attribute or the legacy CAD user defined table.
        /// </summary>
        public DynamicAttributeId ProcessPlanAttributeId { get; }

        /// <summary>
        /// The dynamic attribute ID to use as an alias for the legacy CAD user defined table id.
        /// </summary>
        public static DynamicAttributeId UserDefinedProcessPlanId => new DynamicAttributeId(new Guid("6CF78F6E-737E-4881-886C-140041C75F53"), nameof(UserDefinedProcessPlanId));

        /// <summary>
        /// Only meaningful when ProcessPlanAttributeId is UserDefinedProcessPlanId; otherwise it
        /// may be null.
        /// </summary>
        public DataTable UserDefinedTable { get; }

        /// <summary>
        /// For every <see cref="LinkingText"/> step name in our <see cref="UserDefinedTable"/>, what additional scene information is associated with that step?
        /// </summary>
        private readonly Dictionary<LinkingText, ProcessStepEvaluatedAdditionalSceneInfo> stepToAdditionalSceneInfoMap;

        /// <summary>
        /// Mapping from <see cref="LinkingText"/> step names in our table to the <see cref="ICadComponentOccurrence"/>s that are assigned to those steps.
        /// </summary>
        /// <remarks>
        /// This should only contain actual steps that exist in <see cref="UserDefinedTable"/>!
        /// Steps like ProductBuild should only exist in <see cref="occurrenceToStepMap"/>.
        /// </remarks>
        private readonly MapMap<LinkingText, ICadComponentOccurrence, bool> stepToAssignmentsMap = new MapMap<LinkingText, ICadComponentOccurrence, bool>(1000, 10);
        
        /// <summary>
        /// Mapping from <see cref="ICadComponentOccurrence"/>s to <see cref="LinkingText"/> step names in our table that are assigned to those steps.
        /// </summary>
        private readonly MapMap<ICadComponentOccurrence, LinkingText, bool> occurrenceToStepMap = new MapMap<ICadComponentOccurrence, LinkingText, bool>(1000, 10);

        /// <param name="processPlanAttributeId">The ID of the process plan table to use -- either referencing a dynamic attribute or using <see cref="UserDefinedProcessPlanId"/>, to reference the legacy CAD user defined table.</param>
        /// <param name="userDefinedTable">The legacy CAD table to use if <paramref name="processPlanAttributeId"/> is set to <see cref="UserDefinedProcessPlanId"/>, otherwise null.</param>
        /// <param name="stepToAdditionalSceneInfoMap">The dictionary from <see cref="LinkingText"/> step names (in the table defined by <paramref name="processPlanAttributeId"/>) to <see cref="ProcessStepEvaluatedAdditionalSceneInfo"/>s necessary to reproduce the scene for that step.</param>
        public ProcessPlanningInfo(DynamicAttributeId processPlanAttributeId, DataTable userDefinedTable, Dictionary<LinkingText, ProcessStepEvaluatedAdditionalSceneInfo> stepToAdditionalSceneInfoMap)
        {
            ProcessPlanAttributeId = processPlanAttributeId;
            UserDefinedTable = userDefinedTable;
            this.stepToAdditionalSceneInfoMap = stepToAdditionalSceneInfoMap;
        }

        /// <summary>
        /// Gets the "workinstructions" data table reference which should be used to orchestrate renderings and understand associations with this document instance.
        /// </summary>
        /// <param name="product">The product which owns the <paramref name="tableId"/>.</param>
        /// <param name="tableId">Out parameter.  As input, this reference was stored on this object at creation time and now populated from that value.</param>
        /// <param name="tableName">Out parameter.  A display-ready name of the <paramref name="tableId"/>, eg, 'Work Instructions' Opposed to 'WorkInstructions'.</param>
        /// <param name="shortTableName">Out parameter.  A "short" form of <paramref name="tableName"/> for use in UI spaces where space is limited.</param>
        public DataTable GetWorkInstructionTable(ICadProduct product, out DynamicAttributeId tableId, out string tableName, out string shortTableName)
        {
            tableId = ProcessPlanAttributeId;

            // The step table lives in one of two places. It is either the product's legacy
            // user-defined table or a workspace attribute value looked up by tableId.
            if (tableId == UserDefinedProcessPlanId)
            {
                tableName = "User Defined Table";
                shortTableName = "User Defined Table";

                if (product != null)
                {
                    // This reads the table from the product passed in, not from this instance's
                    // UserDefinedTable.
                    return product.ProcessPlanning.UserDefinedTable;
                }
            }
            else if (product != null)
            {
                var attributeType = product.Workspace.ObjectType.GetAttribute(tableId);

                if (attributeType != null)
                {
                    tableName = attributeType.DisplayName;
                    shortTableName = attributeType.ShortDisplayName;
                    // Returns null if the attribute value is not a DataTable, but the names from
                    // the attribute type are still filled in.
                    return product.Workspace.GetAttributeValue(tableId) as DataTable;
                }
            }

            // Reached when there is no product or no matching attribute type. Every out parameter
            // must be assigned before returning.
            tableName = shortTableName = "";
            return null;
        }

        /// <summary>
        /// Returns <see langword="true"/> if there are is at least one (<see cref="ICadComponentOccurrence"/>, <see cref="LinkingText"/>) pair after processing in this object.
        /// </summary>
        public bool IsAnyOccurrenceAssociatedWithAProcessStep => occurrenceToStepMap.OuterCount > 0;

        /// <summary>
        /// Enumerates all the keys in the process step to occurrence map that have at least one assigned occurrence.
        /// </summary>
        public IEnumerable<LinkingText> AssignedSteps => stepToAssignmentsMap.OuterKeys.Where(step => stepToAssignmentsMap.GetInnerKeysCount(step) > 0);

        /// <summary>
        /// Enumerates the process steps associated with a particular occurrence.
        /// </summary>
        public IEnumerable<Tuple<LinkingText, bool>> GetProcessStepAssignments(ICadComponentOccurrence occurrence) =>
            occurrenceToStepMap.GetInnerKeys(occurrence).Select(s => new Tuple<LinkingText, bool>(s, occurrenceToStepMap[occurrence, s]));

        /// <summary>
        /// Enumerates all (<see cref="LinkingText"/>, <see cref="ICadComponentOccurrence"/>) pairs, for all <see cref="LinkingText"/>
        /// process steps in this object.
        /// </summary>
        public IEnumerable<KeyValuePair<LinkingText, IEnumerable<Tuple<ICadComponentOccurrence, bool>>>> StepAssignments =>
            stepToAssignmentsMap.OuterKeys.Select(
                step => new KeyValuePair<LinkingText, IEnumerable<Tuple<ICadComponentOccurrence, bool>>>(
                    step, stepToAssignmentsMap.GetInnerKeys(step).Select(occurrence => new Tuple<ICadComponentOccurrence, bool>(occurrence, stepToAssignmentsMap[step, occurrence]))));

        /// <summary>
        /// Retrieves the process step assignment for a given <see cref="LinkingText"/> step name and <see cref="ICadComponentOccurrence"/>.
        /// Used to retrieve "additive" or "subtractive" association type.
        /// </summary>
        /// <returns><see langword="true"/> if the (<paramref name="stepName"/>, <paramref name="occurrence"/>) combination exists, otherwise <see langword="false"/>./></returns>
        public bool GetProcessStepAssignment(LinkingText stepName, ICadComponentOccurrence occurrence, ref bool assignmentType) =>
            occurrenceToStepMap.Get(occurrence, stepName, out assignmentType);

        /// <summary>
        /// Enumerates the <see cref="ICadComponentOccurrence"/>s and whether those assignments were additive,
        /// associated with the <see cref="LinkingText"/> step name passed to this function.
        /// </summary>
        public IEnumerable<Tuple<ICadComponentOccurrence, bool>> GetStepAssignments(LinkingText stepName) =>
            stepToAssignmentsMap.GetInnerKeys(stepName).Select(o => new Tuple<ICadComponentOccurrence, bool>(o, stepToAssignmentsMap[stepName, o]));

        /// <summary>
        /// Returns true if the map <see cref="StepAssignments"/> has a key value pair count greater than zero. Returns false if there are no path string associated components.
        /// </summary>
        /// <remarks>DO NOT simply cache and test for a valid pointer.</remarks>
        public bool HasAssignments(LinkingText stepName) => stepToAssignmentsMap.GetInnerKeysCount(stepName) > 0;

        /// <summary>
        /// Returns true if the map <see cref="stepToAdditionalSceneInfoMap"/> has a key value pair count greater than zero. Returns false if there is no information regarding scenes.
        /// </summary>
        /// <remarks>DO NOT simply cache and test for a valid pointer.</remarks>
        public bool HasAdditionalSceneInfo() => stepToAdditionalSceneInfoMap != null && stepToAdditionalSceneInfoMap.Count > 0;

        /// <summary>
        /// Enumerates all (<see cref="LinkingText"/>, <see cref="ProcessStepEvaluatedAdditionalSceneInfo"/>) key-value pairs
        /// that appear in the process step to additional scene information map.
        /// </summary>
        public IEnumerable<KeyValuePair<LinkingText, ProcessStepEvaluatedAdditionalSceneInfo>> AdditionalSceneInfoCollection => stepToAdditionalSceneInfoMap;

        /// <summary>
        /// Returns additional information stored about a step, including the color, transparency, visibility, etc. which may be
        /// associated with a particular step name.
        /// </summary>
        public ProcessStepEvaluatedAdditionalSceneInfo GetAdditionalSceneInfo(LinkingText stepName)
        {
            stepToAdditionalSceneInfoMap.TryGetValue(stepName, out var result);
            return result;
        }

        /// <summary>
        /// Makes association between a <see cref="LinkingText"/> step name from our <see cref="UserDefinedTable"/> and an <see cref="ICadComponentOccurrence"/>.
        /// </summary>
        public void AddAssociation(LinkingText stepName, ICadComponentOccurrence occurrence, bool isAdditive)
        {
            // Both maps are written together with the same flag so lookups by step and by
            // occurrence stay mirrored. Re-adding a pair overwrites its additive flag.
            stepToAssignmentsMap[stepName, occurrence] = isAdditive;
            occurrenceToStepMap[occurrence, stepName] = isAdditive;
        }

        /// <summary>
        /// Copies all information needed from this object which is consistent with a collapsed product.
        /// </summary>
        public ProcessPlanningInfo CopyAndFixupForCollapse(ICadProduct collapsedProduct)
        {
            // Identity dictionaries give fast membership tests for occurrences that still exist in
            // the collapsed product.
            var extantOccurrenceMap = collapsedProduct.Occurrences.ToDictionary(o => o, o => o);
            var extantNonBuildable = collapsedProduct.AllNonComponentOccurrences.ToDictionary(o => o, o => o);

            var additionalSceneInfoMap = new Dictionary<LinkingText, ProcessStepEvaluatedAdditionalSceneInfo>(stepToAdditionalSceneInfoMap.Count);
            foreach (var pair in stepToAdditionalSceneInfoMap)
            {
                additionalSceneInfoMap.Add(pair.Key, pair.Value.CopyAndFixupForCollapse(collapsedProduct, extantOccurrenceMap, extantNonBuildable));
            }

            var result = new ProcessPlanningInfo(ProcessPlanAttributeId, UserDefinedTable, additionalSceneInfoMap);
            foreach (var entry in StepAssignments)
            {
                foreach (var occurrencePair in entry.Value)
                {
                    var occurrence = occurrencePair.Item1;
                    // Deleted occurrences are dropped from the copy instead of being looked up.
                    if (occurrence.IsDeleted)
                        continue;  // don't bother proceeding if this object has been deleted during the authoring stage.
                    bool additive = occurrencePair.Item2;

                    // An occurrence missing from the collapsed product is re-resolved by its
                    // breadcrumb path. If no match is found the whole copy fails with an exception
                    // rather than dropping the link.
                    if (!extantOccurrenceMap.ContainsKey(occurrence))
                    {
                        // this step fixes up the map such that invisible occurrences used for certain calculations will be lumped in strongly with the
                        // part occurrence which "owns" them for certain calculations.
                        var newOccurrence = collapsedProduct.RootOccurrence.FindByPath(occurrence.BreadCrumbPath.Path);
                        if (newOccurrence != null)
                        {
                            result.AddAssociation(entry.Key, newOccurrence, additive);
                        }
                        else
                        {
                            throw new Exception("Unable to find new occurrence in collapsed document!");
                        }
                    }
                    else
                    {
                        result.AddAssociation(entry.Key, occurrence, additive);
                    }
                }
            }

            return result;
        }

        public ProcessStepEvaluatedAdditionalSceneInfo GetEffectiveAdditionalSceneInfo(LateBoundProcessPlanInformation lbppi, LinkingText stepName)
        {
            if (lbppi.Table == null)
            {
                return null;
            }

            // start from this step and go backwards until we find a step that has additional scene information (color, transparency, etc.)
            int processStepIndex = lbppi.GetIndexOfStep(stepName);
            ProcessStepEvaluatedAdditionalSceneInfo result = null;
            // Walks back toward step 0 and stops at the first step that has scene info. It returns
            // null if no earlier step has any. An unknown stepName throws KeyNotFoundException
            // from GetIndexOfStep.
            for (; processStepIndex >= 0 && result == null; --processStepIndex)
            {
                result = GetAdditionalSceneInfo(lbppi.GetStepName(processStepIndex));
            }

            return result;
        }

        /// <summary>
        /// Builds index lookups from the first column of the table. When the product or table is
        /// null, the lists stay null and only Table is null-checked by callers.
        /// </summary>
        public LateBoundProcessPlanInformation GetLateBoundProcessPlanInformation(ICadProduct product)
        {
            List<LinkingText> processStepList = null;
            Dictionary<LinkingText, int> stepToIndexMap = null;
            var table = (DataTable)null;
            if (product != null)
            {
                table = GetWorkInstructionTable(product, out _, out _, out _);
                if (table != null)
                {
                    processStepList = new List<LinkingText>();
                    stepToIndexMap = new Dictionary<LinkingText, int>();
                    for (int index = 0; index < table.Rows.Count; index++)
                    {
                        var stepName = LinkingText.From(table.Rows[index][0]);

                        // Duplicate step names keep the index of their first row. The step list
                        // can therefore be shorter than the table's row count.
                        if (stepToIndexMap.ContainsKey(stepName))
                        {
                            continue;  // we only want to process unique steps, creating a new step processed would be a 'modify' operation.
                        }

                        processStepList.Add(stepName); // create index, step name collection for fast lookup later.
                        stepToIndexMap.Add(stepName, processStepList.Count - 1);
                    }
                }
            }

            return new LateBoundProcessPlanInformation(stepToIndexMap, table, processStepList);
        }


        /// <summary>
        /// Replays every step from 0 through the chosen index in order. A later step's add or
        /// remove overrides an earlier one for the same occurrence id. Only ids whose final state
        /// is shown are returned.
        /// </summary>
        public IEnumerable<int> GetOccurrenceIdsInBuildout(LateBoundProcessPlanInformation lbppi, LinkingText stepName, int stepUserSpecifiedLevel, bool useEffectiveStepIndex = true)
        {
            if (lbppi.Table == null)
            {
                return Array.Empty<int>();
            }
            // With the effective index, a step is extended through the following deeper-level
            // rows. For example, at level 1, if the next rows have levels 2, 2 and 1, the index
            // moves forward by two.
            var stepIndex = useEffectiveStepIndex ? GetEffectiveStepIndex(lbppi, stepName, stepUserSpecifiedLevel) : lbppi.GetIndexOfStep(stepName);

            // Start adding or removing ids to or from our list --
            // This does not insure that id's are uniquely identified since when the occurrence is added a grouping occurrence
            // may be hit independently of any included occurrences and then all occurrences are added anyway later.
            if (stepIndex > lbppi.ProcessStepCount - 1)
            {
                // The effective index is bounded by the table's row count, which can exceed the
                // unique step count when names repeat. That is why it is clamped again here.
                stepIndex = lbppi.ProcessStepCount - 1;  // something asked for steps past the end of our list.  max out on the last step.
            }

            // Use a simple mapping from bool if the occurrence should shown or hidden.  If it's shown, it is stored value true, else false.
            // An instance of keys not found for this occurrence is interpreted that the occurrence should be hidden.
            var results = new Dictionary<int, bool>();

            for (int index = 0; index <= stepIndex; index++)
            {
                var currentStepName = lbppi.GetStepName(index);

                foreach (var occurrence in GetStepAssignments(currentStepName))
                {
                    BuildBuildoutHideShow(occurrence.Item1, results, occurrence.Item2);
                }
            }

            // The query is deferred, so it is evaluated each time the result is enumerated.
            return from p in results where p.Value select p.Key;
        }

        /// <summary>
        /// For an assembly, every component in its subtree gets the same flag before the assembly's
        /// own id is set. Removing an assembly therefore hides all its parts as well.
        /// </summary>
        private static void BuildBuildoutHideShow(ICadComponentOccurrence occurrence, Dictionary<int, bool> occurrenceIdsToShow, bool isAdditive)
        {
            if (occurrence is ICadAssemblyOccurrence subAssemblyOccurrence)
            {
                // include all occurrences in this subassembly.
                foreach (var subOccurrence in subAssemblyOccurrence.GetSubtreeComponentOccurrences())
                {
                    BuildBuildoutHideShow(subOccurrence, occurrenceIdsToShow, isAdditive);
                }
            }
            occurrenceIdsToShow[occurrence.Id] = isAdditive;
        }

        /// <summary>
        /// Grab the effective step based on user specified level.
        /// </summary>
        private int GetEffectiveStepIndex(LateBoundProcessPlanInformation lbppi, LinkingText stepName, int stepUserSpecifiedLevel)
        {
            var stepIndex = lbppi.GetIndexOfStep(stepName);

            var workInstructionTableRef = lbppi.Table;
            if (workInstructionTableRef == null)
            {
                return 0;
            }

            bool levelColumnPresent = HasLevelColumn(workInstructionTableRef);

            int lastIndex = workInstructionTableRef.Rows.Count - 1;
            // A step is advanced while the next row's level is greater than the given level.
            // Without a Level column every level counts as 0, so the index moves only when the
            // given level is negative.
            while (stepIndex < lastIndex && (levelColumnPresent ? GetLevel(workInstructionTableRef, stepIndex + 1) : 0) > stepUserSpecifiedLevel)
            {
                ++stepIndex;
            }

            // The loop never moves past lastIndex, so this clamp only matters if GetIndexOfStep
            // returns an index beyond the last row.
            if (stepIndex > lastIndex)
            {
                stepIndex = lastIndex;
            }

            return stepIndex;
        }

        private static bool HasLevelColumn(DataTable table)
        {
            return table.Columns.Contains("Level");
        }

        /// <summary>
        /// A missing, empty or non-numeric Level value is treated as level 1 rather than failing.
        /// </summary>
        private static int GetLevel(DataTable table, int rowIndex)
        {
            try
            {
                return Convert.ToInt32(table.Rows[rowIndex]["Level"].ToString());
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public IEnumerable<IDynamicObject> GetProcessStepRecords(ICadProduct originalProduct)
        {
            var lbppi = GetLateBoundProcessPlanInformation(originalProduct);
            var table = lbppi.Table;
            if (table == null || table.Rows.Count == 0)
            {
                return Array.Empty<IDynamicObject>();
            }

            var result = new List<ProcessStepRecord>(table.Rows.Count);
            for (int index = 0; index < table.Rows.Count; ++index)
            {
                var row = table.Rows[index];

                // One record is produced per table row, duplicates included. A duplicate row uses
                // the first occurrence's step index for its scene and buildout, but keeps its own
                // row index.
                var stepName = LinkingText.From(row[0]);
                var additionalSceneInfo = GetEffectiveAdditionalSceneInfo(lbppi, stepName);
                var occurrencesInScene = GetOccurrenceIdsInBuildout(lbppi, stepName, HasLevelColumn(table) ? GetLevel(table, index) : 0);

                result.Add(new ProcessStepRecord(row, additionalSceneInfo, occurrencesInScene, index));
            }

            return result;
        }

        /// <summary>
        /// Clears/processes state internal to this collection pertaining to the incoming ICadOccurrence.
        /// For the most part this clears all associations relating to 'occurrence'.
        /// </summary>
        /// <param name="occurrence">The occurrence for which all state associated with will be cleared.</param>
        public void RemoveOccurrence(ICadOccurrence occurrence)
        {
            if (occurrence is ICadComponentOccurrence cco)
            {
                // The step keys are copied into an array before the maps are changed, so removal
                // does not alter the collection being enumerated.
                var innerSteps = occurrenceToStepMap.GetInnerKeys(cco).ToArray();
                if (innerSteps.Length > 0)
                {
                    occurrenceToStepMap.RemoveOuterKey(cco);
                }

                foreach (var step in innerSteps)
                {
                    // Removes this occurrence under each step and drops any step left with no
                    // occurrences, so AssignedSteps and StepAssignments never list empty steps.
                    stepToAssignmentsMap.RemoveInnerKeyAndRemoveOuterKeyIfEmpty(step, cco);
                }
            }
            
            // Runs for every occurrence type, so non-component occurrences are still cleared from
            // per-step scene info.
            foreach (var info in stepToAdditionalSceneInfoMap.Values)
            {
                info.RemoveOccurrence(occurrence);
            }
        }
    }

    /// <summary>
    /// A snapshot of the table's unique step order. Both lookups throw when the table was null,
    /// because the dictionary and list are null then too.
    /// </summary>
    public class LateBoundProcessPlanInformation
    {
        private readonly Dictionary<LinkingText, int> stepToIndexMap;
        private readonly List<LinkingText> processStepList;

        public LateBoundProcessPlanInformation(Dictionary<LinkingText, int> stepToIndexMap, DataTable table, List<LinkingText> processStepList)
        {
            this.stepToIndexMap = stepToIndexMap;
            Table = table;
            this.processStepList = processStepList;
        }

        public DataTable Table { get; }

        public int GetIndexOfStep(LinkingText stepName)
        {
            return stepToIndexMap[stepName];
        }

        public LinkingText GetStepName(int processStepIndex)
        {
            return processStepList[processStepIndex];
        }

        public int ProcessStepCount
        {
            get => processStepList.Count;
        }
    }

    /// <summary>
    /// Provides API access into the raw underlying DataTable process step record.
    /// </summary>
    public class ProcessStepRecord : IDynamicObject
    {
        private readonly DataRow workInstructionTableRow;
        private readonly int processStepIndex;

        public static DynamicAttributeId ProcessStepIndexId = new DynamicAttributeId(new Guid("B758CBB9-A7DF-4FBB-AA26-BCDEA1C7634C"), "ProcessStepIndex");

        public ProcessStepRecord(DataRow workInstructionTableRow, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo, IEnumerable<int> occurrenceIdsInBuildout, int processStepIndex)
        {
            this.workInstructionTableRow = workInstructionTableRow;
            AdditionalSceneInfo = additionalSceneInfo;
            OccurrenceIdsInBuildout = occurrenceIdsInBuildout;
            this.processStepIndex = processStepIndex;
            // The id comes from the first column's text, so rows that share a step name produce
            // equal UniqueIds.
            UniqueId = new DynamicObjectId(StandardDynamicObjectTypes.ProcessStepType.Id, workInstructionTableRow[0].ToString());
        }

        public DynamicObjectId UniqueId { get; }

        public IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ProcessStepType;

        public object GetAttributeValue(DynamicAttributeId attributeId)
        {
            if (attributeId == ProcessStepIndexId)
            {
                return processStepIndex;
            }

            var columnName = attributeId.Name;
            try
            {
                // The attribute name is used as a column name. A missing column becomes a
                // NotImplementedException instead of the DataTable's own error.
                return workInstructionTableRow[columnName];
            }
            catch (Exception)
            {
                throw new NotImplementedException($"Attribute id {attributeId.ToString()} is not implemented.");
            }
        }

        public string GetAttributeValueAsText(DynamicAttributeId attributeId)
        {
            var value = GetAttributeValue(attributeId);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// The record is read-only, so setters and delete operations intentionally do nothing, and
        /// ValidateValue always rejects.
        /// </summary>
        public void SetAttributeValue(DynamicAttributeId attributeId, object value, int setterActionId)
        {
        }

        public void RevertAttributeValue(DynamicAttributeId attributeId)
        {
        }

        public bool HasAttribute(DynamicAttributeId attributeId)
        {
            return AttributesNotDeleted.Any(a => a.Id == attributeId);
        }

        public DynamicValidationResult ValidateValue(DynamicAttributeId attributeId, object value)
        {
            return new DynamicValidationResult("Setting process plan attribute values is not implemented.");
        }

        public object GetOriginalAttributeValue(DynamicAttributeId attributeId)
        {
            return GetAttributeValue(attributeId);
        }

        public bool HasValueBeenSet(DynamicAttributeId attributeId)
        {
            return false;
        }

        public bool HasValueBeenSetByAction(DynamicAttributeId attributeId, HashSet<int> actionIds)
        {
            return false;
        }

        public string GetOriginalAttributeValueAsText(DynamicAttributeId attributeId)
        {
            return GetAttributeValueAsText(attributeId);
        }

        public void PreserveAttributeValues(DynamicAttributeId[] idsToPreserve)
        {
        }

        public void SetOriginalValue(DynamicAttributeId attributeId, object value)
        {
        }

        public void DeleteAttribute(DynamicAttributeId attributeId)
        {
        }

        public void DeleteAllAttributes()
        {
        }

        public void UndeleteAttribute(DynamicAttributeId attributeId)
        {
        }

        public bool UndeleteAllAttributes()
        {
            return false;
        }

        public bool IsAttributeDeleted(DynamicAttributeId attributeId)
        {
            return false;
        }

        public IEnumerable<DynamicAttributeId> DeletedAttributeIds
        {
            get { return Array.Empty<DynamicAttributeId>(); }
        }

        public IEnumerable<IDynamicAttributeType> AttributesNotDeleted
        {
            get { return StandardDynamicObjectTypes.ProcessStepType.Attributes; }
        }

        public HashSet<DynamicObjectId> GetObjectCollectionIds(DynamicObjectTypeId objectTypeId)
        {
            return new HashSet<DynamicObjectId>();
        }

        public ProcessStepEvaluatedAdditionalSceneInfo AdditionalSceneInfo { get; }

        public IEnumerable<int> OccurrenceIdsInBuildout { get; }
    }
}
