using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace Obdetec.System.Win32
{
    /// <summary>
    /// Provides definitions and functions for the kernel32 library.<br />
    /// P/Invoke declarations for kernel32
    /// </summary>
    public static class Kernel32NativeMethods
    {
        #region Kernel

        /// <summary>
        /// Creates a thread to execute within the virtual address space of the calling process. To create a thread that runs in the virtual address space of another process, use CreateRemoteThread.
        /// </summary>
        /// <param name="security">
        /// A pointer to a SECURITY_ATTRIBUTES structure that determines whether the returned handle can be inherited by child processes. If security is NULL, the handle cannot be inherited.
        /// </param>
        /// <param name="stacksize">
        /// The initial size, in bytes, of the stack. The system rounds this value to the nearest page. If stacksize is zero, the new thread uses the default size for the executable.
        /// </param>
        /// <param name="function">
        /// The function to be executed by the thread, which represents the starting address of the thread.
        /// </param>
        /// <param name="parameter">
        /// A pointer to a variable to be passed to the thread.
        /// </param>
        /// <param name="creationflags">The flags that control the creation of the thread.</param>
        /// <param name="threadId">An out parameter that receives the thread ID.</param>
        /// <remarks>The entry point function must have the correct calling convention</remarks>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateThread
        (
            IntPtr security,
            int stacksize,
            ThreadStart function,
            IntPtr parameter,
            int creationflags,
            out int threadId
        );

        /// <summary>
        ///  Opens an existing thread object.
        /// </summary>
        ///  <param name="access">
        /// The access to the thread object. This access right is checked against the security descriptor for the thread. This parameter can be one or more of the <see cref="Win32.ProcessAccess"/>.
        /// </param>
        /// <param name="inherit">
        /// If this value is TRUE, processes created by this process will inherit the handle. Otherwise, the processes do not inherit this handle.
        /// </param>
        /// <param name="threadId">
        /// The identifier of the thread to be opened.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is an open handle to the specified thread.
        /// If the function fails, the return value is NULL. To get extended error information, call <see cref="System.Runtime.InteropServices.Marshal.GetLastWin32Error()"/>.
        /// </returns>
        /// <remarks>
        /// The Microsoft Windows NT security model provides a hierarchy of access control by means of access tokens and attaching security descriptors to processes, threads, and objects.<para/>
        /// When a process is created, by default only the system account and the account under which the process runs are granted full access to the process.
        /// A developer must attach security descriptors to the processes, threads, and objects created by the process if different security access is required.
        /// Threads in a protected process can restrict access to themselves or other processes.
        /// Threads in a process can also restrict access to other processes or threads that run under the same account as the thread.
        /// </remarks>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenThread(int access , bool inherit , int threadId);

        /// <summary>
        /// Retrieves the priority value for the specified thread of the specified process. This value, together with the priority class of the process, determines the thread's base priority level.
        /// </summary>
        /// <param name="thread">
        /// A handle to the thread. The handle must have the <see cref="Win32.ProcessAccess.QUERY_INFORMATION"/> access right.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is the thread's priority level and one of the <see cref="Win32.ThreadPriorityConstants"/> priority values, or <see cref="Win32.ThreadPriorityConstants.THREAD_PRIORITY_ERROR_RETURN"/> if the thread ID is invalid.<br />
        /// If the function fails, the return value is <see cref="Win32.ThreadPriorityConstants.THREAD_PRIORITY_ERROR_RETURN"/>. To get extended error information, call <see cref="System.Runtime.InteropServices.Marshal.GetLastWin32Error()"/>.<br />
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetThreadPriority(IntPtr thread);

        /// <summary>
        /// Sets the priority value for the specified thread. This value, together with the priority class of the thread's process, determines the thread's base priority level.
        /// </summary>
        /// <param name="thread">
        /// A handle to the thread. The handle must have the <see cref="Win32.ProcessAccess.SET_INFORMATION"/> access right.
        /// </param>
        /// <param name="priority">
        /// The priority value for the thread. This parameter can be one of the following values.
        /// <list type="table">
        ///   <listheader>
        ///     <term>Value</term>
        ///     <description>Meaning</description>
        ///   </listheader>
        ///   <item>
        ///     <term><see cref="Win32.ThreadPriorityConstants.THREAD_PRIORITY_ABOVE_NORMAL"/></term>
        ///     <description>Priority 1 point above the priority class.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_BELOW_NORMAL 0xFFFFFFFF</term>
        ///     <description>Priority 1 point below the priority class.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_HIGHEST 0X00000002</term>
        ///     <description>Priority 2 points above the priority class.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_IDLE 0xFFFFFFF1</term>
        ///     <description>Base priority of 1 for IDLE_PRIORITY_CLASS, BELOW_NORMAL_PRIORITY_CLASS, NORMAL_PRIORITY_CLASS, ABOVE_NORMAL_PRIORITY_CLASS, or HIGH_PRIORITY_CLASS processes, and 16 for REALTIME_PRIORITY_CLASS processes.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_LOWEST 0xFFFFFFFE</term>
        ///     <description>Priority 2 points below the priority class.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_NORMAL 0x00000000</term>
        ///     <description>Normal priority for the priority class.</description>
        ///   </item>
        ///   <item>
        ///     <term>THREAD_PRIORITY_TIME_CRITICAL 0x0000000F</term>
        ///     <description>Base priority of 15 for IDLE_PRIORITY_CLASS, BELOW_NORMAL_PRIORITY_CLASS, NORMAL_PRIORITY_CLASS, ABOVE_NORMAL_PRIORITY_CLASS, or HIGH_PRIORITY_CLASS processes, and 31 for REALTIME_PRIORITY_CLASS processes.</description>
        ///   </item>
        /// </list>
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is true.<br />
        /// If the function fails, the return value is false. To get extended error information, call <see cref="M:System.Runtime.InteropServices.Marshal.GetLastWin32Error()"/>.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetThreadPriority(IntPtr thread, int priority);

        /// <summary>
        /// Disables or enables the ability of the system to temporarily boost the priority of the thread.
        /// </summary>
        /// <param name="thread">
        /// A handle to the thread. The handle must have the <see cref="Win32.ProcessAccess.SET_INFORMATION"/> access right.
        /// </param>
        /// <param name="disablePriorityBoost">
        /// A value that turns priority boosting off or on. If this parameter is true, dynamic boosting is disabled.
        /// If this parameter is false, dynamic boosting is enabled.
        /// The default is for priority boost to be enabled, so this parameter should be false.
        /// </param>
        /// <remarks>
        /// To determine whether dynamic boosting is disabled for a thread, use <see cref="GetThreadPriorityBoost(IntPtr, out bool)"/>.
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is true.<br />
        /// If the function fails, the return value is false. To get extended error information, call <see cref="M:System.Runtime.InteropServices.Marshal.GetLastWin32Error()"/>.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetThreadPriorityBoost(IntPtr thread, bool disablePriorityBoost);

        /// <summary>
        /// Retrieves the priority boost control state of the specified thread.
        /// </summary>
        /// <param name="thread">
        /// A handle to the thread. The handle must have the <see cref="Win32.ProcessAccess.QUERY_INFORMATION"/> access right.
        /// </param>
        /// <param name="disablePriorityBoost">
        /// A pointer to a variable that indicates whether dynamic boosting for the thread is disabled. If the function succeeds and this value is true, dynamic boosting is disabled. If the function succeeds and the value is false, dynamic boosting is enabled.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is true.<br />
        /// If the function fails, the return value is false. To get extended error information, call <see cref="System.Runtime.InteropServices.Marshal.GetLastWin32Error()"/>.<br />
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetThreadPriorityBoost(IntPtr thread, out bool disablePriorityBoost);

        /// <summary>
        /// Decrements a thread's suspend count.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ResumeThread(IntPtr thread);

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE, which is -1 as an IntPtr, not zero, so
        /// check it against new IntPtr(-1) and not IntPtr.Zero. The returned handle is the device
        /// argument for DeviceIoControl. It stays open until CloseHandle is called on it. No
        /// CharSet is set, so the name is marshaled as ANSI.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string name, int access, int share, IntPtr security, int mode, int attributes, IntPtr template);

        /// <summary>
        /// Sends a control code directly to the specified device driver.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr device, int controlCode, [In][MarshalAs(UnmanagedType.AsAny)] object input, int inputSize, [Out][MarshalAs(UnmanagedType.AsAny)] object output, int outputSize, out int influenced, ref NativeOverlapped overlapped);

        /// <summary>
        /// Closes an open object handle.
        /// Use this for handles from CreateFile, OpenThread and CreateThread, and call it exactly
        /// once per handle. After closing, the same numeric value can be handed out for an
        /// unrelated object, so a second close may close the wrong one. Modules from LoadLibrary
        /// are released with FreeLibrary, not here. Closing a thread handle does not end the
        /// thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Loads the specified library into the address space of the calling process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dll);

        /// <summary>
        /// Returns the handle of a module already loaded in this process, or zero if it is not
        /// loaded. Unlike LoadLibrary, it does not raise the module's reference count. The handle
        /// it returns must therefore not be passed to FreeLibrary unless it is matched by a
        /// LoadLibrary call, or the module may be unloaded while still in use.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetModuleHandle(string dll);

        /// <summary>
        /// Release the specified library
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr dll);

        #endregion

        #region File

        /// <summary>
        /// A null key removes the whole section, and a null value removes just that key, so passing
        /// null here is not the same as passing an empty string. If the file does not exist, the
        /// call creates it. A filename without a directory is resolved against the Windows
        /// directory, not the working directory, so callers should pass a full path. Strings are
        /// marshaled as ANSI because no CharSet is set. On false, read Marshal.GetLastWin32Error
        /// right after the call, before any other interop call overwrites it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WritePrivateProfileString(string section, string key, string value, string filename);

        /// <summary>
        /// size is the capacity in characters and must not exceed the capacity of the StringBuilder
        /// passed as value, because the native side writes up to size characters into that buffer.
        /// The return value is the number of characters copied, not counting the terminating null.
        /// When the stored value does not fit, it is cut off and the result is size minus one. For
        /// example, with a StringBuilder of capacity 256 and size 256, a longer value comes back as
        /// its first 255 characters and the call returns 255. A result equal to size minus one
        /// therefore means the buffer may be too small. When the key is missing, defaultValue is
        /// copied instead. No CharSet is given, so strings marshal as ANSI under the platform
        /// default, and characters outside the current code page do not round-trip.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filename);

        #endregion
    }
}
