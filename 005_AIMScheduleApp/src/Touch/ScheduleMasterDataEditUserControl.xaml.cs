/*
 * Edits one schedule from a master set of schedules and saves the whole set to schedule.xml. The
 * host passes in the master dictionary and script lists, wires its grid callbacks through
 * GridChange, attaches a remote agent and calls SetScheduleData, which binds the schedule's events
 * to the list box. New, edit and copy commands each build a ScheduleEventEditUserControl from the
 * schedule, column map, agent and offset, then hand it to the host to show. Delete and close pass
 * their handlers to a host callback instead of acting at once. A save writes the edited events
 * back into the master dictionary, rebuilds the file from it and reports the mode to the host.
 */
using AIM.ScheduleApp.DataViews;
using IXTERIX.Scheduling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace AIM.ScheduleApp.Touch
{
	/// <summary>
	/// ScheduleMasterDataEditUserControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ScheduleMasterDataEditUserControl : System.Windows.Controls.UserControl
	{
		public ScheduleMasterDataEditUserControl(Dictionary<string, ObservableCollection<ScheduleInfoView>> master,
			Dictionary<string, List<IXTERIX.Scripting.Script>> scriptList)
		{
			// The dictionary is kept by reference, so when SaveMasterSchedule writes the edited
			// events back, the caller's dictionary changes too.
			_master = master;
			_scriptList = scriptList;
			InitializeComponent();
		}
		CollectionViewSource _collectionViewSchedule;
		Action<bool, Action<object, ExecutedRoutedEventArgs>, string> _controlGridVisible;
		Action<object, string, ObservableCollection<ScheduleInfoView>> _collapsedScheduleCancelUserControlGrid;
		/// <summary>
		/// Starts as "masterEdit" and becomes "ExitMasterEdit" when the save command runs with
		/// event args; nothing here sets it back, and Create_CopyEvent passes it on.
		/// </summary>
		string mode = "masterEdit";

		Action _stayScheduleEventEdit;

		IRemotePlayAgent _iRemote;
		/// <summary>
		/// Column map from the remote agent; it stays null until the GetColumnItems callback
		/// supplies it, and it is passed to each event editor as it is.
		/// </summary>
		Dictionary<String, int> _columns;

		Action<ScheduleEventEditUserControl> _visibleUserControlGrid;
		/// <summary>
		/// The schedule being edited: its key names an entry in _master, and its value is the
		/// collection the list box shows.
		/// </summary>
		KeyValuePair<string, ObservableCollection<ScheduleInfoView>> _schedule;
		public KeyValuePair<string, ObservableCollection<ScheduleInfoView>> _edittedSchedule;
		Dictionary<string, ObservableCollection<ScheduleInfoView>> _master;
		Dictionary<string, List<IXTERIX.Scripting.Script>> _scriptList;
		/// <summary>
		/// Read only when reading a schedule's first offset throws during a save.
		/// </summary>
		public static List<AssembleScheduleFile.ScheduleOffsetList> offsetlist;
		public void SetScheduleData(KeyValuePair<string,
			ObservableCollection<ScheduleInfoView>> schedules)
		{
			_schedule = schedules;

			ViewScheduleList(_schedule);

			// Columns are fetched only if Attach ran before this call; otherwise _columns keeps
			// its earlier value.
			if (_iRemote != null)
			{
				_iRemote.GetColumnItems((result) =>
				{
					_columns = result;
				}
				);
			}
		}

		Action<bool, Action<object, ExecutedRoutedEventArgs>, string> _masterEditControlGridCollapsed;

		public void GridChange(
			Action<bool, Action<object, ExecutedRoutedEventArgs>, string> controlGridVisible,
			Action<bool, Action<object, ExecutedRoutedEventArgs>, string> masterEditControlGridCollapsed,
			Action<object, string, ObservableCollection<ScheduleInfoView>> collapsedScheduleCancelUserControlGrid,
			Action stayScheduleEventEdit,
			Action<ScheduleEventEditUserControl> visibleUserControlGrid)
		{
			_controlGridVisible = controlGridVisible;
			_masterEditControlGridCollapsed = masterEditControlGridCollapsed;
			_collapsedScheduleCancelUserControlGrid = collapsedScheduleCancelUserControlGrid;
			_stayScheduleEventEdit = stayScheduleEventEdit;
			_visibleUserControlGrid = visibleUserControlGrid;
		}

		public void ViewScheduleList(KeyValuePair<string,
			ObservableCollection<ScheduleInfoView>> schedule)
		{
			// A passed schedule replaces the held one only when it has the same non-empty key; any
			// other schedule is ignored and the current one is bound again.
			if (!String.IsNullOrEmpty(schedule.Key))
			{
				if (schedule.Key == _schedule.Key)
				{
					_schedule = schedule;
				}
			}
			_collectionViewSchedule =
						(CollectionViewSource)Resources["ScheudleViewSource"];

			_collectionViewSchedule.Source = _schedule.Value;

			// Lets the bound collection be changed from other threads under a lock; each call
			// creates a new lock object.
			BindingOperations.EnableCollectionSynchronization(_schedule.Value,
						new object());
		}

		#region EventEventArgs

		private void ScheduleEventListBox_SelectionChanged(object sender,
			System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (ScheduleEventListBox.SelectedItem != null)
			{
				ScheduleInfoView selectedItem = (ScheduleInfoView)ScheduleEventListBox.SelectedItem;
			}
		}

		#endregion

		#region CommandEventArgs

		private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Close doesn't save by itself: it passes the save handler to the host callback, so a
			// save happens only if that callback calls it.
			_masterEditControlGridCollapsed(true, CommandBinding_SaveExecuted, "");
		}

		private void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Only a real command call (non-null args) switches the mode to exit; a call with null
			// args keeps the current mode.
			if (e != null)
				mode = "ExitMasterEdit";

			SaveMasterSchedule();

			// The host gets the mode and events even if the save failed, because a failure only
			// shows a warning.
			_collapsedScheduleCancelUserControlGrid(null, mode, _schedule.Value);
		}

		private void CommandBinding_SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		private string GetScheduleFilePath()
		{
			string scheduleFilePath;
			// A schedule.xml directly in the schedule folder takes precedence; only when there is
			// none is <folder>/primary/schedule.xml used.
			if (Directory.GetFiles(Constz.Folder.Schedule, "schedule.xml").Length == 0)
			{
				scheduleFilePath = Path.Combine(Path.Combine(Constz.Folder.Schedule, "primary")
					, "schedule.xml");
			}
			else
			{
				scheduleFilePath = Path.Combine(Constz.Folder.Schedule, "schedule.xml");
			}
			return scheduleFilePath;
		}
		/// <summary>
		/// Rebuilds the whole file from _master on every save; if a schedule's element throws, the
		/// save is abandoned with a warning and the existing file is kept.
		/// </summary>
		private void SaveMasterSchedule()
		{
			string scheduleFilePath = GetScheduleFilePath();

			// The edited events are written back only if _master already holds the key, so a
			// schedule missing from _master is neither added nor saved.
			for (int i = 0; i < _master.Count; i++)
			{
				if (_master.ElementAt(i).Key == _schedule.Key)
				{
					_master[_schedule.Key] = _schedule.Value;
				}
			}

			XDocument document = new XDocument(
				new XDeclaration("1.0", "utf-8", null),
				new object[0]);

			XElement aim = new XElement(
				"aim",
				new object[0]);

			foreach (var schedule in _master)
			{
				try
				{
					XElement element = new XElement("schedules", "");

					element.SetAttributeValue("name", schedule.Key);
					// The offset comes from the first event's Offset, or from Settings.Offset for
					// an empty schedule; if that throws, it comes from the matching offsetlist
					// entry. If that lookup also throws, the outer catch ends the save.
					string first = "00:00";
					try
					{
						if (schedule.Value.Count() > 0)
                        {
							first = schedule.Value.FirstOrDefault().Offset;
						}
						else
						{
							first = Settings.Offset;
						}
					}
					catch 
					{
						first = offsetlist.FirstOrDefault(n => n._name == schedule.Key)._offset;
					}
					element.SetAttributeValue("offset", first);
					if (schedule.Value.Count > 0)
					{
						string lang = "";
						// The language is the part of the first event's key before the first '_',
						// so "ja_x_y" gives "ja"; the variable keys below use it as a prefix.
						lang = schedule.Value.FirstOrDefault().Key.Split('_')[0];

						foreach (var s in schedule.Value)
						{
							XElement eventElement = new XElement("schedule", "");
							// ToLongTimeString follows the current culture, so the written time
							// text depends on the machine's settings.
							eventElement.SetAttributeValue("time", s.StartDate.ToLongTimeString());
							eventElement.SetAttributeValue("scriptkey", s.Key);
							var keys = s.Key.Split('_');
							// The title is the third "_"-separated part of the script key; a
							// shorter key gets an empty title, as the touch plug-in writes it.
							eventElement.SetAttributeValue("title", keys.Length > 2 ? keys[2] : "");

							eventElement.SetAttributeValue("langs", s.Lang);

							eventElement.SetAttributeValue("repeat", s.Repeat);
							eventElement.SetAttributeValue("interval", s.TimeSpan);
							if (s.FixedBusiness != null)
							{
								for (int k = 0; k < s.FixedBusiness.Data.Count; k++)
								{
									var value = s.FixedBusiness.Data.ElementAt(k).Value;
									// A time (a DateTime) is written as "H:mm", which the loader splits at ':'.
									if (value is DateTime)
									{
										value = value.ToString("H:mm", System.Globalization.CultureInfo.InvariantCulture);
									}
									var variable = new XElement("variable", value);
									var v = s.FixedBusiness.Data.ElementAt(k).Key;

									// Keys without a time or numeric marker get the schedule's
									// language prefix once; for lang "ja" a key "駅名" is written as
									// "ja_駅名", and a loaded "ja_駅名" stays as it is.
									if (v.IndexOf("時刻") < 0 && v.IndexOf("time.") < 0 && v.IndexOf("numeric") < 0 && v.IndexOf("数値") < 0 && !v.StartsWith(lang + "_"))
									{
										v = lang + "_" + v;
									}
									else if (v.IndexOf("time.") >= 0)
									{
										// A "time." key becomes "時刻" plus everything from its
										// first '#', so "time.start#2" gives "時刻#2"; a key without
										// '#' becomes just "時刻".
										int length = v.IndexOf("#");
										string counter = "";
										if (length >= 0)
                                        {
											counter = v.Substring(length);
										}
										v = "時刻" + counter;
									}
									else if (v.IndexOf("numeric") >= 0)
                                    {
										// Numeric keys are renamed the same way, so "numeric#1"
										// gives "数値#1".
										int length = v.IndexOf("#");
										string counter = "";
										if (length >= 0)
										{
											counter = v.Substring(length);
										}
										v = "数値" + counter;
									}
									else if (v.IndexOf("数値") >= 0)
									{
										// A loaded key carries its digit count: "数値_2" is written as
										// key "数値" with digit "2".
										variable.SetAttributeValue("digit", v.Substring(v.LastIndexOf('_') + 1));
										v = v.Substring(0, v.LastIndexOf('_'));
									}
									// Keys that already contain 時刻, or that carry the language
									// prefix without a marker, match no branch above and are
									// written unchanged.
									variable.SetAttributeValue("key", v);

									eventElement.Add(variable);
								}
							}

							element.Add(eventElement);
						}
					}
					aim.Add(element);
				}
				catch (Exception ex)
                {
					MessageBox.Show(ex.Message, "マスタースケジュール保存失敗",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}

			document.Add(aim);

			try
			{
				// Only a complete document reaches this point, because a failure while building
				// any schedule returns earlier.
				document.Save(scheduleFilePath);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "マスタースケジュール保存失敗",
						MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		private void Create_NewEvent(object sender, ExecutedRoutedEventArgs e)
		{
			Console.WriteLine("スケジュールイベント新規");
			// A new event gets no list box, unlike edit and copy; the offset is the one from the
			// last SetOffsetTime call.
			ScheduleEventEditUserControl eventEditor = 
				new ScheduleEventEditUserControl(_masterEditControlGridCollapsed, 
					_collapsedScheduleCancelUserControlGrid, _scriptList, null, _columns, _iRemote, _offset);
			if (eventEditor != null)
			{
				eventEditor.SelectMasterScheduleValue(_schedule.Value);

				eventEditor.ModeStatus("masterEdit");
				_visibleUserControlGrid(eventEditor);
			}
		}

		private void Can_CopyEvent(object sender, CanExecuteRoutedEventArgs e)
		{
			if (ScheduleEventListBox != null)
			{
				if (ScheduleEventListBox.SelectedItem != null)
				{
					// Copy is enabled only for a selected event whose Notify is not this text; if
					// CanExecute is left unset, the command stays disabled.
					if ((ScheduleEventListBox.SelectedItem as ScheduleInfoView).Notify != "放送内容取得不可")
					{
						e.CanExecute = true;
					}
				}
			}
		}
		private void Can_EditEvent(object sender, CanExecuteRoutedEventArgs e)
		{
			if (ScheduleEventListBox != null)
			{
				if (ScheduleEventListBox.SelectedItem != null)
				{
					e.CanExecute = true;
				}
			}
		}
		ScheduleInfoView _oldEvent;
		private void Do_EditEvent(object sender, ExecutedRoutedEventArgs e)
		{
			// The selection is matched by reference among the schedule's events, so the editor
			// gets the instance held in the collection.
			_oldEvent = _schedule.Value.FirstOrDefault(n => n == (ScheduleInfoView)ScheduleEventListBox.SelectedItem);
			Console.WriteLine("スケジュールイベント変更");
			// An event with the "放送内容取得不可" notify can't be edited in place, so it opens the
			// new-event editor instead.
			if (_oldEvent.Notify != "放送内容取得不可")
			{
				ScheduleEventEditUserControl eventEditor =
				new ScheduleEventEditUserControl(_masterEditControlGridCollapsed,
					_collapsedScheduleCancelUserControlGrid, _scriptList, ScheduleEventListBox, _columns, _iRemote, _offset);
				if (eventEditor != null)
				{
					eventEditor.SelectMasterScheduleValue(_schedule.Value);

					eventEditor.ModeStatus("masterDoEdit");
					eventEditor.FromMasterEditEvent(_oldEvent);
					_visibleUserControlGrid(eventEditor);
				}
			}
			else
            {
				Create_NewEvent(sender, e);
			}


		}

		private void Create_CopyEvent(object sender, ExecutedRoutedEventArgs e)
        {
			Console.WriteLine("スケジュールイベントコピー");
			ScheduleEventEditUserControl eventEditor =
												new ScheduleEventEditUserControl(_masterEditControlGridCollapsed,
													_collapsedScheduleCancelUserControlGrid, _scriptList, ScheduleEventListBox, _columns, _iRemote, _offset);
			if (eventEditor != null)
			{
				eventEditor.SelectMasterScheduleValue(_schedule.Value);

				// Uses the current mode, so a copy made after a command-driven save passes
				// "ExitMasterEdit" instead of "masterEdit".
				eventEditor.ModeStatus(mode);
				// Copies the currently selected event.
				eventEditor.FromMasterEditEvent((ScheduleInfoView)ScheduleEventListBox.SelectedItem);
				_visibleUserControlGrid(eventEditor);
			}
		}
		public void Attach(IRemotePlayAgent iRemote)
		{
			// Must run before SetScheduleData for the column map to be fetched.
			_iRemote = iRemote;
		}
        private void DeleteCheckBoxAll_Checked(object sender, RoutedEventArgs e)
        {
			bool isChecked = DeleteCheckBoxAll.IsChecked == true;
			var items = ScheduleEventListBox.Items.Cast<ScheduleInfoView>().ToArray();
			if (items != null)
			{
				// Select runs the setter on each item and ToArray forces it to run; an unchecked
				// or indeterminate box clears every flag.
				var _ = items.Select(n => n.Delete = isChecked).ToArray();
			}
		}

		private void DeleteButton_Checked(object sender, RoutedEventArgs e)
		{
			if (_schedule.Value != null)
			{
				// Loops over a snapshot, because removing items from the ObservableCollection
				// while enumerating it would throw.
				foreach (var item in _schedule.Value.ToArray())
				{
					if (item.Delete)
					{
						_schedule.Value.Remove(item);
					}
				}
			}
		}
		DateTime _offset;
		public void SetOffsetTime(DateTime offset)
        {
			// Only editors created after this call get the new offset.
			_offset = offset;
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
			if (_schedule.Value != null)
            {
				// Delete is enabled while at least one event is flagged.
				if (_schedule.Value.ToArray().FirstOrDefault(n => n.Delete) != null)
				{ 
				e.CanExecute = true;
				}
			}
		}

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
			// The removal is passed to the host callback as Delete_Executed2; events are removed
			// only when that callback calls it.
			_masterEditControlGridCollapsed(true, Delete_Executed2, "");
		}
        private void Delete_Executed2(object sender, ExecutedRoutedEventArgs e)
        {
			// The handler ignores its arguments, so nulls are enough.
			DeleteButton_Checked(null, null);
		}

	}
}
