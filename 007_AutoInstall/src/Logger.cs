/*
 * Appends timestamped lines to UTF-8 text logs through one shared instance obtained from Instance.
 * Default entries go to a dated file in a Log folder beside the assembly, and one WriteLine
 * overload takes any path instead. Every public method funnels into Write, which opens, appends to
 * and closes the file on each call. Each method catches its own exceptions and sends them to
 * Trace, so logging does not throw to the caller.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace AutoInstall
{
    public sealed class Logger
    {
        /// <summary>
        /// Serializes the null check and construction in Instance so at most one Logger is created.
        /// </summary>
        static object _lockThis = new object();
        private static Logger _instance = null;
        /// <summary>
        /// Computed once at type load, so this date stays fixed for the life of the process; it
        /// names the default log, whose path Write recomputes with the current date.
        /// </summary>
        static string _LogFilePath = string.Format("{0}\\Log\\TALROVIO_{1}.log",
                  Path.GetDirectoryName(Assembly.GetCallingAssembly().Location)
                                      , DateTime.Now.ToString("yyyy-MM-dd"));

        /// <summary>
        /// Creates the Log folder before the first default write; a later date only changes the
        /// file name, so the rolled-over files land in this same folder.
        /// </summary>
        private Logger()
        {
            string _LogFilePathDir = Path.GetDirectoryName(_LogFilePath);
            if (!Directory.Exists(_LogFilePathDir))
            {
                Directory.CreateDirectory(_LogFilePathDir);
            }
        }

        public static Logger Instance
        {
            get
            {
                lock (_lockThis)
                {
                    if (_instance == null)
                    {
                        _instance = new Logger();
                    }
                }
                return _instance;
            }
        }

        public void WriteLine(string message)
        {
            try
            {
                StackFrame callStack = null;
                System.Diagnostics.StackTrace tr = new System.Diagnostics.StackTrace(true);
                // Frame 0 is WriteLine itself, so frame 1 is its caller; that method's signature
                // and source file name head the entry, and the file name is present only when
                // debug symbols are available.
                callStack = tr.GetFrame(1);
                Write(_LogFilePath, String.Format("[SUBJECT: {0}] {1} \r\n{2}\r\n",
                    callStack.GetMethod(),
                    message, callStack.GetFileName()));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// 사용자
        /// </summary>
        /// <param name="Path"></param>
        /// <param name="message"></param>
        public void WriteLine(string Path, string message)
        {
            try
            {
                string _LogFilePathDir = Path;

                // The parameter named Path hides System.IO.Path, hence the full name. A bare file
                // name yields an empty directory, CreateDirectory then throws, and nothing is
                // written.
                _LogFilePathDir = System.IO.Path.GetDirectoryName(Path);
                if (!Directory.Exists(_LogFilePathDir))
                {
                    Directory.CreateDirectory(_LogFilePathDir);
                }

                Write(Path, String.Format("{0}", message));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// 예외로그를 남깁니다.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public void WriteException(string message, Exception ex)
        {
            string strException = string.Empty;
            try
            {
                // Only the first inner exception is appended explicitly.
                if (ex.InnerException == null)
                {
                    strException = ex.ToString() + ex.StackTrace;
                }
                else
                {
                    strException = ex.ToString() + ex.StackTrace + "\r\n(InnerException)\r\n" + ex.InnerException.ToString() + ex.InnerException.StackTrace;
                }
                Write(_LogFilePath, String.Format("[SUBJECT: {0}] {1}\r\n{2}\r\n",
                    ex.Source,
                    message, strException));
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
            }
        }

        public void WriteException(Exception ex)
        {
            try
            {
                // TargetSite, the throwing method, becomes the message; if it is null, as for an
                // exception never thrown, the resulting error is only sent to Trace.
                WriteException(ex.TargetSite.ToString(), ex);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
            }
        }

        private void Write(string filename, string msg)
        {
            // The default log's path is recomputed from the current date at every write, so the
            // file rolls over at midnight; a caller-supplied path is kept.
            if (filename == _LogFilePath)
                filename = String.Format("{0}\\Log\\TALROVIO_{1}.log",
                Path.GetDirectoryName(Assembly.GetCallingAssembly().Location)
                    , DateTime.Now.ToString("yyyy-MM-dd"));
            DateTime nowDate = DateTime.Now;
            // Zero-pads each part, so month 3 and hour 7 become "03" and "07", giving a yyyy-MM-dd
            // HH:mm:ss stamp.
            string dataFormat = String.Format("{0}-{1:0#}-{2:0#} {3:0#}:{4:0#}:{5:0#}",
                                   nowDate.Year, nowDate.Month, nowDate.Day, nowDate.Hour, nowDate.Minute, nowDate.Second);
            TextWriter sw = null;
            try
            {
                // The true argument appends to an existing file or creates a new one.
                sw = new StreamWriter(filename, true, Encoding.UTF8);
                sw.WriteLine(String.Format("[{0}] {1}", dataFormat, msg));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                // sw is null when the constructor threw, so only an opened file is closed, which
                // also flushes the line.
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }
    }
}
