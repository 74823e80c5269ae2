/*
 * Builds a touch ten-key pad that edits one numeric string stored in business.Data under the key
 * named in searchinfo. Prepare lays out a five-column grid, adds a row of digit labels and a 3×5
 * button grid, and attaches one shared press handler to every button returned. The handler turns a
 * button's integer Tag into clear, backspace or append-digit and writes the new string back into
 * business.Data. Through a callback it then refreshes the labels and signals resultCallback. The
 * label-refresh delegate only comes into being while the panel is built, so Prepare captures it in
 * a variable that the earlier-created callback reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using IXTERIX.Broadcasting;
using IXTERIX.Wpf.Controls;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// NumericResolverTenkeyControl.xaml の相互作用ロジック
    /// </summary>
	public partial class NumericResolverTenkeyControl : UserControl
	{
		public NumericResolverTenkeyControl()
		{
			this.InitializeComponent();
		}
		public void Prepare(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string, Dictionary<string, string>> resultCallback)
		{
			// Filled in by setNumericPanel; the callback closes over this variable rather than its
			// value, because the handler is created before the panel exists.
			Action<string> applyValue=null;
			Action<string> callback = value =>
			{
				if (applyValue != null) { 
					applyValue(value);
				}
				resultCallback("", null);
			};
			// The digit count sets both the label count and the value limit; a missing, unparsable
			// (TryParse leaves 0) or outside 1–4 value falls back to 3.
			int digit = 3;
			if (searchinfo.ContainsKey("digit")) {
				int.TryParse(searchinfo["digit"], out digit);
				if(digit<1 || digit > 4){
					digit = 3;
				}
			}
			set_MainGrid();

			// Ten raised to digit, e.g. 3 digits gives 1000, so the handler accepts values up to
			// 999.
			int maxValue = Enumerable.Repeat(10, digit).Aggregate((work,element)=>work*element);
			var button_IsPressedChanged = GetButton_IsPressedChanged(maxValue,business, searchinfo, converter, callback);

			var bts = setNumericPanel(digit, func =>
			{
				applyValue = func;
			});
			foreach (var bt in bts)
			{
				bt.IsPressedChanged += button_IsPressedChanged;
			}

			// Shows the stored value, or blanks, when the pad opens; searchinfo must contain a
			// "key" entry.
			string key = searchinfo["key"];
			string result = "";
			if (business.Data.ContainsKey(key) && business.Data[key] != null) {
				result = business.Data[key];
			}
			if (applyValue != null){
				applyValue(result);
			}
		}
		private ColorButton.IsPressedChangedEventHandler GetButton_IsPressedChanged(int maxValue, Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string> callback)
		{
			return
			(object sender, DependencyPropertyChangedEventArgs e) => {
				// Only the press (NewValue true) is handled; the release also raises the event and
				// is ignored here.
				bool ispressed = false;
				if (bool.TryParse(e.NewValue.ToString(), out ispressed) && ispressed == false)
				{
					return;
				}
				// The Tag is -2 for clear, -1 for backspace, or the digit 0–9, as set in
				// setNumericPanel.
				int c = Convert.ToInt32((sender as ColorButton).Tag);
				string key = searchinfo["key"];
				int v = 0;
				// A missing or non-numeric stored value counts as 0.
				if (business.Data.ContainsKey(key) && business.Data[key] != null) {
					int.TryParse(business.Data[key], out v);
				}
				string strv = business.Data.ContainsKey(key) ? business.Data[key] : null;
				switch (c)
				{
					case -2:
						strv = "";
						break;
					case -1:
						// Integer division drops the last digit: 123 becomes 12, and 5 becomes 0,
						// which is stored as an empty string rather than "0".
						v = v / 10;
						if (v > 0)
						{
							strv = v.ToString();
						}
						else {
							strv = "";
						}
						break;
					default:
						// Appending is refused once another digit would reach maxValue: with 1000,
						// 99 becomes 99c, but 123 stays 123.
						if (v * 10 < maxValue)
						{
							v = v * 10 + c;
							strv = v.ToString();
						}
						break;
				}

				// Writes and notifies only on a real change, so a refused digit or clearing an
				// already empty value raises no callback.
				if (!business.Data.ContainsKey(key) || business.Data[key] != strv)
				{
					business.Data[key] = strv;
					callback(strv);
				}
				return;
			};
		}
		private void set_MainGrid()
		{
			// Yields star widths 4,1,4,1,4; column 2 is the middle wide column holding both the
			// display and the keypad. Row 0 sizes to the display and row 1 takes the rest.
			int no1space = 2;
			for (int n = 0; n < 3; n++)
			{
				this.maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
				if (no1space > 0) { 
					this.maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					no1space--;
				}
			}
			RowDefinition rd1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
			RowDefinition rd2 = new RowDefinition();
			this.maingrid.RowDefinitions.Add(rd1);
			this.maingrid.RowDefinitions.Add(rd2);
		}
		private List<ColorButton> setNumericPanel(int digitnum, Action<Action<string>> getCallback)
		{
			List<Label> labels = new List<Label>();

			StackPanel stackPanel1 = new StackPanel();
			stackPanel1.Orientation = Orientation.Horizontal;
			stackPanel1.Style = this.FindResource("NumericDisplayAreaBack") as Style;

			foreach (var n in Enumerable.Range(0, digitnum))
			{
				Label label1 = new Label();
				label1.Content = n.ToString();
				label1.Style = this.FindResource("NumericDisplayArea") as Style;
				label1.HorizontalAlignment = HorizontalAlignment.Center;
				stackPanel1.Children.Add(label1);
				labels.Add(label1);
			}
			this.maingrid.Children.Add(stackPanel1);
			Grid.SetColumn(stackPanel1, 2);
			Grid.SetRow(stackPanel1, 0);
			// RightToLeft puts label 0 at the right edge, so the label index counts digits from
			// the least significant end.
			FrameworkElement.SetFlowDirection(stackPanel1, FlowDirection.RightToLeft);
			Label[] labelarray = labels.ToArray();
			getCallback((value) =>
			{
				// Reversed characters fill labels from the right and unused positions show '_':
				// with 3 labels, "12" gives ['2','1','_'] and reads "_12" on screen.
				Char[] newcs = Enumerable.Repeat('_', labelarray.Length).ToArray();
				foreach (var c in value.Reverse().Select((c, index) => new { index, charactor = c }))
				{
					newcs[c.index] = c.charactor;
				}
				foreach (var n in Enumerable.Range(0, newcs.Length))
				{
					labelarray[n].Content = newcs[n];
				}

			});

			Grid numericgrid = new Grid();
			numericgrid.ColumnDefinitions.Add(new ColumnDefinition());
			numericgrid.ColumnDefinitions.Add(new ColumnDefinition());
			numericgrid.ColumnDefinitions.Add(new ColumnDefinition());
			numericgrid.RowDefinitions.Add(new RowDefinition());
			numericgrid.RowDefinitions.Add(new RowDefinition());
			numericgrid.RowDefinitions.Add(new RowDefinition());
			numericgrid.RowDefinitions.Add(new RowDefinition());
			numericgrid.RowDefinitions.Add(new RowDefinition());
			this.maingrid.Children.Add(numericgrid);
			Grid.SetColumn(numericgrid, 2);
			Grid.SetRow(numericgrid, 1);
			// Pairs are (column,row); list position minus 2 becomes the Tag, so entry 0 is C at
			// top-left, entry 1 is BS at top-right, entry 2 is 0 on the bottom row, and 1–9 fill
			// rows 3 up to 1 in threes like a calculator.
			var positions = new List<KeyValuePair<int, int>>();
			positions.Add(new KeyValuePair<int, int>(0, 0));
			positions.Add(new KeyValuePair<int, int>(2, 0));
			positions.Add(new KeyValuePair<int, int>(0, 4));
			positions.Add(new KeyValuePair<int, int>(0, 3));
			positions.Add(new KeyValuePair<int, int>(1, 3));
			positions.Add(new KeyValuePair<int, int>(2, 3));
			positions.Add(new KeyValuePair<int, int>(0, 2));
			positions.Add(new KeyValuePair<int, int>(1, 2));
			positions.Add(new KeyValuePair<int, int>(2, 2));
			positions.Add(new KeyValuePair<int, int>(0, 1));
			positions.Add(new KeyValuePair<int, int>(1, 1));
			positions.Add(new KeyValuePair<int, int>(2, 1));
			var buttonlist = new List<ColorButton>();
			foreach (var pos in positions.Select((k, index) => new {Column=k.Key,Row=k.Value, Index = index - 2 }))
			{
				ColorButton button1 = new ColorButton();
				button1.Style = this.FindResource("PushButtonStyle") as Style;
				// NaN width lets the button size from its grid cell rather than a fixed width.
				button1.Width = double.NaN;
				button1.Margin = new Thickness(0, 0, 5, 0);
				switch (pos.Index)
				{
					case -2:
						button1.Content = "C";
						break;
					case -1:
						button1.Content = "BS";
						break;
					default:
						button1.Content = pos.Index;
						break;
				}
				button1.Tag = pos.Index;
				numericgrid.Children.Add(button1);
				Grid.SetColumn(button1, pos.Column);
				Grid.SetRow(button1, pos.Row);

				if (pos.Index == 0)
				{
					//最終行の０を横3列分にする。
					Grid.SetColumnSpan(button1, 3);
				}
				buttonlist.Add(button1);
			}
			return buttonlist;
		}
	}
}
