/*
 * Stores a set of CoreEntityId values grouped by entity type, then by parent id and entity id, and
 * writes them to or reads them from a compact XML form. Each entity type gets an array slot
 * through shared static lookup tables, which are built once, lazily. Ids that carry an occurrence
 * breadcrumb go into a map of breadcrumb sets, and ids without one go into a parent-to-entity map.
 * Add, Remove, enumeration, DeepCopy and XML reading all pass through the same slot lookup, so
 * each public member first makes sure the static tables exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility;
using System.Xml;
using System.Globalization;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public class CoreEntityIdCollection : IEnumerable<CoreEntityId>
    {
        /// <summary>
        /// Lock object for the one-time build of the static lookup tables in
        /// InitEntityTypeLookupTables.
        /// </summary>
        [NonSerialized] static readonly object Sync = new Object();

        /// <summary>
        /// Both arrays get one slot per enum name, indexed by position in the lookup table. Each
        /// slot stays null until the first id of that type is added.
        /// </summary>
        public CoreEntityIdCollection()
        {
            InitEntityTypeLookupTables();

            int entityTypeCount = Enum.GetNames(typeof(EntityType)).Length;
            nonBreadcrumbAssociations = new MapHash<int, int>[entityTypeCount];
            breadcrumbAssociations = new MapMap<int, int, ArraySet<int>>[entityTypeCount];
        }

        /// <summary>
        /// For each type slot, maps parent id and entity id to the set of breadcrumb arrays stored
        /// for that pair.
        /// </summary>
        private readonly MapMap<int, int, ArraySet<int>> [] breadcrumbAssociations;
        /// <summary>
        /// For each type slot, maps each parent id to the entity ids stored under it without a
        /// breadcrumb.
        /// </summary>
        private readonly MapHash<int, int> [] nonBreadcrumbAssociations;

        /// <summary>
        /// Maps an EntityType to its array slot. The slot is the value's position in Enum.GetValues
        /// order, not its numeric value, so enum values 0, 5 and 7 map to slots 0, 1 and 2.
        /// </summary>
        [NonSerialized]
        static Dictionary<EntityType, int> entityTypeIndexMap;

        /// <summary>
        /// Reverse of entityTypeIndexMap: slot index back to EntityType.
        /// </summary>
        [NonSerialized]
        static EntityType[] entityTypeTable;

        /// <summary>
        /// Double-checked lazy build. The table is filled before the map is published on the last
        /// line, so a thread that sees a non-null map outside the lock also finds the table ready.
        /// Public members call this because an instance made without running the constructor, such
        /// as by deserialization, would otherwise reach the lookups before they exist.
        /// </summary>
        static void InitEntityTypeLookupTables()
        {
            if (entityTypeIndexMap != null)
                return;

            lock (Sync)
            {
                // Recheck in case two threads have locks
                if (entityTypeIndexMap != null)
                    return;

                int entityTypeCount = Enum.GetNames(typeof(EntityType)).Length;
                Dictionary<EntityType, int> indexMap = new Dictionary<EntityType, int>(entityTypeCount);
                entityTypeTable = new EntityType[entityTypeCount];
                Array entityTypes = Enum.GetValues(typeof(EntityType));

                int index = 0;
                foreach (EntityType entityType in entityTypes)
                {
                    indexMap.Add(entityType, index);
                    entityTypeTable[index] = entityType;
                    index++;
                }

                entityTypeIndexMap = indexMap;
            }
        }

        /// <summary>
        /// Turns a slot index back into its EntityType. It needs InitEntityTypeLookupTables to have
        /// run.
        /// </summary>
        EntityType GetType(int index)
        {
            return entityTypeTable[index];
        }

        /// <summary>
        /// Skips slots for types that have never had a breadcrumb id added.
        /// </summary>
        IEnumerable<MapMap<int, int, ArraySet<int>>> BreadcrumbAssociations
        {
            get { return breadcrumbAssociations.Where(item => item != null); }
        }

        /// <summary>
        /// Skips slots for types that have never had a non-breadcrumb id added.
        /// </summary>
        IEnumerable<MapHash<int, int>> NonBreadcrumbAssociations
        {
            get { return nonBreadcrumbAssociations.Where(item => item != null); }
        }

        public void Add(CoreEntityId id)
        {
            InitEntityTypeLookupTables();
            // A null breadcrumb sends the id to the non-breadcrumb map.
            Add(id.EntityType, id.ParentId, id.EntityId, id.HasBreadcrumb ? id.OccurrenceBreadcrumb : null);
        }

        /// <summary>
        /// Shared insert path for the public Add, DeepCopy and all XML readers. An EntityType value
        /// not present in the lookup map makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        void Add(EntityType entityType, int parentId, int entityId, IEnumerable<int> occurrenceBreadcrumb)
        {
            int index = entityTypeIndexMap[entityType];

            if (occurrenceBreadcrumb != null)
            {
                MapMap<int, int, ArraySet<int>> mm = breadcrumbAssociations[index];
                if (mm == null)
                {
                    // The map for a type is created only when the first breadcrumb id of that type
                    // arrives.
                    mm = new MapMap<int, int, ArraySet<int>>(50, 50);
                    breadcrumbAssociations[index] = mm;
                }
                ArraySet<int> arraySet = mm[parentId, entityId];
                if (arraySet == null)
                {
                    arraySet = new ArraySet<int>();
                    mm[parentId, entityId] = arraySet;
                }
                // ToArray materializes the breadcrumb. This forces the lazy parse from
                // ConvertTextToArray to run here, and gives the set its own array even when the
                // caller passed an int[].
                arraySet.Add(occurrenceBreadcrumb.ToArray());
            }
            else
            {
                MapHash<int, int> mh = nonBreadcrumbAssociations[index];
                if (mh == null)
                {
                    mh = new MapHash<int, int>(50);
                    nonBreadcrumbAssociations[index] = mh;
                }
                nonBreadcrumbAssociations[index].Add(parentId, entityId);
            }
        }

        /// <summary>
        /// Empties the maps but keeps them allocated, so WriteXml still visits these slots
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            InitEntityTypeLookupTables();
            foreach (MapMap<int, int, ArraySet<int>> mm in BreadcrumbAssociations)
                mm.Clear();
            foreach (MapHash<int, int> mh in NonBreadcrumbAssociations)
                mh.Clear();
        }

        public int Count 
        { 
            get
            {
                InitEntityTypeLookupTables();
                // Recomputed on every read by walking all maps. Breadcrumb ids count one per
                // stored breadcrumb. For example, parent 3 with entity 9 holding two breadcrumbs,
                // plus one plain pair, gives 2 + 1 = 3.
                return BreadcrumbAssociations.Sum((mm) => mm.OuterKeys.Sum((int id) => mm.GetValues(id).Sum((hs) => hs.Count))) +
                    NonBreadcrumbAssociations.Sum((mh) => mh.Count);
            }
        }

        /// <summary>
        /// Removing an id that is not stored returns quietly on each of the null checks.
        /// </summary>
        public void Remove(CoreEntityId id)
        {
            InitEntityTypeLookupTables();
            int index = entityTypeIndexMap[id.EntityType];
            if (id.HasBreadcrumb)
            {
                MapMap<int, int, ArraySet<int>> mm = breadcrumbAssociations[index];
                if (mm == null)
                    return;
                ArraySet<int> occurrenceList = mm[id.ParentId, id.EntityId];
                if (occurrenceList == null)
                    return;

                // A breadcrumb id matches only when both its parent/entity pair and its breadcrumb
                // are stored.
                occurrenceList.Remove(id.OccurrenceBreadcrumb);
                // Drops the pair once its last breadcrumb is gone, so later enumeration and
                // writing see no empty set.
                if (occurrenceList.Count == 0)
                    mm.RemoveInnerKeyAndRemoveOuterKeyIfEmpty(id.ParentId, id.EntityId);
            }
            else
            {
                MapHash<int, int> mh = nonBreadcrumbAssociations[index];
                if (mh != null)
                    mh.RemoveInnerKeyAndRemoveOuterKeyIfEmpty(id.ParentId, id.EntityId);
            }
        }

        /// <summary>
        /// Lazy iterator in slot order, then parent, entity and breadcrumb. CoreEntityId takes
        /// entity id before parent id, the reverse of Add's order.
        /// </summary>
        IEnumerable<CoreEntityId> GetBreadCrumbIds()
        {
            for (int index = 0; index < breadcrumbAssociations.Length; index++)
            {
                if (breadcrumbAssociations[index] != null)
                {
                    MapMap<int, int, ArraySet<int>> mm = breadcrumbAssociations[index];
                    foreach (int parentId in mm.OuterKeys)
                    {
                        foreach (int entityId in mm.GetInnerKeys(parentId))
                        {
                             foreach (int []occurrenceBreadcrumb in mm[parentId, entityId].Items)
                                 yield return new CoreEntityId(GetType(index), entityId, parentId, occurrenceBreadcrumb);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as GetBreadCrumbIds for plain pairs, with a null breadcrumb.
        /// </summary>
        IEnumerable<CoreEntityId> GetNonBreadcrumbIds()
        {
            for (int index = 0; index < nonBreadcrumbAssociations.Length; index++)
            {
                MapHash<int, int> mh = nonBreadcrumbAssociations[index];
                if (mh != null)
                {
                    foreach (int parentId in mh.OuterKeys)
                    {
                        foreach (int entityId in mh.GetInnerKeys(parentId))
                            yield return new CoreEntityId(GetType(index), entityId, parentId, null);
                    }
                }
            }
        }

        public IEnumerator<CoreEntityId> GetEnumerator()
        {
            InitEntityTypeLookupTables();
            // Plain ids are yielded before breadcrumb ids. Both sequences are lazy, so the maps
            // are read while the caller enumerates.
            return GetNonBreadcrumbIds().Concat(GetBreadCrumbIds()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Rebuilds every entry into a new collection through Add, so the copy has its own maps and
        /// breadcrumb arrays. Entries under originalParentId move to newParentId, and all others
        /// keep their parent. For example, with 10 to 20, an entry (10, 7) becomes (20, 7), while
        /// (4, 7) stays.
        /// </summary>
        public CoreEntityIdCollection DeepCopy(int originalParentId, int newParentId)
        {
            InitEntityTypeLookupTables();
            CoreEntityIdCollection copy = new CoreEntityIdCollection();

            for (int index = 0; index < breadcrumbAssociations.Length; index++)
            {
                if (breadcrumbAssociations[index] != null)
                {
                    EntityType entityType = GetType(index);
                    MapMap<int, int, ArraySet<int>> mm = breadcrumbAssociations[index];
                    foreach (int parentId in mm.OuterKeys)
                    {
                        // If the collection already holds entries under newParentId, the copy
                        // merges them with the remapped ones.
                        int originalOrNewParentId = parentId == originalParentId ? newParentId : parentId;
                        foreach (int entityId in mm.GetInnerKeys(parentId))
                        {
                            foreach (int[] occurrenceBreadcrumb in mm[parentId, entityId].Items)
                                copy.Add(entityType, originalOrNewParentId, entityId, occurrenceBreadcrumb);

                        }
                    }
                }
            }

            for (int index = 0; index < nonBreadcrumbAssociations.Length; index++)
            {
                if (nonBreadcrumbAssociations[index] != null)
                {
                    EntityType entityType = GetType(index);
                    MapHash<int, int> mh = nonBreadcrumbAssociations[index];
                    foreach (int parentId in mh.OuterKeys)
                    {
                        int originalOrNewParentId = parentId == originalParentId ? newParentId : parentId;
                        foreach (int entityId in mh.GetInnerKeys(parentId))
                            copy.Add(entityType, originalOrNewParentId, entityId, null);
                    }
                }
            }

            return copy;
        }

        /// <summary>
        /// Expects the reader on the start element named containingElementName. It handles BCA, A
        /// and CID children until it reaches a node with that name again. End elements and any
        /// other child names are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader, string containingElementName)
        {
            InitEntityTypeLookupTables();
            // A self-closing container has no children and no separate end element, so the loop
            // below would have nothing to stop on.
            if (reader.IsEmptyElement)
                return;

            reader.Read();
            while (reader.Read() && reader.Name != containingElementName)
            {
                if (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "BCA":
                            ReadBreadCrumbAssociation(reader);
                            break;

                        case "A":
                            ReadNonBreadCrumbAssociation(reader);
                            break;

                        case "CID":
                            ReadSingleAssociation(reader);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the compact CID form written by WriteXml. The presence of attribute B decides
        /// between the breadcrumb and plain maps. A missing P or E makes int.Parse throw.
        /// </summary>
        void ReadSingleAssociation(XmlReader reader)
        {
            EntityType type = ReadTypeName(reader);
            int parentId = int.Parse(reader.GetAttribute("P"), CultureInfo.InvariantCulture);
            int entityId = int.Parse(reader.GetAttribute("E"), CultureInfo.InvariantCulture);
            string occurrenceBreadcrumbText = reader.GetAttribute("B");
            Add(type, parentId, entityId, occurrenceBreadcrumbText == null ? null : ConvertTextToArray(occurrenceBreadcrumbText));
        }

        /// <summary>
        /// Reads the nested form BCA, then P with id in I, then E with id in I, then B elements
        /// whose text is a space-separated breadcrumb. The loop nesting mirrors the writer. Each B
        /// is consumed by ReadElementContentAsString, and ReadEndElement closes each E and P.
        /// </summary>
        void ReadBreadCrumbAssociation(XmlReader reader)
        {
            EntityType type = ReadTypeName(reader);

            if (reader.ReadToDescendant("P"))
            {
                do
                {
                    int parentId = int.Parse(reader.GetAttribute("I"), CultureInfo.InvariantCulture);
                    if (reader.ReadToDescendant("E"))
                    {
                        do
                        {
                            int entityId = int.Parse(reader.GetAttribute("I"), CultureInfo.InvariantCulture);
                            if (reader.ReadToDescendant("B"))
                            {
                                do
                                {
                                    IEnumerable<int> occurrenceBreadcrumb = ConvertTextToArray(reader.ReadElementContentAsString());
                                    Add(type, parentId, entityId,occurrenceBreadcrumb);
                                } while (reader.ReadToNextSibling("B"));
                            }
                            reader.ReadEndElement();
                        } while (reader.ReadToNextSibling("E"));
                    }
                    reader.ReadEndElement();
                } while (reader.ReadToNextSibling("P"));
            }
        }

        /// <summary>
        /// The type name in T must match an EntityType name as written by ToString in WriteXml.
        /// Otherwise Enum.Parse throws.
        /// </summary>
        private static EntityType ReadTypeName(XmlReader reader)
        {
            if (reader == null)
            {
                throw new Exception();
            }
            string typeName = reader.GetAttribute("T");
            if (typeName == null)
                throw new Exception("missing entitytype name");
            return (EntityType)Enum.Parse(typeof(EntityType), typeName);
        }

        void ReadNonBreadCrumbAssociation(XmlReader reader)
        {
            EntityType type = ReadTypeName(reader);
            if (reader.ReadToDescendant("P"))
            {
                do
                {
                    int parentId = int.Parse(reader.GetAttribute("I"), CultureInfo.InvariantCulture);
                    IEnumerable<int> entityIds = ConvertTextToArray(reader.ReadElementString());
                    // Enumerating the lazy sequence is what runs the int.Parse calls, so a bad id
                    // throws here.
                    foreach (int entityId in entityIds)
                        Add(type, parentId, entityId, null);
                } while (reader.ReadToNextSibling("P"));
            }
        }

        /// <summary>
        /// Writes breadcrumb slots first, then plain slots, one element per used type. A type
        /// holding exactly one id gets the short CID element instead of the nested form.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            InitEntityTypeLookupTables();
            for (int index = 0; index < breadcrumbAssociations.Length; index++)
            {
                if (breadcrumbAssociations[index] != null)
                {
                    var entityType = GetType(index);
                    string typeName = entityType.ToString();

                    MapMap<int, int, ArraySet<int>> mm = breadcrumbAssociations[index];
                    // Only a single parent with a single entity can qualify. The breadcrumb count
                    // is then checked, because one pair may still hold several breadcrumbs.
                    if (mm.OuterCount == 1 && mm.Count == 1)
                    {
                        IEnumerable<ArraySet<int>> occurrenceListTest = mm.GetValues(mm.OuterKeys.First());
                        int occurrenceCount = occurrenceListTest.Sum((breadCrumbList) => breadCrumbList.Count);
                        if (occurrenceCount == 1)
                        {
                            int parentId = mm.OuterKeys.First();
                            int entityId = mm.GetInnerKeys(parentId).First();
                            int []occurrenceBreadcrumb = mm[parentId, entityId].Items.First();
                        
                            // Shape: CID with T for the type name, P, E and a space-separated B.
                            // ReadSingleAssociation reads it back into the breadcrumb map because
                            // B is present.
                            writer.WriteStartElement("CID");
                            writer.WriteAttributeString("T", typeName);
                            writer.WriteAttributeString("P", parentId.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("E", entityId.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("B", ConvertArrayToText(occurrenceBreadcrumb));
                            writer.WriteEndElement();
                            // Skips the nested BCA output for this type.
                            continue;
                        }
                    }

                    // Nested form read by ReadBreadCrumbAssociation: one P per parent, one E per
                    // entity, one B per breadcrumb.
                    writer.WriteStartElement("BCA");
                    writer.WriteAttributeString("T", typeName);

                    foreach (int parentId in mm.OuterKeys)
                    {
                        writer.WriteStartElement("P");
                        writer.WriteAttributeString("I", parentId.ToString(CultureInfo.InvariantCulture));
                        foreach (int entityId in mm.GetInnerKeys(parentId))
                        {
                            writer.WriteStartElement("E");
                            writer.WriteAttributeString("I", entityId.ToString(CultureInfo.InvariantCulture));
                            foreach (int[] occurrenceBreadcrumb in mm[parentId, entityId].Items)
                                writer.WriteElementString("B", ConvertArrayToText(occurrenceBreadcrumb));

                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                }
            }

            for (int index = 0; index < nonBreadcrumbAssociations.Length; index++)
            {
                if (nonBreadcrumbAssociations[index] != null)
                {
                    var entityType = GetType(index);
                    string typeName = entityType.ToString();
                    MapHash<int, int> mh = nonBreadcrumbAssociations[index];
                    // One stored pair is written as CID without B, so the reader puts it back in
                    // the plain map.
                    if (mh.Count == 1)
                    {
                        int parentId = mh.OuterKeys.First();
                        int entityId = mh.GetInnerKeys(parentId).First();
                        writer.WriteStartElement("CID");
                        writer.WriteAttributeString("T", typeName);
                        writer.WriteAttributeString("P", parentId.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("E", entityId.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    else
                    {
                        // One P per parent, with its entity ids joined as text, for example "3 8
                        // 12".
                        writer.WriteStartElement("A");
                        writer.WriteAttributeString("T", typeName);

                        foreach (int parentId in mh.OuterKeys)
                        {
                            writer.WriteStartElement("P");
                            writer.WriteAttributeString("I", parentId.ToString(CultureInfo.InvariantCulture));
                            var entityIds = mh.GetInnerKeys(parentId);

                            string idString = ConvertArrayToText(entityIds);
                            writer.WriteString(idString);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }
            }    }

        /// <summary>
        /// Aggregate starts from an empty seed. The first number replaces it, and later ones are
        /// appended after a single space, so [3, 8, 12] gives "3", then "3 8", then "3 8 12". An
        /// empty sequence yields the empty seed.
        /// </summary>
        private static string ConvertArrayToText(IEnumerable<int> array)
        {
            return array.Aggregate("", (s, i) => s == "" ? i.ToString(CultureInfo.InvariantCulture) : s + " " + i.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Splits on single spaces and parses with invariant culture, matching ConvertArrayToText.
        /// The Select is lazy, so parsing and its errors happen when the result is enumerated.
        /// </summary>
        private static IEnumerable<int> ConvertTextToArray(string text)
        {
            return text.Split(' ').Select(id => int.Parse(id, CultureInfo.InvariantCulture));
        }
    }
}
