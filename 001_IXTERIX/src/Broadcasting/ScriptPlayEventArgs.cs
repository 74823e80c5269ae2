/*
 * Event data that carries a batch of ScriptPlayInfo as an array; the constructors turn one item, a
 * list or an array into PlayInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTERIX.Broadcasting {
    public class ScriptPlayEventArgs : EventArgs {
        public readonly ScriptPlayInfo[] PlayInfo;

        public ScriptPlayEventArgs(ScriptPlayInfo spi) {
            PlayInfo = new ScriptPlayInfo[] { spi };
        }

        public ScriptPlayEventArgs(List<ScriptPlayInfo> spis) {
            // ToArray takes a snapshot, so later changes to the list do not show in PlayInfo.
            PlayInfo = spis.ToArray();
        }

        public ScriptPlayEventArgs(ScriptPlayInfo[] spis) {
            // The caller's array is kept by reference, so changes to it show through PlayInfo.
            PlayInfo = spis;
        }
    }
}
