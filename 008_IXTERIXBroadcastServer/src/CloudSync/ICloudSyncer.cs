namespace IXTERIX.BroadcastServer.CloudSync
{
    /// <summary>
    /// クラウドの最新情報をローカルに同期する機能
    /// </summary>
    interface ICloudSyncer
    {
        /// <summary>
        /// 同期できる状態かどうかを返します。
        /// </summary>
        bool CanSync();

        /// <summary>
        /// 同期します。
        /// </summary>
        void Sync();

        /// <summary>
        /// 同期した内容を反映するために再起動が必要かどうか
        /// </summary>
        bool NeedReboot { get; }
    }
}
