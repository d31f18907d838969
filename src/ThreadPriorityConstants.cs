namespace Obdetec.System.Win32
{
    /// <summary>
    /// Thread priority values that SetThreadPriority takes and GetThreadPriority returns.
    /// </summary>
    public static class ThreadPriorityConstants
    {
        /// <summary>
        /// Priority 1 point above the priority class.
        /// </summary>
        public const int THREAD_PRIORITY_ABOVE_NORMAL = 1;

        /// <summary>
        /// Priority 1 point below the priority class.
        /// </summary>
        public const int THREAD_PRIORITY_BELOW_NORMAL = -1;

        /// <summary>
        /// Priority 2 points above the priority class.
        /// </summary>
        public const int THREAD_PRIORITY_HIGHEST = 2;

        /// <summary>
        /// Base priority of 1 for IDLE_PRIORITY_CLASS, BELOW_NORMAL_PRIORITY_CLASS, NORMAL_PRIORITY_CLASS, ABOVE_NORMAL_PRIORITY_CLASS, or HIGH_PRIORITY_CLASS processes, and 16 for REALTIME_PRIORITY_CLASS processes.
        /// </summary>
        public const int THREAD_PRIORITY_IDLE = -15;

        /// <summary>
        /// Priority 2 points below the priority class.
        /// </summary>
        public const int THREAD_PRIORITY_LOWEST = -2;

        /// <summary>
        /// Normal priority for the priority class.
        /// </summary>
        public const int THREAD_PRIORITY_NORMAL = 0;

        /// <summary>
        /// Base priority of 15 for IDLE_PRIORITY_CLASS, BELOW_NORMAL_PRIORITY_CLASS, NORMAL_PRIORITY_CLASS, ABOVE_NORMAL_PRIORITY_CLASS, or HIGH_PRIORITY_CLASS processes, and 31 for REALTIME_PRIORITY_CLASS processes.
        /// </summary>
        public const int THREAD_PRIORITY_TIME_CRITICAL = 15;

        /// <summary>
        /// The value GetThreadPriority returns when it fails.
        /// </summary>
        public const int THREAD_PRIORITY_ERROR_RETURN = 0x7FFFFFFF;
    }
}
