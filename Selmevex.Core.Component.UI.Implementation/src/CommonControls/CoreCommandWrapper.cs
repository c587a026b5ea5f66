using System;
using System.Windows.Threading;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// Lets a control run a command of the script: the script runs it with its bound variables,
    /// and the control is told on the dispatcher's thread when the command can run or not.
    /// </summary>
    public class CoreCommandWrapper : System.Windows.Input.ICommand
    {
        private readonly IScriptDocument script;
        private readonly ICommand command;
        private readonly Dispatcher dispatcher;
        private readonly object defaultParameter;

        /// <param name="script">The script that holds the command.</param>
        /// <param name="command">The command to run.</param>
        /// <param name="dispatcher">The control's dispatcher; null to tell on the calling thread.</param>
        /// <param name="defaultParameter">Handed to the command when the control gives no parameter.</param>
        public CoreCommandWrapper(IScriptDocument script, ICommand command, Dispatcher dispatcher, object defaultParameter = null)
        {
            this.script = script;
            this.command = command;
            this.dispatcher = dispatcher;
            this.defaultParameter = defaultParameter;
            command.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ICommand.CanExecute))
                    RaiseCanExecuteChanged();
            };
        }

        public event EventHandler CanExecuteChanged;

        private void RaiseCanExecuteChanged()
        {
            if (dispatcher == null || dispatcher.CheckAccess())
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            else
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
        }

        public bool CanExecute(object parameter) => command.CanExecute;

        public void Execute(object parameter)
        {
            script.ExecuteCommand(command, parameter ?? defaultParameter);
        }
    }
}
