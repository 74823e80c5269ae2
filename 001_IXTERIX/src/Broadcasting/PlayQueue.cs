/*
 * Four-tier queue of ScriptPlayInfo batches, with emergency, high, normal and lesser lists, where
 * each array travels and returns as one unit. Dequeue and Peak scan the tiers in that order and
 * serve the head of the first non-empty tier, so a lower tier is reached only once every higher
 * tier is empty. Enqueue and Insert both add to the normal tier and stamp each item's history with
 * Enqueued. Count, Enqueue, Insert, Dequeue, Peak and Clone serialise on one shared lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Logs;
using IXTERIX;
using IXTERIX.Broadcasting;
using System.Windows;

namespace IXTERIX.Broadcasting {
    public class PlayQueue : ICloneable {
        public PlayQueue() {
            // Field initializers run before this body, so the four lists already exist here; the
            // order of this list is the priority order that Dequeue, Peak and Clone walk front to
            // back.
            _all = new List<LinkedList<ScriptPlayInfo[]>>() { _emergency, _high, _normal, _lesser };

        }

        List<LinkedList<ScriptPlayInfo[]>> _all;
        object _lock = new object();
        LinkedList<ScriptPlayInfo[]> _emergency = new LinkedList<ScriptPlayInfo[]>();
        LinkedList<ScriptPlayInfo[]> _high = new LinkedList<ScriptPlayInfo[]>();
        LinkedList<ScriptPlayInfo[]> _normal = new LinkedList<ScriptPlayInfo[]>();
        LinkedList<ScriptPlayInfo[]> _lesser = new LinkedList<ScriptPlayInfo[]>();

        /// <summary>
        /// キュー詰まってる数
        /// </summary>
        public int Count {
            get {
                lock (_lock) {
                    return (_emergency.Count + _high.Count + _normal.Count + _lesser.Count);
                }
            }
        }

        /// <summary>
        /// 通常キューの末尾に詰める
        /// </summary>
        /// <param name="spis"></param>
        public void Enqueue(ScriptPlayInfo[] spis) {
            lock (_lock) {
                // The array reference itself becomes one node, so Dequeue later hands back the
                // same array the caller passed in.
                _normal.AddLast(spis);
                foreach (var s in spis) {
                    s.AddHistory(ScriptPlayResult.Enqueued);
                }
            }
        }

        /// <summary>
        /// 通常キューの先頭に踏み入れる
        /// </summary>
        /// <param name="spis"></param>
        public void Insert(ScriptPlayInfo[] spis) {
            lock (_lock) {
                // Puts this batch ahead of everything already in the normal tier, but any
                // emergency or high batches are still served before it.
                _normal.AddFirst(spis);
                foreach (var s in spis) {
                    s.AddHistory(ScriptPlayResult.Enqueued);
                }
            }
        }

        /// <summary>
        /// なんか出てくる(先頭を取り出す)
        /// </summary>
        /// <exception cref="InvalidOperationException"/>
        /// <returns></returns>
        public ScriptPlayInfo[] Dequeue() {
            lock (_lock) {
                // Example: with emergency empty, high holding [A] and normal holding [B], the
                // first call returns [A] and the second returns [B].
                foreach (var q in _all) {
                    if (q.Count > 0) {
                        var v = q.First();
                        q.RemoveFirst();
                        return (v);
                    }
                }
                // Reached only when all four tiers are empty, so callers can test Count first to
                // avoid the exception.
                throw new InvalidOperationException("All Queue is Empty.");
            }
        }

        /// <summary>
        /// なんか出てくる(先頭を盗み見する)
        /// </summary>
        /// <exception cref="InvalidOperationException"/>
        /// <returns></returns>
        public ScriptPlayInfo[] Peak() {
            lock (_lock) {
                foreach (var q in _all) {
                    if (q.Count > 0) {
                        // Same scan as Dequeue but leaves the batch in place, so an immediately
                        // following Dequeue returns this same array.
                        return q.First();
                    }
                }
                throw new InvalidOperationException("All Queue is Empty.");
            }
        }
        /// <summary>
        /// 緊急キューが埋まっている
        /// </summary>
        public bool ExistEmergency {
            get { return (_emergency.Count > 0); }
        }

        public object Clone() {
            var cp = new PlayQueue();
            lock (_lock) {
                foreach (var q in _all) {
                    foreach (var arr in q) {
                        // Every batch lands in the copy's normal tier, appended in
                        // emergency-to-lesser order, so the copy dequeues in the same sequence
                        // while holding the same array references; each item gets another Enqueued
                        // history entry.
                        cp.Enqueue(arr);
                    }
                }
                return (cp);
            }
        }
    }
}
