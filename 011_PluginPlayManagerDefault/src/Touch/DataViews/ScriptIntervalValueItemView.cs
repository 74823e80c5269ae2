/*
 * A plain text and integer pair for an interval choice. It has no change notification, so edits
 * made after binding don't reach the view.
 */
namespace Plugin.PlayManager.Default.Touch.DataViews
{
    internal class ScriptIntervalValueItemView
    {
        public string Text { get; set; }
        public int Key { get; set; }

        public ScriptIntervalValueItemView()
        {

        }

        public ScriptIntervalValueItemView(string text, int key)
        {
            this.Text = text;
            this.Key = key;
        }
    }
}
