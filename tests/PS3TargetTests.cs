/*
 * Tests PS3Target's events and state against TargetManager. Each test uses its own target name,
 * because TargetManager is static and shared by every test. Record subscribes to every event and
 * turns each one into a line of text, so a test can compare the exact sequence raised. The tests
 * cover connect and disconnect order, connect failures, Reset, TTY gating, the crash dump after a
 * PPU exception, and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ps3tmapi;
using ps3tmapiInterface;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PS3Target over the Target Manager stand-in. The stand-in is static, so each test uses
    /// targets of its own.
    /// </summary>
    public class PS3TargetTests
    {
        /// <summary>
        /// A static constructor runs once before any test in the class, so "default-kit" is always
        /// the target that Connect() with no name uses.
        /// </summary>
        static PS3TargetTests()
        {
            // The first target added is the default one.
            TargetManager.AddTarget("default-kit");
        }

        /// <summary>
        /// Records every event the target raises as one line of text, in order.
        /// </summary>
        private static List<string> Record(PS3Target target)
        {
            // Every handler locks the list, because the crash test waits on another event for dump
            // lines, so events may be added from a thread other than the test's.
            List<string> events = new List<string>();
            target.ConnectError += delegate(object sender, MessageEventArgs e) { lock (events) events.Add("ConnectError " + e.Message); };
            target.ConnectInfo += delegate(object sender, MessageEventArgs e) { lock (events) events.Add("ConnectInfo " + e.Message); };
            target.ConnectStatus += delegate(object sender, ConnectStatusEventArgs e) { lock (events) events.Add("ConnectStatus " + e.Status); };
            target.UnitStatus += delegate(object sender, UnitStatusEventArgs e) { lock (events) events.Add(String.Format("UnitStatus {0} {1}", e.Status, e.Unit)); };
            target.TargetEvent += delegate(object sender, TargetEventEventArgs e) { lock (events) events.Add("TargetEvent " + e.Event); };
            target.DebugEvent += delegate(object sender, DebugEventEventArgs e)
            {
                lock (events) events.Add(String.Format("DebugEvent {0} {1} {2} {3} {4}", e.Event, e.ExitCode, e.ThreadId, e.HardwareThreadId, e.ThreadGroupId));
            };
            target.TTY += delegate(object sender, MessageEventArgs e) { lock (events) events.Add("TTY " + e.Message); };
            target.UnhandledCrash += delegate(object sender, MessageEventArgs e) { lock (events) events.Add("UnhandledCrash " + e.Message); };
            return events;
        }

        [Fact]
        public void ConnectThenDisconnectRaisesStatusEventsInOrder()
        {
            TargetManager.AddTarget("connect-kit");
            PS3Target target = new PS3Target();
            // Recording starts before Connect so the connection events are captured.
            List<string> events = Record(target);

            Assert.False(target.IsConnected);
            Assert.True(target.Connect("connect-kit"));
            Assert.True(target.IsConnected);
            target.Disconnect();
            Assert.False(target.IsConnected);

            // The unit value is not known in advance. It is cut from the fourth event, after the
            // 21 characters of "UnitStatus CONNECTED ", so the comparison does not depend on it.
            string unit = events[3].Substring("UnitStatus CONNECTED ".Length);
            Assert.Equal(new string[]
            {
                "ConnectStatus CONNECTING",
                "ConnectInfo Connected to target 'connect-kit'.",
                "ConnectStatus CONNECTED",
                "UnitStatus CONNECTED " + unit,
                "UnitStatus NOT_CONNECTED " + unit,
                "ConnectStatus NOT_CONNECTED"
            }, events);

            // The target is free again for the next connect.
            Assert.True(target.Connect("connect-kit"));
            // Disconnecting again frees "connect-kit" in the shared TargetManager.
            target.Disconnect();
        }

        [Fact]
        public void ConnectFailsForAnUnknownTargetAndForOneInUse()
        {
            PS3Target first = new PS3Target();
            // Connect() with no name takes "default-kit", so the second target finds it in use.
            Assert.True(first.Connect());

            PS3Target second = new PS3Target();
            // Only the second target is recorded, so the first target's own events stay out of the
            // list.
            List<string> events = Record(second);
            Assert.False(second.Connect("no-such-kit"));
            // Each failed attempt raises CONNECTING, then an error naming the reason, then a
            // status of UNAVAILABLE or IN_USE, and the target stays disconnected.
            Assert.False(second.Connect("default-kit"));
            Assert.False(second.IsConnected);
            first.Disconnect();

            Assert.Equal(new string[]
            {
                "ConnectStatus CONNECTING",
                "ConnectError Unable to connect to target 'no-such-kit': it is unavailable.",
                "ConnectStatus UNAVAILABLE",
                "ConnectStatus CONNECTING",
                "ConnectError Unable to connect to target 'default-kit': it is in use.",
                "ConnectStatus IN_USE"
            }, events);
        }

        [Fact]
        public void ResetSendsTheResetEventsOnlyWhenConnected()
        {
            TargetManager.AddTarget("reset-kit");
            PS3Target target = new PS3Target();
            List<string> events = Record(target);

            // An unconnected target raises nothing at all on Reset.
            target.Reset();
            Assert.Empty(events);

            target.Connect("reset-kit");
            // Connection events are dropped so the list starts with the reset events.
            events.Clear();
            target.Reset();
            target.Disconnect();
            // Only the first two entries are checked, because Disconnect adds more events after
            // them.
            Assert.Equal(new string[] { "TargetEvent RESET_STARTED", "TargetEvent RESET_END" }, events.GetRange(0, 2));
        }

        [Fact]
        public void TTYIsRaisedOnlyWhileOutputTTYIsOn()
        {
            TargetManager.AddTarget("tty-kit");
            PS3Target target = new PS3Target();
            target.Connect("tty-kit");
            // Recording starts after Connect, so events[0] is the first TTY event.
            List<string> events = Record(target);

            // OutputTTY has not been switched on yet, so this line raises no TTY event.
            TargetManager.WriteTTY("tty-kit", "hidden");
            target.OutputTTY = true;
            TargetManager.WriteTTY("tty-kit", "shown");
            target.Disconnect();

            Assert.Equal("TTY shown", events[0]);
            Assert.DoesNotContain("TTY hidden", events);
        }

        [Fact]
        public void CrashDumpSendsItsLinesAndRestoresOutputTTY()
        {
            TargetManager.AddTarget("crash-kit");
            PS3Target target = new PS3Target();
            // OutputTTY is on before connecting, so the test can check that the dump turns it off
            // and later back on.
            target.OutputTTY = true;
            target.Connect("crash-kit");
            List<string> events = Record(target);
            // Set by the last dump line, which lets the test wait for the dump to finish.
            ManualResetEvent dumped = new ManualResetEvent(false);
            target.UnhandledCrash += delegate(object sender, MessageEventArgs e)
            {
                if (e.Message == "pc = 0x200")
                {
                    dumped.Set();
                }
            };

            // Only a PPU exception starts a dump.
            TargetManager.RaiseDebugEvent("crash-kit", (uint)DebugEvent.PPU_THREAD_CREATE, 0, 0x101, 2, 3);
            // A thread-create event leaves OutputTTY on.
            Assert.True(target.OutputTTY);
            TargetManager.RaiseDebugEvent("crash-kit", (uint)DebugEvent.PPU_EXP_ILL_INST, 0, 0x101, 2, 3);
            // The exception turns OutputTTY off before RaiseDebugEvent returns, so the next TTY
            // lines come back as UnhandledCrash, not TTY.
            Assert.False(target.OutputTTY);
            TargetManager.WriteTTY("crash-kit", "r3 = 0x0");
            TargetManager.WriteTTY("crash-kit", "pc = 0x200");
            Assert.True(dumped.WaitOne(5000));
            target.Disconnect();

            // The flag is back on after the dump.
            Assert.True(target.OutputTTY);
            // The DebugEvent lines print thread 0x101 in decimal as 257, while the crash header
            // prints it in hex. Only five entries are checked, because Disconnect adds more.
            Assert.Equal(new string[]
            {
                "DebugEvent PPU_THREAD_CREATE 0 257 2 3",
                "DebugEvent PPU_EXP_ILL_INST 0 257 2 3",
                "UnhandledCrash Unhandled PPU_EXP_ILL_INST on thread 0x101.",
                "UnhandledCrash r3 = 0x0",
                "UnhandledCrash pc = 0x200"
            }, events.GetRange(0, 5));
        }

        [Fact]
        public void DisposeDisconnects()
        {
            TargetManager.AddTarget("dispose-kit");
            PS3Target target = new PS3Target();
            target.Connect("dispose-kit");
            List<string> events = Record(target);

            // Dispose disconnects, so NOT_CONNECTED is the last event raised.
            target.Dispose();

            Assert.False(target.IsConnected);
            Assert.Equal("ConnectStatus NOT_CONNECTED", events[events.Count - 1]);
        }
    }
}
