// A stand-in for both the console maker's Target Manager API (a native library) and the
// development kits behind it, neither of which can be had here. It keeps its targets in memory.
// The device side lets a program play a kit: add a target, write TTY text, raise a debug event.
// The Target Manager side is what PS3Target calls. Event codes are plain numbers in the order of
// the TargetEvent and DebugEvent enums of ps3tmapiInterface.
using System;
using System.Collections.Generic;

namespace ps3tmapi
{
    public static class TargetManager
    {
        #region Constants

        /// <summary>
        /// Connect's result when no target has the name.
        /// </summary>
        public const int ErrorNoSuchTarget = -1;

        /// <summary>
        /// Connect's result when the target is already connected.
        /// </summary>
        public const int ErrorInUse = -2;

        private const uint TargetEventResetStarted = 1;

        private const uint TargetEventResetEnd = 2;

        #endregion

        #region Member Data

        /// <summary>
        /// One connection a handle; the handle is its index, and it stays valid after Disconnect.
        /// </summary>
        private class Connection
        {
            public string Name;
            public bool Connected;
            public Action<string> TTY;
            public Action<uint, uint, uint, uint> TargetEvent;
            public Action<uint, uint, uint, uint, uint> DebugEvent;
        }

        private static Object s_lock = new Object();

        private static List<string> s_targets = new List<string>();

        private static List<Connection> s_connections = new List<Connection>();

        #endregion

        #region Device Side

        /// <summary>
        /// The first target added is the default target.
        /// </summary>
        public static void AddTarget(string name)
        {
            lock (s_lock)
            {
                s_targets.Add(name);
            }
        }

        public static void WriteTTY(string name, string text)
        {
            Connection connection = FindConnected(name);
            Action<string> tty = (connection != null) ? connection.TTY : null;
            if (tty != null)
            {
                tty(text);
            }
        }

        public static void RaiseDebugEvent(string name, uint code, uint exitCode, uint threadId, uint hardwareThreadId, uint threadGroupId)
        {
            Connection connection = FindConnected(name);
            Action<uint, uint, uint, uint, uint> debugEvent = (connection != null) ? connection.DebugEvent : null;
            if (debugEvent != null)
            {
                debugEvent(code, exitCode, threadId, hardwareThreadId, threadGroupId);
            }
        }

        #endregion

        #region Target Manager Side

        /// <summary>
        /// An empty name means the default target. Returns a handle of 0 or more, or one of the
        /// negative error codes.
        /// </summary>
        public static int Connect(string name)
        {
            lock (s_lock)
            {
                if (String.IsNullOrEmpty(name) && (s_targets.Count > 0))
                {
                    name = s_targets[0];
                }
                if (!s_targets.Contains(name))
                {
                    return ErrorNoSuchTarget;
                }
                if (FindConnected(name) != null)
                {
                    return ErrorInUse;
                }

                Connection connection = new Connection();
                connection.Name = name;
                connection.Connected = true;
                s_connections.Add(connection);
                return s_connections.Count - 1;
            }
        }

        public static bool IsConnected(int handle)
        {
            lock (s_lock)
            {
                return s_connections[handle].Connected;
            }
        }

        public static void RegisterEvents(int handle, Action<string> tty, Action<uint, uint, uint, uint> targetEvent,
            Action<uint, uint, uint, uint, uint> debugEvent)
        {
            lock (s_lock)
            {
                s_connections[handle].TTY = tty;
                s_connections[handle].TargetEvent = targetEvent;
                s_connections[handle].DebugEvent = debugEvent;
            }
        }

        public static void UnregisterEvents(int handle)
        {
            RegisterEvents(handle, null, null, null);
        }

        /// <summary>
        /// Frees the target for the next connect; the handle stays valid for UnregisterEvents.
        /// </summary>
        public static void Disconnect(int handle)
        {
            lock (s_lock)
            {
                s_connections[handle].Connected = false;
            }
        }

        public static void HardReset(int handle)
        {
            Action<uint, uint, uint, uint> targetEvent;
            lock (s_lock)
            {
                targetEvent = s_connections[handle].Connected ? s_connections[handle].TargetEvent : null;
            }
            if (targetEvent != null)
            {
                targetEvent(TargetEventResetStarted, 0, 0, 0);
                targetEvent(TargetEventResetEnd, 0, 0, 0);
            }
        }

        #endregion

        #region Private Functions

        private static Connection FindConnected(string name)
        {
            lock (s_lock)
            {
                foreach (Connection connection in s_connections)
                {
                    if (connection.Connected && (connection.Name == name))
                    {
                        return connection;
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
