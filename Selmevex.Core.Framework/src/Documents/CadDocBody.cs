using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A named body of a part with its own mesh; its faces are the tri-strip faces of that mesh.
    /// </summary>
    [Serializable]
    public class CadDocBody : CadDocDisplayableChild, ICadBody
    {
        private PartMesh mesh;
        private List<ICadFace> faces = new List<ICadFace>();

        public CadDocBody(ICadPart ownerPart, string name, PartMesh mesh)
            : base(ownerPart)
        {
            Name = name;
            PublishedName = name;
            SetMesh(mesh);
        }

        public override EntityType TypeOfEntity => EntityType.Body;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.BodyType;

        public override ICoreFingerprint Fingerprint => new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(this));

        public PartMesh GetMesh() => mesh;

        public void SetMesh(PartMesh mesh2)
        {
            mesh = mesh2;
            var ownerPart = OwnerComponent as ICadPart;
            faces = mesh == null
                ? new List<ICadFace>()
                : mesh.TriStripFaceList.Select(f => (ICadFace)new CadDocVizFace(ownerPart, f.FacePid, new CadGeometricSignature(), f.HasColorAttribute, f.Color)).ToList();
        }

        public IEnumerable<ICadFace> GetFaces() => faces;

        public ICadFace FindFaceByPid(int facePid)
        {
            return faces.FirstOrDefault(f => f.FacePid == facePid);
        }

        /// <summary>
        /// A body with the same id, name and owner that shares this body's mesh.
        /// </summary>
        public ICadBody ShallowCopy()
        {
            var copy = new CadDocBody((ICadPart)OwnerComponent, Name, mesh);
            copy.KeepId(Id);
            CopyDisplayDataTo(copy);
            return copy;
        }

        /// <summary>
        /// The colour of most faces that carry one, otherwise the part's default colour.
        /// </summary>
        public Color4f DominantColor
        {
            get
            {
                var colored = mesh?.TriStripFaceList.Where(f => f.HasColorAttribute && f.Color != null).ToList();
                if (colored == null || colored.Count == 0)
                    return (OwnerComponent as ICadPart)?.DefaultColor ?? Color4f.DefaultColor;
                return colored.GroupBy(f => f.Color.ToUint32()).OrderByDescending(g => g.Count()).First().First().Color;
            }
        }
    }
}
