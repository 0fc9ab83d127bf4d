// Stand-in for the MSTSCLib interop types of the Windows Remote Desktop ActiveX control (mstscax.dll):
// only the members the 006 forms use, written from their callers.
namespace MSTSCLib
{
    public enum ExtendedDisconnectReasonCode
    {
        exDiscReasonNoInfo = 0,
        exDiscReasonAPIInitiatedDisconnect = 1,
        exDiscReasonAPIInitiatedLogoff = 2,
        exDiscReasonServerIdleTimeout = 3,
        exDiscReasonServerLogonTimeout = 4,
        exDiscReasonReplacedByOtherConnection = 5,
    }

    public interface IMsRdpClientNonScriptable
    {
        void SendKeys(int numKeys, ref bool pbArrayKeyUp, ref int plKeyData);
    }

    public interface IMsRdpClientNonScriptable5 : IMsRdpClientNonScriptable
    {
        bool UseMultimon { get; set; }
        bool DisableConnectionBar { get; set; }
        bool RedirectDynamicDevices { get; set; }
        bool RedirectDynamicDrives { get; set; }
        void NotifyRedirectDeviceChange(uint wParam, int lParam);
    }

    public interface IMsRdpClientNonScriptable7 : IMsRdpClientNonScriptable5
    {
    }

    /// <summary>The advanced settings (AdvancedSettings6 to 9 of the control share this one object).</summary>
    public class IMsRdpClientAdvancedSettings
    {
        public int PerformanceFlags { get; set; }
        public string ClearTextPassword { get; set; }
        public int RDPPort { get; set; } = 3389;
        public bool SmartSizing { get; set; }
        public int ContainerHandledFullScreen { get; set; }
        public int EnableWindowsKey { get; set; }
        public int CachePersistenceActive { get; set; }
        public bool EnableAutoReconnect { get; set; }
        public int keepAliveInterval { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RedirectDrives { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectDevices { get; set; }
        public bool RedirectPOSDevices { get; set; }
        public bool RedirectPorts { get; set; }
        public bool RedirectSmartCards { get; set; }
        public uint AudioRedirectionMode { get; set; }
        public int BitmapPersistence { get; set; }
        public int BitmapPeristence { get; set; }
        public bool DisplayConnectionBar { get; set; }
        public uint NetworkConnectionType { get; set; }
        public uint VideoPlaybackMode { get; set; }
        public bool BandwidthDetection { get; set; }
    }

    public class IMsRdpClientSecuredSettings
    {
        public int KeyboardHookMode { get; set; }
    }

    public class IMsRdpClientShell
    {
        public readonly System.Collections.Generic.Dictionary<string, object> Properties = new System.Collections.Generic.Dictionary<string, object>();

        public void SetRdpProperty(string name, object value)
        {
            Properties[name] = value;
        }
    }

    /// <summary>RemoteApp mode: the program the server starts once the session is up.</summary>
    public class ITSRemoteProgram
    {
        public bool RemoteProgramMode { get; set; }
        public string StartedProgram { get; private set; }
        public string StartedArguments { get; private set; }
        internal System.Action<ITSRemoteProgram> OnStart;

        /// <summary>
        /// Records only the program and its arguments. filePath, workingDirectory and both expand
        /// flags are ignored, while the real control passes them to the server.
        /// </summary>
        public void ServerStartProgram(string executablePath, string filePath, string workingDirectory, bool expandEnvVarInExecutablePath, string arguments, bool expandEnvVarInArguments)
        {
            StartedProgram = executablePath;
            StartedArguments = arguments;
            OnStart?.Invoke(this);
        }
    }
}
