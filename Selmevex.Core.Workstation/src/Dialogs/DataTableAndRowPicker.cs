using System.Data;
using System.Linq;
using System.Windows.Forms;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// Lets the user pick the row of the process plan table that an animation sequence belongs to
    /// (OK: CommitChanges and SelectedRow), or take the sequence off its row (Remove). The row
    /// the binding names is chosen at the start.
    /// </summary>
    public class DataTableAndRowPicker : Form
    {
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
        };

        public DataTableAndRowPicker()
        {
            Text = "Process Step of the Animation";
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var remove = new Button { Text = "Remove", AutoSize = true };
            ok.Click += (sender, e) => CommitChanges = true;
            remove.Click += (sender, e) =>
            {
                Remove = true;
                Close();
            };
            buttons.Controls.AddRange(new Control[] { cancel, ok, remove });
            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The user took the sequence off its row.
        /// </summary>
        public bool Remove { get; private set; }

        /// <summary>
        /// The user confirmed the row chosen.
        /// </summary>
        public bool CommitChanges { get; private set; }

        public DataRow SelectedRow => (grid.CurrentRow?.DataBoundItem as DataRowView)?.Row;

        public void InitializeData(KeyCellBinding binding, DataTable table)
        {
            grid.DataSource = table;
            if (!binding.IsValid(table))
                return;
            var row = table.Rows.Cast<DataRow>().First(r => Equals(LinkingText.From(r[binding.ColumnName]), binding.KeyValue));
            Shown += (sender, e) =>
            {
                int index = table.Rows.IndexOf(row);
                if (index < grid.Rows.Count)
                    grid.CurrentCell = grid.Rows[index].Cells[0];
            };
        }
    }
}
