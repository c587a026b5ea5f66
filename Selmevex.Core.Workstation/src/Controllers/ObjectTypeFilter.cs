using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The object types the Find and Query panels and the inspector offer, by their labels: the
    /// types of what the Workstation shows. Documents and their pages are offered while the
    /// document structure panel is open, inspection characteristics and process steps while the
    /// transformation inspector (which plans them) is.
    /// </summary>
    public class ObjectTypeFilter
    {
        private readonly ICoreWindowManager windowManager;

        public ObjectTypeFilter(ICoreWindowManager windowManager)
        {
            this.windowManager = windowManager;
        }

        public IEnumerable<IDynamicObjectType> ObjectTypes =>
            StandardDynamicObjectTypes.AllTypes
                .Concat(new[] { StandardDynamicObjectTypes.InspectionCharacteristicType, StandardDynamicObjectTypes.ProcessStepType })
                .Distinct().Where(Accepts).ToList();

        public bool Accepts(IDynamicObjectType objectType)
        {
            if (objectType == null)
                return false;
            if (objectType == StandardDynamicObjectTypes.DocumentType || objectType == StandardDynamicObjectTypes.DocumentPageType)
                return !windowManager.IsWindowHidden("DocumentStructure");
            if (objectType == StandardDynamicObjectTypes.InspectionCharacteristicType || objectType == StandardDynamicObjectTypes.ProcessStepType)
                return !windowManager.IsWindowHidden("TransformationInspector");
            return true;
        }

        /// <summary>
        /// The label an object type is offered under.
        /// </summary>
        public string GetLabel(IDynamicObjectType objectType) => objectType.DisplayName;
    }
}
