using System;
using System.Windows.Input;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// A UI command that can always run and runs the action it was given.
    /// </summary>
    public class DumbCommand : ICommand
    {
        private readonly Action execute;

        public DumbCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    /// <summary>
    /// A UI command that can always run and hands its parameter to the action it was given.
    /// </summary>
    public class DumbCommandWithParameter : ICommand
    {
        private readonly Action<object> execute;

        public DumbCommandWithParameter(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);
    }
}
