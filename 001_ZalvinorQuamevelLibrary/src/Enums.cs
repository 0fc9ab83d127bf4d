namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 가상채널(DZ) 메시지 구분. 값(int)이 헤더로 전송되고, 수신 시 이름으로 변환된다.
    /// CloudApp 이름이 기준이며, PlatformManager / PreData 화면의 같은 메시지는 같은 값의 별칭이다.
    /// </summary>
    public enum MSG_TYPE
    {
        /// <summary>
        /// The numbers are the wire values. A new base entry needs an unused number, and an alias
        /// must point at an existing one.
        /// </summary>
        INIT = 1,
        EXCUTE = 2,
        VP_EXCUTE = 3,
        PRINTER_INFO = 4,
        NPKI_INFO = 5,
        REDIRECTION_SUCCESS_OTP = 6,
        IS_NOT_REDIRECTION_OTP = 7,
        DRAGNDROP = 8,
        DISCONNECTION = 9,
        VP_UPDATE_DRDESIGNER = 10,
        VP_PRINT_END = 11,
        PROCESS_COMPLETE = 12,
        UNAUTHORIZED = 13,
        NOT_INSTALL = 14,
        URL_OPEN = 15,
        FILE_TRANSFER = 16,
        TSCLIENT_PRINT = 17,
        FILECHANNEL_PRINT = 18,
        VP_PRINT_FILECHANNEL = 19,
        UNAUTHORIZED_PRINT = 20,
        PROCESS_FAIL = 21,
        SESSION_EXPIRED = 22,
        REMOTE = 23,
        FILECHANNEL_TOSERVER = 24,

        // DCloudCore
        DCloudClient_RunApplication = EXCUTE,
        /// <summary>
        /// Aliases share their base number, so two aliases of one value cannot both be switch case
        /// labels. Turning a value back into a name with ToString or GetName may return any alias
        /// with that number, so compare values, not names.
        /// </summary>
        DCloudClient_RunFile = VP_EXCUTE,
        PrintSpooler_ServiceStart = PRINTER_INFO,

        // PlatformManager
        APPVM_QUAMEVEL_HELPER_PATH_REQ = INIT,
        /// <summary>
        /// APPVM_QUAMEVEL_HELPER_PATH_REQ and APPVM_QUAMEVEL_HELPER_INIT_INFO both equal INIT (1),
        /// and so do MSTSC_INIT_OK and PRE_CLIENT_MSTSC_RUN.
        /// </summary>
        APPVM_QUAMEVEL_HELPER_INIT_INFO = INIT,
        APPVM_QUAMEVEL_HELPER_RUN = EXCUTE,
        APPVM_QUAMEVEL_HELPER_SEQ_RES = VP_PRINT_END,
        APPVM_QUAMEVEL_HELPER_PATH_RES = PROCESS_COMPLETE,
        APPVM_QUAMEVEL_HELPER_PATH_NORES = UNAUTHORIZED,
        QUAMEVEL_HELPER_CLOSE = DISCONNECTION,
        APPVM_NORUN_ERROR = NOT_INSTALL,
        URL_RUN = URL_OPEN,
        SAVE_FILE_RUN = FILE_TRANSFER,
        NATIVE_PRINT_START = TSCLIENT_PRINT,
        DFC_FILE_SEND = FILECHANNEL_PRINT,
        DZ_APPVMMESSAGEBOX_INFO = VP_PRINT_FILECHANNEL,
        APPVM_QUAMEVEL_HELPER_PATH_NOT_PRINT = UNAUTHORIZED_PRINT,
        QUAMEVEL_HELPER_APP_RUN_ERROR = PROCESS_FAIL,
        APPVM_SESSION_EXPIRED = SESSION_EXPIRED,
        HANDLE_CAPTION_INFO = REMOTE,
        DRD_UPDATE_VERSION_RES = VP_UPDATE_DRDESIGNER,
        DFC_FILE_SEND_MULTIPLE = FILECHANNEL_TOSERVER,
        PRINT_INFO = PRINTER_INFO,
        NPKI = NPKI_INFO,
        RETRIEVE_USB_EXIST = REDIRECTION_SUCCESS_OTP,
        RETRIEVE_USB_NOT_EXIST = IS_NOT_REDIRECTION_OTP,
        DRAG_DROP_FILE_INFO = DRAGNDROP,

        // PreData
        MSTSC_INIT_OK = INIT,
        PRE_CLIENT_MSTSC_RUN = INIT,
        SERVER_NEGOTIATION = VP_PRINT_END,
        PRE_SMARTA_RUN_OK = PROCESS_COMPLETE,
        VM_HASHKEY_ERR = UNAUTHORIZED,
        PROGRAM_KIL = DISCONNECTION,
        VM_SET_NONE = NOT_INSTALL,
        OPEN_WEBPAGE = URL_OPEN,
        CLIENT_EXE_RUN = FILE_TRANSFER,
        PRINT_SEND = FILECHANNEL_PRINT,
        CLIENT_TRANSPARENCY = VP_PRINT_FILECHANNEL,
        VM_PRINT_AUTHERR = UNAUTHORIZED_PRINT,
        CLINET_EXE_ERR = PROCESS_FAIL,
        TIMEOUT = SESSION_EXPIRED,
        REMOTE_INFO = REMOTE,
        DRDESIGNER_START = VP_UPDATE_DRDESIGNER,
        FILE_CHANNEL = FILECHANNEL_TOSERVER,
        SEND_NPKI = NPKI_INFO,
        EXTERNAL_DEVICE_CONNECTED = REDIRECTION_SUCCESS_OTP,
        EXTERNAL_DEVICE_DISCONNECTED = IS_NOT_REDIRECTION_OTP,
        DROP_FILE = DRAGNDROP,
    }

    /// <summary>
    /// 파일채널 전송 구분. FileChannel 의 이름이 기준이며, 각 화면의 이름은 같은 값의 별칭이다.
    /// </summary>
    public enum FileChannelType
    {
        ServerToClient = 1,
        ClientToServer = 2,
        VirtualPrinter = 3,
        DRDesigner = 4,
        DRF = 5,
        RDF = 6,

        /// <summary>
        /// CLIENT_TOSERVER equals ServerToClient (1) and SERVER_TOCLIENT equals ClientToServer (2).
        /// The direction words run opposite to the base names, so match on the number.
        /// </summary>
        CLIENT_TOSERVER = ServerToClient,
        SERVER_TOCLIENT = ClientToServer,
        VIRTUAL_PRINTER = VirtualPrinter,
        VIRTUAL_PRINTER_DR = DRDesigner,
        VIRTUAL_PRINTER_DRF = DRF,
        VIRTUAL_PRINTER_RPT = RDF,

        SERVER_TO_CLIENT = ServerToClient,
        CLIENT_TO_SERVER = ClientToServer,
        FILE_UPDATE = DRDesigner,
        PDF_PRINT = DRF,
        PDF_CONVERT = RDF,
    }

    /// <summary>
    /// 게이트웨이 / VM 핸드쉐이크의 connectType (이름이 전송된다)
    /// </summary>
    public enum RDPGWType
    {
        /// <summary>
        /// The name, not the number, is sent as connectType, so renaming an entry changes the
        /// handshake.
        /// </summary>
        AP,
        PLATFORMMANAGER,
        QUESTION_FORCELOGOFF,
        RDPSEC_TLS,
    }

    /// <summary>
    /// 접속 포털 구분 (탐색기 실행 파일 이름에 쓰인다)
    /// </summary>
    public enum CLIENT_TYPE
    {
        /// <summary>
        /// The names go into the explorer executable's file name, so renaming an entry changes
        /// which file is used.
        /// </summary>
        QUAMEVEL_SS,
        CLOUD_CENTER,
        FOR_U,
    }

    public enum NETWORK_CONNECTION : uint
    {
        LAN = 6,
    }

    public enum RDP_VIDEO_MODE : uint
    {
        RDP_VIDEO_MODE_MCS_LATE = 1,
    }

    public enum Win32API
    {
        /// <summary>
        /// These are the standard Win32 values: the GetWindowLong index for extended styles, and
        /// the device-change message with its arrival and removal-complete events.
        /// </summary>
        GWL_EXSTYLE = -20,
        WM_DEVICECHANGE = 0x0219,
        DBT_DEVICEARRIVAL = 0x8000,
        DBT_DEVICEREMOVECOMPLETE = 0x8004,
    }

    /// <summary>
    /// 웹 요청 Content-Type
    /// </summary>
    public enum Web_ContentType
    {
        /// <summary>
        /// FORM is sent as application/x-www-form-urlencoded, and application_json is an alias of
        /// JSON.
        /// </summary>
        JSON,
        FORM,
        application_json = JSON,
    }
}
