using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Selmevex.Core.Framework.Factory;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The Preferences dialog: a page for each preferences item (the Workstation's own, then the
    /// toolkit's connectors and formats), whose settings are edited in a property grid. The
    /// caller saves the settings when OK was clicked and reloads them otherwise.
    /// </summary>
    public class PreferencesDialog : Form
    {
        private readonly ListBox pages = new ListBox { Dock = DockStyle.Left, Width = 220, IntegralHeight = false };
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private IList<PreferencesItem> preferenceItems = new List<PreferencesItem>();

        public PreferencesDialog()
        {
            Text = "Preferences";
            Width = 800;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) => OkClicked = true;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(grid);
            Controls.Add(pages);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            pages.SelectedIndexChanged += (sender, e) => grid.SelectedObject = (pages.SelectedItem as PreferencesItem)?.Preferences;
        }

        public IList<PreferencesItem> PreferenceItems
        {
            get => preferenceItems;
            set
            {
                preferenceItems = value ?? new List<PreferencesItem>();
                pages.Items.Clear();
                pages.Items.AddRange(preferenceItems.Cast<object>().ToArray());
                if (pages.Items.Count > 0)
                    pages.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Whether the dialog was closed with OK.
        /// </summary>
        public bool OkClicked { get; private set; }
    }
}
