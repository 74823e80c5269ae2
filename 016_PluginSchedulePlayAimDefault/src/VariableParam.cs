/*
 * Holds one variable parameter entry: its index, hint, key, optional parameter key and value, and
 * the selected value.
 */
using System;

namespace Plugin.SchedulePlay.AimDefault
{
    public class VariableParam
    {
        /// <summary>
        /// This overload leaves Paramkey and Value null.
        /// </summary>
        public VariableParam(int index, string hint, string key, string selected)
        {
            Index = index;
            Hint = hint;
            Key = key;
            Selected = selected;
        }

        public VariableParam(int index, string hint, string key, string paramkey, string value, string selected)
        {
            Index = index;
            Hint = hint;
            Key = key;
            Value = value;
            Selected = selected;
            Paramkey = paramkey;
        }

        public int Index { get; private set; }

        public string Hint { get; private set; }

        public string Key { get; private set; }

        public string Paramkey { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// Unlike the other properties, Selected can be changed after construction by code in this
        /// assembly.
        /// </summary>
        public string Selected { get; internal set; }
    }
}
