// Stand-in for the scraping engine's message and code tables (not the product's code): the
// entries DSDM's request documents, and the code itself for any other.
using System.Collections.Generic;

namespace Melralia.BizOn.Scraping
{
    public static class ERRMSG
    {
        public const string ESE5100 = "[ESE5100] ";
    }

    public static class CB구분
    {
        static readonly Dictionary<string, string> names = new Dictionary<string, string> { { "00", "홈택스" }, { "01", "특정FEP" }, { "02", "두레FEP" }, { "03", "위하고FEP" }, { "04", "카드사FEP" } };
        public static string Name(string code) { return CodeTable.Name(names, code); }
    }

    public static class 서비스구분
    {
        static readonly Dictionary<string, string> names = new Dictionary<string, string> { { "01", "증빙정보조회" }, { "02", "지급명세서조회" }, { "03", "카드사용내역조회" } };
        public static string Name(string code) { return CodeTable.Name(names, code); }
    }

    public static class 조회구분
    {
        static readonly Dictionary<string, string> names = new Dictionary<string, string> { { "01", "자동조회" }, { "02", "본인수동조회" }, { "03", "세무대리수동조회" } };
        public static string Name(string code) { return CodeTable.Name(names, code); }
    }

    public static class CB코드
    {
        public static string Name(string code) { return code; }
    }

    public static class 인증서구분
    {
        public static string Name(string code) { return code; }
    }

    public static class 거래구분
    {
        public static string Name(string code) { return code; }
    }

    static class CodeTable
    {
        public static string Name(Dictionary<string, string> names, string code)
        {
            string name;
            return code != null && names.TryGetValue(code, out name) ? name : code;
        }
    }
}
