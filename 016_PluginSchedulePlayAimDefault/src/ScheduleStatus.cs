/*
 * Byte-backed status held by ScheduleInfoView: None, Modified or OnAir.
 */
namespace Plugin.SchedulePlay.AimDefault
{
    public enum ScheduleStatus : byte
    {
        None,
        Modified,
        OnAir
    }
}
