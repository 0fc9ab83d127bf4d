/*
 * Keeps one process-wide record of a remote-application session. The record holds the server
 * address parts parsed from a URL, the session credentials and the client type chosen from the
 * server domain. It also holds mutable per-session state such as VM, gateway and security info,
 * ports, app maps and a queue of apps to run. Instance with arguments parses the URL and builds
 * the record when none exists, and later calls, including the parameterless Instance, return that
 * same object until Close clears it. Building the record resets or sets shared flags on
 * WebServicesUtil, reads the local IP and MAC, and points the shared log at a per-user folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Log;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Zalvinor.Quamevel.Control
{
	public class ConnectionInfo
	{
		public const string CLOUDAPP = "CloudApp";
		public const string VDI = "VDI";
		public const string PRE_DATA = "PreData";
		public const string PLATFORM_MANAGER = "PlatformManager";

		/// <summary>
		/// Null until a call to Instance with arguments succeeds, and null again after Close.
		/// </summary>
		private static ConnectionInfo connectionInfo = null;

		/// <summary>
		/// Assigned only by SetClientType, from ServerDomain.
		/// </summary>
		public CLIENT_TYPE ClientType { get; private set; }

		public string ServerDomain { get; } = string.Empty;

		public string ServerURL { get; } = string.Empty;

		public string RandomKey { get; } = string.Empty;

		public string SequenceNum { get; set; } = string.Empty;

		public string PreDataYear { get; set; } = string.Empty;

		public string DefaultGisu { get; set; } = string.Empty;

		public string PreDataGisu { get; set; } = string.Empty;

		public string PreDataCcode { get; set; } = string.Empty;

		public string PreDataCname { get; set; } = string.Empty;

		public string TokenID { get; } = string.Empty;

		public string SetupPath { get; } = string.Empty;

		public string UserID { get; } = string.Empty;

		public string AppID_PlatformManager { get; set; } = string.Empty;

		public int MSTSCPort { get; set; }

		public int VDIPort { get; set; }

		public int PreDataPort { get; set; }

		public int PlatformManagerPort { get; set; }

		/// <summary>
		/// True for the second and default cases of SetClientType, false otherwise.
		/// </summary>
		public bool IsDCPE_V2 { get; private set; }

		public bool IsSSL { get; }

		public ADinfo ADInfo { get; set; } = new ADinfo();

		public Vminfo AppVmInfo { get; set; } = new Vminfo();

		public Securityinfo AppVMSecurityInfo { get; set; } = new Securityinfo();
		public List<Gatewayinfo> AppVMGatewayInfo { get; set; } = new List<Gatewayinfo>();

		public Vminfo VDIVmInfo { get; set; } = new Vminfo();

		public Vminfo PreDataVmInfo { get; set; } = new Vminfo();

		public Vminfo PlatformManagerVmInfo { get; set; } = new Vminfo();

		public Securityinfo PreDataVmSecurityInfo { get; set; } = new Securityinfo();

		public Securityinfo PlatformManagerVmSecurityInfo { get; set; } = new Securityinfo();

		public Securityinfo VDIVMSecurityInfo { get; set; } = new Securityinfo();
		public List<Gatewayinfo> VDIVMGatewayInfo { get; set; } = new List<Gatewayinfo>();

		public List<Gatewayinfo> PreDataVMGatewayInfo { get; set; } = new List<Gatewayinfo>();
		public List<Gatewayinfo> PlatformManagerVMGatewayInfo { get; set; } = new List<Gatewayinfo>();

		public VDIList VDIList { get; set; } = new VDIList();

		/// <summary>
		/// Starts null, unlike most collections here, so readers must check before use.
		/// </summary>
		public ImageList SmallImageList { get; set; } = null;

		/// <summary>
		/// Also starts null; callers must assign it before indexing.
		/// </summary>
		public Dictionary<int, KeyValuePair<string , string>> AppNameMapByAppID { get; set; } = null;

		public Dictionary<int, String> AppIDByExtension { get; set; } = new Dictionary<int, string>();
		
		public bool IsVirtualChannelConnection { get; set; }

		public bool IsPlatformManagerVirtualChannelConnection { get; set; }

		public bool IsPreDataVirtualChannelConnection { get; set; }

		public bool IsConnecting { get; set; }

		public string CompanyNo { get; } = string.Empty;

		public string EmployeeNo { get; } = string.Empty;

		public string HashKey { get; } = string.Empty;

		public string LocalIP { get; set; } = string.Empty;

		public string LocalMac { get; set; } = string.Empty;

		public string ExternalDisk { get; set; } = string.Empty;

		public bool IsVCReceive { get; set; }

		public Dictionary<string, string> VCDictionary { get; set; } = new Dictionary<string, string>();

		public string AutoConnection { get; set; } = string.Empty;

		public int DisconnectionCount { get; set; }

		/// <summary>
		/// Set to the shared QuamevelLog instance in the constructor.
		/// </summary>
		public QuamevelLog quamevelLog { get; }

		public bool IsPreDataSmartARun { get; set; }

		public bool IsPlatformManagerRun { get; set; }

		public FileDownloadInfo FileDownloadinfo { get; set; } = new FileDownloadInfo();

		public Queue<RunAppInfo> RunAppQueue { get; set; } = new Queue<RunAppInfo>();

		/// <summary>
		/// Port and context root parsed by Instance; in this class they are read only by
		/// SetRegistryServerInfo.
		/// </summary>
		private readonly string serverPort = string.Empty;
		private readonly string contextRoot = string.Empty;
		private readonly string adID = string.Empty;
		private readonly string adPassword = string.Empty;

		private ConnectionInfo(string randomKey, string sequenceNum, string tokenID, string serverURL, string serverDomain,
			string serverPort, string contextRoot, string userID, string autoConnection,
			string companyNo, string employeeNo, string hashKey)
		{
			// Clears the static session-expired flag so calls made for the new session do not
			// start out expired.
			WebServicesUtil.isSessionExpire = false;

			string ip = string.Empty;
			string mac = string.Empty;
			// Both values stay empty if GetLocalIPMac leaves them unset.
			ResourcesUtil.GetLocalIPMac(ref ip, ref mac);

			LocalIP = ip;
			LocalMac = mac;

			ServerDomain = serverDomain;
			this.serverPort = serverPort;
			this.contextRoot = contextRoot;
			ServerURL = serverURL;

			UserID = userID;
			AutoConnection = autoConnection;
			RandomKey = randomKey;
			SequenceNum = sequenceNum;
			TokenID = tokenID;

			CompanyNo = companyNo;
			EmployeeNo = employeeNo;
			HashKey = hashKey;

			// Must run after ServerDomain is assigned, because the client type is chosen from it.
			this.SetClientType();

			this.IsSSL = (this.ServerURL.ToLower().Contains("https://") == true);
			WebServicesUtil.isSSL = this.IsSSL;

			// The drive label prefixes the install path, e.g. a label "C" gives a path starting
			// "C:\".
			this.SetupPath = string.Format(@"{0}:\zalvinor\Quamevel\QuamevelRemoteApp", ResourcesUtil.GetSystemDriveLabel());

			this.quamevelLog = QuamevelLog.Instance();
			// The log folder sits under the current user's Personal (My Documents) folder.
			string logPath = string.Format(@"{0}\Zalvinor\Quamevel\SS\RemoteApp\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			// Executables whose path contains "QuamevelV" log to their own folder under the user's
			// documents.
			if (Application.ExecutablePath.Contains("QuamevelV") == true)
			{
				logPath = string.Format(@"{0}\Zalvinor\QuamevelV\RemoteApp\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			}

			this.quamevelLog.SetLogPath(logPath, userID);

			QuamevelLog.Delete(logPath, 5);
		}

		private void SetClientType()
		{
			// Lowercasing makes the match case-insensitive; an IP address is compared as plain
			// text. Any other domain, including an empty one, falls through to the default case.
			switch (ServerDomain.ToLower())
			{
				case "ss.example":
					this.ClientType = CLIENT_TYPE.QUAMEVEL_SS;
					this.IsDCPE_V2 = false;
					break;
				case "203.0.113.10":
					this.ClientType = CLIENT_TYPE.QUAMEVEL_SS;
					this.IsDCPE_V2 = true;
					break;
				case "cloudcenter.example":
					this.ClientType = CLIENT_TYPE.CLOUD_CENTER;
					this.IsDCPE_V2 = false;
					break;
				default:
					this.ClientType = CLIENT_TYPE.FOR_U;
					this.IsDCPE_V2 = true;
					break;
			}
		}

		private bool GetSubSession(string randomKey, string sequenceNumber, string tokenID, string url)
		{
			return false;
		}

		private void SetRegistryServerInfo()
		{
			// Each server domain gets its own subkey under HKLM, which normally needs
			// administrator rights to write.
			string path = string.Format(@"SOFTWARE\melralia\dcloud\{0}", this.ServerDomain);

			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "WebPotal", this.ServerURL, RegistryValueKind.String);
			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "ServerIP", this.ServerDomain, RegistryValueKind.String);
			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "ServerPort", this.serverPort, RegistryValueKind.String);
			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "ContextRoot", this.contextRoot, RegistryValueKind.String);
			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "InstallPath", this.SetupPath, RegistryValueKind.String);
			RegistryUtil.RegistryWrite(RegistryBasicKey.HKLM, path, "IsSSL", this.IsSSL, RegistryValueKind.String);
		}

		public void LogSystemSend(string msg)
		{
			// Sends with the default error code "0000"; the overload below lets the caller choose
			// the code.
			WebServicesUtil.RequestLogSystem(this.ServerURL, this.UserID, this.TokenID, "0000", msg, this.HashKey);
		}

		public void LogSystemSend(string error_code, string msg)
		{
			WebServicesUtil.RequestLogSystem(this.ServerURL, this.UserID, this.TokenID, error_code, msg, this.HashKey);
		}

		/// <summary>
		/// Only the arguments of the call that creates the record matter; while a record exists,
		/// the arguments are ignored and the existing record is returned.
		/// </summary>
		public static ConnectionInfo Instance(string randomKey, string sequenceNum, string tokenID, string URL, string userID, string autoConnection,
			string companyNo, string employeeNo, string hashKey)
		{
			try
			{
				// Once the record exists, this check skips the lock.
				if (connectionInfo == null)
				{
					lock (syncRoot)
					{
						// http 를 추가(http://)
						// https(https://)
						if (URL.Contains("://") == false)
						{
							URL = string.Format("http://{0}", URL);
						}

						string refURL = URL.Substring(URL.IndexOf("://") + 3);
						// A host alone ("host" or "host:8443") has an empty context root.
						if (refURL.Contains("/") == false)
						{
							refURL += "/";
						}

						string port = string.Empty;
						string contextRoot = string.Empty;

						// With a port, "host:8443/app/x" gives port "8443", context root "app/x"
						// and domain "host".
						if (refURL.Contains(":") == true)
						{
							port = refURL.Substring(refURL.IndexOf(":") + 1);
							port = port.Substring(0, port.IndexOf("/"));

							// The slash appended above guarantees a "/" here, e.g. "host:8443"
							// becomes "host:8443/", giving port "8443" and context root "".
							contextRoot = refURL.Substring(refURL.IndexOf("/") + 1);

							refURL = refURL.Substring(0, refURL.IndexOf(":"));
						}
						else
						{
							// Without a port, "host/ctx" gives context root "ctx" and domain
							// "host".
							contextRoot = refURL.Substring(refURL.IndexOf("/") + 1);
							// Cuts at the first slash, which is always present after the appended
							// "/".
							refURL = refURL.Substring(0, refURL.IndexOf("/"));
						}

						// ServerURL receives the URL with its scheme, and ServerDomain receives
						// the bare host.
						connectionInfo = new ConnectionInfo(randomKey, sequenceNum, tokenID, URL, refURL, port, contextRoot, userID, autoConnection,
							companyNo, employeeNo, hashKey);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures, such as a null URL, are traced and not rethrown, so the caller gets
				// null when no record existed yet.
				Trace.Write(string.Format("Method : Instance / StackTrace : {0} / Message : {1}", ex.StackTrace, ex.Message));
			}

			return connectionInfo;
		}

		/// <summary>
		/// Returns null before the first successful Instance call with arguments, and after Close.
		/// </summary>
		public static ConnectionInfo Instance()
		{
			return connectionInfo;
		}

		public static void Close()
		{
			// Only drops the reference. The next Instance call with arguments runs the constructor
			// again, which resets the session flag, rereads IP and MAC, and sets the log path.
			connectionInfo = null;
		}

		/// <summary>
		/// Static lock object guarding creation of the record.
		/// </summary>
		private static readonly object syncRoot = new object();
	}
}
