using System.Collections.Generic;

namespace Zalvinor.Quamevel.Scrapping.Classes
{
    /// <summary>
    /// 에이전트 기본 응답 (resultCode / resultMsg)
    /// </summary>
    public class ResultObject2
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// 인증서 목록 / 드라이브 목록 응답
    /// </summary>
    public class ResultObject
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public List<string> driveList { get; set; }
        public List<Certfilelist> certFileList { get; set; } = new List<Certfilelist>();
    }

    /// <summary>
    /// 인증서 파일 정보
    /// </summary>
    public class Certfilelist
    {
        public string certName { get; set; }
        public string certFolderName { get; set; }
        public string NotBefore { get; set; }
        public string expiredDate { get; set; }
        /// <summary>
        /// 만료일 (yyyyMMdd, 스크래핑 라이브러리의 인증서 구분값)
        /// </summary>
        public string expiredDate2 { get; set; }
        public string caName { get; set; }
        public string ca { get; set; }
        public string certPolicy { get; set; }
        public string certInfo { get; set; }
        public string certPath { get; set; }
        public string certSerialNumber { get; set; }
    }

    /// <summary>
    /// 경비청구(EB) 결과 응답
    /// </summary>
    public class ResultObjectEB
    {
        public List<string> dataList { get; set; }
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// API Gateway get_timestamp 응답
    /// </summary>
    public class ApiGateWayObject
    {
        public object timestamp { get; set; }
    }
}
