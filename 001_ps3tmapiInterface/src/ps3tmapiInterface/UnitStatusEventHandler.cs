namespace ps3tmapiInterface
{
    /// <summary>
    /// UNKNOWN is 0 and so the default value.
    /// </summary>
    public enum UnitStatus
    {
        UNKNOWN,
        RUNNING,
        STOPPED,
        SIGNALLED,
        RESETTING,
        MISSING,
        RESET,
        NOT_CONNECTED,
        CONNECTED,
        UNIT_STATUS_CHANGE
    }

    public delegate void UnitStatusEventHandler(object sender, UnitStatusEventArgs e);
}
