using System;
using System.Windows.Forms;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The attribute editor: the data connector, its settings, and the attributes it is to add
    /// (checked). Its controller fills it and makes the recipe action when it is accepted.
    /// </summary>
    public class AttributeEditorForm : Form
    {
        public AttributeEditorForm()
        {
            Text = "Add Attributes";
            Width = 700;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(Attributes);
            split.Panel2.Controls.Add(ConnectorPreferences);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) => Accepted?.Invoke(this, EventArgs.Empty);
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(split);
            Controls.Add(Connectors);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Raised when the user clicks OK.
        /// </summary>
        public event EventHandler Accepted;

        public ComboBox Connectors { get; } = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };

        public PropertyGrid ConnectorPreferences { get; } = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

        public CheckedListBox Attributes { get; } = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
    }
}
