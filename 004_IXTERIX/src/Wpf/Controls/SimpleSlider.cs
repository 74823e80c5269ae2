using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// スライダー(Slider)
    /// </summary>
    /// <remarks>
    /// Value, SmallChange and ValueChanged come from Slider. The default template steps by
    /// SmallChange with its two buttons and shows Value as a whole number.
    /// </remarks>
    public class SimpleSlider : Slider
    {
        static SimpleSlider()
        {
            // デフォルトスタイルキーを変更
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleSlider), new FrameworkPropertyMetadata(typeof(SimpleSlider)));
            // 最大値を 100 に（Slider の既定は 10。音量などの 0～100 が上限まで届くように）
            MaximumProperty.OverrideMetadata(typeof(SimpleSlider), new FrameworkPropertyMetadata(100d));
        }
    }
}
