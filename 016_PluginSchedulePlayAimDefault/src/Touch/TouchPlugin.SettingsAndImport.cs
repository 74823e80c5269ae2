/*
 * Keeps the plugin's day-change offsets per schedule in step between memory and the schedule file,
 * maintains the plugin's XML settings file under the program data folder, and runs schedule
 * import. For offsets, ScheduleOffsetEdit hands the current name-to-offset pairs to the host
 * editor with SaveScheduleOffset as the callback; that callback writes offset attributes into the
 * schedule file and, once the file is saved, ChangeOffsetList rebuilds
 * _scheduleData._scheduleOffsetList. SaveSetting and ConfirmSetting update or add setting elements
 * in place, and fall back to InitializeSetting, which rewrites the whole file from _settings,
 * _langlist and Settings defaults. Import asks the host for a mode, ImportSchedule picks files by
 * dialog, stops playback and records the directory, then ImportStart runs LoadScheduleList on a
 * thread-pool task while the dispatcher shows the progress overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Exceptions;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Plugin;
using MELDARIA.DotNetHelper;
using Forms = System.Windows.Forms;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// タッチプラグインエントリクラス
    /// </summary>
    public partial class TouchPlugin
        : PluginBase
        , ITouchPlugin
    {
        /// <summary>
        /// 運用時表記変更リストをスケジュールファイルに反映
        /// </summary>
        /// <param name="scheduleNameDic">スケジュールデータ</param>
        private void ApplyOffsetList(Dictionary<string, string> scheduleNameDic)
        {
            // The list is rebuilt only from the dictionary's keys that already exist in the offset
            // list, so unknown keys are ignored and old entries missing from the dictionary are
            // dropped; e.g. old [A:"03:00", B:"04:00"] with map {A→C, X→Y} becomes [C:"03:00"].
            List<AssembleScheduleFile.ScheduleOffsetList> newList = new List<AssembleScheduleFile.ScheduleOffsetList>();
            // With no schedule data loaded nothing is changed and the built list is discarded.
            if (this._scheduleData != null)
            {
                foreach (KeyValuePair<string, string> item in scheduleNameDic)
                {
                    //旧..._scheduleDataに存在したkey名を存在しなかえればnewdicに保存しない
                    if (this._scheduleData._scheduleOffsetList.Any(n => n._name == item.Key))
                    {
                        // A renamed entry takes the new name; either way the offset is copied from
                        // the entry found under the old name.
                        if (item.Key != item.Value)
                        {
                            // FirstOrDefault cannot return null here because the Any check above
                            // already found a match.
                            newList.Add(new AssembleScheduleFile.ScheduleOffsetList(item.Value, this._scheduleData._scheduleOffsetList.FirstOrDefault(n => n._name == item.Key)._offset));
                        }
                        else
                        {
                            newList.Add(new AssembleScheduleFile.ScheduleOffsetList(item.Key, this._scheduleData._scheduleOffsetList.FirstOrDefault(n => n._name == item.Key)._offset));
                        }
                    }
                }

                //新..._scheduleDataを再生成
                this._scheduleData._scheduleOffsetList = newList;
            }
        }

        /// <summary>
        /// 運用時表記変更用画面表示
        /// </summary>
        private void ScheduleOffsetEdit()
        {
            if (this._scheduleData != null)
            {
                // An empty dictionary is used when the list is null, so the host editor still
                // receives a dictionary; ToDictionary throws ArgumentException if two entries
                // share a _name.
                var tmpoffsetdic = new Dictionary<string, string>();
                if (this._scheduleData._scheduleOffsetList != null)
                {
                    tmpoffsetdic = this._scheduleData._scheduleOffsetList.ToDictionary(n => n._name, n => n._offset);
                }
                // The host calls this back with the edited name-to-offset dictionary.
                var actsave = new Action<System.Collections.Generic.Dictionary<string, string>>(this.SaveScheduleOffset);
                _host.ScheduleOffsetEdit(tmpoffsetdic, actsave);
            }
        }

        /// <summary>
        /// 日替わり時刻変更をファイルに保存
        /// </summary>
        /// <param name="offsetdic">日替わり時刻</param>
        private void SaveScheduleOffset(System.Collections.Generic.Dictionary<string, string> offsetdic)
        {
            // A null dictionary leaves both the file and the in-memory list unchanged.
            if (offsetdic != null)
            {
                string filepath;
                XElement doc;
                try
                {
                    // A failure to resolve the path or to load the XML shows a warning and returns
                    // before any change is made.
                    filepath = this.GetScheduleFilePath(null);
                    doc = XElement.Load(filepath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "日替わり時刻保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                foreach (KeyValuePair<string, string> item in offsetdic)
                {
                    // Only direct "schedules" children of the root are searched, matched on their
                    // name attribute; keys without a matching element are skipped.
                    XElement element = doc.Elements("schedules").Where(p => (string)p.Attribute("name") == item.Key).FirstOrDefault();

                    if (element != null)
                    {
                        try
                        {
                            // When the element has no offset attribute, Attribute returns null and
                            // setting Value throws, so the catch adds a new attribute instead.
                            element.Attribute("offset").Value = item.Value;
                        }
                        catch
                        {
                            XAttribute attr = new XAttribute("offset", item.Value);
                            element.Add(attr);
                        }
                    }
                }

                try
                {
                    // The in-memory list is updated only after the save succeeds, so on a save
                    // failure memory keeps the old offsets, matching the unchanged file.
                    doc.Save(filepath);
                    this.ChangeOffsetList(offsetdic);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "日替わり時刻保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// 日替わり時刻リスト変更
        /// </summary>
        /// <param name="offsetdic">日替わり時刻情報</param>
        private void ChangeOffsetList(System.Collections.Generic.Dictionary<string, string> offsetdic)
        {
            // Keeps only names already in the list and gives each the edited value; e.g. list
            // [A:"03:00", B:"04:00"] with {A:"05:00"} becomes [A:"05:00"].
            List<AssembleScheduleFile.ScheduleOffsetList> newList = new List<AssembleScheduleFile.ScheduleOffsetList>();
            if (this._scheduleData != null)
            {
                foreach (KeyValuePair<string, string> item in offsetdic)
                {
                    if (this._scheduleData._scheduleOffsetList.Any(n => n._name == item.Key))
                    {
                        newList.Add(new AssembleScheduleFile.ScheduleOffsetList(item.Key, item.Value));
                    }
                }

                //新..._scheduleDataを再生成
                this._scheduleData._scheduleOffsetList = newList;
            }
        }

        /// <summary>
        /// 設定モード情報保存
        /// </summary>
        /// <param name="attrName">属性</param>
        /// <param name="name">内容</param>
        private void SaveSetting(string attrName, string name)
        {
            //設定ファイルあり
            string settingPath = Path.Combine(Constz.Folder.ProgramData, @"Plugins\Plugin.SchedulePlay.AimDefault\Plugin.SchedulePlay.AimDefault.setting");

            // A missing file is created from scratch with the given value instead of being edited.
            if (File.Exists(settingPath))
            {
                try
                {
                    // Any failure while loading or navigating, including a missing settings
                    // element, falls to the outer catch and regenerates the file.
                    XElement doc = XElement.Load(settingPath);
                    XElement settings = doc.Element("settings");
                    XElement element = settings.Elements("setting").Where(p => (string)p.Attribute("name") == attrName).FirstOrDefault();

                    if (element != null)
                    {
                        try
                        {
                            // Errors writing the value are ignored and the document is still
                            // saved.
                            element.WriteInnerXml(name);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        XElement newelement = new XElement("setting");
                        XAttribute attr = new XAttribute("name", attrName);
                        newelement.Add(attr);
                        newelement.WriteInnerXml(name);
                        // A new setting is preceded by its description comment from _settings; an
                        // attrName that is not a key there throws and ends in InitializeSetting
                        // through the outer catch.
                        settings.Add(new XComment(this._settings[attrName]));
                        settings.Add(newelement);
                    }

                    try
                    {
                        doc.Save(settingPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, string.Format("設定：{0}の保存に失敗しました。", attrName), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch
                {
                    // Regenerating passes the value on, so in the new file it appears under both
                    // OperationScheduleName and ScheduleOperation.
                    this.InitializeSetting(name);
                }
            }
            else
            {
                this.InitializeSetting(name);
            }
        }

        /// <summary>
        /// ファイル初期作成
        /// </summary>
        /// <param name="name">設定値</param>
        private void InitializeSetting(string name)
        {
            string settingsFile = Path.Combine(Constz.Folder.ProgramData, @"Plugins\Plugin.SchedulePlay.AimDefault\Plugin.SchedulePlay.AimDefault.setting");
            // Builds the document as an aim root holding a common section with format and version
            // attributes, then a settings element.
            XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            XElement xe_aim = new XElement("aim");
            XElement xe_commonsection = new XElement("common", null);
            xe_commonsection.SetAttributeValue("format", "SettingData");
            xe_commonsection.SetAttributeValue("version", "1.0.0");
            xe_aim.AddFirst(xe_commonsection);
            XElement xe_settings = new XElement("settings", "");

            xe_aim.Add(xe_settings);
            XElement xe_setting;

            // Each _settings entry adds its description comment followed by its setting element,
            // in dictionary order; keys not named in the switch get only the comment.
            foreach (KeyValuePair<string, string> item in this._settings)
            {
                xe_settings.Add(new XComment(item.Value));

                switch (item.Key)
                {
                    // Languages is stored as a nested dictionary of entry/key/value elements built
                    // from _langlist rather than as text.
                    case "Languages":
                        xe_setting = new XElement("setting");
                        xe_setting.SetAttributeValue("name", item.Key);
                        XElement dic = new XElement("dictionary");

                        foreach (KeyValuePair<string, string> value in this._langlist)
                        {
                            dic.Add(new XElement("entry", new XElement("key", value.Key), new XElement("value", value.Value)));
                        }

                        xe_setting.Add(dic);
                        xe_settings.Add(xe_setting);
                        break;
                    // Both names take the passed value, which is empty when called from
                    // ConfirmSetting.
                    case "OperationScheduleName":
                    case "ScheduleOperation":
                        xe_setting = new XElement("setting", name);
                        xe_setting.SetAttributeValue("name", item.Key);
                        xe_settings.Add(xe_setting);
                        break;
                    case "Offset":
                        xe_setting = new XElement("setting", Settings.Offset.Value);
                        xe_setting.SetAttributeValue("name", item.Key);
                        xe_settings.Add(xe_setting);
                        break;
                    case "TestOperation":
                        // A null or empty default produces a setting element with no content.
                        if (string.IsNullOrEmpty(Settings.TestOperation.Value))
                        {
                            xe_setting = new XElement("setting", null);
                        }
                        else
                        {
                            xe_setting = new XElement("setting", Settings.TestOperation.Value);
                        }

                        xe_setting.SetAttributeValue("name", item.Key);
                        xe_settings.Add(xe_setting);
                        break;
                    case "Repeats":
                        xe_setting = new XElement("setting", Settings.Repeats.Value);
                        xe_setting.SetAttributeValue("name", item.Key);
                        xe_settings.Add(xe_setting);
                        break;
                    case "Intervals":
                        xe_setting = new XElement("setting", Settings.Intervals.Value);
                        xe_setting.SetAttributeValue("name", item.Key);
                        xe_settings.Add(xe_setting);
                        break;
                }
            }

            xDoc.Add(xe_aim);

            try
            {
                // A save failure is reported by a warning only; no retry follows.
                xDoc.Save(settingsFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "設定ファイル保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// マスタファイルの存在を確認し無ければ生成
        /// </summary>
        private void ConfirmSetting()
        {
            //設定ファイルあり
            string settingPath = Path.Combine(Constz.Folder.ProgramData, @"Plugins\Plugin.SchedulePlay.AimDefault\Plugin.SchedulePlay.AimDefault.setting");

            // An existing file is repaired in place: each setting named in _settings that is
            // absent is appended with its comment and default value.
            if (File.Exists(settingPath))
            {
                try
                {
                    XElement doc = XElement.Load(settingPath);
                    XElement settings = doc.Element("settings");

                    foreach (KeyValuePair<string, string> item in this._settings)
                    {
                        XElement element = settings.Elements("setting").Where(p => (string)p.Attribute("name") == item.Key).FirstOrDefault();

                        if (element != null)
                        {
                            try
                            {
                                // Languages is skipped because it holds a nested dictionary; the
                                // other settings are rewritten from their own text value.
                                if (item.Key != "Languages")
                                {
                                    element.WriteInnerXml(element.Value);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            XElement newelement = new XElement("setting");
                            XAttribute attr = new XAttribute("name", item.Key);
                            settings.Add(new XComment(item.Value));
                            newelement.Add(attr);

                            // A missing Languages element matches no case, so it is appended with
                            // only its name attribute and no dictionary.
                            switch (item.Key)
                            {
                                case "OperationScheduleName":
                                case "TestOperation":
                                    newelement.WriteInnerXml(string.Empty);
                                    break;
                                case "Offset":
                                    newelement.WriteInnerXml(Settings.Offset.Value);
                                    break;
                                case "Repeats":
                                    newelement.WriteInnerXml(Settings.Repeats.Value);
                                    break;
                                case "Intervals":
                                    newelement.WriteInnerXml(Settings.Intervals.Value);
                                    break;
                                case "ScheduleOperation":
                                    newelement.WriteInnerXml(Settings.ScheduleOperation.Value);
                                    break;
                            }

                            settings.Add(newelement);
                        }
                    }

                    try
                    {
                        doc.Save(settingPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "現在選択された運用スケジュール名の保存に失敗しました。", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch
                {
                    // An unreadable file or one without a settings element is replaced by a
                    // freshly generated file with empty schedule names.
                    this.InitializeSetting(string.Empty);
                }
            }
            else
            {
                this.InitializeSetting(string.Empty);
            }
        }

        /// <summary>
        /// スケジュールインポートモード選択
        /// </summary>
        private void Import()
        {
            // The confirm control is hidden before the host shows its mode selection, which calls
            // ImportSchedule with the chosen mode string.
            this._importConfirmUserControl.Visibility = System.Windows.Visibility.Hidden;
            var act = new System.Action<System.String>(this.ImportSchedule);
            _host.ScheduleImportSelect(act);
        }

        /// <summary>
        /// スケジュールインポート
        /// </summary>
        /// <param name="mode">インポートモード</param>
        private void ImportSchedule(string mode) 
        {
            // Only "FileSelection" and "FolderSelection" are handled; any other mode does nothing.
            if (mode == "FileSelection")
            {
                string[] fileNames;
                // The last import directory is read back from the profile, with an empty default
                // when none is stored.
                string settingpath = ProfileHelper.GetProfileString("AIM.ScheduleApp", "Settings", "ScheduleImportPath", string.Empty);

                try
                {
                    Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
                    ofd.DefaultExt = "xml";
                    ofd.Multiselect = true;
                    ofd.InitialDirectory = settingpath;
                    // A missing or empty stored path makes the dialog open on the desktop.
                    if (!Directory.Exists(ofd.InitialDirectory))
                    {
                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }

                    if (ofd.ShowDialog() == Forms.DialogResult.OK)
                    {
                        // Playback is stopped, the schedule switch turned off and the host told an
                        // import is running before any file is read.
                        if (this._isNowPlaying == true)
                        {
                            this.ScheduleStop();
                        }
                        this.ScheduleListUi.ScheduleONStatus = false;
                        this._host.NotifyImportStatus(true);

                        fileNames = ofd.FileNames;
                        // FileName is the first selected file, so its directory is remembered for
                        // the next import.
                        settingpath = Path.GetDirectoryName(ofd.FileName);
                        ofd.InitialDirectory = settingpath;
                        ProfileHelper.WriteProfileString("AIM.ScheduleApp", "Settings", "ScheduleImportPath", settingpath);

                        if (fileNames != null)
                        {
                            AssembleScheduleFile sf = new AssembleScheduleFile(fileNames, this._langlist);
                            // ImportStart returns at its first await, so the overlay below is
                            // queued while loading continues in the background.
                            this.ImportStart(sf);
                        }

                        //スケジュールファイル読込中画面初期化
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            //スケジュールファイル読込中画面
                            this._importingprogressUserControl.ImportStatusMessage.Text = "インポート中";
                            // The overlay is shown through BeginInvoke on the UI dispatcher; any
                            // exception in this branch is caught and dropped without a message.
                            this._host.ShowRegisterd(this, "Overlay", this._importingprogressUserControl);
                        }), null);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else if (mode == "FolderSelection")
            {
                try
                {
                    string settingpath = ProfileHelper.GetProfileString("AIM.ScheduleApp", "Settings", "ScheduleImportPath", string.Empty);

                    Forms.FolderBrowserDialog fbd = new Forms.FolderBrowserDialog();
                    fbd.SelectedPath = settingpath;
                    Forms.DialogResult dr = fbd.ShowDialog();

                    // Cancel is turned into None, so only an OK result goes on to import.
                    if (dr == Forms.DialogResult.Cancel)
                    {
                        dr = Forms.DialogResult.None;
                    }
                    if (!Directory.Exists(fbd.SelectedPath))
                    {
                        fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }

                    if (dr == Forms.DialogResult.OK)
                    {
                        if (this._isNowPlaying == true)
                        {
                            this.ScheduleStop();
                        }
                        this.ScheduleListUi.ScheduleONStatus = false;
                        this._host.NotifyImportStatus(true);

                        // Only .xml files directly in the chosen folder are collected; subfolders
                        // are not searched.
                        string[] fileNames = Directory.GetFiles(fbd.SelectedPath, "*.xml");
                        ProfileHelper.WriteProfileString("AIM.ScheduleApp", "Settings", "ScheduleImportPath", fbd.SelectedPath);

                        // For an empty folder the FileException is thrown and caught locally only
                        // so it can be written to the log, after which the overlay shows the
                        // failure text.
                        if (fileNames.Count() == 0)
                        {
                            try
                            {
                                throw new FileException(LogLevel.Error, 6011, string.Format("インポートに失敗しました。インポートに指定したフォルダが空です。"), fbd.SelectedPath, null);
                            }
                            catch (BaseException ex)
                            {
                                Log.WriteException(ex);
                            }

                            //スケジュールファイル読込中画面初期化
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //スケジュールファイル読込中画面
                                this._importingprogressUserControl.ImportStatusMessage.Text = "　　　 インポート失敗\r\nアプリケーションを終了します。";
                                
                                this._host.ShowRegisterd(this, "Overlay", this._importingprogressUserControl);
                                this._importingprogressUserControl.ImportFinish(true);
                                // Makes WPF re-query CanExecute on commands so controls bound to
                                // the overlay's state refresh.
                                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                            }), null);
                        }
                        else
                        {
                            // Import then follows the same path as file selection, with the
                            // selected folder stored as the next starting path.
                            AssembleScheduleFile sf = new AssembleScheduleFile(fileNames, this._langlist);
                            this.ImportStart(sf);

                            //スケジュールファイル読込中画面初期化
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //スケジュールファイル読込中画面
                                this._importingprogressUserControl.ImportStatusMessage.Text = "インポート中";
                                this._host.ShowRegisterd(this, "Overlay", this._importingprogressUserControl);
                            }), null);
                        }
                    }
                    else
                    {
                        // Any result other than OK leaves playback and the schedule state
                        // untouched.
                        dr = Forms.DialogResult.None;
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                        }), null);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// スケジュールインポート
        /// </summary>
        /// <param name="data">スケジュールデータファイル</param>
        private async void ImportStart(AssembleScheduleFile data)
        {
            // Being async void, the caller cannot await the load or catch its exceptions;
            // LoadScheduleList runs on a thread-pool thread, off the UI thread.
            await Task.Run(() =>
            {
                this.DoWork(data);
            });
        }

        /// <summary>
        /// スケジュールインポート
        /// </summary>
        /// <param name="data">スケジュールデータファイル</param>
        private void DoWork(AssembleScheduleFile data)
        {
            // Loads the assembled schedule files into the plugin's schedule list.
            this.LoadScheduleList(data);
        }
    }
}
