/*
 * Takes an INI path, section, key and value from the command line. It writes the value with
 * WritePrivateProfileString, reads it back into a 256-character buffer and prints it. It then
 * creates a native thread suspended and raises its priority before resuming it. Main waits on an
 * event that the thread sets, then prints the priority read from the handle, which is still open
 * at that point.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Obdetec.System.Win32;

namespace Example
{
    /// <summary>
    /// Writes an INI setting and reads it back, then runs a suspended thread at a raised priority.
    /// </summary>
    public static class Program
    {
        private const int CREATE_SUSPENDED = 4;

        public static int Main(string[] args)
        {
            // Arguments are file, section, key and value, in that order: `Example app.ini Window
            // Width 800` writes Width=800 under [Window] and prints "[Window] Width = 800".
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Example <ini file> <section> <key> <value>");
                return 1;
            }
            if (!Kernel32NativeMethods.WritePrivateProfileString(args[1], args[2], args[3], args[0]))
            {
                Console.WriteLine($"WritePrivateProfileString failed: error {Marshal.GetLastWin32Error()}");
                return 1;
            }
            var value = new StringBuilder(256);
            Kernel32NativeMethods.GetPrivateProfileString(args[1], args[2], "", value, value.Capacity, args[0]);
            Console.WriteLine($"[{args[1]}] {args[2]} = {value}");

            var done = new ManualResetEventSlim();
            ThreadStart work = () =>
            {
                Console.WriteLine("thread: work done");
                done.Set();
            };
            // The thread is created suspended so that the raised priority is in place before the
            // delegate runs any code.
            IntPtr thread = Kernel32NativeMethods.CreateThread(IntPtr.Zero, 0, work, IntPtr.Zero, CREATE_SUSPENDED, out int threadId);
            Kernel32NativeMethods.SetThreadPriority(thread, ThreadPriorityConstants.THREAD_PRIORITY_ABOVE_NORMAL);
            Kernel32NativeMethods.ResumeThread(thread);
            done.Wait();
            Console.WriteLine($"thread {threadId} priority: {Kernel32NativeMethods.GetThreadPriority(thread)}");
            Kernel32NativeMethods.CloseHandle(thread);
            // Keeps the delegate reachable until here, because native code holds only a function
            // pointer to it.
            GC.KeepAlive(work);
            return 0;
        }
    }
}
