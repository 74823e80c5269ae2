/*
 * Replaces the private merged-dictionary list of WPF's ResourceDictionary, by reflection in the
 * constructor, with a collection that drops every insert outside the designer. Dictionaries merged
 * into this one therefore load only at design time. When the private field is not found, nothing
 * is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace IXTERIX
{
    public class DesignTimeResourceDictionary : ResourceDictionary
    {
        private readonly ObservableCollection<ResourceDictionary> _noopMergedDictionaries =
            new NoopObservableCollection<ResourceDictionary>();

        public DesignTimeResourceDictionary()
        {
            var field = typeof(ResourceDictionary).GetField("_mergedDictionaries", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                field.SetValue(this, _noopMergedDictionaries);
            }
        }

        private class NoopObservableCollection<T> : ObservableCollection<T>
        {
            protected override void InsertItem(int index, T item)
            {
                // The design-mode flag is read once, when the collection is built, from a fresh
                // DependencyObject.
                if (_isInDesignMode)
                    base.InsertItem(index, item);
            }
            private bool _isInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }
    }
}
