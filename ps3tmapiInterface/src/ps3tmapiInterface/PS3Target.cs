/*
 * PS3Target exposes a target session as .NET events for connection errors, info and status, debug
 * events, target events, TTY text, unhandled crashes and unit status, and keeps an integer handle
 * where -1 means no target. Each event has a private delegate field, synchronized add and remove
 * accessors, and a raise_ method; the private On* helpers build the argument objects and call
 * those raise_ methods with this as sender. Disconnect tears the session down in a fixed order and
 * clears the handle last. Crash text is queued and released in one batch by a one-shot timer,
 * which also restores OutputTTY from a saved value. Both Dispose paths end in Disconnect.
 */
using System;
using System.Collections.Generic;

namespace ps3tmapiInterface
{
    public partial class PS3Target : IDisposable
    {

        #region Events

        /// <summary>
        /// Null while nothing is subscribed; the add and remove accessors replace it with a new
        /// combined delegate rather than changing the existing one.
        /// </summary>
        private MessageEventHandler ConnectErrorEvent;

        private MessageEventHandler ConnectInfoEvent;

        private ConnectStatusEventHandler ConnectStatusEvent;

        private DebugEventEventHandler DebugEventEvent;

        private TargetEventEventHandler TargetEventEvent;

        private MessageEventHandler TTYEvent;

        private MessageEventHandler UnhandledCrashEvent;

        private UnitStatusEventHandler UnitStatusEvent;

        public event MessageEventHandler ConnectError
        {
            // Synchronized takes a lock on this instance, so add and remove calls on any of these
            // events run one at a time.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Delegate.Combine with a null first argument returns value itself, so the first
                // subscriber simply becomes the field.
                this.ConnectErrorEvent = (MessageEventHandler)System.Delegate.Combine(this.ConnectErrorEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                // Removing a handler that was never added leaves the list unchanged, and removing
                // the last one sets the field back to null.
                this.ConnectErrorEvent = (MessageEventHandler)System.Delegate.Remove(this.ConnectErrorEvent, value);
            }
        }

        protected void raise_ConnectError(object sender, MessageEventArgs e)
        {
            // The raise_ methods are not synchronized, so the field is read once into a local; a
            // concurrent remove between the null check and the call cannot turn it null under us.
            MessageEventHandler handler = this.ConnectErrorEvent;
            if (handler != null)
            {
                // Handlers run synchronously on the caller's thread, and an exception from one
                // stops the rest of the list and reaches the caller.
                handler(sender, e);
            }
        }

        public event MessageEventHandler ConnectInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.ConnectInfoEvent = (MessageEventHandler)System.Delegate.Combine(this.ConnectInfoEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.ConnectInfoEvent = (MessageEventHandler)System.Delegate.Remove(this.ConnectInfoEvent, value);
            }
        }

        protected void raise_ConnectInfo(object sender, MessageEventArgs e)
        {
            MessageEventHandler handler = this.ConnectInfoEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event ConnectStatusEventHandler ConnectStatus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.ConnectStatusEvent = (ConnectStatusEventHandler)System.Delegate.Combine(this.ConnectStatusEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.ConnectStatusEvent = (ConnectStatusEventHandler)System.Delegate.Remove(this.ConnectStatusEvent, value);
            }
        }

        protected void raise_ConnectStatus(object sender, ConnectStatusEventArgs e)
        {
            ConnectStatusEventHandler handler = this.ConnectStatusEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event DebugEventEventHandler DebugEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.DebugEventEvent = (DebugEventEventHandler)System.Delegate.Combine(this.DebugEventEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.DebugEventEvent = (DebugEventEventHandler)System.Delegate.Remove(this.DebugEventEvent, value);
            }
        }

        protected void raise_DebugEvent(object sender, DebugEventEventArgs e)
        {
            DebugEventEventHandler handler = this.DebugEventEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event TargetEventEventHandler TargetEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.TargetEventEvent = (TargetEventEventHandler)System.Delegate.Combine(this.TargetEventEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.TargetEventEvent = (TargetEventEventHandler)System.Delegate.Remove(this.TargetEventEvent, value);
            }
        }

