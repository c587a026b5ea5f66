using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zaltaren.Controls.WPFTreeListView.Commanding
{
    /// <summary>
    /// Provides a simple command implementation that relays its functionality.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// This flag is used only when no canExecute delegate was supplied. With a delegate
        /// present, the delegate's result decides.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand" /> class.
        /// </summary>
        /// <param name="execute">The execute.</param>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand" /> class.
        /// </summary>
        /// <param name="execute">The execute.</param>
        /// <param name="canExecute">The can execute.</param>
        /// <exception cref="System.ArgumentNullException">execute</exception>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.InvalidOperationException">Cant set this when a can execute delegate is present</exception>
        public bool IsEnabled
        {
            get
            {
                if (_canExecute != null)
                {
                    return _canExecute();
                }

                return _isEnabled;
            }
            set
            {
                if (_canExecute != null)
                {
                    // A command driven by a delegate cannot be switched by hand, so setting this
                    // throws.
                    throw new InvalidOperationException("Cant set this when a can execute delegate is present");
                }

                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Each handler is added both to CommandManager and to the local list. It fires on
                // the global requery and on explicit raises.
                CommandManager.RequerySuggested += value;
                _canExecuteChanged += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
                _canExecuteChanged -= value;
            }
        }

        /// <summary>
        /// Called when can execute has changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (_canExecuteChanged != null)
            {
                var invocationList = _canExecuteChanged.GetInvocationList();

                foreach (EventHandler handler in invocationList)
                {
                    var dispatcherObject = handler.Target as DispatcherObject;

                    // A handler whose target is a DispatcherObject on another thread is called
                    // synchronously on that object's dispatcher.
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                    {
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler,
                            this,
                            EventArgs.Empty);
                    }
                    else
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }

            // This also starts a global requery, so handlers also registered through
            // RequerySuggested can be called a second time.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Called on execute can changed delegate executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// True if allowed to execute; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
            {
                return _isEnabled;
            }

            return _canExecute();
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            // Execute checks CanExecute again, so a disabled command does nothing even when it is
            // called directly.
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        private EventHandler _canExecuteChanged;
    }
}
