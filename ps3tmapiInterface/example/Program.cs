/*
 * Registers two targets with TargetManager, prints every event a PS3Target raises, and connects it
 * either to the named target or through Connect() with no name. It then drives that target through
 * TargetManager: two plain TTY lines, a PPU exception debug event, and two more TTY lines. After
 * the exception, those last two lines come back as UnhandledCrash messages. The program waits for
 * that dump, then resets and disconnects. It returns 1 when the connect fails and 0 otherwise.
 */
using System;
using System.Threading;
using ps3tmapi;
using ps3tmapiInterface;

namespace ps3tmapiInterfaceExample
{
    /// <summary>
    /// Drives a PS3Target against two stand-in targets and prints every event it raises. The first
    /// argument names the target to connect to; without one the default target is used.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            TargetManager.AddTarget("devkit1");
            TargetManager.AddTarget("devkit2");
            // The TTY lines and the debug event below always go to this name, so with no argument
            // they reach the connected target only if Connect() chose "devkit1".
            string targetName = (args.Length > 0) ? args[0] : "devkit1";

            using (PS3Target target = new PS3Target())
            {
                // The dump is one line for the exception and one for each TTY line after it.
                CountdownEvent dumpLines = new CountdownEvent(3);
                target.ConnectError += delegate(object sender, MessageEventArgs e) { Console.WriteLine("ConnectError: {0}", e.Message); };
                target.ConnectInfo += delegate(object sender, MessageEventArgs e) { Console.WriteLine("ConnectInfo: {0}", e.Message); };
                target.ConnectStatus += delegate(object sender, ConnectStatusEventArgs e) { Console.WriteLine("ConnectStatus: {0}", e.Status); };
                target.DebugEvent += delegate(object sender, DebugEventEventArgs e)
                {
                    Console.WriteLine("DebugEvent: {0} exitCode={1} threadId=0x{2:X} hardwareThreadId={3} threadGroupId={4}",
                        e.Event, e.ExitCode, e.ThreadId, e.HardwareThreadId, e.ThreadGroupId);
                };
                target.TargetEvent += delegate(object sender, TargetEventEventArgs e)
                {
                    Console.WriteLine("TargetEvent: {0} flags={1} unit={2} moduleId={3}", e.Event, e.Flags, e.Unit, e.ModuleId);
                };
                target.TTY += delegate(object sender, MessageEventArgs e) { Console.WriteLine("TTY: {0}", e.Message); };
                target.UnhandledCrash += delegate(object sender, MessageEventArgs e)
                {
                    Console.WriteLine("UnhandledCrash: {0}", e.Message);
                    // Each crash message counts the event down by one, so Wait below returns once
                    // the header and both register lines have arrived.
                    dumpLines.Signal();
                };
                target.UnitStatus += delegate(object sender, UnitStatusEventArgs e) { Console.WriteLine("UnitStatus: {0} unit={1}", e.Status, e.Unit); };

                // Set before connecting so the first two lines print as TTY; the crash dump turns
                // the flag off while it runs.
                target.OutputTTY = true;
                bool connected = (args.Length > 0) ? target.Connect(targetName) : target.Connect();
                Console.WriteLine("IsConnected: {0}", target.IsConnected);
                if (!connected)
                {
                    // Returning inside the using block still disposes the target.
                    return 1;
                }

                TargetManager.WriteTTY(targetName, "Hello from the target.");
                TargetManager.WriteTTY(targetName, "Loading level 1.");

                // Arguments after the event code are exit code 0, thread 0x1000, hardware thread 1
                // and thread group 0, in the order the DebugEvent handler prints them.
                TargetManager.RaiseDebugEvent(targetName, (uint)DebugEvent.PPU_EXP_DATA_HTAB_MISS, 0, 0x1000, 1, 0);
                TargetManager.WriteTTY(targetName, "r3 = 0x00000000");
                TargetManager.WriteTTY(targetName, "pc = 0x00010200");
                // Waits at most five seconds; the result is ignored, so the program goes on even
                // when fewer than three crash lines came.
                dumpLines.Wait(5000);
                // Shows whether the dump has handed the flag back by this point.
                Console.WriteLine("OutputTTY: {0}", target.OutputTTY);

                target.Reset();
                target.Disconnect();
                Console.WriteLine("IsConnected: {0}", target.IsConnected);
            }
            return 0;
        }
    }
}
