using System.Collections.Generic;

namespace Zalvinor.Quamevel.Library.Classes
{
    /// <summary>
    /// 가상채널(DZ)로 주고받는 JSON 메시지
    /// </summary>
    public class VirtualChannelData
    {
        /// <summary>
        /// Unset fields stay null and are left out of JSON written by JsonUtil.SerializeJSon.
        /// </summary>
        public string msgType { get; set; }
        public string vcGuid { get; set; }
        public string sNum { get; set; }
        public string appID { get; set; }
        public string fileName { get; set; }
        public string type { get; set; }
        public string osType { get; set; }
        public string printerUse { get; set; }
        public string driveUse { get; set; }
        public string printInfo { get; set; }
        public string desktopPath { get; set; }
        public string documentPath { get; set; }
        public string rdpProtocol { get; set; }
        public string IP { get; set; }
        public string Mac { get; set; }
        public string rKey { get; set; }
        public string tID { get; set; }
        public string userID { get; set; }
        public string adID { get; set; }
        public string adPW { get; set; }
        public string globalType { get; set; }
        public string companyNo { get; set; }
        public string employeeNo { get; set; }
        public string hashKey { get; set; }
        public string npki { get; set; }
        public string usb { get; set; }
        public string dropPath { get; set; }
        public string Handle { get; set; }
        public string Caption { get; set; }
        public string msgURL { get; set; }
        public string msgPath { get; set; }
        public string msgParameter { get; set; }
        public string msgPrintFile { get; set; }
        public string msgResult { get; set; }
        public List<string> msgDRdesigner { get; set; }
        public List<FileChannelInfo> fileChannelInfoList { get; set; }
        public string fileChannelType { get; set; }
        public string PreDataYear { get; set; }
        public string DefaultGisu { get; set; }
        public string PreDataGisu { get; set; }
        public string PreDataCcode { get; set; }
        public string PreDataCname { get; set; }
    }

    /// <summary>
    /// 가상채널 메시지 헤더
    /// </summary>
    public class HEADER
    {
        /// <summary>
        /// msgType carries the int value of a MSG_TYPE, and bodySize gives the size of the message
        /// body.
        /// </summary>
        public int msgType;
        public int bodySize;
    }

    /// <summary>
    /// 파일채널 전송 정보
    /// </summary>
    public class FileChannelInfo
    {
        public string Type { get; set; }
        public string File { get; set; }
        /// <summary>
        /// An int length caps a single file at int.MaxValue bytes (about 2 GB).
        /// </summary>
        public int FileLength { get; set; }
        public string Path { get; set; }
        public bool Remove { get; set; }
        public bool Exists { get; set; }
    }

    /// <summary>
    /// 파일채널 수신 버퍼
    /// </summary>
    public class FileByte
    {
        /// <summary>
        /// The buffers are allocated once in the constructor, so file_Buf's size caps how much one
        /// receive can fill. result_Length is left for the caller to set.
        /// </summary>
        public byte[] file_Buf;
        public byte[] fileLength_Buf;
        public int result_Length;

        public FileByte(int fileBufSize, int lenBufSize)
        {
            file_Buf = new byte[fileBufSize];
            fileLength_Buf = new byte[lenBufSize];
        }
    }

    /// <summary>
    /// 원격 창 핸들 / 제목
    /// </summary>
    public class RemoteHandleInfo
    {
        public string handle { get; set; }
        public string caption { get; set; }
    }

    /// <summary>
    /// 재전송 대기 중인 앱 실행 명령
    /// </summary>
    public class RunAppInfo
    {
        /// <summary>
        /// The message type and the full payload are kept together so the command can be sent again
        /// unchanged.
        /// </summary>
        public MSG_TYPE msg_Type { get; set; }
        public VirtualChannelData virtualChannelData { get; set; }
    }
}
