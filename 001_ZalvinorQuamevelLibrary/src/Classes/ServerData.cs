using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Zalvinor.Quamevel.Library.Classes
{
    /// <summary>
    /// AD 계정 (복호화된 JSON)
    /// </summary>
    public class ADinfo
    {
        /// <summary>
        /// Keys absent from the decrypted JSON leave their properties null, because deserialization
        /// sets only the keys that are present.
        /// </summary>
        public string id { get; set; }
        public string password { get; set; }
        public string id_VDI { get; set; }
        public string password_VDI { get; set; }
        public string id_PreData { get; set; }
        public string password_PreData { get; set; }
        public string id_PlatformManager { get; set; }
        public string password_PlatformManager { get; set; }
    }

    public class Vminfo
    {
        public string IP { get; set; }
        /// <summary>
        /// PORT and UseGateway are ints, so a JSON value that cannot convert to a number fails the
        /// whole deserialization.
        /// </summary>
        public int PORT { get; set; }
        public int UseGateway { get; set; }
    }

    public class Securityinfo
    {
        public string ClipSetUp { get; set; }
        public string PrintSetUp { get; set; }
        public string StorageSetUp { get; set; }
    }

    public class Gatewayinfo
    {
        public string ip { get; set; }
        public int port { get; set; }
    }

    public class VDIList
    {
    }

    /// <summary>
    /// VM 조회 결과 (resultList[0])
    /// </summary>
    public class Resultlist
    {
        public List<Vminfo> vmInfo { get; set; }
        public List<Securityinfo> securityInfo { get; set; }
        /// <summary>
        /// JToken accepts any JSON shape here, so callers must check the shape before reading it.
        /// </summary>
        public JToken gatewayInfo { get; set; }
    }

    /// <summary>
    /// 플랫폼 응답
    /// </summary>
    public class Hashmap
    {
        public string serverMsg { get; set; }
        public string resultCode { get; set; }
        public string errorMessage { get; set; }
        /// <summary>
        /// Items stay as raw JToken, and callers convert the one they need, e.g. resultList[0] into
        /// Resultlist.
        /// </summary>
        public List<JToken> resultList { get; set; }
    }

    /// <summary>
    /// 플랫폼 오류 응답
    /// </summary>
    public class ErrorData
    {
        public Error errors { get; set; }

        public class Error
        {
            public string code { get; set; }
            public string message { get; set; }
        }
    }

    /// <summary>
    /// 플랫폼 요청 파라미터
    /// </summary>
    public class CSBParam
    {
        public string TokenID { get; set; }
        public string company_no { get; set; }
        /// <summary>
        /// Both EmployeeNo and employee_no are serialized. The int is always written (0 when
        /// unset), because null-ignoring serialization drops only nulls, while an unset employee_no
        /// is left out.
        /// </summary>
        public int EmployeeNo { get; set; }
        public string employee_no { get; set; }
        public string portal_id { get; set; }
        public string VDIIP { get; set; }
    }

    /// <summary>
    /// API 게이트웨이 응답
    /// </summary>
    public class ApiGateWayObject
    {
        /// <summary>
        /// resultCode is an int here, unlike the string resultCode in Hashmap and ResultObject.
        /// </summary>
        public int resultCode { get; set; }
        public ResultData resultData { get; set; }

        public class ResultData
        {
            public string use_second_certification { get; set; }
        }
    }

    public class ResultObject
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    public class FileDownloadInfo
    {
        public string zipUrl { get; set; }
        public string param { get; set; }
        public string isMultiFile { get; set; }
    }
}
