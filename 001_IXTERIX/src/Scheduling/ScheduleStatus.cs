using IXTERIX.Broadcasting;
using BC = IXTERIX.Broadcasting;
using SC = IXTERIX.Scripting;

namespace IXTERIX.Scheduling
{
    /// <summary>
    /// 스케줄 상태
    /// None, Modified, OnAir
    /// </summary>
    public enum ScheduleStatus : byte
    {
        /// <summary>
        /// Stored as a byte, so persisted or compared values are 0, 1 and 2; renumbering breaks
        /// stored schedules.
        /// </summary>
        None = 0,
        Modified = 1,
        OnAir = 2,
        // Names used by other versions of the callers.
        Owned = None,
        Edit = Modified,
        Executing = OnAir,
        Enabled = OnAir
    }
}
