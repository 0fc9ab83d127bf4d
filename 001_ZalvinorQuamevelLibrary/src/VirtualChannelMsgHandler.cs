using Zalvinor.Quamevel.Library.Classes;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 가상채널 전송 메시지 구성: "msgType|bodySize|body" (body 는 URL 인코딩된 JSON, 호출자가 끝에 "&amp;" 을 붙인다)
    /// </summary>
    public static class VirtualChannelMsgHandler
    {
        public static string DataConvert(HEADER header, string body)
        {
            return string.Format("{0}|{1}|{2}", header.msgType, header.bodySize, body);
        }
    }
}
