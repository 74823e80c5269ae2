/*
 * Orders plugins by ascending SortOrder for sorts that need an IComparer, placing null plugins
 * last.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Plugin;

namespace IXTERIX.Plugin.HostTool {
    public class PluginComparer : IComparer<IPluginCore> {
        public int Compare(IPluginCore x, IPluginCore y) {
            // Example: x non-null and y null gives -1, x null and y non-null gives 1, and two
            // nulls compare equal.
            if (x != null) {
                if (y != null) {
                    //順序番号で比較
                    return x.SortOrder.CompareTo(y.SortOrder);
                }
                return -1;
            }
            if( y!=null) return 1;

            return 0;
        }
    }
}
