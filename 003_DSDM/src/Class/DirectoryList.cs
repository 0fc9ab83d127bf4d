using System.IO;
using System.Windows.Forms;

namespace DSDM.Class
{
    /// <summary>
    /// DSDM's files, all beside the program (the install folder).
    /// </summary>
    public static class DirectoryList
    {
        /// <summary>
        /// The local database shared with DSSM; created from DSDM.sql when missing.
        /// </summary>
        public static string DatabaseFilePath { get { return Path.Combine(Application.StartupPath, "DSDM.db"); } }
        /// <summary>
        /// The folder of Agent.xml
        /// </summary>
        public static string DSDMXml { get { return Application.StartupPath; } }
        public static string DSSMProcessPath { get { return Path.Combine(Application.StartupPath, "DSSM.exe"); } }
        public static string LogPath { get { return Path.Combine(Application.StartupPath, "Logs", "DSDM"); } }
    }
}
