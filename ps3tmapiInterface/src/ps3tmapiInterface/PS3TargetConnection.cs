using System;
using ps3tmapi;

namespace ps3tmapiInterface
{
    /// <summary>
    /// The connection to the Target Manager: connecting, the calls into it, and the callbacks that
    /// feed PS3Target's events.
    /// </summary>
    public partial class PS3Target
    {
        #region Public Methods

        /// <summary>
        /// An empty name connects to the default target. Reports CONNECTING, then either CONNECTED
        /// with a CONNECTED unit status, or a connect error with UNAVAILABLE or IN_USE.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Connect(string targetName)
        {
            string name = String.IsNullOrEmpty(targetName) ? "the default target" : String.Format("target '{0}'", targetName);
            OnConnectStatus(ps3tmapiInterface.ConnectStatus.CONNECTING);

            int handle = TargetManager.Connect(targetName);
            if (handle < 0)
            {
                if (handle == TargetManager.ErrorInUse)
                {
                    OnConnectError(String.Format("Unable to connect to {0}: it is in use.", name));
                    OnConnectStatus(ps3tmapiInterface.ConnectStatus.IN_USE);
                }
                else
                {
                    OnConnectError(String.Format("Unable to connect to {0}: it is unavailable.", name));
                    OnConnectStatus(ps3tmapiInterface.ConnectStatus.UNAVAILABLE);
                }
                return false;
            }

            m_targetHandle = handle;
            TargetManager.RegisterEvents(handle, TTYCallback, TargetEventCallback, DebugEventCallback);
            OnConnectInfo(String.Format("Connected to {0}.", name));
            OnConnectStatus(ps3tmapiInterface.ConnectStatus.CONNECTED);
            OnUnitStatus(ps3tmapiInterface.UnitStatus.CONNECTED, (uint)handle);
            return true;
        }

        #endregion


        #region Target Manager Calls

        private static bool TMAPI_IsTargetConnected(int handle)
        {
            return TargetManager.IsConnected(handle);
        }

        private static void TMAPI_UnregisterEvents(int handle)
        {
            TargetManager.UnregisterEvents(handle);
        }

        private static void UnitDelete(int handle)
        {
            TargetManager.Disconnect(handle);
        }

        private static void ScHardReset(int handle)
        {
            TargetManager.HardReset(handle);
        }

        /// <summary>
        /// Returns once a running crash-dump timer has fired and its lines have been taken, so a
        /// pending dump goes out before the target is let go.
        /// </summary>
        private void WaitStopped()
        {
            while (m_errorDumpTimer.Enabled || (m_errorDumpText.Count > 0))
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        #endregion


        #region Callbacks

        /// <summary>
        /// Lines that arrive during a crash dump are queued for it.
        /// </summary>
        private void TTYCallback(string text)
        {
            if (m_errorDumpTimer.Enabled)
            {
                m_errorDumpText.Enqueue(text);
            }
            if (OutputTTY)
            {
                OnTTY(text);
            }
        }

        /// <summary>
        /// A UNIT_STATUS_CHANGE event carries the new unit status in its flags.
        /// </summary>
        private void TargetEventCallback(uint code, uint flags, uint unit, uint moduleId)
        {
            TargetEvent targetEvent = (TargetEvent)code;
            OnTargetEvent(targetEvent, flags, unit, moduleId);
            if (targetEvent == ps3tmapiInterface.TargetEvent.UNIT_STATUS_CHANGE)
            {
                OnUnitStatus((UnitStatus)flags, unit);
            }
        }

        /// <summary>
        /// A PPU exception starts a crash dump: TTY output is held back and the lines that follow
        /// are queued until the dump timer fires.
        /// </summary>
        private void DebugEventCallback(uint code, uint exitCode, uint threadId, uint hardwareThreadId, uint threadGroupId)
        {
            DebugEvent debugEvent = (DebugEvent)code;
            OnDebugEvent(debugEvent, exitCode, threadId, hardwareThreadId, threadGroupId);
            if ((debugEvent >= ps3tmapiInterface.DebugEvent.PPU_EXP_TRAP) && (debugEvent <= ps3tmapiInterface.DebugEvent.PPU_EXP_DABR_MATCH))
            {
                // A second exception during a dump keeps the setting saved by the first.
                if (!m_errorDumpTimer.Enabled)
                {
                    m_originalOutputTTY = OutputTTY;
                }
                OutputTTY = false;
                m_errorDumpText.Enqueue(String.Format("Unhandled {0} on thread 0x{1:X}.", debugEvent, threadId));
                m_errorDumpTimer.Start();
            }
        }

        #endregion
    }
}
