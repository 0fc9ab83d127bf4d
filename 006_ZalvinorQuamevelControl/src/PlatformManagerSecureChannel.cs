/*
 * Bridges a local RDP client and a remote endpoint for the platform manager connection.
 * OpenChannel starts a loopback listener on a system-assigned port, then starts an outbound
 * SC_Client connection either to the first gateway entry or straight to the VM. When the outbound
 * socket connects, a three-step JSON handshake runs on it; on success a background thread relays
 * remote-to-local bytes. When the local client connects to the listener, a second thread relays
 * local-to-remote bytes. Either relay ending, or any setup failure, calls CloseChannel, which
 * closes both sockets once and raises Disconnected with the close code.
 */
using Zalvinor.Quamevel.Library;
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Zalvinor.Quamevel.Control.WinWrapper;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// PlatformManager SecureChannel
    /// </summary>
    internal class PlatformManagerSecureChannel : DCloudChannel
    {
        /// <summary>
        /// mstsc.exe에게 받은 바이트 배열
        /// </summary>
        private readonly byte[] mstscServerByte = new byte[8192];

        /// <summary>
        /// rdpgateway에게 받은 바이트 배열
        /// </summary>
        private readonly byte[] scClientByte = new byte[8192];

        /// <summary>
        /// sc_Client
        /// </summary>
        private DCloudSocket sc_Client;

        /// <summary>
        /// mstsc.exe와 통신하기 위한 Server
        /// </summary>
        private DCloudSocket platformManager_Server;

        /// <summary>
        /// ConnectionInfo Instance
        /// </summary>
        ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        /// <summary>
        /// classType
        /// </summary>
        private readonly Type classType = typeof(PlatformManagerSecureChannel);

        /// <summary>
        /// 소켓 종료 lockObject
        /// </summary>
        private readonly object closeObject = new object();

        /// <summary>
        /// RDP GateWay채널을 연다.
        /// </summary>
        public override void OpenChannel()
        {
            try
            {
                // IsClose is reset first so that CloseChannel can act again for this new open.
                IsClose = false;
                // The listener is created before the outbound connection, so its port is already
                // in ConnectionInfo when the connection starts.
                AcceptMSTSCServer();

                // A nonzero UseGateway routes through the first gateway entry, and
                // HandShakeChannel then also sends the VM address. Convert.ToInt32 throws on a
                // port that is not numeric, and the catch below rethrows that.
                if (connectionInfo.PlatformManagerVmInfo.UseGateway != 0)
                    sc_Client = new SC_Client(connectionInfo.PlatformManagerVMGatewayInfo[0].ip, Convert.ToInt32(connectionInfo.PlatformManagerVMGatewayInfo[0].port));
                else
                    sc_Client = new SC_Client(connectionInfo.PlatformManagerVmInfo.IP, Convert.ToInt32(connectionInfo.PlatformManagerVmInfo.PORT));
                // SC_Client raises OnConnected from its timeout thread whether or not the connect
                // succeeded, so the handler checks WorkSocket itself.
                sc_Client.OnConnected += Sc_Client_OnConnected;
            }
            catch (Exception e)
            {
                // Only the message is kept; the new exception carries no inner exception or
                // original stack trace.
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// 채널을 닫는 함수
        /// </summary>
        /// <param name="dis_Code">WaitCode</param>
        public override void CloseChannel(int dis_Code)
        {
            // The lock together with the IsClose flag makes the close run once per open. Both
            // relay threads and both connect handlers can call this method, and any later call
            // only logs its code.
            lock (closeObject)
            {
                connectionInfo.quamevelLog.logger.Info("dis_Code : " + dis_Code);
                connectionInfo.LogSystemSend("dis_Code : " + dis_Code);

                if (!IsClose)
                {
                    IsClose = true;
                    connectionInfo.quamevelLog.logger.Info("isClose : " + IsClose);
                    connectionInfo.LogSystemSend("isClose : " + IsClose);
                    sc_Client?.Close();
                    platformManager_Server?.Close();

                    // A code of 0 closes the sockets without raising Disconnected.
                    if (dis_Code != 0)
                    {
                        Disconnected(new EventArgs(), dis_Code);
                    }
                }
            }
        }

        /// <summary>
        /// RDPGateway가 접속했을때 data 전달 thread를 실행해준다.
        /// </summary>
        private void Sc_Client_OnConnected(object sender)
        {
            try
            {
                // Reaching this point without a connected WorkSocket means the connect failed or
                // timed out, which is reported as VmByWorkSocketBindFailed.
                if (sc_Client?.WorkSocket?.Connected == true)
                {
                    // The handshake runs synchronously on this thread before any relay thread
                    // reads from the socket, so no relay can consume its replies.
                    string resultCode = HandShakeChannel();

                    if (resultCode.Equals(HANDSHAKE_SUCCESS, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only the remote-to-local relay starts here; the local-to-remote relay
                        // starts in PlatformManagerMstsc_Server_OnConnected when the local client
                        // connects.
                        Thread sendDataThread = new Thread(DeliverySCData)
                        {
                            IsBackground = true
                        };
                        sendDataThread.SetApartmentState(ApartmentState.STA);
                        sendDataThread.Start();
                        Connected();
                    }
                    else
                    {
                        // PREDATA and HANDSHAKE_FAIL are not logged here; every result other than
                        // success closes the channel with the HandShake code.
                        if (resultCode.Equals(RECEIVE_FAIL, StringComparison.CurrentCultureIgnoreCase))
                            connectionInfo.quamevelLog.logger.Error("HandShake 데이터 Receive에 실패했습니다.");

                        CloseChannel((int)ClientCloseCode.HandShake);
                    }
                }
                else
                {
                    CloseChannel((int)ClientCloseCode.VmByWorkSocketBindFailed);
                }
            }
            catch (Exception e)
            {
                // Any exception raised during the handshake, such as an id with no backslash in
                // HandShakeChannel, lands here and closes the channel with
                // VmByWorkSocketBindFailed.
                connectionInfo.quamevelLog.logger.Error(e.ToString());
                CloseChannel((int)ClientCloseCode.VmByWorkSocketBindFailed);
            }
        }

        /// <summary>
        /// RDPGateway와 Handshake 하는 메소드
        /// </summary>
        private void DataSend(Library.Classes.HandShakeData handShakeData)
        {

            // The whole handshake object is serialized to JSON and written as UTF-8 bytes on the
            // outbound socket.
            string sendJSONData = JsonUtil.SerializeJSon(handShakeData);
            Byte[] sendByte = Encoding.UTF8.GetBytes(sendJSONData);
            sc_Client.SendData(sendByte, 0, sendByte.Length);
        }

        /// <summary>
        /// RDPGateway와 DataReceive 하는 메소드
        /// </summary>
        private bool DataReceive(ref Library.Classes.HandShakeData handShakeData)
        {
            // A null from ReceiveJson counts as a failed read. Otherwise the ref argument is
            // replaced by the deserialized reply, so the next step builds on the fields the peer
            // sent back.
            string receiveJson = SecureChannel.ReceiveJson(sc_Client);
            if (receiveJson == null)
                return false;

            handShakeData = JsonUtil.DeserializeJson<Library.Classes.HandShakeData>(receiveJson);
            return true;
        }

        /// <summary>
        /// Runs three request and reply steps on the outbound socket and returns one of the base
        /// result codes. Step one sends the credentials and expects "SecureChannel". Step two sends
        /// "UesrConnectCheck" and expects either "True" or "False" (both continue) or "PreData".
        /// Step three sends "Connecting", expects exactly "true", and then adopts the peer's
        /// sequence number. A failed read returns RECEIVE_FAIL, and any other reply returns
        /// HANDSHAKE_FAIL.
        /// </summary>
        private string HandShakeChannel()
        {
            Library.Classes.HandShakeData handShakeData = new Library.Classes.HandShakeData();
            handShakeData.adPW = connectionInfo.ADInfo.password_PlatformManager;
            handShakeData.adUserName = connectionInfo.ADInfo.id_PlatformManager.Split(new[] { '\\' })[1];
            handShakeData.randomKey = connectionInfo.RandomKey;
            handShakeData.seqNum = connectionInfo.SequenceNum;
            handShakeData.tokenID = connectionInfo.TokenID;
            handShakeData.url = connectionInfo.ServerURL;
            handShakeData.UserID = connectionInfo.UserID;
            handShakeData.IP = connectionInfo.LocalIP;
            handShakeData.Mac = connectionInfo.LocalMac;
            handShakeData.osType = Library.ResourcesUtil.GetOSInfo();
            handShakeData.connectType = Library.RDPGWType.PLATFORMMANAGER.ToString();
            handShakeData.deviceID = "PC";
            // Convert.ToBoolean on a number is true for any nonzero value, which matches the
            // UseGateway test in OpenChannel.
            if (Convert.ToBoolean(connectionInfo.PlatformManagerVmInfo.UseGateway))
            {
                handShakeData.VMIP = connectionInfo.PlatformManagerVmInfo.IP;
                handShakeData.VMPORT = connectionInfo.PlatformManagerVmInfo.PORT.ToString();
            }

            // 핸드쉐이크 step 1
            DataSend(handShakeData);

            if (DataReceive(ref handShakeData))
            {
                // The ?. guards only a null reply object; a reply whose message is null throws
                // here, and the exception reaches the catch in Sc_Client_OnConnected.
                if (handShakeData?.message.Equals("SecureChannel") == true)
                {
                    // The message field is reused as the next request, and the other fields stay
                    // as the peer returned them.
                    handShakeData.message = "UesrConnectCheck";
                    DataSend(handShakeData);
                }
                else
                {
                    return HANDSHAKE_FAIL;
                }
            }
            else
            {
                return RECEIVE_FAIL;
            }

            if (DataReceive(ref handShakeData))
            {
                if (handShakeData?.message.Equals("True", StringComparison.CurrentCultureIgnoreCase) == true ||
                   handShakeData?.message.Equals("False", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    handShakeData.message = "Connecting";
                    DataSend(handShakeData);
                }
                else if (handShakeData?.message.Equals("PreData", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    // PREDATA is neither success nor RECEIVE_FAIL, so the caller closes the
                    // channel with the HandShake code.
                    return PREDATA;
                }
                else
                {
                    return HANDSHAKE_FAIL;
                }
            }
            else
            {
                return RECEIVE_FAIL;
            }

            if (DataReceive(ref handShakeData))
            {
                // This comparison is case-sensitive, unlike the ones in step two.
                if (handShakeData?.message.Equals("true") == true)
                {
                    // The value is stored in ConnectionInfo, which is where the next handshake
                    // built here takes its seqNum.
                    connectionInfo.SequenceNum = handShakeData.seqNum;
                }
                else
                {
                    return HANDSHAKE_FAIL;
                }
            }
            else
            {
                return RECEIVE_FAIL;
            }

            return HANDSHAKE_SUCCESS;
        }

        private void AcceptMSTSCServer()
        {
            // Closing any previous listener first keeps one listener per channel when OpenChannel
            // runs again.
            platformManager_Server?.Close();
            // Port 0 lets the system choose, and the chosen port ends up in
            // ConnectionInfo.PlatformManagerPort. The backlog of 30 bounds the pending
            // connections, although only one is ever accepted.
            platformManager_Server = new MSTSC_Server("127.0.0.1", 0, 30, "PlatformManager");
            platformManager_Server.OnConnected += PlatformManagerMstsc_Server_OnConnected;
        }

        /// <summary>
        /// mstsc.exe가 접속했을때 data 전달 thread 실행
        /// </summary>
        private void PlatformManagerMstsc_Server_OnConnected(object sender)
        {
            try
            {
                // MSTSC_Server raises OnConnected only after a successful accept, so the else
                // branch runs only if the accepted socket has dropped again or the field has been
                // replaced.
                if (platformManager_Server?.WorkSocket?.Connected == true)
                {
                    Thread sendDataThread = new Thread(DeliveryPlatformManagerMSTSCData)
                    {
                        IsBackground = true
                    };
                    sendDataThread.SetApartmentState(ApartmentState.STA);
                    sendDataThread.Start();
                }
                else
                {
                    CloseChannel((int)ClientCloseCode.AppVmPortListenFail);
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
                CloseChannel((int)ClientCloseCode.AppVmPortListenFail);
            }
        }

        /// <summary>
        /// RDPGateway가 보내는 data를 mstsc.exe로 전달해준다.
        /// </summary>
        private void DeliverySCData()
        {
            int receiveByteLength = 0;
            // Loops until a read returns 0 or less or the socket stops reporting Connected. Each
            // chunk of up to 8192 bytes is forwarded at once with its exact length.
            while (sc_Client.WorkSocket?.Connected ?? false)
            {
                receiveByteLength = sc_Client.ReceiveData(scClientByte);
                if (receiveByteLength <= 0)
                {
                    break;
                }
                
                platformManager_Server?.SendData(scClientByte, 0, receiveByteLength);
            }

            // After the 100 ms pause the channel closes with ResourceDisconnect; if the other
            // relay has already closed it, CloseChannel only logs this code.
            Thread.Sleep(100);
            connectionInfo.LogSystemSend("RDPGateway와 접속 끊김 이벤트 발생");
            connectionInfo.quamevelLog.logger.Info("RDPGateway와 접속 끊김 이벤트 발생");
            CloseChannel((int)ClientCloseCode.ResourceDisconnect);
        }

        /// <summary>
        /// mstsc.exe가 보내는 data를 RDPGateway로 전달해준다.
        /// </summary>
        private void DeliveryPlatformManagerMSTSCData()
        {
            int receiveLength = 0;
            while (platformManager_Server?.WorkSocket?.Connected == true)
            {
                receiveLength = platformManager_Server.ReceiveData(mstscServerByte);
                if (receiveLength <= 0)
                {
                    break;
                }
                    
                sc_Client?.SendData(mstscServerByte, 0, receiveLength);
            }

            // Whichever relay calls CloseChannel first decides the close code. The remote side
            // ending gives ResourceDisconnect and the local client ending gives DisConnectCode.
            // The other thread's later call is ignored, and the 2 s wait here against 100 ms on
            // the other relay favours ResourceDisconnect when both sides drop together.
            Thread.Sleep(2000); // 2초간 대기
            connectionInfo.LogSystemSend("mstsc_Server와 접속 끊김 이벤트 발생");
            connectionInfo.quamevelLog.logger.Info("mstsc_Server와 접속 끊김 이벤트 발생");
            CloseChannel((int)ClientCloseCode.DisConnectCode);
        }
    }
}
