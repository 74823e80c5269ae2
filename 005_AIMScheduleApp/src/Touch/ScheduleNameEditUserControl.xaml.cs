/*
 * Shows one editable TextBox per schedule name passed in and hands the edits back through a
 * callback. The constructor reads a registry flag, builds the TextBox list and the bound name list
 * from the names, then loads the XAML and binds to itself. Each box strips forbidden characters as
 * the user types and, when the flag is on, opens the on-screen keyboard when pressed. OK is
 * enabled only while every box holds a distinct, non-blank name. OK then reports a dictionary from
 * each box's original name to its edited name, while Cancel reports null.
 */
using Microsoft.Win32; 
using System; 
using System.Collections.Generic; 
using System.Collections.ObjectModel; 
using System.Linq; 
using System.Threading.Tasks;
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input; 
using System.Windows.Markup;

namespace AIM.ScheduleApp.Touch {
	/// <summary>スケジュール名編集画面</summary>
	public partial class ScheduleNameEditUserControl : UserControl {
		public class ScheduleName {
			public string Name { get; set; }
		}

		/// <summary>スケジュール名</summary>
		public ObservableCollection<ScheduleName> ScheduleNameList { get; set; } = new ObservableCollection<ScheduleName>();

		/// <summary>TexBoxのListコレクション</summary>
		public ObservableCollection<TextBox> ScheduleNameTextBox { get; set; } = new ObservableCollection<TextBox>();


		#region private field

		/// <summary>処理終了後のコールバック</summary>
		private Action<Dictionary<string, string>> _callback;

		/// <summary>管理テーブルから取得したスケジュール</summary>
		private string[] _name;

		/// <summary>自動的にキーボード表示するかどうか</summary>
		private bool _isAutoTabTip = false;

		/// <summary>キーボード表示関数</summary>
		private Action _openKeyboard;

		/// <summary>Param列とシステム禁止文字との比較用</summary>
		private char[] _checkParams = {

			//禁止文字
			':', '\\', '?', '[', ']', '/', '*', '<', '>', '|', '"',

			//全角禁止文字
			'：', '￥', '？', '［', '］', '／', '＊', '＜', '＞', '｜', '”', '“'
		};
		#endregion




		#region public method

		/// <summary>コンストラクタ</summary>
		/// <param name="name">スケジュール名</param>
		/// <param name="callback">コールバック関数</param>
		/// <param name="openKeyboard"></param>
		public ScheduleNameEditUserControl(string[] name, Action<Dictionary<string, string>> callback, Action openKeyboard) {

			_name = name;           //コンストラクタで受け取ったスケジュール名
			_callback = callback;   //スケジュール編集画面を開いた側
			_openKeyboard = openKeyboard;
			// The flag is read once here, so a later registry change only affects controls created
			// afterwards.
			_isAutoTabTip = GetAutoTabTipInRegistory();
			//View用のList
			ScheduleNameView();

			//Xaml書き込み
			InitializeComponent();



			//バインディング用
			DataContext = this;

		}

		/// <summary>
		/// Returns true only when EnableDesktopModeAutoInvoke under the current user's TabletTip
		/// key is the integer 1. A missing key or value, a value of another type, or any exception
		/// while reading gives false.
		/// </summary>
		private bool GetAutoTabTipInRegistory () {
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

		/// <summary>スケジュール名をViewのListに設定</summary>
		private void ScheduleNameView () {
			// A null array leaves both lists empty; the duplicate check then passes, and OK
			// reports an empty dictionary.
			if ( _name != null ) {
				foreach ( var item in _name ) {

					//スケジュール名のTextBox作成
					ScheduleNameTextBox.Add(CreateTextBox(item));

					//Viewのリストに代入
					ScheduleNameList.Add(new ScheduleName() {
						Name = item
					});
				}
			}
		}

		/// <summary>スケジュール名用TextBoxを作る</summary>
		/// <param name="name">スケジュール名</param>
		/// <returns>スケジュール名のTextBox</returns>
		private TextBox CreateTextBox (string name) {

			//新規作成
			TextBox tb = new TextBox() {
				Height = 30,
				FontSize = 18
			};

			//イベントハンドラ追加
			tb.TextChanged += Textbox_TextChanged;
			tb.TouchDown += Textbox_TouchDown;
			tb.StylusDown += Textbox_StylusDown;
			tb.PreviewMouseDown += Textbox_PreviewMouseDown;

			//値の設定
			tb.Margin = new Thickness(0, 5, 0, 5);          //上下マージン
			tb.Text = name;                                 //スケジュール名
			// OK uses this Tag as the dictionary key, so the name from before editing must stay in
			// the Tag for the whole life of the box.
			tb.Tag = name;                                  //変更前のスケジュール名をタグに保持

			//返す
			return tb;

		}

		/// <summary>
		/// Runs the keyboard callback on a thread-pool task so the press handler returns at once;
		/// nothing happens when the registry flag was off.
		/// </summary>
		private void NowOpenKeyboard () {

			if(_isAutoTabTip == true) {
				Task.Run(() => { 
					_openKeyboard();
				});
			}
		}


		#endregion



		#region event

		/// <summary>スケジュール名テキストボックスのマウスダウンイベント</summary>
		/// <param name="sender"></param>
		private void Textbox_PreviewMouseDown (object sender, MouseButtonEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();
			// Leaves the press unhandled so it keeps routing, and the TextBox still gets focus and
			// places the caret.
			e.Handled = false;

		}

		/// <summary>スケジュール名テキストボックスのスタイラスダウンイベント</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Textbox_StylusDown (object sender, StylusDownEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();
		}

