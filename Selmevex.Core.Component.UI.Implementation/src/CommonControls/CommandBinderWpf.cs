using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Threading;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// A menu item (of the product-structure tree's menu) that runs a command of the script: a
    /// click runs it with its bound variables, and the item is enabled while the command can run.
    /// </summary>
    public class BindableToolstripMenuItem : ToolStripMenuItem
    {
        private IScriptDocument script;
        private ICommand command;

        public ICommand Command => command;

        public void Bind(IScriptDocument script, ICommand command)
        {
            this.script = script;
            this.command = command;
            UpdateEnabled();
        }

        public void UpdateEnabled() => Enabled = command?.CanExecute ?? false;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (command != null && command.CanExecute)
                script.ExecuteCommand(command);
        }
    }

    /// <summary>
    /// Binds the script's commands to menu items of the window, and keeps each item enabled as
    /// its command can run, telling it on the window's thread.
    /// </summary>
    public class CommandBinderWpf
    {
        private readonly IScriptDocument script;
        private readonly Dispatcher dispatcher;

        public CommandBinderWpf(IScriptDocument script, Dispatcher dispatcher)
        {
            this.script = script;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// The item keeps its own text.
        /// </summary>
        public void BindCommandToMenuItemWithoutTextBinding(ICommand command, BindableToolstripMenuItem menuItem)
        {
            menuItem.Bind(script, command);
            command.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(ICommand.CanExecute))
                    return;
                if (dispatcher == null || dispatcher.CheckAccess())
                    menuItem.UpdateEnabled();
                else
                    dispatcher.BeginInvoke(new Action(menuItem.UpdateEnabled));
            };
        }
    }
}
