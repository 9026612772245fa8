/*
 * Defines the unit status values and an event-args class that pairs one status with a unit number,
 * plus the delegate type for its handlers; both values are fixed at construction.
 */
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
        /// <summary>
        /// UNIT_STATUS_CHANGE is 9 here but 0 in TargetEvent, so converting between the two enums
        /// by number does not keep the name.
        /// </summary>
        UNIT_STATUS_CHANGE
    }

    public delegate void UnitStatusEventHandler(object sender, UnitStatusEventArgs e);

    public class UnitStatusEventArgs : System.EventArgs
    {
        private UnitStatus m_status;

        private uint m_unit;

        /// <summary>
        /// Any uint is accepted as the unit, and nothing ties it to the status.
        /// </summary>
        public UnitStatusEventArgs(UnitStatus status, uint unit)
        {
            m_status = status;
            m_unit = unit;
        }

        public UnitStatus Status
        {
            get
            {
                return m_status;
            }
        }

        public uint Unit
        {
            get
            {
                return m_unit;
            }
        }
    }
}
