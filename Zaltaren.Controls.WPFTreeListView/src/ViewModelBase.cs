using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// The ViewModelBase class<br />
    /// Implements View-Model base capabilities.
    /// </summary>
    public abstract class ViewModelBase : IDataErrorInfo, INotifyPropertyChanged
    {
        private bool isBusy;
        private string busyMessage;
        /// <summary>
        /// Attribute validation results are rebuilt in full on each ValidateProperties call. Legacy
        /// results are added and removed one rule at a time.
        /// </summary>
        private readonly List<ValidationResult> r_ValidationResults = new List<ValidationResult>();
        private readonly List<ValidationResult> r_LegacyValidationResults = new List<ValidationResult>();
        /// <summary>
        /// This one lock guards both result lists. Monitor locks are re-entrant, so nested calls on
        /// the same thread do not deadlock.
        /// </summary>
        private readonly object r_SyncRoot = new object();
        private readonly Dictionary<ICommand, bool> _commandsToRequery = new Dictionary<ICommand, bool>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase" /> class.
        /// </summary>
        public ViewModelBase()
        {
        }

        /// <summary>
        /// Gets the state manager.
        /// </summary>
        /// <value>
        /// The state manager.
        /// </value>
        public ITreeStateManager StateManager
        {
            get { return TreeStateManager.Instance; }
        }

        /// <summary>
        /// Gets the Dispatcher. If the Application is not running, the dispatcher is relevant to the creating thread.
        /// When the application is running the Dispatcher will be the application Dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        private Dispatcher Dispatcher
        {
            // This is null when no Application is running. In that case, notifications and
            // requeries run directly on the calling thread.
            get { return System.Windows.Application.Current?.Dispatcher; }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the name of the property by using an expression.
        /// </summary>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="propertyExpression">The property expression.</param>
        /// <returns>The Property name as string.</returns>
        /// <exception cref="System.ArgumentNullException">If propertyExpression is Null.</exception>
        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // The body must be a member access. For example, () => Name gives "Name". Any other
            // body makes this cast throw.
            var memberExpression = (MemberExpression) propertyExpression.Body;
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Raises the PropertyChange event for the property specified.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            var e = new PropertyChangedEventArgs(propertyName);
            // Validation and the command requery run before the PropertyChanged subscribers are
            // notified.
            OnPropertyChanged(e);

            var handler = PropertyChanged;
            if (handler != null)
            {
                // On a thread other than the dispatcher's, the event is queued asynchronously at
                // DataBind priority, so the caller does not wait for the handlers.
                if (Dispatcher == null || Dispatcher.CheckAccess())
                {
                    handler(this, e);
                }
                else
                {
                    // https://msdn.microsoft.com/en-us/library/ms591329.aspx
                    Dispatcher.BeginInvoke(DispatcherPriority.DataBind, handler, this, e);
                }
            }
        }

        /// <summary>
        /// Raises the PropertyChange event for the property specified. Property is specified
        /// using a lambda expression
        /// </summary>
        /// <typeparam name="T">The property type for the property.</typeparam>
        /// <param name="propertyExpression">The property expression.</param>
        /// <exception cref="ArgumentNullException">If propertyExpression is Null.</exception>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = GetPropertyName(propertyExpression);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Sets the value of the property specified and raises
        /// the property changed event. Property specified using
        /// a lambda expression.
        /// </summary>
        /// <typeparam name="T">The property type for the property.</typeparam>
        /// <param name="property">The property expression.</param>
        /// <param name="field">The private property storage field reference.</param>
        /// <param name="value">The value being set.</param>
        /// <returns>Returns true if the value change is different.</returns>
        protected bool SetValue<T>(Expression<Func<T>> property, ref T field, T value)
        {
            // The static Equals copes with null on either side. An unchanged value raises no
            // notification and returns false.
            if (!Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(property);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a flag indicating if validation is enabled for the ViewModel.<br />
        /// Default implementation returns false.
        /// </summary>
        /// <returns>Always returns false unless over-ridden.</returns>
        protected virtual bool IsValidationEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Called when a property on this object has a new value.
        /// </summary>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            var validate = false;
            lock (r_SyncRoot)
            {
                // Here we check to see if validation is enabled for this ViewModel. If so then
                // we validate all properties. This is safe to do because all validated properties
                // must have WPF bindings so they are likely visible in the UI. Therefore we do not
                // need to take in to account if a property is visible or not before we run a validation.
                if (IsValidationEnabled)
                {
                    // Changes to IsBusy do not trigger validation, so toggling the busy state has
                    // no cost in validation.
                    if (args.PropertyName != "IsBusy")
                    {
                        validate = true;
                    }
                }
            }

            if (validate)
            {
                ValidateProperties();
            }

            // The keys are copied with ToList, so the dictionary can change while requeries are
            // being raised without breaking the loop.
            foreach (var o in _commandsToRequery.Keys.ToList())
            {
                RaiseCanExecuteChanged(o);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has errors; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasErrors
        {
            get
            {
                lock (r_SyncRoot)
                {
                    return (r_ValidationResults.Count > 0 || r_LegacyValidationResults.Count > 0);
                }
            }
        }

        /// <summary>
        /// <para>Override to use validation attributes or custom business rules to validate the properties on this instance.</para>
        /// <para>If the property validation failed, this method should write the corresponding validation error messages into the
        /// <see cref="r_ValidationResults" /> collection. After that <see cref="ValidateProperties" /> method calls
        /// the <see cref="RaisePropertyChanged" /> method for all properties specified in the
        /// <see cref="ValidationResult.MemberNames" /> property to notify the UI thread.</para>
        /// <para>If this method is overridden you must first call the base implementation. This method will clear the
        /// internal validation error messages collection first and then, calls the <see cref="RaisePropertyChanged" />
        /// for each property which had a validation error during the previous validation, to notify the UI thread
        /// If all validation logic has been moved into the datasource objects then this method does not need to be
        /// overridden as shown in the example below.</para>
        /// </summary>
        /// <example>
        /// <code lang="cs">
        /// [MetadataTypeAttribute(typeof(Customer_Validation))]
        /// [AddINotifyPropertyChanged]
        /// public partial class Customer
        /// {
        /// }
        /// 
        /// // Metadata validation helper partial class
        /// public class Customer_Validation
        /// {
        ///     // Validation properties
        /// 
        ///     [Required]
        ///     [StringLength(50)]
        ///     public object CompanyName { get; set; }
        /// 
        ///     [Required]
        ///     [DataType(DataType.EmailAddress)]
        ///     public object Email { get; set; }
        ///
        ///      [Column(TypeName = "money")]
        ///     [Range(0, 1000000000000)]
        ///     public decimal AnnualRevenue { get; set; }
        /// }
        /// </code>
        /// </example>
        protected virtual void ValidateProperties()
        {
            List<string> oldRequiredProperties, currentRequiredProperties;
            bool hasErrorsChanged;

            lock (r_SyncRoot)
            {
                var hadErrors = HasErrors;

                // The member names that had errors before are captured first, so that the UI can
                // later be told about properties whose state changed.
                oldRequiredProperties = r_ValidationResults.SelectMany(vr => vr.MemberNames).Distinct().ToList();
                r_ValidationResults.Clear();

                var vc = new ValidationContext(this, null, null);
                // The final argument true makes the validator check all property attributes, not
                // only Required.
                Validator.TryValidateObject(this, vc, r_ValidationResults, true);

                hasErrorsChanged = HasErrors != hadErrors;

                currentRequiredProperties = r_ValidationResults.SelectMany(vr => vr.MemberNames).Distinct().ToList();
            }

            if (hasErrorsChanged)
            {
                RaisePropertyChanged("HasErrors");
            }

            // Only properties whose error state changed are notified. For example, old {A, B} and
            // current {B, C} notify A and C, but not B.
            var oldOnly = oldRequiredProperties.Except(currentRequiredProperties).ToList();
            var currentOnly = currentRequiredProperties.Except(oldRequiredProperties).ToList();

            // These notifications are raised after the lock is released.
            foreach (var propName in oldOnly.Concat(currentOnly).ToList())
            {
                RaisePropertyChanged(propName);
            }
        }

        /// <summary>
        /// <para>Used for legacy validation of object properties. For new/simpler validations use <see cref="ValidateProperties" /> method.</para>
        /// <para>Validates the specified property.</para>
        /// </summary>
        /// <param name="propertyName">Name of the property being validated.</param>
        /// <param name="errorMessage">The error message to add to the collection of errors if the validation fails.</param>
        /// <param name="isPropertyValid">A function that tests the property value is valid.</param>
        protected void ValidateProperty(string propertyName, string errorMessage, Func<bool> isPropertyValid)
        {
            bool hadErrors, hasChanged = false;

            lock (r_SyncRoot)
            {
                hadErrors = HasErrors;

                // A legacy result is identified by both the property and the message, so one
                // property can hold several distinct legacy errors.
                var existingResult = r_LegacyValidationResults.FirstOrDefault(vr => vr.MemberNames.Contains(propertyName) && vr.ErrorMessage == errorMessage);

                // A failing rule adds its message only once. A rule that passes removes its
                // message only if that message was present.
                if (!isPropertyValid())
                {
                    if (existingResult == null)
                    {
                        r_LegacyValidationResults.Add(new ValidationResult
                        (
                                errorMessage,
                                new[] { propertyName }
                        ));

                        hasChanged = true;
                    }
                }
                else if (existingResult != null)
                {
                    r_LegacyValidationResults.Remove(existingResult);
                    hasChanged = true;
                }
            }

            // Notifications are raised outside the lock. HasErrors is read again here, which takes
            // the lock briefly.
            if (HasErrors != hadErrors)
            {
                RaisePropertyChanged("HasErrors");
            }
            if (hasChanged)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            // Repeated calls are ignored once the instance is disposed, so OnDispose runs at most
            // once.
            if (!disposing || IsDisposed)
            {
                return;
            }

            OnDispose();
            IsDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        /// <returns>An error message indicating what is wrong with this object. The default is an empty string ("").</returns>
        /// </summary>
        public string Error
        {
            get
            {
                lock (r_SyncRoot)
                {
                    var errors = r_ValidationResults.Concat(r_LegacyValidationResults).Select(vr => vr.ErrorMessage);
                    // With no errors this returns an empty string. Several errors are joined with
                    // line breaks.
                    return string.Join(Environment.NewLine, errors);
                }
            }
        }

        /// <summary>
        /// Gets the errors message of a specific property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            lock (r_SyncRoot)
            {
                var errors = r_ValidationResults.Concat(r_LegacyValidationResults);

                // A null or empty name returns the errors for all properties.
                if (!string.IsNullOrEmpty(propertyName))
                {
                    errors = errors.Where(vr => vr.MemberNames.Contains(propertyName));
                }

                // The messages are copied while the lock is held, so the caller iterates a
                // snapshot of the result lists.
                return errors.Select(vr => vr.ErrorMessage).ToList();
            }
        }

        /// <summary>
        /// <summary>Gets the error message for the property with the given name.</summary>
        /// <returns>The error message for the property. The default is an empty string ("").</returns>
        /// <param name="propertyName">The name of the property whose error message to get. </param>
        /// </summary>
        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                // The messages for the named property are joined with line breaks. A property with
                // no errors gets an empty string.
                var errors = (GetErrors(propertyName)).Cast<string>();
                return string.Join(Environment.NewLine, errors);
            }
        }
        #endregion

        /// <summary>
        /// Handle errors when executing commands.<br />
        /// Override to implement custom error handling.<br />
        /// Default implementation walks the <paramref name="aggEx"/> and calls the <see cref="HandleError(Exception)" /> on each Inner Exception.
        /// </summary>
        /// <param name="aggEx">The aggregate exception.</param>
        protected virtual void HandleError(AggregateException aggEx)
        {
            // Each inner exception goes through the single-exception overload. A nested
            // AggregateException is unwrapped again there.
            foreach (Exception ex in aggEx.InnerExceptions)
            {
                this.HandleError(ex);
            }
        }

        /// <summary>
        /// Handle errors when executing commands.<br />
        /// Override to implement custom error handling.<br />
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected virtual void HandleError(Exception ex)
        {
            // By default, an exception that is not an AggregateException is passed to no handler.
            // Overrides supply the actual handling.
            AggregateException aggregateException = ex as AggregateException;
            if (aggregateException != null)
            {
                HandleError(aggregateException);
                return;
            }
        }

        /// <summary>
        /// Handles the error
        /// If the AsyncCompletedEventArgs has an Error then the error handler is called.
        /// </summary>
        /// <param name="response">The <see cref="AsyncCompletedEventArgs"/> instance.</param>
        /// <returns><see lang="true"/> if the response has no error; otherwise, <see lang="false" />.</returns>
        /// <exception cref="System.ArgumentNullException">response</exception>
        protected bool HandleError(AsyncCompletedEventArgs response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            if (response.Error != null)
            {
                // The return value reports only whether an error was present, whether or not the
                // handler dealt with it.
                HandleError(response.Error);
            }

            return response.Error == null;
        }

        /// <summary>
        /// Handles any error returned from a Task resulting from an async method.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns><see lang="true"/> if the Task had no errors; otherwise, <see lang="false" />.</returns>
        /// <exception cref="System.ArgumentNullException">task</exception>
        protected bool HandleError(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            // A task that is still running, or that was cancelled, has no Exception and counts as
            // having no error.
            if (task.Exception != null)
            {
                HandleError(task.Exception);
            }

            return task.Exception == null;
        }

        /// <summary>
        /// Raise can execute changed on the UI thread.
        /// </summary>
        /// <param name="command">The command.</param>
        private void RaiseCanExecuteChanged(ICommand command)
        {
            if (command != null)
            {
                // The method is found by name through reflection. A command without a public
                // RaiseCanExecuteChanged is skipped.
                var raiseCanExecuteChanged = command.GetType().GetMethod("RaiseCanExecuteChanged");
                if (raiseCanExecuteChanged != null)
                {
                    // CreateDelegate needs a parameterless method that returns void. Any other
                    // signature makes this throw.
                    var action = (Action)Delegate.CreateDelegate(typeof(Action), command, raiseCanExecuteChanged);

                    // Unlike property notifications, this is marshalled synchronously with Invoke,
                    // so the calling thread waits for the UI thread.
                    if (Dispatcher == null || Dispatcher.CheckAccess())
                    {
                        action.Invoke();
                    }
                    else
                    {
                        // https://msdn.microsoft.com/en-us/library/ms591311%28v=vs.110%29.aspx
                        Dispatcher.Invoke(DispatcherPriority.DataBind, action);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a command so that the RaiseCanExecuteChanged will be called on this ViewModel changed events.
        /// </summary>
        /// <param name="command">The command being registered.</param>
        /// <exception cref="System.ArgumentNullException">command</exception>
        protected void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // Dictionary.Add throws if the same command is registered twice.
            _commandsToRequery.Add(command, true);
        }

        /// <summary>
        /// Unregisters a command from having RaiseCanExecuteChanged called on ViewModel events.
        /// </summary>
        /// <param name="command">The command being unregistered.</param>
        /// <exception cref="System.ArgumentNullException">command</exception>
        protected void UnregisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // Unregistering a command that is not registered does nothing.
            if (_commandsToRequery.ContainsKey(command))
            {
                _commandsToRequery.Remove(command);
            }
        }

        #region Busy Indicator Functionality

        /// <summary>
        /// Gets or sets a value indicating whether a long running process is running in the background.<br />
        /// Use this to show/hide UI elements or mute execution of code when the synchronization state changes.
        /// </summary>
        /// <value><c>true</c> if a long running process is running in the background; else, <c>false</c>.</value>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Only a real change raises a notification. That notification skips validation, as
                // OnPropertyChanged shows.
                if (isBusy != value)
                {
                    isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Gets or sets the busy message used to display information of the background process status.
        /// </summary>
        /// <value>The busy message.</value>
        public string BusyMessage
        {
            get { return busyMessage; }
            set
            {
                if (busyMessage != value)
                {
                    busyMessage = value;
                    RaisePropertyChanged("BusyMessage");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the View-Model Base is in the design-tool<br />
        /// For more information readhttp://msdn.microsoft.com/en-us/library/system.componentmodel.designerproperties.isindesignmodeproperty.aspx
        /// </summary>
        /// <value><c>true</c> if is in design time; otherwise, <c>false</c>.</value>
        public static bool IsInDesignTool
        {
            get
            {
                // This reads the default value from the property's metadata for FrameworkElement,
                // not the value on a particular element.
                return
                    (bool)
                        DependencyPropertyDescriptor
                            .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                            .Metadata.DefaultValue;
            }
        }
        #endregion
    }
}
