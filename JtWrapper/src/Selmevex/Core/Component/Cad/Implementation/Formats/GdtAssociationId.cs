/*
 * Plain data holder tying one GD&T annotation to an entity type and an integer id, with no
 * behaviour of its own.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    public class GdtAssociationId {
        public ICadGdtAnnotation gdtAnnotation;
        public EntityType entityType;
        public int id;
    }
}
