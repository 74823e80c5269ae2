/*
 * Chooses an icon DataTemplate for each ScheduleInfoView by its Status, looking the template up as
 * a resource from the container element.
 */
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Scheduling;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public class IconTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var data = (ScheduleInfoView)item;

            // The blank icon is the default, kept for any status that the switch below does not
            // handle.
            var template = ((FrameworkElement)container).FindResource("icon.blank") as DataTemplate;

            // Edit shows the asterisk icon and Enabled shows the speaker-on icon.
            switch (data.Status)
            {
                case ScheduleStatus.Edit:
                    template = ((FrameworkElement)container).FindResource("icon.asterisk") as DataTemplate;
                    break;
                case ScheduleStatus.Enabled:
                    template = ((FrameworkElement)container).FindResource("icon.speaker.on") as DataTemplate;
                    break;
            }
            
            return template;
        }
    }
}
