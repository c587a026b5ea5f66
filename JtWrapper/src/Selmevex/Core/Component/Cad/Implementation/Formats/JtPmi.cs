using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    /// <summary>
    /// The PMI maps of the running import, shared by its helpers; ImportJtFile starts them empty.
    /// </summary>
    public static class JtPmi {
        /// <summary>Per part (its JT id), the JT face and edge ids and the entities they became.</summary>
        public static Dictionary<string, Dictionary<int, CoreEntityId>> jtEntityId2CoreEntityId = new Dictionary<string, Dictionary<int, CoreEntityId>>();

        /// <summary>Per root id, per node (its JT id), the associations of annotations with its entities.</summary>
        public static Dictionary<string, Dictionary<string, List<GdtAssociationId>>> ownerIdToGdtCADIdToAssociationList = new Dictionary<string, Dictionary<string, List<GdtAssociationId>>>();

        /// <summary>The supplemental geometry of the file by its id.</summary>
        public static Dictionary<int, ICadSupplementalGeometry> supplementalGeometry = new Dictionary<int, ICadSupplementalGeometry>();

        /// <summary>The annotations made of the file's PMI entities, by their id.</summary>
        public static Dictionary<int, ICadGdtAnnotation> pmiIdToCadDocGdtMap = new Dictionary<int, ICadGdtAnnotation>();

        public static void Clear() {
            jtEntityId2CoreEntityId.Clear();
            ownerIdToGdtCADIdToAssociationList.Clear();
            supplementalGeometry.Clear();
            pmiIdToCadDocGdtMap.Clear();
        }
    }
}
