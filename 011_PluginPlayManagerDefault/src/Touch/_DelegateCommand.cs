/*
 * Adapts two delegates to ICommand: Execute runs the action when one was given, and CanExecute
 * returns false unless both delegates exist, otherwise the predicate's result. CanExecuteChanged
 * is never raised in this class.
 */
using System;
using System.Windows.Input;
namespace Plugin.PlayManager.Default.Touch
{
    public class _DelegateCommand:ICommand
    {
        Action<object> _Command;
        Func<object, bool> _CanCommand;
        public event EventHandler      CanExecuteChanged;
        public void Execute(object param)
        {
            if(_Command != null)
            {
                _Command(param);
            }
        }
        public bool CanExecute(object param)
        {
            if (_Command == null)
                return false;
            if (_CanCommand == null)
                return false;
            return _CanCommand(param);
        }

        public _DelegateCommand(Action<object> cmd, Func<object, bool> canCmd)
        {
            _Command = cmd;
            _CanCommand = canCmd;
        }
    }
}
