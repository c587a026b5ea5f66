using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// A UI command whose ability to run is asked again whenever a property of its view model
    /// changes; the rule is given a text parameter as text (else null).
    /// </summary>
    public class SmartCommand<T> : ICommand where T : INotifyPropertyChanged
    {
        private readonly Func<string, bool> canExecute;
        private readonly Action<object> execute;

        public SmartCommand(T viewModel, Func<string, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
            viewModel.PropertyChanged += (sender, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute(parameter as string);

        public void Execute(object parameter) => execute(parameter);
    }
}