		/// <summary>スケジュール名テキストボックスのタッチダウンイベント</summary>
		/// <param name="sender"></param>
		private void Textbox_TouchDown (object sender, TouchEventArgs e) {

			//キーボードを開く
			NowOpenKeyboard();
		}

		/// <summary>スケジュール名テキストボックスのテキスト変更イベント</summary>
		/// <param name="sender"></param>
		private void Textbox_TextChanged (object sender, TextChangedEventArgs e) {

			//ビューの処理なので、Dispatcher.BeginInvokeで処理しておく
			Dispatcher.BeginInvoke((Action)(() => {

				//文字チェック
				textCheck(sender, e);
			}));


		}

		/// <summary>禁止文字削除用</summary>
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

					//システム禁止文字が含まれている
					if (_checkParams.Contains(c)) {
						// Replace removes every copy of the character at once, while the loop
						// keeps scanning the original snapshot. For example, "a*b*" becomes "ab"
						// at the first '*', and the second '*' then replaces nothing. Setting Text
						// raises TextChanged again, which queues another check that finds nothing
						// left to strip.
						tx.Text = tx.Text.Replace(c.ToString(), "");   //システム禁止文字があった場合はカット
						tx.Select(tx.Text.Length, 0);       //カーソルを最後の位置に戻す

					}
				}
			}
		}

		/// <summary>OKボタン可否イベント</summary>
		private void CommandBinding_OKCanExecute (object sender, CanExecuteRoutedEventArgs e) {

			// CanExecute starts false, so leaving it unset keeps OK disabled whenever the check
			// fails.
			if (DuplicationCheck() == true) {
				e.CanExecute = true;
			}

		}

		/// <summary>スケジュール名重複チェック用</summary>
		/// <returns>重複があればfalse</returns>
		private bool DuplicationCheck () {

			bool _result = true;

			//スケジュール名の重複をチェック
			HashSet<string> buf = new HashSet<string>();
			if (ScheduleNameTextBox != null) {

				//TextBoxのコレクションのTextプロパティだけListにしたもの
				var name = ScheduleNameTextBox.Select(item => item.Text).ToList();

				// Comparison is ordinal and case-sensitive, and ignores trailing spaces, as OK later
				// trims them. "A" and "A " count as the same.
				foreach (var item in name) {

					//Hashsetに既に存在している場合はfalsseを返す
					//空白のスケジュールでもfalseを返す
					if (buf.Add(item.TrimEnd()) == false || string.IsNullOrWhiteSpace(item) == true) {
						_result = false;
						break;
					}
				}
			}

			return _result;

		}

		/// <summary>OKボタン・実行内容</summary>
		private void CommandBinding_OKExecuted (object sender, ExecutedRoutedEventArgs e) {

			//変更後スケジュール名格納用
			var result = new Dictionary<string, string>();

			if (ScheduleNameTextBox != null) {

				//テキストボックスの一つ一つの値をコレクションに格納
				foreach (var item in ScheduleNameTextBox) {

					//変更前のスケジュール名をキーに、後ろの空白を除いた変更後の名前を格納
					result[item.Tag.ToString()] = item.Text.TrimEnd();
				}
			}

			//変更後スケジュール名をコールバック
			_callback(result);


		}

		/// <summary>キャンセルボタン・実行内容</summary>
		private void CommandBinding_CancelExecuted (object sender, ExecutedRoutedEventArgs e) {

			//nullを返す=変更しない
			_callback(null);

		}


		#endregion

	}
}
