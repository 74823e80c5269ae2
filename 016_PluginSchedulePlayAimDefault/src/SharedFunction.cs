namespace Plugin.SchedulePlay.AimDefault
{
    /// <summary>
    /// 共通関数クラス
    /// </summary>
    internal class SharedFunction : IXTERIX.Common.SharedFunction
    {
    }
}
