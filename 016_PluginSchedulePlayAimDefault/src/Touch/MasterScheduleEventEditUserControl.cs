/*
 * Reuses the schedule event editor for master schedules. It adds a reference to the schedule
 * collection being edited. It also adds a flag that records, each time the editor raises Closed,
 * whether AttentionMessage was empty at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// マスタースケジュールのイベント編集画面（画面はスケジュールイベント編集画面と共通）
    /// </summary>
    public class MasterScheduleEventEditUserControl : ScheduleEventEditUserControl
    {
        /// <summary>
        /// 編集中のマスタースケジュール（null で解除）
        /// </summary>
        private ObservableCollection<ScheduleInfoView> _masterSchedules;

        /// <summary>
        /// 閉じた時点で入稿もれが無ければ true
        /// </summary>
        public bool _canSaveEditConfirm;

        public MasterScheduleEventEditUserControl(ITouchPluginHost host, Func<Dictionary<string, List<Script>>> scriptList, Dictionary<string, string> langlist)
            : base(host, scriptList, langlist)
        {
            // The flag starts false and is recomputed on every close, so it reflects the entries
            // as they stood at the latest close.
            Closed += (sender, e) => _canSaveEditConfirm = string.IsNullOrEmpty(AttentionMessage);
        }

        public void SelectMasterScheduleValue(ObservableCollection<ScheduleInfoView> schedules)
        {
            // Keeps the caller's collection itself rather than a copy, so the caller's later
            // changes are visible through this field.
            _masterSchedules = schedules;
        }
    }
}
