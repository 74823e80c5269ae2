/*
 * Keeps one setting value alongside two reference copies, the initial value and a remembered
 * previous value, so callers can detect changes and roll back. Value types and strings are copied
 * by assignment; other types go through DeepCopy, so editing the live object does not alter the
 * saved copies. Meomry snapshots the current value, Restore brings the snapshot back, and Changed
 * and ChangedFromInitial compare the slots with Equals.
 */
using System;
using IXTERIX.Extensions;

namespace IXTERIX.Settings
{
    public class HistoryValue<T> : IHistoryValue
    {

        private T _initial;
        private T _value;
        private T _previous;
        private Type _type = typeof(T);
        /// <summary>
        /// With this constructor all three slots hold default(T) until Initilize is called, so both
        /// change checks start false.
        /// </summary>
        public HistoryValue()
        {
        }

        public HistoryValue(T initial)
        {
            Initilize(initial);
        }

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        public void Meomry()
        {
            if (_value == null)
            {
                _previous = _value;
            }
            else if (_type.IsValueType || _type == typeof(string))
            {
                _previous = _value;
            }
            else
            {
                _previous = _value.DeepCopy();
            }
        }

        public void Initilize(T initial)
        {
            if (initial == null)
            {
                _initial = default(T);
                _previous = default(T);
                _value = default(T);
            }
            else if (_type.IsValueType || _type == typeof(string))
            {
                _initial = initial;
                _previous = initial;
                _value = initial;
            }
            else
            {
                _initial = initial.DeepCopy();
                _previous = initial.DeepCopy();
                // _value keeps the caller's own object while the reference slots get copies, so
                // edits made through the caller's reference count as changes.
                _value = initial;
            }
        }

        public void Restore()
        {
            if (_previous == null)
            {
                _value = _previous;
            }
            else if (_type.IsValueType || _type == typeof(string))
            {
                _value = _previous;
            }
            else
            {
                // The snapshot is copied again rather than handed out, so edits to the restored
                // value leave _previous intact and Restore can be repeated.
                _value = _previous.DeepCopy();
            }
        }

        public bool ChangedFromInitial
        {
            get
            {
                return Different(_initial, _value);
            }
        }

        public bool Changed
        {
            get
            {
                return Different(_previous, _value);
            }
        }

        public Type Type { get { return _type; } }

        private bool Different(T a, T b)
        {
            if(a==null)
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }else if (b == null)
            {
                return true;
            }
            else
            {
                // Reference types that do not override Equals are compared by identity here.
                return !a.Equals(b);
            }
        }

        public object GetValue()
        {
            return _value;
        }
    }
}
