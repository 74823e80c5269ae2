using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// 選択状態を持つカラーボタンクラス(Button)
    /// </summary>
    /// <remarks>
    /// A press selects the button; callers clear the other buttons of a group in their
    /// IsPressedChanged handlers, so one stays selected.
    /// </remarks>
    public class ColorSelectableButton : Button
    {
        public delegate void IsPressedChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ColorSelectableButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public event IsPressedChangedEventHandler IsPressedChanged;

        static ColorSelectableButton()
        {
            // デフォルトスタイルキーを変更
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSelectableButton), new FrameworkPropertyMetadata(typeof(ColorSelectableButton)));
        }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Pressed変更時
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            if ((bool)e.NewValue)
            {
                this.IsSelected = true;
            }

            this.IsPressedChanged?.Invoke(this, e);
        }
    }
}
