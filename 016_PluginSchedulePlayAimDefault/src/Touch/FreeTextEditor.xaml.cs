/*
 * Code-behind for a touch UserControl that does nothing beyond loading its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// FreeTextEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class FreeTextEditor : UserControl
    {
        public FreeTextEditor()
        {
            InitializeComponent();
        }
    }
}
