/*
 * Defines the kinds of debug event and an event-args class that carries one event kind along with
 * an exit code and three thread or group identifiers, plus the delegate type for handlers that
 * receive it. The constructor sets every value once, and the properties only read them back, so a
 * handler sees exactly what the code raising the event passed in.
 */
namespace ps3tmapiInterface
{
    /// <summary>
    /// Values follow declaration order from 0; inserting a member shifts every later number.
    /// </summary>
    public enum DebugEvent
    {
        /// <summary>
        /// PROCESS_CREATE is 0, so a default DebugEvent reads as process creation rather than as no
        /// event.
        /// </summary>
        PROCESS_CREATE,
        PROCESS_EXIT,
        PROCESS_KILL,
        PPU_EXP_TRAP,
        PPU_EXP_PREV_INT,
        PPU_EXP_ALIGNMENT,
        PPU_EXP_ILL_INST,
        PPU_EXP_TEXT_HTAB_MISS,
        PPU_EXP_TEXT_SLB_MISS,
        PPU_EXP_DATA_HTAB_MISS,
        PPU_EXP_FLOAT,
        PPU_EXP_DATA_SLB_MISS,
        PPU_EXP_DABR_MATCH,
        PPU_EXP_STOP,
        PPU_EXP_STOP_INIT,
        PPU_THREAD_CREATE,
        PPU_THREAD_EXIT,
        SPU_THREAD_START,
        SPU_THREAD_STOP,
        SPU_THREAD_STOP_INIT,
        SPU_THREAD_GROUP_DESTROY,
        OVERLAY_LOAD,
        /// <summary>
        /// OVERLAY_UNLOAD is 22, the highest value; the trailing comma after it is legal C# and
        /// adds no member.
        /// </summary>
        OVERLAY_UNLOAD,

    }

    public delegate void DebugEventEventHandler(object sender, DebugEventEventArgs e);

    public class DebugEventEventArgs : System.EventArgs
    {
        private DebugEvent m_event;

        private uint m_exitCode;

        private uint m_threadId;

        private uint m_hardwareThreadId;

        private uint m_threadGroupId;

        /// <summary>
        /// All five arguments are stored without checks, and every field is kept whatever the event
        /// kind, so a field that means nothing for a given kind holds whatever the caller passed,
        /// including 0.
        /// </summary>
        public DebugEventEventArgs(DebugEvent event_def, uint exitCode, uint threadId, uint hardwareThreadId, uint threadGroupId)
        {
            m_event = event_def;
            m_exitCode = exitCode;
            m_threadId = threadId;
            m_hardwareThreadId = hardwareThreadId;
            m_threadGroupId = threadGroupId;
        }

        public DebugEvent Event
        {
            get
            {
                return m_event;
            }
        }

        public uint ExitCode
        {
            get
            {
                return m_exitCode;
            }
        }

        public uint ThreadId
        {
            get
            {
                return m_threadId;
            }
        }

        public uint HardwareThreadId
        {
            get
            {
                return m_hardwareThreadId;
            }
        }

        public uint ThreadGroupId
        {
            get
            {
                return m_threadGroupId;
            }
        }
    }
}
