namespace ps3tmapiInterface
{
    /// <summary>
    /// Numbered by order from 0; reorder only with the native side in step.
    /// </summary>
    public enum TargetEvent
    {
        UNIT_STATUS_CHANGE,
        RESET_STARTED,
        RESET_END,
        DETAILS,
        MODULE_LOAD,
        MODULE_RUNNING,
        MODULE_DONE_REMOVE,
        MODULE_DONE_RESIDENT,
        MODULE_STOPPED,
        MODULE_STOPPED_REMOVE,
        POWER_STATUS_CHANGE,
        TTY_STREAM_ADDED,
        TTY_STREAM_DELETED,
        TARGET_SPECIFIC
    }

    public delegate void TargetEventEventHandler(object sender, TargetEventEventArgs e);
}
