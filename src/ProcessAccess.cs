namespace Obdetec.System.Win32
{
    /// <summary>
    /// Access rights for a thread object, as OpenThread's access takes them and the thread functions require them.
    /// </summary>
    public static class ProcessAccess
    {
        /// <summary>
        /// THREAD_QUERY_INFORMATION: required to read information from the thread object, such as its priority.
        /// </summary>
        public const int QUERY_INFORMATION = 0x0040;

        /// <summary>
        /// THREAD_SET_INFORMATION: required to set information in the thread object, such as its priority.
        /// </summary>
        public const int SET_INFORMATION = 0x0020;
    }
}
