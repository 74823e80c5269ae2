/*
 * Chooses the icon template for each schedule row from its Status. OnAir gets "icon.speaker.on",
 * Modified gets "icon.asterisk", and every other status keeps "icon.blank".
 */
using AIM.ScheduleApp.DataViews;
using IXTERIX.Scheduling;
using System.Windows;
using System.Windows.Controls;
namespace AIM.ScheduleApp
{
    public class IconTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast throws InvalidCastException for any item that is not a ScheduleInfoView.
            ScheduleInfoView sch = (ScheduleInfoView)item;
            // The blank template is resolved first so it becomes the default. FindResource
            // searches up from the container's resources.
            DataTemplate dt1 = ((FrameworkElement)container).FindResource("icon.blank") as DataTemplate;
            switch(sch.Status)
            {
                case ScheduleStatus.OnAir:
                    dt1 = ((FrameworkElement)container).FindResource("icon.speaker.on") as DataTemplate;
                    break;
                case ScheduleStatus.Modified:
                    dt1 = ((FrameworkElement)container).FindResource("icon.asterisk") as DataTemplate;
                    break;
            }
            return dt1;
        }
    }
}
