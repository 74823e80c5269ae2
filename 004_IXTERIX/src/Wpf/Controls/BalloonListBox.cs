/*
 * List box shown inside a BalloonPopup, plus three layout properties for the balloon's pointer and
 * corners. A mouse or touch release anywhere on the list asks the parent popup to close 100 ms
 * later through HideAfter. The control must be the popup's direct Child, because both release
 * handlers cast Parent to BalloonPopup and any other parent makes the cast throw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// 画面コントロール定義
/// </summary>
namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// 吹き出し形式リストボックスクラス
    /// </summary>
    public class BalloonListBox : ListBox
    {
        /// <summary>
        /// Default 10; AffectsArrange makes a change re-run layout, as it does for the two
        /// properties below.
        /// </summary>
        public static readonly DependencyProperty TriangleWidthProperty = DependencyProperty.Register("TriangleWidth", typeof(double), typeof(BalloonListBox), new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Default 0.
        /// </summary>
        public static readonly DependencyProperty TriangleOffsetProperty = DependencyProperty.Register("TriangleOffset", typeof(double), typeof(BalloonListBox), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BalloonListBox), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsArrange));

        static BalloonListBox()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // BalloonListBox supplies its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BalloonListBox), new FrameworkPropertyMetadata(typeof(BalloonListBox)));
        }

        public BalloonListBox()
        {
            // The Preview events run on the tunnelling pass, before the items inside the list
            // handle the release.
            this.SelectionChanged += this.BalloonListBox_SelectionChanged;
            this.PreviewMouseUp += this.BalloonListBox_PreviewMouseUp;
            this.PreviewTouchUp += this.BalloonListBox_PreviewTouchUp;
        }

        private void BalloonListBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Closing is deferred rather than immediate: HideAfter starts the popup's delay timer,
            // and that timer's Elapsed handler closes the popup on the UI thread.
            BalloonPopup p = (BalloonPopup)this.Parent;
            p.HideAfter(100);
        }

        private void BalloonListBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            BalloonPopup p = (BalloonPopup)this.Parent;
            p.HideAfter(100);
        }

        /// <summary>
        /// 選択変更時処理
        /// </summary>
        /// <param name="sender">システム文言：sender</param>
        /// <param name="e">システム文言：選択変更時リスナーオブジェクト</param>
        void BalloonListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public double TriangleWidth
        {
            get { return (double)GetValue(TriangleWidthProperty); }
            set { SetValue(TriangleWidthProperty, value); }
        }

        public double TriangleOffset
        {
            get { return (double)GetValue(TriangleOffsetProperty); }
            set { SetValue(TriangleOffsetProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
