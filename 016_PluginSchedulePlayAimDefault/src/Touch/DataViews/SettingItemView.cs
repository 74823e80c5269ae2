/*
 * Pairs a menu label with the action to run when that entry is chosen; the constructor sets both.
 */
namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    /// <summary>
    /// スケジュール一覧の設定メニュー項目（選択時に Action を実行する）
    /// </summary>
    public class SettingItemView
    {
        public string Text { get; set; }

        public System.Action Action { get; set; }

        public SettingItemView(string text, System.Action action)
        {
            Text = text;
            Action = action;
        }
    }
}
