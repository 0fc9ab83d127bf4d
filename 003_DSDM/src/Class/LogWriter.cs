using System;
using System.IO;

namespace DSDM.Class
{
    /// <summary>
    /// Appends time-stamped lines to one log file per kind and day under DirectoryList.LogPath,
    /// e.g. 20240105_Query.log. Logging never throws.
    /// </summary>
    public static class LogWriter
    {
        /// <summary>
        /// One lock for all kinds, so concurrent callers in this process never interleave their
        /// appends to a file.
        /// </summary>
        private static readonly object _Lock = new object();

        public static void Add(string message) { Write("Log", message); }
        public static void AddQuery(string message) { Write("Query", message); }
        public static void AddStatus(string message) { Write("Status", message); }
        public static void AddData(string message) { Write("Data", message); }
        public static void AddMessage(string message) { Write("Message", message); }
        public static void AddException(string message) { Write("Exception", message); }
        /// <summary>
        /// A null exception logs a line with an empty message.
        /// </summary>
        public static void AddException(Exception ex) { Write("Exception", ex == null ? null : ex.ToString()); }

        private static void Write(string kind, string message)
        {
            // Any I/O failure is swallowed, so a write that fails loses that line without notice.
            try
            {
                lock (_Lock)
                {
                    // This does nothing if the folder exists, and brings it back if it was deleted
                    // while running.
                    Directory.CreateDirectory(DirectoryList.LogPath);
                    // The local date is read on every write, so a new file starts after midnight.
                    string path = Path.Combine(DirectoryList.LogPath, DateTime.Now.ToString("yyyyMMdd") + "_" + kind + ".log");
                    File.AppendAllText(path, string.Format("[{0:HH:mm:ss.fff}] {1}{2}", DateTime.Now, message, Environment.NewLine));
                }
            }
            catch { }
        }
    }
}
