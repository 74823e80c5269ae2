/*
 * Plain item classes that pair a display Text with what each list entry needs: a WPF icon template
 * and content element, an integer key, or an action with an element to show. None hold logic
 * except MainItemView, whose Icon never reads back as null. Each offers a parameterless
 * constructor alongside one that fills every property.
 */
using System.Windows;

namespace AIM.ScheduleApp.DataViews
{
    public class ClockItemView
    {
        public string Text { get; set; }

        public ClockItemView()
        {
            
        }
        public ClockItemView(string text)
        {
            this.Text = text;
        }
    }

    public class MainItemView
    {
        /// <summary>
        /// The static constructor creates one empty DataTemplate, and every MainItemView whose icon
        /// is unset shares it.
        /// </summary>
        private static DataTemplate EmptyIcon;

        static MainItemView()
        {
            EmptyIcon = new DataTemplate();
        }

        public string Text { get; set; }
        public DataTemplate Icon
        {
            // Returns the shared empty template when no icon was set or null was assigned, so a
            // binding to Icon always gets a template.
            get
            {
                if (_icon == null)
                {
                    return EmptyIcon;
                }
                return _icon;
            }
            set
            {
                _icon = value;
            }
        }
        public FrameworkElement Content { get; set; }

        private DataTemplate _icon;

        public MainItemView()
        {
        }

        public MainItemView(string text, DataTemplate icon, FrameworkElement content)
        {
            this.Text = text;
            this.Icon = icon;
            this.Content = content;
        }
    }

    class ScriptIntervalValueItemView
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

    public class SettingItemView
    {
        public string Text { get; set; }
        public System.Action Action { get; set; }
        public FrameworkElement Block { get; set; }

        public SettingItemView()
        {

        }

        public SettingItemView(string text, System.Action action, FrameworkElement block)
        {
            this.Text = text;
            this.Action = action;
            this.Block = block;
        }

    }
}
