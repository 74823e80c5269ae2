/*
 * Panel that splits its space into equal slots along one axis and places one child per slot, in
 * order. It always makes at least MinimumChildrenCount slots, so a short child list leaves the
 * remaining slots empty instead of stretching the children to fill them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.Wpf.Controls
{
    public class BrotherlyPanel : Panel
    {
        /// <summary>
        /// Plain CLR property, defaulting to Horizontal (the enum's zero value); changing it does
        /// not invalidate layout by itself.
        /// </summary>
        public Orientation Orientation { get; set; }
        public static readonly DependencyProperty MinimumChildrenCountProperty = DependencyProperty.Register("MinimumChildrenCount", typeof(int), typeof(BrotherlyPanel), new PropertyMetadata(1, OnMinimumChildrenCountPropertyChanged));

        static BrotherlyPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BrotherlyPanel), new FrameworkPropertyMetadata(typeof(BrotherlyPanel)));
        }

        public int MinimumChildrenCount
        {
            get { return (int)GetValue(MinimumChildrenCountProperty); }
            set { SetValue(MinimumChildrenCountProperty, value); }
        }

        /// <summary>
        /// InvalidateVisual also invalidates arrange, so the slot sizes are recomputed.
        /// </summary>
        private static void OnMinimumChildrenCountPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as BrotherlyPanel).InvalidateVisual();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: width 300, MinimumChildrenCount 4 and 2 children give cols 4 and slots 75
            // wide at X 0 and 75, leaving the right 150 empty; with 5 children cols is 5. With no
            // children and a minimum of 0 or less, the division gives infinity or NaN, but no
            // child is arranged with it.
            int cols = Math.Max(MinimumChildrenCount, Children.Count);
            if (Orientation == Orientation.Horizontal)
            {
                double itemWidth = finalSize.Width / cols;
                for (int i = 0; i < Children.Count; i++)
                    Children[i].Arrange(new Rect(i * itemWidth, 0, itemWidth, finalSize.Height));
                // The whole final size is claimed whether or not every slot is filled.
                return finalSize;
            }
            else
            {
                double itemHeight = finalSize.Height / cols;
                for (int i = 0; i < Children.Count; i++)
                    Children[i].Arrange(new Rect(0, i * itemHeight, finalSize.Width, itemHeight));
                return finalSize;
            }
        }
    }
}
