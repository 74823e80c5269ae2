/*
 * Declares four routed commands owned by the Commands type, for edit, delete, delete-all-checked
 * and clear actions. It also defines an ICommand that binds one fixed object to an action and a
 * predicate. Execute hands that stored object and the command parameter to the action, while
 * CanExecute consults only the predicate.
 */
using System.Windows.Input;

namespace Plugin.PlayManager.Default.Touch
{
    #region Commands

    /// <summary>
    /// RoutedCommandsクラス
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// 編集ボタンをクリックした時の処理
        /// </summary>
        public static readonly RoutedCommand Edit =
            new RoutedCommand("Edit", typeof(Commands));
        /// <summary>
        /// 削除ボタンをクリックした時の処理
        /// </summary>
        public static readonly RoutedCommand Delete =
            new RoutedCommand("Delete", typeof(Commands));
        /// <summary>
        /// 一括削除ボタンをクリックした時の処理
        /// </summary>
        public static readonly RoutedCommand AllDeleteChecked =
            new RoutedCommand("AllDeleteChecked", typeof(Commands));
        /// <summary>
        /// 画面状態をクリアする処理
        /// </summary>
        public static readonly RoutedCommand Clear =
            new RoutedCommand("Clear", typeof(Commands));

    }

    #endregion 


    #region _DelegateCommandForListBoxクラス

    /// <summary>
    /// _DelegateCommandForListBoxクラス
    /// </summary>
    public class _DelegateCommandForListBox : ICommand
    {
        /// <summary>
        /// Action that receives the stored list object first and the command parameter second.
        /// </summary>
        private System.Action<object, object> _Command;
        /// <summary>
        /// Predicate given only the command parameter; the stored object is not passed to it.
        /// </summary>
        private System.Func<object, bool> _CanCommand;
        /// <summary>
        /// リストの数の取得用
        /// </summary>
        private object _listItemObj;

        /// <summary>
        /// IsEnabledの状態が切り替えられたら呼ばれる
        /// </summary>
        public event System.EventHandler CanExecuteChanged;

        /// <summary>
        /// Executeメソッド
        /// </summary>
        /// <param name="param"></param>
        public void Execute(object param)
        {
            // With no action set, Execute does nothing; otherwise the same stored object
            // accompanies every call, whatever parameter arrives.
            if (_Command != null)
                _Command(_listItemObj, param);
        }

        /// <summary>
        /// CanExecuteメソッド
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool CanExecute(object param)
        {
            // Both delegates must be present: a command built with an action but a null predicate
            // is never enabled.
            if (_Command == null)
                return false;
            else
                return _CanCommand != null && _CanCommand(param);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="listItemObj"></param>
        /// <param name="cmd"></param>
        /// <param name="canCmd"></param>
        public _DelegateCommandForListBox(object listItemObj, System.Action<object, object> cmd, System.Func<object, bool> canCmd)
        {
            // The constructor is the only place these three fields are set, so the bound object
            // and both delegates stay fixed for the command's life.
            _listItemObj = listItemObj;
            _Command = cmd;
            _CanCommand = canCmd;
        }
    }

    #endregion 
}
