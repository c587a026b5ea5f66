using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The table viewer panel: the tables (table attributes) of the selected entities, or of the
    /// workspace when nothing is selected.
    /// </summary>
    public class TableViewerModel : PropertyChangedNotifier
    {
        private bool canPickCells;

        public ObservableCollection<DisplayedTableInfo> Tables { get; } = new ObservableCollection<DisplayedTableInfo>();

        /// <summary>
        /// The document whose entities the selection names; given by the workspace's controller.
        /// </summary>
        public Func<ICadDocument> GetDocument { get; set; }

        /// <summary>
        /// True while the annotation tools are open: cells of the tables can then be picked to be
        /// shown in annotations.
        /// </summary>
        public bool CanPickCells
        {
            get => canPickCells;
            set => Set(ref canPickCells, value);
        }

        public void Update(IRichSelection selection, bool annotationToolsShown)
        {
            CanPickCells = annotationToolsShown;
            Tables.Clear();
            var document = GetDocument?.Invoke();
            var product = document?.GetProduct();
            if (product == null)
                return;

            var entities = selection.Select(item => product.EntityById(item.EntityId)).Where(e => e != null).ToList();
            if (entities.Count == 0 && document.Workspace != null)
                entities.Add(document.Workspace);
            foreach (ICadEntity entity in entities)
            {
                foreach (var attributeType in entity.ObjectType.Attributes.Where(a => entity.HasAttribute(a.Id)))
                {
                    if (entity.GetAttributeValue(attributeType.Id) is DataTable table)
                        Tables.Add(new DisplayedTableInfo(entity.ActionId, table, attributeType.Id));
                }
            }
        }
    }
}
