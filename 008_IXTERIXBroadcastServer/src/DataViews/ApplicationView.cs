/*
 * View model for the general information screen. It holds the assembly info, icon, start time and
 * last sync time, and shows each time as date plus elapsed time via
 * SharedFunction.GetDatetimeAndSpanString. Because that text depends on the current time, it never
 * changes by itself. Refresh raises PropertyChanged for both texts so that bindings read them
 * again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IXTERIX.Util;

namespace IXTERIX.BroadcastServer.DataViews
{
    /// <summary>
    /// 全般(アプリケーション情報)画面のビュー
    /// </summary>
    public class ApplicationView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// アプリケーションのアセンブリ情報
        /// </summary>
        public AssemblyInfo AssemblyInfo { get; private set; }

        /// <summary>
        /// アイコン
        /// </summary>
        public FrameworkElement Image { get; set; }

        /// <summary>
        /// 起動日時
        /// </summary>
        public DateTime ExecuteDate { get; set; }

        /// <summary>
        /// 前回の同期日時(未同期のときはnull)
        /// </summary>
        public DateTime? SyncDate { get; set; }

        /// <summary>
        /// 起動日時と経過時間
        /// </summary>
        public string ExecuteDateText
        {
            // The text is computed on every read; setting ExecuteDate raises no notification, so
            // Refresh is needed afterwards.
            get { return SharedFunction.GetDatetimeAndSpanString(ExecuteDate); }
        }

        /// <summary>
        /// 同期日時と経過時間
        /// </summary>
        public string SyncDateText
        {
            // An empty string while SyncDate is null, so never-synced shows nothing.
            get { return SyncDate.HasValue ? SharedFunction.GetDatetimeAndSpanString(SyncDate.Value) : ""; }
        }

        public ApplicationView(AssemblyInfo assemblyInfo)
        {
            AssemblyInfo = assemblyInfo;
        }

        /// <summary>
        /// 経過時間の表示を更新します。
        /// </summary>
        public void Refresh()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExecuteDateText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncDateText)));
        }
    }
}
