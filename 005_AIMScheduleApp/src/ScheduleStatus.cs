namespace AIM.ScheduleApp
{   
    /// <summary>
    /// 현재 Schedule 정보
    /// </summary>
    public enum ScheduleStatus : byte
    {
        /// <summary>
        /// None is the default value of this byte-backed enum.
        /// </summary>
        None,
        Modified,
        OnAir
    };
}
