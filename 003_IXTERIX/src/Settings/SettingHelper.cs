/*
 * Collects named history values and writes the changed ones to a settings store in one pass.
 * SaveSetting does nothing unless at least one value differs from its initial or previous value.
 * It then calls SetValue with the name, current value and type of each changed value, and calls
 * Save once.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Settings.Base;

namespace IXTERIX.Settings
{
    /// <summary>
    /// HistoryValueを管理し、変更があれば保存する。
    /// </summary>
    public class SettingHelper
    {
        private Dictionary<string, IHistoryValue> _dic = new Dictionary<string, IHistoryValue>();

        public void RegisterParam(string name, IHistoryValue value)
        {
            // Dictionary.Add throws ArgumentException if the same name is registered twice.
            _dic.Add(name, value);
        }


        public bool ExistChanged()
        {
            foreach (IHistoryValue item in _dic.Values)
            {
                if (item.Changed)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ExistChangedFromInitial()
        {
            foreach (IHistoryValue item in _dic.Values)
            {
                if (item.ChangedFromInitial)
                {
                    return true;
                }
            }
            return false;
        }
        public void SaveSetting(SettingsBase config)
        {
            if (ExistChangedFromInitial() || ExistChanged())
            {
                // A null config makes the call do nothing even when changes exist. Nothing here
                // resets the histories after saving, so the same values are written again on the
                // next call.
                if (config != null)
                {
                    foreach (KeyValuePair<string, IHistoryValue> item in _dic)
                    {
                        if (item.Value.ChangedFromInitial || item.Value.Changed)
                        {
                            config.SetValue(item.Key, item.Value.GetValue(), item.Value.Type);
                        }
                    }
                    config.Save();
                }
            }
        }

    }
}
