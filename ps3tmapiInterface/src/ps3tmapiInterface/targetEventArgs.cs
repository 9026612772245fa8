/*
 * Defines the target event kinds and an event-args class that carries one kind with flags, a unit
 * number and a module id, plus the delegate type for its handlers. All four values are set once in
 * the constructor and exposed through read-only properties.
 */
namespace ps3tmapiInterface
{
    /// <summary>
    /// Numbered by order from 0; reorder only with the native side in step.
    /// </summary>
    public enum TargetEvent
    {
        /// <summary>
        /// UNIT_STATUS_CHANGE is 0 and so the default TargetEvent; TARGET_SPECIFIC is 13.
        /// </summary>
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

    public class TargetEventEventArgs : System.EventArgs
    {
        private TargetEvent m_event;

        /// <summary>
        /// The flags are kept as a raw uint; nothing here reads or masks their bits.
        /// </summary>
        private uint m_flags;

        private uint m_unit;

        private uint m_moduleId;

        /// <summary>
        /// Stores all four arguments without checks, so module id and unit are carried even for
        /// events such as RESET_STARTED, holding whatever the caller passed.
        /// </summary>
        public TargetEventEventArgs(TargetEvent event_def, uint flags, uint unit, uint moduleId)
        {
            m_event = event_def;
            m_flags = flags;
            m_unit = unit;
            m_moduleId = moduleId;
        }

        public TargetEvent Event
        {
            get
            {
                return m_event;
            }
        }

        public uint Flags
        {
            get
            {
                return m_flags;
            }
        }

        public uint Unit
        {
            get
            {
                return m_unit;
            }
        }

        public uint ModuleId
        {
            get
            {
                return m_moduleId;
            }
        }
    }
}
