/*
 * Relays bytes between a local loopback listener and the remote gateway or app VM for the app
 * connection, after a three-round JSON handshake. OpenChannel clears IsClose, sets up the listener
 * and then the remote client. The client's connect callback runs HandShakeChannel and, on
 * HANDSHAKE_SUCCESS, starts DeliverySCData for remote-to-local data; the listener's callback
 * starts DeliveryMSTSCData for the other direction. CloseChannel holds closeObject, so the sockets
 * close and Disconnected is raised once per open. ReceiveJson, a brace-counting reader, is shared
 * with the other channels for their handshakes.
 */
using System;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using System.Threading;
using system = System.Net.Sockets;
using Zalvinor.Quamevel.Control.WinWrapper;
using static Zalvinor.Quamevel.Library.WebServicesUtil;

namespace Zalvinor.Quamevel.Control
{
    class SecureChannel : DCloudChannel
    {
        /// <summary>
        /// Separate buffers, because the two pump threads read at the same time.
        /// </summary>
        private readonly byte[] mstscServerByte = new byte[8192];
        private readonly byte[] scClientByte = new byte[8192];

        DCloudSocket sc_Client;
        DCloudSocket mstsc_Server;
        
        ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        private readonly Type classType = typeof(SecureChannel);
        /// <summary>
        /// Lock for CloseChannel's test and set of IsClose and for the event raised after it.
        /// </summary>
        private readonly Object closeObject = new Object();

        #region ▷▷ SecureChannel

