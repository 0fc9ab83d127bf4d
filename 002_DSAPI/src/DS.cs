using System;
using System.Data;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels.Ipc;
using Melralia.BizOn.Scraping.Interface;
using Melralia.BizOn.Scraping.SendDataCLS;

namespace DSAPI
{
    /// <summary>
    /// BizON Scraping API Class, Distribution module
    /// </summary>
    public class clsDSAPI
    {
        protected string URL = "SCRPDataRUN";
        protected const string PORT_NAME = "DSAPI";
        protected static IpcChannel channel;

        internal static DataStorage dataStorage;

        public clsDSAPI()
        {
            // Each new instance replaces the static proxy used by all existing instances.
            dataStorage = (DataStorage)Activator.GetObject(typeof(DataStorage), RemoteURL);
        }

        public void RegisterChannel()
        {
            bool bException = false;

            // The static channel makes registration happen once per process, so SendData can call
            // this on every request.
            if (channel == null)
            {
                BinaryClientFormatterSinkProvider clientProvider = null;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

                IDictionary props = new Hashtable();
                props["portName"] = PORT_NAME;
                props["port"] = 1932;
                props["name"] = PORT_NAME;
                props["typeFilterLevel"] = TypeFilterLevel.Low;

                try
                {
                    channel = new IpcChannel(props, clientProvider, serverProvider);
                }
                catch (System.Runtime.Remoting.RemotingException re)
                {
                    // This matches one specific localized message text. Only that case reuses the
                    // channel already registered under the same name and skips registration, since
                    // the channel and service already exist. Any other remoting error is rethrown.
                    if (re.Message.Contains("IPC 포트를 만들지 못했습니다. 액세스가 거부되었습니다."))
                    {
                        bException = true;
                        channel = (IpcChannel)ChannelServices.GetChannel(PORT_NAME);
                    }
                    else
                    {
                        throw re;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[ESE5100] " + System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Environment.NewLine + ex.Message);
                    throw ex;
                }

                if (!bException)
                {
                    ChannelServices.RegisterChannel(channel, false);

                    // Singleton mode gives every client connected to this URL the same
                    // DataStorage, which is how input and results pass between this process and
                    // the executable.
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(DataStorage), URL, WellKnownObjectMode.Singleton);
                }
            }
        }
        //Data Send to Bizon
        private DataTable SendData(object[] Param, string UI_YN)
        {
            RegisterChannel();

            try
            {
                // Leftover executables are killed first; otherwise the wait loop below would also
                // wait on them. Failures while killing are ignored.
                System.Diagnostics.Process[] pall = System.Diagnostics.Process.GetProcessesByName("DSExecutant");
                foreach (System.Diagnostics.Process p in pall)
                {
                    p.Kill();
                    Application.DoEvents();
                }
            }
            catch { }

            DataTable dtException;
            try
            {
                // This is the first remote call, so an unreachable storage object surfaces here
                // and becomes an ERROR table.
                dataStorage.InputData = Param;
            }
            catch (Exception ex)
            {
                dtException= new DataTable("ERROR");
                dtException.Columns.Add("System Exception");
                dtException.Rows.Add("[ESE5100] " + ex.Message);

                return dtException;
            }

            System.Diagnostics.Process p1 = new System.Diagnostics.Process();
            p1.StartInfo.FileName = Path.Combine(startAssemblyPath(), "DSExecutant.exe");
            // The flag is quoted as a single argument, where "Y" comes from SendRetrieveData and
            // "N" from SendRetrieveDataNI.
            p1.StartInfo.Arguments = "\"" + UI_YN + "\"";    
            try
            {                
                p1.Start();                
            }
            catch (Exception)
            {
                dtException = new DataTable("ERROR");
                dtException.Columns.Add("System Exception");
                dtException.Rows.Add("[ESE5100] 스크래핑 실행 File이 없습니다.");

                return dtException;
            }

            System.Diagnostics.Process[] allProcess;

            // Mono names a managed program's process "mono", so the name loop below finds nothing there: wait for the one started here first.
            p1.WaitForExit();
            // This polls until no process with this name is left, and it pumps UI messages between
            // checks.
            do
            {
                allProcess = System.Diagnostics.Process.GetProcessesByName("DSExecutant");
                System.Windows.Forms.Application.DoEvents();
            } while (allProcess.GetLength(0) != 0);

            // A flag that is still true after the executable has exited is reported as an abnormal
            // termination rather than a result.
            if (dataStorage.ScrapingRun)
            {
                dtException = new DataTable("ERROR");
                dtException.Columns.Add("System Exception");
                dtException.Rows.Add("[ESE5100] 스크래핑 실행 중 비정상 종료되었습니다.");

                return dtException;
            }

            return ResultData;
        }

        //Data Retrieve of Result
        public DataTable SendRetrieveData(object[] param)
        {
            return SendData(param, "Y");
        }
        public DataTable SendRetrieveDataNI(object[] param)  //non_interation
        {
            return SendData(param, "N");
        }
        public string startAssemblyPath()
        {
            return (System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        //Properties
        protected string RemoteURL
        {
            get { return "ipc://" + PORT_NAME + "/" + URL; }
        }
        public object[] getData()
        {
            return dataStorage.InputData;
        }
        public bool isScrapingRun
        {
            get { return dataStorage.ScrapingRun; }
            set { dataStorage.ScrapingRun = value; }
        }

        //Data for Bizon
        public DataTable ResultData
        {
            get { return dataStorage.ScrapingResultData; }
            set { dataStorage.ScrapingResultData = value; }
        }
        public IService objScrap
        {
            get { return dataStorage.objScrap; }
            set { dataStorage.objScrap = value; }
        }
        public pData refData
        {
            get { return dataStorage.refData; }
            set { dataStorage.refData = value; }
        }

        public String _BuildDate
        {
            get { return dataStorage.BuildDate; }
            set { dataStorage.BuildDate = value; }
        }
    }

    public class DataStorage : MarshalByRefObject
    {
        /// <summary>
        /// A null lease lets the singleton live for as long as its host, so stored data survives
        /// between calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        private bool _scrapingRun;

        public bool ScrapingRun
        {
            get { return _scrapingRun; }
            set { _scrapingRun = value; }
        }

        public object[] InputData  { get; set; }
        public DataTable ScrapingResultData { get; set; }
        public IService objScrap { get; set; }
        public pData refData { get; set; }

        public String BuildDate { get; set; }
    }
}
