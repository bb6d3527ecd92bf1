using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Utilities
{
    // https://heartbeat.fritz.ai/implementing-commands-in-wpf-with-icommand-and-mvvm-fc069153a98f

    /// <summary>
    /// Non-generic implementation of IAsyncCommand
    /// </summary>
    public class AsyncRelayCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IErrorHandler _errorHandler;
        private bool _isExecuting;

        public event EventHandler CanExecuteChanged;

        public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// A null _canExecute counts as true, so only a run in progress blocks execution.
        /// </summary>
        public bool CanExecute()
            => !_isExecuting && (_canExecute?.Invoke() ?? true);

        // Generic implementation allows unit tests to await command
        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    // Set inside the try so the finally clears it even if _execute throws. While
                    // it is set, CanExecute returns false and a second run is refused.
                    _isExecuting = true;
                    await _execute();
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            // Raised only after the finally block has cleared _isExecuting, so listeners re-query
            // and see the command available again. It is raised even when CanExecute returned
            // false.
            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged() =>
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter)
            => CanExecute();

        /// <summary>
        /// ICommand.Execute returns void, so the task cannot be awaited here and is handed over
        /// with _errorHandler, which may be null. The parameter is ignored.
        /// </summary>
        void ICommand.Execute(object parameter)
            => TaskUtilities.FireAndForgetSafeAsync(ExecuteAsync(), _errorHandler);
    }

    /// <summary>
    /// Generic implementation of IAsyncCommand
    /// </summary>
    public class AsyncRelayCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly IErrorHandler _errorHandler;

        public event EventHandler CanExecuteChanged;

        private bool _isExecuting;

        public AsyncRelayCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute(T parameter)
            => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

        // Generic implementation allows unit tests to await command
        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    await _execute(parameter);
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged() =>
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter)
            => CanExecute((T)parameter);

        void ICommand.Execute(object parameter)
            => TaskUtilities.FireAndForgetSafeAsync(ExecuteAsync((T)parameter), _errorHandler);
    }

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. The
    /// default return value for the CanExecute method is true.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            // Fails at construction rather than on the first Execute.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        ///<summary>
        ///Defines the method that determines whether the command can execute in its current state.
        ///</summary>
        ///<param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.
        ///</param>
        ///<returns>
        ///true if this command can be executed; otherwise, false.
        ///</returns>
        public bool CanExecute(object parameter)
        {
            // A null parameter always yields false, so _canExecute is never called with null.
            // Without a predicate, any non-null parameter can execute.
            return parameter != null && (_canExecute == null || _canExecute((T)parameter));
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if(CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        ///<summary>
        ///Defines the method to be called when the command is invoked.
        ///</summary>
        ///<param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // CanExecute is not consulted here, so a null parameter still reaches _execute when T
            // is a reference type.
            _execute((T)parameter);
        }

        #endregion
    }
}
