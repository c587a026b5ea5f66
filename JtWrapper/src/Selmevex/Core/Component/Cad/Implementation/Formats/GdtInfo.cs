/*
 * Records the JT hierarchy node and the GD&T type and id found for each CAD entity id, in two
 * separate tables. AddJtNode fills one table and only GetJtNode reads it. AddGdtId fills the
 * other, which GetGdtType, GetGdtId and GetGdtNode read. Adding again for an id that is already
 * present updates the existing record in place, so the last call wins. Lookups of unknown ids
 * return -1 or a null pointer rather than throwing. Node pointers are only stored and handed back;
 * nothing here dereferences or frees them.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    internal class GdtInstance {
        public int gdtId;
        public int id;
        public int type;
        public unsafe JtkHierarchy* node;
    }
    public class GdtInfo {
        private Dictionary<int, GdtInstance> gdtIdDictionary; // cadEntityId is the key
        private Dictionary<int, GdtInstance> nodeDictionary;  // cadEntityId is the key

        public GdtInfo() {
            gdtIdDictionary = new Dictionary<int, GdtInstance>();
            nodeDictionary = new Dictionary<int, GdtInstance>();
        }

        public unsafe void AddJtNode(int cadEntityId, JtkHierarchy* jtNode) {
            GdtInstance gdtInstance = null;
            if (!nodeDictionary.TryGetValue(cadEntityId, out gdtInstance)) {
                gdtInstance = new GdtInstance();
                nodeDictionary.Add(cadEntityId, gdtInstance);
            }
            // -1 marks a node-only record; GetGdtType never sees it because it reads the other
            // table.
            gdtInstance.type = -1;
            gdtInstance.id = cadEntityId;
            gdtInstance.node = jtNode;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Unlike AddJtNode, id here holds the JT GD&amp;T id, not the CAD entity id used as the
        /// key.
        /// </summary>
        public unsafe void AddGdtId(int cadEntityId, JtkHierarchy* jtNode, int jtGdtType, int jtGdtId) {
            GdtInstance gdtInstance = null;
            if (!gdtIdDictionary.TryGetValue(cadEntityId, out gdtInstance)) {
                gdtInstance = new GdtInstance();
                gdtIdDictionary.Add(cadEntityId, gdtInstance);
            }
            gdtInstance.type = jtGdtType;
            gdtInstance.id = jtGdtId;
            gdtInstance.node = jtNode;
            GC.KeepAlive(this);
        }

        public int GetGdtType(int cadEntityId) {
            GdtInstance gdtInstance = null;
            if (gdtIdDictionary.TryGetValue(cadEntityId, out gdtInstance)) {
                GC.KeepAlive(this);
                return gdtInstance.type;
            }
            // -1 also means 'not found', so a caller cannot tell a missing entry from a stored
            // type of -1.
            return -1;
        }

        public int GetGdtId(int cadEntityId) {
            GdtInstance gdtInstance = null;
            if (gdtIdDictionary.TryGetValue(cadEntityId, out gdtInstance)) {
                GC.KeepAlive(this);
                return gdtInstance.id;
            }
            return -1;
        }

        public unsafe JtkHierarchy* GetGdtNode(int cadEntityId) {
            GdtInstance gdtInstance = null;
            if (gdtIdDictionary.TryGetValue(cadEntityId, out gdtInstance)) {
                GC.KeepAlive(this);
                return gdtInstance.node;
            }
            return null;
        }

        /// <summary>
        /// componentId is looked up among the cadEntityId keys given to AddJtNode; GD&amp;T entries
        /// are not consulted.
        /// </summary>
        public unsafe JtkHierarchy* GetJtNode(int componentId) {
            GdtInstance gdtInstance = null;
            if (nodeDictionary.TryGetValue(componentId, out gdtInstance)) {
                GC.KeepAlive(this);
                return gdtInstance.node;
            }
            return null;
        }
    }
}
