/*
 * ToggleButton whose checked state is gated by SupportBehavior. Every attempted change of
 * IsChecked passes a coerce callback: with the Toggle flag it raises IsCheckedChanging, so
 * handlers can cancel or replace the value, and without it the button is forced unchecked. Touch
 * input is handled here: touch down presses, moving off or losing capture releases, and touch up
 * either clicks or flips IsChecked. IsDragDropMode blocks pressing, and IsTouchLeaveAsClick turns
 * a touch leaving the button into a click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using IXTERIX;
using IXTERIX.Events;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

using Comn = IXTERIX.Common;

#pragma warning disable 1591

/// <summary>
/// 画面コントロール定義
/// </summary>
namespace IXTERIX.Wpf.Controls
{
    /// <summary>
    /// カラーボタンクラス(ToggleButton)
    /// </summary>
    public class ColorButton : ToggleButton
    {
        /// <summary>
        /// A flags enum, but OnTouchUp matches only the exact values None and Toggle.
        /// </summary>
        [Flags]
        public enum SupportBehaviors:byte
        {
            None=0,
            Toggle=1
        }

        #region メンバ変数

        private Border _inner;

        #endregion メンバ変数

        #region プロパティ IsPressedChanged IsCheckedChanging

        /// <summary>
        /// Passed to IsCheckedChanging handlers: setting Canceled keeps OldValue, and changing
        /// NewValue replaces the value being set.
        /// </summary>
        public class ChangingEventArgs : EventArgs
        {
            public bool Canceled;
            public bool OldValue;
            public bool NewValue;

            public ChangingEventArgs(bool oldValue, bool newValue)
            {
                this.OldValue = oldValue;
                this.NewValue = newValue;
            }
        }
        public delegate void IsCheckedChangingEventHandler(object sender, ChangingEventArgs e);

        public delegate void IsPressedChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

        #endregion プロパティ IsPressedChanged IsCheckedChanging

        #region プロパティ SupportBehavior CornerRadius InnerBorderBrush InnerBorderThickness InnerBorderMargin

        /// <summary>
        /// Default None, so a new button will not stay checked until Toggle is set.
        /// </summary>
        public static readonly DependencyProperty SupportBehaviorProperty = DependencyProperty.Register("SupportBehavior", typeof(SupportBehaviors), typeof(ColorButton), new FrameworkPropertyMetadata(SupportBehaviors.None, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Shares Border's CornerRadius property and its metadata.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = Border.CornerRadiusProperty.AddOwner(typeof(ColorButton));
        public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(ColorButton));
        public static readonly DependencyProperty InnerBorderThicknessProperty = DependencyProperty.Register("InnerBorderThickness", typeof(Thickness), typeof(ColorButton));
        public static readonly DependencyProperty InnerBorderMarginProperty = DependencyProperty.Register("InnerBorderMargin", typeof(Thickness), typeof(ColorButton));

        /// <summary>
        /// ボタンの動作種別
        /// </summary>
        /// <value>種類 SupportBehaviors</value>
        public SupportBehaviors SupportBehavior
        {
            get { return (SupportBehaviors)GetValue(SupportBehaviorProperty); }
            set 
            {
                // Dropping the Toggle flag unchecks the button first, while the old behavior is
                // still in place. With Toggle set, that uncheck passes IsCheckedChanging, where a
                // handler can cancel it. SetValue calls from XAML or bindings bypass this setter
                // and so skip the uncheck.
                if (!value.HasFlag(SupportBehaviors.Toggle))
                {
                    if (this.IsChecked.GetValueOrDefault(false))
                    {
                        this.IsChecked = false;
                    }
                }

                SetValue(SupportBehaviorProperty, value);
            }
        }

        /// <summary>
        /// ボタン外部の四隅丸み
        /// </summary>
        /// <value>種類 CornerRadius</value>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// ボタンの内部の境界線の線画
        /// </summary>
        /// <value>種類 Brush</value>
        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }

        /// <summary>
        /// ボタンの内部の罫線の太さ
        /// </summary>
        /// <value>種類 Thickness</value>
        public Thickness InnerBorderThickness
        {
            get { return (Thickness)GetValue(InnerBorderThicknessProperty); }
            set { SetValue(InnerBorderThicknessProperty, value); }
        }

        /// <summary>
        /// 基本的なボタンのコンテンツ領域
        /// </summary>
        /// <value>種類 Thickness</value>
        public Thickness InnerBorderMargin
        {
            get { return (Thickness)GetValue(InnerBorderMarginProperty); }
            set { SetValue(InnerBorderMarginProperty, value); }
        }

        #endregion プロパティ Touch SupportBehavior CornerRadius InnerBorderBrush InnerBorderThickness InnerBorderMargin

        public event IsCheckedChangingEventHandler IsCheckedChanging;

        public event IsPressedChangedEventHandler IsPressedChanged;

        #region コンストラクタ static

        static ColorButton()
        {
            // デフォルトスタイルキーを変更
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorButton), new FrameworkPropertyMetadata(typeof(ColorButton)));

            // コントロールの変更ハンドラードをオーバーライド
            ToggleButton.IsCheckedProperty.OverrideMetadata(typeof(ColorButton), new FrameworkPropertyMetadata(IsCheckedChangedCallback, CoerceIsCheckedCallback));
        }

        #endregion コンストラクタ static

        #region イベント定義 CoerceIsCheckedCallback

        /// <summary>
        /// Runs on every set of IsChecked, including sets from OnToggle and OnTouchUp. Example:
        /// with Toggle on an unchecked button, a click asks for true; a handler that sets Canceled
        /// makes this return the old false, so the button stays unchecked. Without Toggle,
        /// OnIsCheckedChanging sets NewValue to false, so every request ends unchecked and no event
        /// is raised.
        /// </summary>
        private static object CoerceIsCheckedCallback(DependencyObject d, object baseValue)
        {
            bool newValue = Convert.ToBoolean(baseValue);

            var ctrl = (ColorButton)d;

            // Reads IsChecked.Value, so the current value must not be null, as it can be on a
            // three-state button.
            var e = new ChangingEventArgs(ctrl.IsChecked.Value, newValue);
            ctrl.OnIsCheckedChanging(ctrl, e);

            if (e.Canceled)
                return e.OldValue;

            return e.NewValue;
        }

        #endregion イベント定義 CoerceIsCheckedCallback

        private static void IsCheckedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnIsCheckedChanging(object sender, ChangingEventArgs e)
        {
            if(this.SupportBehavior.HasFlag(SupportBehaviors.Toggle))
            {
                this.IsCheckedChanging?.Invoke(this, e);
            }
            else
            {
                e.NewValue = false;
            }
        }

        #region オーバーライド OnContentChanged OnApplyTemplate OnIsPressedChanged

        public ColorButton()
        {
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this._inner = (Border)GetTemplateChild("InnerBorder");
        }

        /// <summary>
        /// Pressed変更時
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            // In drag-and-drop mode a press is undone. Clearing IsPressed re-enters this method
            // with NewValue false, which takes the normal path and raises IsPressedChanged. Base
            // then gets an old-to-old change, so listeners see only the nested true-to-false
            // change.
            if (this._isDragDropMode && (bool)e.NewValue)
            {
                this.IsPressed = false;
                base.OnIsPressedChanged(new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, e.OldValue));
                return;
            }

            base.OnIsPressedChanged(e);

            this.IsPressedChanged?.Invoke(this, e);
        }

        #endregion オーバーライド OnContentChanged OnApplyTemplate OnIsPressedChanged

        #region 動作制御 IsDragDropMode

        /// <summary>
        /// D&amp;Dモード
        /// </summary>
        private bool _isDragDropMode;

        /// <summary>
        /// Gets or sets a value indicating whether IsDragDropMode.
        /// </summary>
        public bool IsDragDropMode
        {
            get { return this._isDragDropMode; }
            set { _isDragDropMode = value; }
        }

        #endregion 動作制御 IsDragDropMode

        #region オーバーライド OnClick OnCheckedChanged OnTouch_XXX

        #region OnClick OnCheckedChanged

        protected override void OnToggle()
        {
            base.OnToggle();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            this.OnCheckedChanged();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            this.OnCheckedChanged();
        }

        private void OnCheckedChanged()
        {

        }
        #endregion OnClick OnCheckedChanged

        #region タッチ操作
        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
        }
        /// <summary>
        /// Base runs first; the button is pressed on touch down only outside drag-and-drop mode.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            if (this._isDragDropMode)
            {
                return;
            }
            this.IsPressed = true;
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            var touchPoint = e.GetTouchPoint(this);
            // A Rect built from RenderSize at the origin gives the button's own bounds: a 100 x 40
            // button releases on a point at (105, 20). Moving back inside does not press it again.
            if (!new System.Windows.Rect(this.RenderSize).Contains(touchPoint.Position))
            {
                this.IsPressed = false;
            }
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            // Losing capture, for example when the touch is cancelled, always releases the press.
            this.IsPressed = false;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            if (this._isDragDropMode)
            {
                return;
            }
            this.IsPressed = false;
            // None clicks, raising Click and running Command. Toggle flips IsChecked directly
            // through the coerce callback, without raising Click. Any other value only releases
            // the press.
            switch(this.SupportBehavior)
            {
                case SupportBehaviors.None:
                    this.OnClick();
                    break;

                case SupportBehaviors.Toggle:
                    this.IsChecked = !this.IsChecked;
                    break;
            }

            return;
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);

            // Leave events whose point is still inside the bounds are ignored, so only a touch
            // that actually left counts as a click.
            if (this.IsTouchLeaveAsClick && !this._isDragDropMode
                && !new System.Windows.Rect(this.RenderSize).Contains(e.GetTouchPoint(this).Position))
            {
                this.IsPressed = false;
                this.OnClick();
            }
        }

        #endregion タッチ操作

        #region プロパティ IsTouchLeaveAsClick

        /// <summary>
        /// Default false, so a touch leaving the button is not a click unless this is enabled.
        /// </summary>
        public static readonly DependencyProperty IsTouchLeaveAsClickProperty = DependencyProperty.Register(
            "IsTouchLeaveAsClick",
            typeof(bool),
            typeof(ColorButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// ボタン以外の位置でタッチUPされたとき、ボタンクリックとして扱うかどうか
        /// </summary>
        /// <value>種類 Boolean</value>
        public bool IsTouchLeaveAsClick
        {
            get { return System.Convert.ToBoolean(GetValue(IsTouchLeaveAsClickProperty)); }
            set { SetValue(IsTouchLeaveAsClickProperty, value); }
        }

        #endregion プロパティ IsTouchLeaveAsClick

        #endregion オーバーライド OnClick OnCheckedChanged OnTouch_XXX
    }
}
#pragma warning restore 1591
