using System;
using System.Windows.Input;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// Used to decouple UI input from logic, so that Actions can be called freely.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Create a new RelayCommand with always enabled state.
        /// </summary>
        /// <param name="execute">delegate to use for execution</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Create a new RelayCommand with dynamic enabled state.
        /// </summary>
        /// <param name="execute">delegate to use for execution</param>
        /// <param name="canExecute">delegate to query whether this command is ready to execute</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null execute delegate is rejected, while a null canExecute is allowed.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        /// <summary>
        /// See documentation for ICommand.CanExecute
        /// </summary>
        /// <param name="parameter">object to check whether the command is executable</param>
        /// <returns>true, if command is executable</returns>
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable.
            return _canExecute == null || _canExecute(parameter);
        }
        /// <summary>
        /// See documentation for ICommand.CanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// See documentation for ICommand.Execute.
        /// </summary>
        /// <param name="parameter">object to use for command execution</param>
        public void Execute(object parameter)
        {
            // Only InvalidOperationException, which actions throw when they cannot start, is
            // logged and swallowed. CanExecuteChanged is then raised so bound controls re-query;
            // other exceptions reach the caller.
            try
            {
                _execute(parameter);
            }
            catch (InvalidOperationException e)
            {
                Logger.Error("RelayCommand", "Can not execute command! Reason: " + e.Message);
                RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// See documentation for ICommand.RaiseCanExecuteChanged.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from causing a NullReferenceException.
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
