using System;
using System.IO;
using System.Text;

namespace Zalvinor.Quamevel.Log
{
    /// <summary>
    /// 로그 파일 기록 Class.
    /// 클라우드앱(006)은 Instance() 의 logger 로, 스크래핑 에이전트(008)는 static LogWrite 로 기록한다.
    /// </summary>
    public class QuamevelLog
    {
        /// <summary>
        /// 로그 레벨 (Error 는 ERROR 와 같은 값)
        /// </summary>
        public enum Level
        {
            DEBUG,
            ERROR,
            Error = ERROR
        }

        /// <summary>
        /// 로그 파일 하나에 기록하는 Class
        /// </summary>
        public class Logger
        {
            private static readonly object lockObj = new object();

            /// <summary>
            /// 로그 폴더
            /// </summary>
            public string LogPath { get; private set; }

            /// <summary>
            /// 로그 파일 이름 앞부분 (파일명 : 이름_yyyyMMdd.log)
            /// </summary>
            public string Name { get; private set; }

            public Logger(string logPath, string name)
            {
                LogPath = logPath;
                Name = name;
            }

            public void Info(object message)
            {
                Write("INFO", message);
            }

            public void Error(object message)
            {
                Write("ERROR", message);
            }

            /// <summary>
            /// 날짜별 로그 파일에 한 줄을 추가한다. 폴더가 없으면 만든다.
            /// </summary>
            public void Write(string level, object message)
            {
                string folder = ToLocalPath(LogPath);
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine);

                lock (lockObj)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, string.Format("{0}_{1:yyyyMMdd}.log", Name, DateTime.Now)), line, Encoding.UTF8);
                }
            }
        }

        private static QuamevelLog instance;

        private static Logger staticLogger;

        /// <summary>
        /// 클라우드앱 로거 (SetLogPath 전에는 null)
        /// </summary>
        public Logger logger { get; private set; }

        /// <summary>
        /// 클라우드앱 로그 객체 (하나만 생성)
        /// </summary>
        public static QuamevelLog Instance()
        {
            if (instance == null)
            {
                instance = new QuamevelLog();
            }
            return instance;
        }

        /// <summary>
        /// 클라우드앱 로그 경로 설정. 사용자 ID 별로 파일을 나눈다.
        /// </summary>
        /// <param name="path">로그 폴더</param>
        /// <param name="userID">사용자 ID</param>
        public void SetLogPath(string path, string userID)
        {
            logger = new Logger(path, userID);
        }

        /// <summary>
        /// 스크래핑 에이전트 로거 초기화
        /// </summary>
        /// <param name="name">로그 파일 이름</param>
        /// <param name="logPath">로그 폴더</param>
        /// <param name="iniPath">설치 폴더</param>
        public static void initLogger(string name, string logPath, string iniPath)
        {
            staticLogger = new Logger(logPath, name);
        }

        /// <summary>
        /// 스크래핑 에이전트 로그 기록 (initLogger 전에는 기록하지 않음)
        /// </summary>
        public static void LogWrite(Type type, Level level, string msg)
        {
            if (staticLogger != null)
            {
                staticLogger.Write(level == Level.DEBUG ? "DEBUG" : "ERROR", string.Format("{0} - {1}", type.Name, msg));
            }
        }

        /// <summary>
        /// 보관 기간이 지난 로그 파일 삭제
        /// </summary>
        /// <param name="path">로그 폴더</param>
        /// <param name="days">보관 일수</param>
        public static void Delete(string path, int days)
        {
            string folder = ToLocalPath(path);
            if (Directory.Exists(folder) == false)
            {
                return;
            }

            foreach (string file in Directory.GetFiles(folder, "*.log"))
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-days))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Windows 경로 구분자(\)를 실행 중인 OS 의 구분자로 바꾼다 (Windows 에서는 그대로).
        /// </summary>
        private static string ToLocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