        protected void raise_TargetEvent(object sender, TargetEventEventArgs e)
        {
            TargetEventEventHandler handler = this.TargetEventEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event MessageEventHandler TTY
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.TTYEvent = (MessageEventHandler)System.Delegate.Combine(this.TTYEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.TTYEvent = (MessageEventHandler)System.Delegate.Remove(this.TTYEvent, value);
            }
        }

        protected void raise_TTY(object sender, MessageEventArgs e)
        {
            MessageEventHandler handler = this.TTYEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raised from errorDumpTimer_Elapsed, and System.Timers.Timer raises Elapsed on a
        /// thread-pool thread when no SynchronizingObject is set, so subscribers here may run off
        /// the thread that created the target.
        /// </summary>
        public event MessageEventHandler UnhandledCrash
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.UnhandledCrashEvent = (MessageEventHandler)System.Delegate.Combine(this.UnhandledCrashEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.UnhandledCrashEvent = (MessageEventHandler)System.Delegate.Remove(this.UnhandledCrashEvent, value);
            }
        }

        protected void raise_UnhandledCrash(object sender, MessageEventArgs e)
        {
            MessageEventHandler handler = this.UnhandledCrashEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event UnitStatusEventHandler UnitStatus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.UnitStatusEvent = (UnitStatusEventHandler)System.Delegate.Combine(this.UnitStatusEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.UnitStatusEvent = (UnitStatusEventHandler)System.Delegate.Remove(this.UnitStatusEvent, value);
            }
        }