        public override void OpenChannel()
        {
            try
            {
                // Cleared so that a channel opened again can close and report once more.
                IsClose = false;
                AcceptMSTSCServer();

                // A nonzero UseGateway sends the connection to the first AppVMGatewayInfo entry;
                // the handshake then adds the VM's own address.
                if (connectionInfo.AppVmInfo.UseGateway != 0)
                    sc_Client = new SC_Client(connectionInfo.AppVMGatewayInfo[0].ip, Convert.ToInt32(connectionInfo.AppVMGatewayInfo[0].port));
                else
                    sc_Client = new SC_Client(connectionInfo.AppVmInfo.IP, Convert.ToInt32(connectionInfo.AppVmInfo.PORT));

                sc_Client.OnConnected += Sc_Client_OnConnected;
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow; the original exception type and stack
                // trace are dropped.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// CloseChannel()
        /// MSTSC.OnDisconnected Event => CloseChannel((int)ClientCloseCode.ResourceDisconnect);
        /// Timeout CloseChannel((int)ClientCloseCode.ResourceDisconnect);
        /// </summary>
        public override void CloseChannel(int dis_Code)
        {
            // Every call logs its code, repeats included, but only the first one closes the
            // sockets and can raise Disconnected. The event is raised while the lock is held;
            // because Monitor is reentrant, a handler that calls CloseChannel on the same thread
            // returns at once through IsClose.
            lock (closeObject)
            {
                connectionInfo.quamevelLog.logger.Info("dis_Code : " + dis_Code.ToString());
                connectionInfo.LogSystemSend("dis_Code : " + dis_Code.ToString());
                if (!IsClose)
                {
                    IsClose = true;
                    connectionInfo.quamevelLog.logger.Info("isClose : " + IsClose.ToString());
                    connectionInfo.LogSystemSend("isClose : " + IsClose.ToString());
                    sc_Client?.Close();
                    mstsc_Server?.Close();

                    // Code 0 closes the sockets without raising the event.
                    if (dis_Code != 0)
                    {
                        base.Disconnected(new EventArgs(), dis_Code);
                    }
                }
            }
        }

        /// <summary>
        /// Client OnConnect Completate
        /// </summary>
        /// <param name="sender">DCloudSocket</param>
        private void Sc_Client_OnConnected(object sender)
        {
            try
            {
                if (sc_Client?.WorkSocket?.Connected == true)
                {
                    connectionInfo.quamevelLog.logger.Info($"SecureChannel HandShake 시작");
                    //Server Handshake
                    string resultCode = HandShakeChannel();
                    connectionInfo.quamevelLog.logger.Info($"SecureChannel HandShake 완료");
                    // Any result other than HANDSHAKE_SUCCESS, PREDATA included, closes with the
                    // HandShake code; RECEIVE_FAIL only adds a log line first.
                    if (resultCode.Equals(HANDSHAKE_SUCCESS, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Thread scClienThread = new Thread(DeliverySCData)
                        {
                            IsBackground = true
                        };
                        // The pump runs on an STA background thread, which does not keep the
                        // process alive.
                        scClienThread.SetApartmentState(ApartmentState.STA);
                        scClienThread.Start();

                        Connected();
                    }
                    else
                    {
                        if(resultCode.Equals(RECEIVE_FAIL, StringComparison.CurrentCultureIgnoreCase))
                        {
                            connectionInfo.quamevelLog.logger.Error($"HandShake 데이터 Receive에 실패했습니다.");
                        }

                        CloseChannel((int)ClientCloseCode.HandShake);
                    }
                }
                else
                {
                    // A callback without a live socket closes with this code, as does any
                    // exception in the handshake, such as an id without a backslash or a reply
                    // with a null message.
                    CloseChannel((int)ClientCloseCode.VmByWorkSocketBindFailed);
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                CloseChannel((int)ClientCloseCode.VmByWorkSocketBindFailed);
            }
        }

        #region ▶ HandShake

        private void DataSend(HandShakeData handShakeData)
        {
            string jSon = JsonUtil.SerializeJSon(handShakeData);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jSon);

            //Gateway Server
            sc_Client.SendData(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A failed read returns false and closes nothing; HandShakeChannel maps it to RECEIVE_FAIL
        /// and its caller closes the channel.
        /// </summary>
        private bool DataReceive(ref HandShakeData handShakeData)
        {
            string received = ReceiveJson(sc_Client);

            if (received == null)
            {
                return false;
            }

            // The parsed reply replaces the caller's object, so later sends carry the server's
            // fields back.
            handShakeData = JsonUtil.DeserializeJson<HandShakeData>(received);

            return true;
        }

        /// <summary>
        /// One JSON reply of the gateway, read until its outer braces close: a reply can come in several
        /// reads. Null when the connection ends or fails first.
        /// </summary>
        internal static string ReceiveJson(DCloudSocket socket)
        {
            // depth, inString and escape live outside the loop, so a string or an object cut
            // between two reads is tracked across both. Scanning bytes works for UTF-8 because
            // quote, brace and backslash bytes never occur inside a multibyte character, and the
            // text is decoded only once the whole reply is in hand.
            var received = new System.IO.MemoryStream();
            byte[] receivedByte = new byte[4096];
            int depth = 0;
            bool inString = false, escape = false;
            // Example: a first read of {"m":"a{ leaves depth at 1 with inString set, so the brace
            // inside the string is not counted. A second read of b"} ends the string and brings
            // depth to 0, and both reads come back as one string. A read with no opening brace
            // leaves depth at 0 and returns after that single read.
            do
            {
                int length = socket.ReceiveData(receivedByte);
                if (length <= 0)
                    return null;
                received.Write(receivedByte, 0, length);
                for (int i = 0; i < length; i++)
                {
                    byte b = receivedByte[i];
                    // Inside a string, a backslash sets escape, so the next byte (an escaped
                    // quote, for example) is skipped and does not end the string.
                    if (escape) escape = false;
                    else if (inString) { escape = b == '\\'; inString = b != '"'; }
                    else if (b == '"') inString = true;
                    else if (b == '{') depth++;
                    else if (b == '}') depth--;
                }
            } while (depth > 0);
            return System.Text.Encoding.UTF8.GetString(received.ToArray());
        }

        /// <summary>
        /// Three rounds. First it expects "SecureChannel" and answers "UesrConnectCheck". Next it
        /// expects "true" or "false" in any case and answers "Connecting", or it returns PREDATA.
        /// Last it expects exactly "true" and keeps that reply's seqNum. A wrong message returns
        /// HANDSHAKE_FAIL, and a failed read returns RECEIVE_FAIL.
        /// </summary>
        private string HandShakeChannel()
        {
            //Server HandShake
            HandShakeData sndHandShakeData = new HandShakeData();
            sndHandShakeData.adPW = connectionInfo.ADInfo.password;
            // Takes the text after the first backslash, so "domain\name" gives "name"; with no
            // backslash the index throws, and the caller closes with VmByWorkSocketBindFailed.
            sndHandShakeData.adUserName = connectionInfo.ADInfo.id.Split('\\')[1];
            sndHandShakeData.randomKey = connectionInfo.RandomKey;
            sndHandShakeData.seqNum = connectionInfo.SequenceNum;
            sndHandShakeData.tokenID = connectionInfo.TokenID;
            sndHandShakeData.url = connectionInfo.ServerURL;
            sndHandShakeData.UserID = connectionInfo.UserID;
            sndHandShakeData.IP = connectionInfo.LocalIP;
            sndHandShakeData.Mac = connectionInfo.LocalMac;
            sndHandShakeData.osType = ResourcesUtil.GetOSInfo();

            sndHandShakeData.connectType = RDPGWType.AP.ToString();
            sndHandShakeData.deviceID = "PC";

            // The VM's IP and port are added only when the socket goes to a gateway and not to the
            // VM itself.
            if (connectionInfo.AppVmInfo.UseGateway != 0)
            {
                sndHandShakeData.VMIP = connectionInfo.AppVmInfo.IP;
                sndHandShakeData.VMPORT = connectionInfo.AppVmInfo.PORT.ToString();
            }

            DataSend(sndHandShakeData);

            if (DataReceive(ref sndHandShakeData))
            {
                if (sndHandShakeData?.message.Equals("SecureChannel") == true)
                {
                    sndHandShakeData.message = "UesrConnectCheck";
                    DataSend(sndHandShakeData);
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

            if (DataReceive(ref sndHandShakeData))
            {
                if (sndHandShakeData?.message.Equals("true", StringComparison.CurrentCultureIgnoreCase) == true
                    || sndHandShakeData?.message.Equals("false", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    sndHandShakeData.message = "Connecting";
                    DataSend(sndHandShakeData);
                }
                else if (sndHandShakeData?.message.Equals(PREDATA, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    // PREDATA is matched ignoring case and is returned as the constant itself.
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

            if (DataReceive(ref sndHandShakeData))
            {
                // Case-sensitive, unlike the round before.
                if (sndHandShakeData?.message.Equals("true") == true)
                {
                    connectionInfo.SequenceNum = sndHandShakeData.seqNum;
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

        #endregion

        #region ▶ MSTSC_Client

        /// <summary>
        /// Server가 Client에 연결요청(연결하기 화면 etc..)
        /// </summary>
        private void AcceptMSTSCServer()
        {
            // Any earlier listener is closed and replaced before the remote client is created.
            mstsc_Server?.Close();

            mstsc_Server = new MSTSC_Server("127.0.0.1", 0, 30, "CloudApp");

            mstsc_Server.OnConnected += Mstsc_Server_OnConnected;
        }

        private void Mstsc_Server_OnConnected(object sender)
        {
            try
            {
                // The local pump starts only on a live accepted socket; otherwise the channel
                // closes with AppVmPortListenFail.
                if (mstsc_Server?.WorkSocket?.Connected == true)
                {
                    Thread mstscThread = new Thread(DeliveryMSTSCData)
                    {
                        IsBackground = true
                    };
                    mstscThread.SetApartmentState(ApartmentState.STA);
                    mstscThread.Start();
                }
                else
                {
                    CloseChannel((int)ClientCloseCode.AppVmPortListenFail);
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                CloseChannel((int)ClientCloseCode.AppVmPortListenFail);
            }
        }

        /// <summary>
        /// Copies each remote read to the local listener until the remote side stops, then closes
        /// with ResourceDisconnect after a one-second pause; if the channel is already closed, that
        /// call only logs the code.
        /// </summary>
        private void DeliverySCData()
        {
            int recvLen = 0;

            while (true)
            {
                if (!(sc_Client.WorkSocket?.Connected ?? false)) break;

                recvLen = sc_Client.ReceiveData(scClientByte);
                
                if (recvLen <= 0)
                {
                    break;
                }
                mstsc_Server?.SendData(scClientByte, 0, recvLen);
            }
            System.Threading.Thread.Sleep(1000);
            connectionInfo.quamevelLog.logger.Info($"RDPGateway와 접속 끊김 이벤트 발생");
            connectionInfo.LogSystemSend("RDPGateway와 접속 끊김 이벤트 발생");
            CloseChannel((int)ClientCloseCode.ResourceDisconnect);
        }

        private void DeliveryMSTSCData()
        {
            int recvLen = 0;
            while (true)
            {
                bool isConnected = mstsc_Server?.WorkSocket?.Connected == true;
                if (!isConnected) break;

                recvLen = mstsc_Server.ReceiveData(mstscServerByte);
                // A zero or negative read (the desktop client has gone) ends the loop, as the socket
                // still reports itself connected; the close is left to the form's RDP disconnect.
                if (recvLen <= 0)
                {
                    break;
                }
                // The ?. skips the send while no remote client exists.
                sc_Client?.SendData(mstscServerByte, 0, recvLen);
            }
            connectionInfo.quamevelLog.logger.Info($"mstsc_Server와 접속 끊김 이벤트 발생");
            connectionInfo.LogSystemSend("mstsc_Server와 접속 끊김 이벤트 발생");
        }

        #endregion

        #endregion
    }
}
