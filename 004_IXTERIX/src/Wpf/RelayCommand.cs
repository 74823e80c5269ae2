/*
 * ICommand that forwards Execute and CanExecute to delegates given at construction, so view-model
 * actions can be bound to controls.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace IXTERIX.Wpf
{
    public class RelayCommand : ICommand
    {
        #region Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Execute is required; canExecute may be null, which makes the command always enabled.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are passed on to CommandManager.RequerySuggested, which WPF raises after
            // input and focus changes, so CanExecute is re-queried at those points. That event
            // keeps only weak references to its handlers.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
            
        /// <summary>
        /// Does not consult CanExecute; command sources check it before calling.
        /// </summary>
        public void Execute(object parameter)
        {
            this._execute(parameter);
        }

        #endregion // ICommand Members

        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields

    }
}
