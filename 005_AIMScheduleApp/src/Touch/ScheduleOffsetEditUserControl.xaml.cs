/*
 * Shows an hour box and a minute box for each schedule offset passed in and hands the edited
 * offsets back through a callback. The constructor reads a registry flag and turns each entry's
 * "H:M" offset into a four-column Grid tagged with the schedule name, plus a bound name record. It
 * then loads the XAML and binds to itself. Each box keeps only digits, resets out-of-range values
 * to 0 and, when the flag is on, opens the on-screen keyboard when pressed. OK finds each
 * schedule's grid and boxes again by their Tag strings and reports a new offset list in the same
 * order; Cancel reports null.
 */
using System; 
using System.Text.RegularExpressions;
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input; 
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using System.Collections.ObjectModel; 
using System.Collections.Generic; 
using System.Linq;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace AIM.ScheduleApp.Touch {
	/// <summary>スケジュールオフセット編集画面</summary>
	public partial class ScheduleOffsetEditUserControl : UserControl {
		/// <summary>
		/// Links a schedule to its grid. Name matches the grid's Tag, and the two box names match
		/// the Tags of its hour and minute boxes; OK reads the values back this way.
		/// </summary>
		public class ScheduleName {
			public string Name { get; set; }
			public string HourTextBoxName { get; set; }
			public string MinTextBoxName { get; set; }
		}

		/// <summary>スケジュール名</summary>
		public ObservableCollection<ScheduleName> ScheduleNameList { get; set; } = new ObservableCollection<ScheduleName>();

		/// <summary>時・分編集用Gridのコレクション</summary>
		public ObservableCollection<Grid> OffsetEditGrid { get; set; } = new ObservableCollection<Grid>();


		#region private field

		/// <summary>画面書き換え後のコールバック用関数</summary>
		private Action<List<AssembleScheduleFile.ScheduleOffsetList>> _callback;

		/// <summary>管理ファイルの情報</summary>
		private List<AssembleScheduleFile.ScheduleOffsetList> _list;

		/// <summary>自動的にキーボード表示するかどうか, ファイル読み込み時</summary>
		private bool _isAutoTabTip = false;


		/// <summary>キーボード表示関数</summary>
		private Action _openKeyboard;

		/// <summary>時間の入力判定用変数</summary>
		Regex hourReg = new Regex("^[0-9]*$");

		/// <summary>分の入力判定用変数</summary>
		Regex minReg = new Regex("^[0-9]*$");
		#endregion




		#region public method

		/// <summary>編集画面を開く</summary>
		/// <param name="list">管理ファイルの情報</param> 
		/// <param name="callback">コールバック関数</param>
		public ScheduleOffsetEditUserControl(List<AssembleScheduleFile.ScheduleOffsetList> list, Action<List<AssembleScheduleFile.ScheduleOffsetList>> callback, Action openKeyboard) {

			_list = list;           //スケジュール一覧画面からもらった値
			_callback = callback;   //スケジュール一覧画面
			_openKeyboard = openKeyboard;
			// The flag is read once here, so later registry changes only affect controls created
			// afterwards.
			_isAutoTabTip = GetAutoTabTipInRegistory();

			//View用のリスト
			ScheduleNameView();

			//Xaml書き込み
			InitializeComponent();



			//バインディング用
			DataContext = this;

		}

		
		/// <summary>
		/// Gives true only when the current user's EnableDesktopModeAutoInvoke value is the integer
		/// 1. A missing value, another type or any exception gives false.
		/// </summary>
		private bool GetAutoTabTipInRegistory() {
			try {
				//レジストリを調べて、自動表示するかどうか
				var enable = Registry.GetValue ("HKEY_CURRENT_USER\\Software\\Microsoft\\TabletTip\\1.7", "EnableDesktopModeAutoInvoke", null);
				if ( enable != null && enable is int ) {
					return (int)enable == 1;
				}
			} catch {
				//想定外のエラーの場合は、falseで返しておく
			}
			return false;
		}


		#endregion



		#region private method

		/// <summary>スケジュール名のView部分</summary>
		private void ScheduleNameView () {

			// A null list leaves both collections empty, and OK then reports an empty list.
			if ( _list != null ) {

				//全部回す
				foreach ( var file in _list ) {

					var scheduleName = file._name;

					//新規作成
					Grid grid = new Grid();

					//列数
					for ( int i = 0 ; i < 4 ; i++ ) {
						grid.ColumnDefinitions.Add(new ColumnDefinition());
					}

					grid.Tag = scheduleName;        //スケジュール名をTagつける

					//時・分に分割
					var offset = file._offset.Split(':');
					// The offset must contain a colon with integers on both sides. For example,
					// "07:05" gives 7 and 5, but a value with no colon or with non-digits makes
					// the index or int.Parse throw out of the constructor. Leading zeros are lost,
					// so the boxes show "7" and "5".
					int scheduleHour = int.Parse(offset[0]);
					int scheduleMin = int.Parse(offset[1]);



					//時間用TextBox
					TextBox hourTextBox = CreateTextBox(scheduleName + "_hour", scheduleHour);

					//分用TextBox
					TextBox minTextBox = CreateTextBox(scheduleName + "_min", scheduleMin);

					//「時」のTexelock部分
					TextBlock hourText = new TextBlock();
					hourText.Text = "時";
					hourText.Margin = new Thickness(0, 5, 0, 5);          //上下マージン


					//「分」のTextblock部分
					TextBlock minText = new TextBlock();
					minText.Text = "分";
					minText.Margin = new Thickness(0, 5, 0, 5);          //上下マージン


					// Children are added in this order but placed by the SetColumn calls below.
					// From left to right this gives the hour box, 時, the minute box, then 分.
					grid.Children.Add(hourTextBox);
					grid.Children.Add(hourText);
					grid.Children.Add(minTextBox);
					grid.Children.Add(minText);

					//最初のTextBoxは0番目の箇所に設定
					Grid.SetColumn(hourTextBox, 0);

					//説明の文字はそれぞれ右に設定
					Grid.SetColumn(hourText, 1);
					Grid.SetColumn(minTextBox, 2);
					Grid.SetColumn(minText, 3);

					//Gridをoffsetのリストに追加する
					OffsetEditGrid.Add(grid);


					//数値変更画面
					ScheduleNameList.Add(new ScheduleName() {
						Name = scheduleName,
						HourTextBoxName = scheduleName + "_hour",
						MinTextBoxName = scheduleName + "_min"
					});
				}
			}
		}

		/// <summary>スケジュールのオフセット編集用のTextBoxを作る</summary>
		/// <param name="name">スケジュール名</param>
		/// <param name="param">時間か分</param>
		/// <returns>スケジュール名のTextBox</returns>
		private TextBox CreateTextBox (string name, int param) {

			//新規作成
			TextBox tb = new TextBox() {
				Height = 30,
				FontSize = 18,
				Width = 100
			};

			//イベントハンドラ追加
			tb.TextChanged += Textbox_TextChanged;
			tb.TouchDown += Textbox_TouchDown;
			tb.StylusDown += Textbox_StylusDown;
			tb.PreviewMouseDown += Textbox_PreviewMouseDown;

			// MaxLength limits typed input only, so the largest typed value is 99 before the range
			// reset in textCheck.
			tb.MaxLength = 2;               //2文字に制限
			
			tb.Margin = new Thickness(0, 5, 0, 5);          //上下マージン

			//値の設定（時間か分）
			tb.Text = param.ToString();

			//tag部に名前をつける
			tb.Tag = name;                                 

			//返す
			return tb;

		}

		
		/// <summary>
		/// キーボード表示する指定がされていれば開く
		/// </summary>
		private void NowOpenKeyboard () {

			// The keyboard callback runs on a thread-pool task so the press handler does not wait
			// for it; nothing runs when the flag was off.
			if (_isAutoTabTip == true) {
				Task.Run(() => {
					_openKeyboard();
				});
			}
		}


		#endregion



		#region event

		/// <summary>時間・分テキストボックスのマウスダウンイベント</summary>
		/// <param name="sender"></param>
		private void Textbox_PreviewMouseDown (object sender, MouseButtonEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();
			// Leaves the press unhandled so routing continues and the TextBox still takes focus.
			e.Handled = false;

		}

		/// <summary>時間・分テキストボックスのスタイラスダウンイベント</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Textbox_StylusDown (object sender, StylusDownEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();

		}

		/// <summary>時間・分テキストボックスのタッチダウンイベント</summary>
		/// <param name="sender"></param>
		private void Textbox_TouchDown (object sender, TouchEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();

		}

		/// <summary>時間・分テキストボックスのテキスト変更イベント</summary>
		/// <param name="sender"></param>
		private void Textbox_TextChanged (object sender, TextChangedEventArgs e) {

			//ビューの処理なので、Dispatcher.BeginInvokeで処理しておく
			Dispatcher.BeginInvoke((Action)(() => {

				//文字チェック、時は0-23分かどうか
				textCheck(sender, e);
			}));


		}

		/// <summary>数値以外の文字削除・範囲チェック用</summary>
		/// <param name="sender"></param>
		private void textCheck (Object sender, EventArgs e) {

			//チェック対象がTextBoxかどうか
			var tx = sender as TextBox;

			//TextBoxであれば
			if (tx != null) {
				var text = tx.Text;

				//1文字ずつ判定
				for (int i = 0; i < text.Length; i++) {
					char c = text[i];

					try {

						//hourのtextboxかどうか判定
						if (tx.Tag != null && tx.Tag.ToString().Contains("_hour")) {

							//数値かどうか
							if (!hourReg.IsMatch(c.ToString())) {

								tx.Text = tx.Text.Replace(c.ToString(), "");   //数値でなかった場合はカット
								tx.Select(tx.Text.Length, 0);       //カーソルを最後の位置に戻す
							} else {

								int checkHour = 0;

								//時が23より大きいかチェック
								if (Int32.TryParse(tx.Text, out checkHour) == true && checkHour > 23) {
									tx.Text = "0";

								}

							}

						} else {

							if (!minReg.IsMatch(c.ToString())) {

								tx.Text = tx.Text.Replace(c.ToString(), "");   //数値でなかった場合はカット
								tx.Select(tx.Text.Length, 0);       //カーソルを最後の位置に戻す

							} else {

								//分が59より大きいかチェック
								int checkMin = 0;
								// Minutes follow the same rule with a limit of 59: "60" becomes
								// "0", while "59" stays.
								if (Int32.TryParse(tx.Text, out checkMin) == true && checkMin > 59) {
									tx.Text = "0";

								}

							}
						}

					} catch (Exception ex) {
						// Any failure during the check is rethrown as a FileException at Error
						// level, passing on the original message and exception.
						throw new FileException(LogLevel.Error, 06012, ex.Message, null, ex);

					}
				}
			}
		}

		/// <summary>OKボタン・実行内容</summary>
		private void CommandBinding_OKExecuted (object sender, ExecutedRoutedEventArgs e) {

			//時・分をまとめたコレクション
			List<AssembleScheduleFile.ScheduleOffsetList> resultList = new List<AssembleScheduleFile.ScheduleOffsetList>();

			//編集画面の一つ一つの箇所をまとめる
			foreach (ScheduleName schedule in ScheduleNameList) {

				//スケジュール名一致のグリッド一式を探す
				var hitSchedule = OffsetEditGrid.FirstOrDefault(n => n.Tag.ToString() == schedule.Name);

				//グリッドの中から値を取り出す
				//時間のTextboxを取る
				string hourParam = hitSchedule.Children.OfType<TextBox>().FirstOrDefault(x => x.Tag.ToString() == schedule.HourTextBoxName).Text;

				//分のTextBoxを取る
				string minParam = hitSchedule.Children.OfType<TextBox>().FirstOrDefault(x => x.Tag.ToString() == schedule.MinTextBoxName).Text;

				//空白の場合は0を入れておく
				if (hourParam == "") hourParam = "0";
				// Empty boxes become "0" and "00", but other values are not padded. So hour "7"
				// with minute "5" gives "7:5", and two empty boxes give "0:00".
				if (minParam == "") minParam = "00";

				//取り出した値を入れる
				resultList.Add(new AssembleScheduleFile.ScheduleOffsetList(schedule.Name, hourParam + ":" + minParam));

			}

			//変更後の値を返す
			_callback(resultList);



		}

		/// <summary>キャンセルボタン・実行内容</summary>
		private void CommandBinding_CancelExecuted (object sender, ExecutedRoutedEventArgs e) {

			//nullを返す=変更しない
			_callback(null);

		}


		#endregion

	}
}
