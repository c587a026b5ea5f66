using System;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The document-wide entity that carries workspace attributes, such as values read by the
    /// XML format or set by plug-ins.
    /// </summary>
    [Serializable]
    public class CadDocWorkspace : CadDocEntity
    {
        public CadDocWorkspace(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
            Name = "Workspace";
        }

        public override EntityType TypeOfEntity => EntityType.Workspace;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.WorkspaceType;

        public override ICoreFingerprint Fingerprint => new WorkspaceFingerprint();
    }
}
