namespace Plugin.PlayManager.Default
{
    /// <summary>
    /// Members take implicit values from their order, so inserting or reordering changes every
    /// later code.
    /// </summary>
    public enum MessageCode
    {
        /// <summary>
        /// Zero, so a default or unset code reads as Unknown.
        /// </summary>
        Unknown,
        PlayStatus,
        Play,
        StopStatus,
        Stop,
        StopBehaviorRequest,
        StopBehavior,
        LanguageChange,
        RepeatChange,
        IntervalChange,
        FadeOut,
        ScriptIntervalChange,
        ScriptIntervalPitchChange,
        PlayScriptChange,

        // Names the server's replies and notices go by; each is the wire number the touch side
        // already uses for it (STATUS, STOPSTATUS, SETTINGSTATUS, SETFADEOUT, INTERVALSTATUS).
        ListenNowPlay = PlayStatus,
        ListenStopStatus = StopStatus,
        ListenStopBehavior = StopBehaviorRequest,
        ListenFadeOut = FadeOut,
        ListenPlaying = PlayScriptChange
    }
}
