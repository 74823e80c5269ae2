/*
 * Event data that exposes a list of line indexes as a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXTERIX;
using IXTERIX.Broadcasting;

namespace IXTERIX.Events {
    public class NowPlayingEventArgs : EventArgs {
        public readonly ReadOnlyCollection<int> LineIndexes;

        public NowPlayingEventArgs(List<int> lineIndexes) {
            // AsReadOnly wraps the list without copying, so later changes to the caller's list
            // still show through LineIndexes.
            LineIndexes = lineIndexes.AsReadOnly();
        }
    }
}
