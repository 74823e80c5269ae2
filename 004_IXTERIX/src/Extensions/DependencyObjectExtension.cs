/*
 * Extension methods that lazily walk the WPF visual and logical trees below an element and detach
 * an element from its visual or logical parent. Both walks are depth-first and pre-order: each
 * child is yielded before its own descendants, which are produced by nested iterators, so nothing
 * is visited until the sequence is enumerated. The detach methods find the parent, then test it
 * against four container kinds in a fixed order and clear the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXTERIX.Extensions
{
    public static class DependencyObjectExtension
    {
        public static IEnumerable<DependencyObject> EnumVisualChildren(this DependencyObject parent, Boolean recursive = true)
        {
            // A null parent yields an empty sequence rather than throwing.
            if (parent != null)
            {
                Int32 count = VisualTreeHelper.GetChildrenCount(parent);
                for (Int32 i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child != null)
                    {
                        yield return child;
                        // The recursive call relies on the default argument, so every deeper level
                        // is also walked in full; this branch is reached only when recursive is
                        // true.
                        if (recursive)
                            foreach (DependencyObject e in EnumVisualChildren(child))
                                yield return e;
                    }
                }
            }
        }

        public static IEnumerable<T> EnumVisualChildren<T>(this DependencyObject parent, Boolean recursive = true) where T : DependencyObject
        {
            // Filtering happens after the walk, so descendants of non-matching nodes are still
            // reached; for example, a TextBox inside a Grid is found when asking for TextBox from
            // the Grid's parent.
            return EnumVisualChildren(parent, recursive).OfType<T>();
        }

        public static IEnumerable<DependencyObject> EnumLogicalChildren(this DependencyObject parent, Boolean recursive = true)
        {
            if (parent != null)
            {
                foreach (Object child in LogicalTreeHelper.GetChildren(parent))
                {
                    // Logical children can be plain objects such as strings, which are skipped
                    // along with everything beneath them.
                    if (child != null && child is DependencyObject)
                    {
                        yield return (DependencyObject)child;
                        if (recursive)
                            foreach (DependencyObject e in EnumLogicalChildren((DependencyObject)child))
                                yield return e;
                    }
                }
            }
        }

        public static IEnumerable<T> EnumLogicalChildren<T>(this DependencyObject parent, Boolean recursive = true) where T : DependencyObject
        {
            return EnumLogicalChildren(parent, recursive).OfType<T>();
        }

        public static void VisualRemoveFromParent(this DependencyObject obj)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            // An element with no visual parent is left as it is.
            if (parent == null)
                return;

            Panel panel = parent as Panel;
            if (panel != null)
            {
                // Removal targets this element specifically; the single-child containers below
                // clear their slot instead.
                panel.Children.Remove((UIElement)obj);
                return;
            }

            Decorator decorator = parent as Decorator;
            if (decorator != null)
            {
                decorator.Child = null;
                return;
            }

            ContentPresenter cPresenter = parent as ContentPresenter;
            if (cPresenter != null)
            {
                cPresenter.Content = null;
                return;
            }

            ContentControl cControl = parent as ContentControl;
            if (cControl != null)
            {
                cControl.Content = null;
                // A parent that matches none of the four kinds is left unchanged and no error is
                // raised.
                return;
            }
        }

        public static void LogicalRemoveFromParent(this DependencyObject obj)
        {
            // Uses the logical parent, which can differ from the visual parent, for example for
            // content inside a template.
            DependencyObject parent = LogicalTreeHelper.GetParent(obj);
            if (parent == null)
                return;

            Panel panel = parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove((UIElement)obj);
                return;
            }

            Decorator decorator = parent as Decorator;
            if (decorator != null)
            {
                decorator.Child = null;
                return;
            }

            ContentPresenter cPresenter = parent as ContentPresenter;
            if (cPresenter != null)
            {
                cPresenter.Content = null;
                return;
            }

            ContentControl cControl = parent as ContentControl;
            if (cControl != null)
            {
                cControl.Content = null;
                return;
            }
        }
    }
}
