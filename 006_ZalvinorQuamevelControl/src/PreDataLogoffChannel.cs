/*
 * Sends a forced-logoff request over a short-lived socket to the PreData VM, or to the first
 * gateway listed for it, using the _PreData credential pair from ADInfo. OpenChannel only builds
 * the client and subscribes to OnConnected. The callback sends one UTF-8 JSON handshake, reports
 * Connected and closes the socket. A socket that is not connected reports Disconnected with code
 * -3. An exception in the callback is also written to the trace listeners before the same -3
 * report.
 */
namespace Zalvinor.Quamevel.Control
{
    using Zalvinor.Quamevel.Library;
    using Zalvinor.Quamevel.Library.Classes;
    using System;
    using System.Diagnostics;
    using System.Text;

    class PreDataLogoffChannel : DCloudChannel
    {
        ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        DCloudSocket logoff_Client;

        private readonly Type classType = typeof(PreDataLogoffChannel);


        public override void OpenChannel()
        {
            try
            {
                if (logoff_Client != null)
                {
                    logoff_Client.Close();
                }
                // With a gateway, the socket dials entry 0 of PreDataVMGatewayInfo; otherwise it
                // dials the PreData VM's IP and PORT. Failures surface as a plain Exception
                // holding only the original message.
                bool useGateway = Convert.ToBoolean(connectionInfo.PreDataVmInfo.UseGateway);
                if(useGateway)
                    logoff_Client = new SC_Client(connectionInfo.PreDataVMGatewayInfo[0].ip, Convert.ToInt32(connectionInfo.PreDataVMGatewayInfo[0].port));
                else
                    logoff_Client = new SC_Client(connectionInfo.PreDataVmInfo.IP, Convert.ToInt32(connectionInfo.PreDataVmInfo.PORT));

                logoff_Client.OnConnected += new DCloudSocket.OnConnectHandler(Logoff_Client_OnConnected);
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private void Logoff_Client_OnConnected(object sender)
        {
            try
            {
                // The handshake must be sent before CloseChannel, which nulls logoff_Client. A
                // socket that failed to connect is reported with code -3, and so is a handshake
                // that throws, once it is traced and its socket closed.
                if (logoff_Client.WorkSocket?.Connected == true)
                {
                    HandShakeChannel();
                    // Connected is reported only after the handshake bytes have been passed to
                    // SendData.
                    base.Connected();
                    CloseChannel(0);
                }
                else
                {
                    base.Disconnected(null, -3);
                }
            }
            catch(Exception ex)
            {
                // Exception.ToString includes the exception type and stack trace, not just the
                // message.
                Trace.WriteLine(ex.ToString());
                CloseChannel(0);
                base.Disconnected(null, -3);
            }
        }

        /// <summary>
        /// dis_Code is not used, and the nulled field makes a second call harmless.
        /// </summary>
        public override void CloseChannel(int dis_Code)
        {
            if (logoff_Client != null)
            {
                logoff_Client.Close();
                logoff_Client = null;
            }
        }
        private bool HandShakeChannel()
        {
            HandShakeData handShake = new HandShakeData();

            // The _PreData password and id are used here instead of the main ADInfo pair.
            handShake.adPW = connectionInfo.ADInfo.password_PreData;
            handShake.adUserName = connectionInfo.ADInfo.id_PreData.Split('\\')[1];
            handShake.randomKey = connectionInfo.RandomKey;
            handShake.seqNum = connectionInfo.SequenceNum;
            handShake.tokenID = connectionInfo.TokenID;
            handShake.url = connectionInfo.ServerURL;
            handShake.UserID = connectionInfo.UserID;
            handShake.IP = connectionInfo.LocalIP;
            handShake.Mac = connectionInfo.LocalMac;
            handShake.osType = ResourcesUtil.GetOSInfo();
            handShake.connectType = RDPGWType.QUESTION_FORCELOGOFF.ToString();
            handShake.deviceID = "PC";

            // The VM address and port go into the payload only when the PreData VM uses a gateway.
            // Otherwise they stay unset.
            bool useGateway = Convert.ToBoolean(connectionInfo.PreDataVmInfo.UseGateway);
            if (useGateway)
            {
                handShake.VMIP = connectionInfo.PreDataVmInfo.IP;
                handShake.VMPORT = connectionInfo.PreDataVmInfo.PORT.ToString();
            }


            DataSend(handShake);
            return true;
        }

        /// <summary>
        /// The handshake is sent as a single UTF-8 JSON buffer, with no length prefix or terminator
        /// added here.
        /// </summary>
        private void DataSend(HandShakeData handShakeData)
        {
            string jsonStr = JsonUtil.SerializeJSon(handShakeData);
            byte[] data = Encoding.UTF8.GetBytes(jsonStr);

            logoff_Client.SendData(data, 0, data.Length);
        }
    }
}
