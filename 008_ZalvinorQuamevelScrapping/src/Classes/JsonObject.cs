using System.Collections.Generic;

namespace Zalvinor.Quamevel.Scrapping.Classes
{
    /// <summary>
    /// 에이전트 요청의 Params
    /// </summary>
    public class JsonObject
    {
        /// <summary>
        /// Property names are kept exactly as they appear in the request, mixed casing included;
        /// renaming one stops that value from being read.
        /// </summary>
        public Params Params { get; set; }
    }

    /// <summary>
    /// 스크래핑 요청 Params
    /// </summary>
    public class Params
    {
        public string Gubun { get; set; }
        public string TokenID { get; set; }
        public string Url { get; set; }
        public string hashKey { get; set; }
        public List<ScrappingInfo> ScrappingList { get; set; }
    }

    /// <summary>
    /// 스크래핑 요청 정보 상세 (DSDM 의 DataGroup.Input 과 같은 항목)
    /// </summary>
    public class ScrappingInfo
    {
        public string scrap_no { get; set; }
        public string grouping_id { get; set; }
        public string company_code { get; set; }
        public string cb_type { get; set; }
        public string service_type { get; set; }
        public string cb_code { get; set; }
        public string search_type { get; set; }
        public string certification_type { get; set; }
        public string login_id { get; set; }
        /// <summary>
        /// This and the other password and PIN fields hold credentials as plain text, so don't
        /// write this object to logs.
        /// </summary>
        public string login_password { get; set; }
        public string certification_name { get; set; }
        public string certification_password { get; set; }
        public string usb_pin_no { get; set; }
        public string deal_type { get; set; }
        public string cb_no { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string cb_password { get; set; }
        public string biz_no { get; set; }
        public string flag1 { get; set; }
        public string flag2 { get; set; }
        public string flag3 { get; set; }
        public string category_type { get; set; }
        public string request_seq_no { get; set; }
    }
}
