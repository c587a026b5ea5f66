/*
 * Ties a DataTable shown for one action to its action id and the dynamic attribute id of the
 * table, all fixed at construction. The table itself remains mutable.
 */
using System.Data;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Workstation
{
    public class DisplayedTableInfo
    {
        private readonly int _actionId;
        private readonly DataTable _displayedTable;
        private readonly DynamicAttributeId _id;

        /// <summary>
        /// The tableAttributeId argument is the value that Id returns.
        /// </summary>
        public DisplayedTableInfo(int actionId, DataTable displayedTable, DynamicAttributeId tableAttributeId)
        {
            _actionId = actionId;
            _displayedTable = displayedTable;
            _id = tableAttributeId;
        }

        public int ActionId
        {
            get { return _actionId; }
        }
        public DataTable DisplayedTable
        {
            get { return _displayedTable; }
        }

        public DynamicAttributeId Id
        {
            get { return _id; }
        }
    }
}