        protected void raise_UnitStatus(object sender, UnitStatusEventArgs e)
        {
            UnitStatusEventHandler handler = this.UnitStatusEvent;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #endregion


        /// <summary>
        /// -1 is the no-handle sentinel: IsConnected returns false for it without calling into
        /// TMAPI, and Disconnect puts it back after teardown.
        /// </summary>
        private int m_targetHandle = -1;

        private bool m_outputTTY = false;

        /// <summary>
        /// Copied back into OutputTTY when the crash-dump timer fires.
        /// </summary>
        private bool m_originalOutputTTY;

        /// <summary>
        /// Crash text lines waiting to be raised as UnhandledCrash events when the timer fires.
        /// </summary>
        private Queue<String> m_errorDumpText;

        private System.Timers.Timer m_errorDumpTimer;

        /// <summary>
        /// The constructor does not start the timer; with a 1000 ms interval and AutoReset false,
        /// each Start gives at most one Elapsed call, one second later.
        /// </summary>
        public PS3Target()
        {
            m_errorDumpText = new Queue<string>();
            m_errorDumpTimer = new System.Timers.Timer(1000);
            m_errorDumpTimer.AutoReset = false;
            m_errorDumpTimer.Elapsed += new System.Timers.ElapsedEventHandler(errorDumpTimer_Elapsed);
        }

        /// <summary>
        /// Managed release just forwards to the unmanaged release, so both Dispose paths do the
        /// same work.
        /// </summary>
        protected virtual void __releaseManagedResources()
        {
            this.__releaseUnmanagedResources();
        }

        protected virtual void __releaseUnmanagedResources()
        {
            this.Disconnect();
        }


        #region Properties

        /// <summary>
        /// Plain field access; the MarshalAs U1 attributes only set a one-byte bool layout for
        /// interop callers and do not change managed use.
        /// </summary>
        public bool OutputTTY
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_outputTTY;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                m_outputTTY = value;
            }
        }

        /// <summary>
        /// With a handle set, the answer comes from TMAPI_IsTargetConnected on every read, not from
        /// cached state.
        /// </summary>
        public bool IsConnected
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                if (m_targetHandle != -1)
                {
                    return TMAPI_IsTargetConnected(m_targetHandle);
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion


        #region Public Methods

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Connect()
        {
            // Forwards to the string overload with an empty string.
            return Connect(string.Empty);
        }

        public void Disconnect()
        {
            // If the target reports disconnected, this returns at once and m_targetHandle keeps
            // its value.
            if (!IsConnected)
            {
                return;
            }

            // Any exception from a teardown step is swallowed; the steps after it are skipped and
            // m_targetHandle is not reset.
            try
            {
                if (m_targetHandle != -1)
                {
                    // Order: wait, delete the unit, report the unit as not connected, unregister
                    // events, report the connection as not connected, and only then clear the
                    // handle, so the handlers of both events still see the old handle.
                    WaitStopped();
                    UnitDelete(m_targetHandle);
                    OnUnitStatus(ps3tmapiInterface.UnitStatus.NOT_CONNECTED, (uint)m_targetHandle);
                    TMAPI_UnregisterEvents(m_targetHandle);
                    OnConnectStatus(ps3tmapiInterface.ConnectStatus.NOT_CONNECTED);
                    m_targetHandle = -1;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// When not connected this does nothing and gives no error or event.
        /// </summary>
        public void Reset()
        {
            if (IsConnected)
            {
                ScHardReset(m_targetHandle);
            }
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Each On* helper wraps its arguments in the matching EventArgs type and raises with this
        /// as sender.
        /// </summary>
        private void OnConnectError(string msg)
        {
            this.raise_ConnectError(this, new MessageEventArgs(msg));
        }

        private void OnConnectInfo(string msg)
        {
            this.raise_ConnectInfo(this, new MessageEventArgs(msg));
        }

        private void OnConnectStatus(ConnectStatus status)
        {
            this.raise_ConnectStatus(this, new ConnectStatusEventArgs(status));
        }

        private void OnDebugEvent(DebugEvent event_def, uint exitCode, uint threadId, uint hardwareThreadId, uint threadGroupId)
        {
            this.raise_DebugEvent(this, new DebugEventEventArgs(event_def, exitCode, threadId, hardwareThreadId, threadGroupId));
        }

        private void OnTargetEvent(TargetEvent event_def, uint flags, uint unit, uint moduleId)
        {
            this.raise_TargetEvent(this, new TargetEventEventArgs(event_def, flags, unit, moduleId));
        }

        private void OnTTY(string msg)
        {
            this.raise_TTY(this, new MessageEventArgs(msg));
        }

        private void OnUnhandledCrash(String msg)
        {
            this.raise_UnhandledCrash(this, new MessageEventArgs(msg));
        }

        private void OnUnitStatus(UnitStatus status, uint unit)
        {
            this.raise_UnitStatus(this, new UnitStatusEventArgs(status, unit));
        }

        /// <summary>
        /// Runs once per timer Start; restoring OutputTTY happens before the queued lines are
        /// raised.
        /// </summary>
        private void errorDumpTimer_Elapsed(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            m_errorDumpTimer.Stop();
            OutputTTY = m_originalOutputTTY;

            // The count is read once, so only lines already queued when the loop starts are
            // raised; for example, with 3 queued, exactly 3 Dequeue calls run, and lines added
            // meanwhile wait for a later firing.
            int count = m_errorDumpText.Count;
            for (int i = 0; i < count; i++)
            {
                OnUnhandledCrash(m_errorDumpText.Dequeue());
            }
        }

        /// <summary>
        /// The attribute lets this method take part in handling corrupted-state exceptions that the
        /// runtime would otherwise not deliver to managed catch blocks.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
bool disposing)
        {
            // true goes through managed release, then unmanaged release, then Disconnect; false
            // goes straight to unmanaged release and Disconnect.
            if (disposing)
            {
                this.__releaseManagedResources();
            }
            else
            {
                this.__releaseUnmanagedResources();
            }
        }

        /// <summary>
        /// Disposes with disposing set to true, then tells the GC not to run a finalizer for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

    }
}
