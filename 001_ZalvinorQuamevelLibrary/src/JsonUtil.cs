using System.Web;
using Newtonsoft.Json;
using Zalvinor.Quamevel.Library.Classes;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// JSON 변환 및 결과 메시지 생성
    /// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// 결과 코드와 메시지를 JSON 으로 만든다. (URL 인코딩)
        /// </summary>
        public static string resultData(string resultCode, string resultMsg)
        {
            ResultObject resultObject = new ResultObject();
            resultObject.resultCode = HttpUtility.UrlEncode(resultCode);
            // UrlEncode writes spaces as "+", and only resultMsg turns them into %20, e.g. "not
            // found" → "not%20found". A literal "+" is already %2B and is untouched. resultCode
            // keeps "+".
            resultObject.resultMsg = HttpUtility.UrlEncode(resultMsg).Replace("+", "%20");
            return SerializeJSon(resultObject);
        }

        public static string SerializeJSon(object obj)
        {
            // Null properties are left out of the output.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public static T DeserializeJson<T>(string jsonString) where T : class
        {
            // Keys missing from the JSON leave properties at their defaults, and explicit nulls
            // set them to null.
            return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
        }
    }
}
