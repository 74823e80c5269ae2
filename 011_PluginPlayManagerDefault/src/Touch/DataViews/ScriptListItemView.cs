/*
 * One row in the script list: the script package it represents, its key, title and content, a
 * delete mark, and a toggle for showing the content. Title, content, delete mark, button text and
 * content visibility notify bindings. Package, key and both commands are plain fields that raise
 * nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Plugin.PlayManager.Default.Touch.DataViews
{
    internal class ScriptListItemView : INotifyPropertyChanged
    {
        /// <summary>
        /// Backs ScriptPackage; neither accessor raises PropertyChanged.
        /// </summary>
        ScriptPackage _scriptPlayList;
        private string scriptKey;
        private string scriptTitle;
        private string scriptContent;
        private bool deleteStatus;
        private string scriptContentViewButton;
        private Visibility scriptContentViewStatus;
        private ICommand command_ScriptContent_View;
        private ICommand command_SelectedScript_DeleteCheck;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// New rows start unmarked for deletion, with content collapsed and the toggle button
        /// showing a full-width plus sign.
        /// </summary>
        public ScriptListItemView()
        {
            this.deleteStatus = false;
            this.scriptContentViewStatus = Visibility.Collapsed;
            this.scriptContentViewButton = "＋";
        }

        public ScriptPackage ScriptPackage
        {
            get { return _scriptPlayList; }
            set { _scriptPlayList = value; }
        }


        /// <summary>
        /// A plain property, so a key set after binding isn't pushed to the view.
        /// </summary>
        public string ScriptKey
        {
            get { return this.scriptKey; }
            set { this.scriptKey = value; }
        }

        /// <summary>
        /// Raises PropertyChanged with an empty name after every assignment, even an unchanged one,
        /// so WPF re-reads every bound property of this row.
        /// </summary>
        private void setProperty<T>(ref T fields, T value)
        {
            fields = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }

        public string ScriptTitle
        {
            get { return this.scriptTitle; }
            set { this.setProperty(ref this.scriptTitle, value); }
        }
        public string ScriptContent
        {
            get { return this.scriptContent; }
            set { this.setProperty(ref this.scriptContent, value); }
        }
        public bool DeleteStatus
        {
            get { return this.deleteStatus; }
            set { this.setProperty(ref this.deleteStatus, value); }
        }

        /// <summary>
        /// The button text and ScriptContentViewStatus are separate properties, and nothing here
        /// keeps them in step. Code that toggles the content view must set both.
        /// </summary>
        public string ScriptContentViewButton
        {
            get { return this.scriptContentViewButton; }
            set { this.setProperty(ref this.scriptContentViewButton, value); }
        }

        public Visibility ScriptContentViewStatus
        {
            get { return this.scriptContentViewStatus; }
            set { this.setProperty(ref this.scriptContentViewStatus, value); }
        }

        /// <summary>
        /// Both command properties are plain assignments without notification, so they should be
        /// set before the row is bound.
        /// </summary>
        public ICommand Command_ScriptContent_View
        {
            get { return this.command_ScriptContent_View; }
            set { this.command_ScriptContent_View = value; }
        }

        public ICommand Command_SelectedScript_DeleteCheck
        {
            get { return this.command_SelectedScript_DeleteCheck; }
            set { this.command_SelectedScript_DeleteCheck = value; }
        }
    }
}
