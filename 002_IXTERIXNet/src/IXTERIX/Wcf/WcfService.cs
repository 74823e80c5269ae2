/*
 * Receives report strings through the IWcfService contract and raises ReportEvent with each one.
 * One service instance serves every call, so handlers attached to that instance see all reports.
 */
using System.ServiceModel;
using IXTERIX.Events;

namespace IXTERIX.Wcf
{
    /// <summary>
    /// 別プロセスから送られたレポート(例:"Window.Active")を受け取り、ReportEventで知らせるサービス
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WcfService : IWcfService
    {
        public delegate void ReportEventEventHandler(object sender, ReportEventArgs e);

        /// <summary>
        /// レポートを受け取ったとき
        /// </summary>
        public event ReportEventEventHandler ReportEvent;

        public void Report(string message)
        {
            // A report that arrives with no handler attached is dropped.
            ReportEvent?.Invoke(this, new ReportEventArgs(message));
        }
    }
}
