namespace Zalvinor.Quamevel.Library.Classes
{
    /// <summary>
    /// 게이트웨이 / VM 접속 시 핸드쉐이크 JSON
    /// </summary>
    public class HandShakeData
    {
        /// <summary>
        /// Property names are the JSON keys as sent, so renaming or recasing a property changes the
        /// handshake message.
        /// </summary>
        public string adPW { get; set; }
        public string adUserName { get; set; }
        public string randomKey { get; set; }
        public string seqNum { get; set; }
        public string tokenID { get; set; }
        public string url { get; set; }
        public string UserID { get; set; }
        public string IP { get; set; }
        public string Mac { get; set; }
        public string osType { get; set; }
        public string connectType { get; set; }
        public string deviceID { get; set; }
        public string VMIP { get; set; }
        public string VMPORT { get; set; }
        public string message { get; set; }
    }
}
