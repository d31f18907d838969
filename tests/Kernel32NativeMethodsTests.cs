/*
 * Runs the Kernel32NativeMethods bindings through xUnit facts. These cover thread creation,
 * suspension, resumption, opening a thread by id, priority and priority boost, file handles,
 * DeviceIoControl, library loading and INI profile strings, along with their failure returns. The
 * thread checks share WithSuspendedThread, which hands a thread that has not yet run to the check,
 * then resumes it and closes its handle. The file checks create a temp file with TempFile and
 * delete it at the end.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Obdetec.System.Win32.Tests
{
    /// <summary>
    /// Runs each job of Kernel32NativeMethods against the kernel32 stand-in in stubs/.
    /// </summary>
    public class Kernel32NativeMethodsTests
    {
        private const int CREATE_SUSPENDED = 4;
        /// <summary>
        /// The unchecked cast is needed because 0x80000000 exceeds int.MaxValue; the bit pattern is
        /// what gets passed.
        /// </summary>
        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int OPEN_EXISTING = 3;
        /// <summary>
        /// DeviceIoControl_SendsTheControlCode expects this code to fill its output with 5 for a
        /// file holding "hello".
        /// </summary>
        private const int FIONREAD = 0x541B;

        /// <summary>
        /// Gives the check a handle and id taken before the thread has run any code. Afterwards it
        /// resumes the empty delegate so the thread can end, closes the handle, and keeps the
        /// delegate alive past the resume.
        /// </summary>
        private static void WithSuspendedThread(Action<IntPtr, int> use)
        {
            ThreadStart work = () => { };
            IntPtr thread = Kernel32NativeMethods.CreateThread(IntPtr.Zero, 0, work, IntPtr.Zero, CREATE_SUSPENDED, out int threadId);
            use(thread, threadId);
            Kernel32NativeMethods.ResumeThread(thread);
            Kernel32NativeMethods.CloseHandle(thread);
            GC.KeepAlive(work);
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file under a unique name, and the content then
        /// overwrites it; the caller deletes the path.
        /// </summary>
        private static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void CreateThread_RunsTheDelegateOnANewThread()
        {
            var ran = new ManualResetEventSlim();
            ThreadStart work = ran.Set;
            // Flags of 0 start the thread at once, so the event is set without any call to
            // ResumeThread.
            IntPtr thread = Kernel32NativeMethods.CreateThread(IntPtr.Zero, 0, work, IntPtr.Zero, 0, out int threadId);

            Assert.NotEqual(IntPtr.Zero, thread);
            Assert.NotEqual(0, threadId);
            // Waits up to five seconds; a false result means the delegate never ran.
            Assert.True(ran.Wait(5000));
            Assert.True(Kernel32NativeMethods.CloseHandle(thread));
            GC.KeepAlive(work);
        }

        [Fact]
        public void ResumeThread_StartsASuspendedThread()
        {
            var ran = new ManualResetEventSlim();
            ThreadStart work = ran.Set;
            IntPtr thread = Kernel32NativeMethods.CreateThread(IntPtr.Zero, 0, work, IntPtr.Zero, CREATE_SUSPENDED, out _);

            // Going 200 ms with no signal shows that the suspended thread has not run.
            Assert.False(ran.Wait(200));
            // ResumeThread returns the previous suspend count: 1 for a thread created suspended
            // once, after which the thread runs.
            Assert.Equal(1, Kernel32NativeMethods.ResumeThread(thread));
            Assert.True(ran.Wait(5000));
            Kernel32NativeMethods.CloseHandle(thread);
            GC.KeepAlive(work);
        }

        [Fact]
        public void OpenThread_OpensTheThreadById()
        {
            WithSuspendedThread((thread, threadId) =>
            {
                Kernel32NativeMethods.SetThreadPriority(thread, ThreadPriorityConstants.THREAD_PRIORITY_LOWEST);
                // Opening by id gives a second handle to the same thread, so reading LOWEST
                // through it shows both handles refer to one thread. Only the opened handle is
                // closed here; the helper closes the original.
                IntPtr opened = Kernel32NativeMethods.OpenThread(ProcessAccess.QUERY_INFORMATION, false, threadId);

                Assert.NotEqual(IntPtr.Zero, opened);
                Assert.Equal(ThreadPriorityConstants.THREAD_PRIORITY_LOWEST, Kernel32NativeMethods.GetThreadPriority(opened));
                Kernel32NativeMethods.CloseHandle(opened);
            });
        }

        [Fact]
        public void ThreadPriority_IsSetAndReadBack()
        {
            WithSuspendedThread((thread, _) =>
            {
                // A new thread starts at THREAD_PRIORITY_NORMAL (0), before any change is made.
                Assert.Equal(ThreadPriorityConstants.THREAD_PRIORITY_NORMAL, Kernel32NativeMethods.GetThreadPriority(thread));
                Assert.True(Kernel32NativeMethods.SetThreadPriority(thread, ThreadPriorityConstants.THREAD_PRIORITY_ABOVE_NORMAL));
                Assert.Equal(ThreadPriorityConstants.THREAD_PRIORITY_ABOVE_NORMAL, Kernel32NativeMethods.GetThreadPriority(thread));
            });
        }

        [Fact]
        public void ThreadPriorityBoost_IsSetAndReadBack()
        {
            WithSuspendedThread((thread, _) =>
            {
                // The out flag is true when boosting is disabled; it starts false, and
                // SetThreadPriorityBoost(true) turns it on.
                Assert.True(Kernel32NativeMethods.GetThreadPriorityBoost(thread, out bool disabled));
                Assert.False(disabled);
                Assert.True(Kernel32NativeMethods.SetThreadPriorityBoost(thread, true));
                Assert.True(Kernel32NativeMethods.GetThreadPriorityBoost(thread, out disabled));
                Assert.True(disabled);
            });
        }

        [Fact]
        public void CreateFile_OpensAFileAndCloseHandleClosesIt()
        {
            string path = TempFile("hello");
            IntPtr file = Kernel32NativeMethods.CreateFile(path, GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

            // CreateFile reports failure as -1 (INVALID_HANDLE_VALUE), not zero, so the handle is
            // checked against -1.
            Assert.NotEqual(new IntPtr(-1), file);
            Assert.True(Kernel32NativeMethods.CloseHandle(file));
            File.Delete(path);
        }

        [Fact]
        public void DeviceIoControl_SendsTheControlCode()
        {
            string path = TempFile("hello");
            IntPtr file = Kernel32NativeMethods.CreateFile(path, GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            var available = new int[1];
            // The overlapped structure is passed by ref but left zeroed, and the file was opened
            // with flags 0.
            var overlapped = new NativeOverlapped();

            // There is no input buffer, and the output is a one-int array of sizeof(int) bytes.
            // The influenced count, the number of bytes written, therefore comes back as 4, and
            // available[0] holds 5, the length of "hello".
            Assert.True(Kernel32NativeMethods.DeviceIoControl(file, FIONREAD, null, 0, available, sizeof(int), out int influenced, ref overlapped));
            Assert.Equal(5, available[0]);
            Assert.Equal(sizeof(int), influenced);
            Kernel32NativeMethods.CloseHandle(file);
            File.Delete(path);
        }

        [Fact]
        public void Library_IsLoadedFoundAndReleased()
        {
            const string name = "libutil.so.1";
            // LoadLibrary and GetModuleHandle take the same name, so the module found must be the
            // same handle that was loaded; FreeLibrary then releases it.
            IntPtr module = Kernel32NativeMethods.LoadLibrary(name);

            Assert.NotEqual(IntPtr.Zero, module);
            Assert.Equal(module, Kernel32NativeMethods.GetModuleHandle(name));
            Assert.True(Kernel32NativeMethods.FreeLibrary(module));
        }

        [Fact]
        public void ProfileStrings_AreWrittenAndReadBack()
        {
            // A GUID name gives a file that does not exist yet, so the first write creates it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var value = new StringBuilder(256);

            Assert.True(Kernel32NativeMethods.WritePrivateProfileString("Window", "Width", "640", path));
            Assert.True(Kernel32NativeMethods.WritePrivateProfileString("Recent", "File", "report.txt", path));
            // Writing Width a second time replaces 640 rather than adding a second key.
            Assert.True(Kernel32NativeMethods.WritePrivateProfileString("Window", "Width", "800", path));

            // The return is the number of characters copied, without the terminating null: 3 for
            // "800".
            Assert.Equal(3, Kernel32NativeMethods.GetPrivateProfileString("Window", "Width", "", value, value.Capacity, path));
            Assert.Equal("800", value.ToString());
            // Section and key lookups ignore case: "recent" and "FILE" find [Recent] File, which
            // returns 10 characters for "report.txt".
            Assert.Equal(10, Kernel32NativeMethods.GetPrivateProfileString("recent", "FILE", "", value, value.Capacity, path));
            Assert.Equal("report.txt", value.ToString());
            File.Delete(path);
        }

        [Fact]
        public void ErrorPaths_AnswerAsTheDeclarationsSay()
        {
            // A missing path returns -1 and sets last error 2, which is read right after the call.
            IntPtr missing = Kernel32NativeMethods.CreateFile("/nonexistent/file", GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            Assert.Equal(new IntPtr(-1), missing);
            Assert.Equal(2, Marshal.GetLastWin32Error());

            ThreadStart work = () => { };
            IntPtr thread = Kernel32NativeMethods.CreateThread(IntPtr.Zero, 0, work, IntPtr.Zero, 0, out _);
            Kernel32NativeMethods.CloseHandle(thread);
            // After CloseHandle the handle is no longer valid, so GetThreadPriority returns
            // THREAD_PRIORITY_ERROR_RETURN instead of a priority.
            Assert.Equal(ThreadPriorityConstants.THREAD_PRIORITY_ERROR_RETURN, Kernel32NativeMethods.GetThreadPriority(thread));
            GC.KeepAlive(work);

            // GetModuleHandle looks up only modules that are already loaded, and it returns zero
            // when it finds none.
            Assert.Equal(IntPtr.Zero, Kernel32NativeMethods.GetModuleHandle("libanl.so.1"));
        }

        [Fact]
        public void ProfileStrings_CutLongValuesAndRemoveKeysAndSections()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var value = new StringBuilder(256);
            string longValue = new string('x', 300);
            Kernel32NativeMethods.WritePrivateProfileString("Data", "Long", longValue, path);
            Kernel32NativeMethods.WritePrivateProfileString("Data", "Short", "kept", path);
            Kernel32NativeMethods.WritePrivateProfileString("Other", "Key", "gone", path);

            // With nSize 256, the 300-character value is cut to 255 characters, leaving one slot
            // for the terminating null, and the call returns 255.
            Assert.Equal(255, Kernel32NativeMethods.GetPrivateProfileString("Data", "Long", "", value, 256, path));
            Assert.Equal(longValue.Substring(0, 255), value.ToString());
            // An absent key copies the default, here "fallback", into the buffer.
            Kernel32NativeMethods.GetPrivateProfileString("Data", "Missing", "fallback", value, 256, path);
            Assert.Equal("fallback", value.ToString());

            // A null value deletes the key, and a null key with a null value deletes the whole
            // section; [Data] Short must survive both deletions.
            Assert.True(Kernel32NativeMethods.WritePrivateProfileString("Data", "Long", null, path));
            Assert.True(Kernel32NativeMethods.WritePrivateProfileString("Other", null, null, path));
            Kernel32NativeMethods.GetPrivateProfileString("Data", "Long", "removed", value, 256, path);
            Assert.Equal("removed", value.ToString());
            Kernel32NativeMethods.GetPrivateProfileString("Other", "Key", "removed", value, 256, path);
            Assert.Equal("removed", value.ToString());
            Kernel32NativeMethods.GetPrivateProfileString("Data", "Short", "", value, 256, path);
            Assert.Equal("kept", value.ToString());
            File.Delete(path);
        }
    }
}
