/*
 * Relays bytes between a local loopback listener and a remote gateway or VM for the PreData
 * connection, after a three-round JSON handshake over the remote socket. OpenChannel builds the
 * remote client and then the listener. The client's connect callback runs HandShakeChannel and, on
 * "true", starts DeliverySCData for remote-to-local data, while the listener's callback starts
 * DeliveryMSTSCData for the other direction. A "preData" result looks up the account's status
 * through GetExSmartAUserStatus before closing. The pumps and the handshake end through
 * CloseChannel and Disconnection, which share IsClose under closeObject so that Disconnected is
 * raised once.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Control.WinWrapper;
using static Zalvinor.Quamevel.Library.WebServicesUtil;
using Zalvinor.Quamevel.Library.Properties;

namespace Zalvinor.Quamevel.Control
{
    class PreDataSecureChannel : DCloudChannel
    {
        /// <summary>
        /// One buffer per direction, so each pump thread reads into its own array and the two loops
        /// never overwrite each other's data; each read takes at most 8192 bytes.
        /// </summary>
        private readonly byte[] mstscServerByte = new byte[8192];
        private readonly byte[] scClientByte = new byte[8192];

        /// <summary>
        /// Remote side, reached either through the first gateway entry or straight at the VM; it
        /// carries both the handshake JSON and the relayed stream.
        /// </summary>
        DCloudSocket sc_Client;
        /// <summary>
        /// Loopback listener that the local desktop client connects to; it is replaced on each call
        /// to AcceptMSTSCServer.
        /// </summary>
        DCloudSocket preData_Server;

        ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        private readonly Type classType = typeof(PreDataSecureChannel);
        /// <summary>
        /// Guards the test and set of IsClose in Disconnection.
        /// </summary>
        private readonly Object closeObject = new Object();

        #region ▷▷ SecureChannel
        public override void OpenChannel()
        {
            try
            {
                // Any client left from an earlier open is closed before the new one replaces it.
                sc_Client?.Close();

                // Only the first PreDataVMGatewayInfo entry is used; an empty list or a
                // non-numeric port throws here and is rethrown below.
                if (Convert.ToBoolean(connectionInfo.PreDataVmInfo.UseGateway))
                {
                    sc_Client = new SC_Client(connectionInfo.PreDataVMGatewayInfo[0].ip, Convert.ToInt32(connectionInfo.PreDataVMGatewayInfo[0].port));
                }
                else
                {
                    sc_Client = new SC_Client(connectionInfo.PreDataVmInfo.IP, Convert.ToInt32(connectionInfo.PreDataVmInfo.PORT));
                }
                sc_Client.OnConnected += Sc_Client_OnConnected;

                // The listener's own connect callback starts the local-to-remote pump on a
                // separate thread.
                AcceptMSTSCServer();
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow: callers get a plain Exception, without
                // the original type or stack trace.
                throw new Exception(ex.Message);
            }
        }

        public override void CloseChannel(int dis_Code)
        {
            // Both sockets are closed on every call, a repeated one included; Disconnection limits
            // only the event to once.
            sc_Client?.Close();
            preData_Server?.Close();

            // Code 0 closes without raising Disconnected; any other code is reported, at most once
            // per channel.
            if (dis_Code != 0)
            {
                Disconnection(dis_Code);
            }
        }

        private void Sc_Client_OnConnected(object sender)
        {
            try
            {
                // The callback can fire without a live socket; in that case VmByHostNameBindFailed
                // is reported and no handshake is attempted.
                if (sc_Client?.WorkSocket?.Connected == true)
                {
                    //Server Handshake
                    string resultCode = HandShakeChannel();
                    // HandShakeChannel returns "true", "preData" or "false", and these comparisons
                    // ignore case. On "true" the remote-to-local pump starts on a background
                    // thread, which does not keep the process alive, and then Connected is
                    // signalled.
                    if (resultCode.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Thread scClienThread = new Thread(DeliverySCData)
                        {
                            IsBackground = true
                        };
                        scClienThread.Start();

                        Connected();
                    }
                    else if (resultCode.Equals("preData", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The account status is looked up and shown first; the channel then closes
                        // with PreDataCloseCode whatever that lookup yields, since the method
                        // catches its own errors.
                        GetExSmartAUserStatus();
                        CloseChannel((int)ClientCloseCode.PreDataCloseCode);
                    }
                    else if (resultCode.Equals("connected", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Code 0 closes the sockets without a Disconnected event, so the info form
                        // is the only report.
                        CloseChannel(0);
                        ExecuteForm.Run_InfoForm(Resources.Already_Connected);
                    }
                    else
                    {
                        // Any other result, "false" included, closes with code -4.
                        CloseChannel(-4);
                    }
                }
                else
                {
                    Disconnection((int)ClientCloseCode.VmByHostNameBindFailed);
                }
            }
            catch (Exception ex)
            {
                // A handshake that throws (an account id without its domain part, a socket error) closes
                // the channel and reports it, as a callback without a live socket does.
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                CloseChannel((int)ClientCloseCode.VmByHostNameBindFailed);
            }
        }

        /// <summary>
        /// Asks the platform service for the account's status and turns the reply into a form:
        /// network failure, session expiry, another service error, or resultCode "9999" naming a
        /// connected user. Every error is caught here, so the caller's close always follows.
        /// </summary>
        private void GetExSmartAUserStatus()
        {
            try
            {
                // The request body carries the token, company number and user id; RequestPlatform
                // also receives the hash key and company number for the call itself.
                string jsonParam = JsonUtil.SerializeJSon(new CSBParam
                {
                    TokenID = connectionInfo.TokenID,
                    company_no = connectionInfo.CompanyNo,
                    portal_id = connectionInfo.UserID,
                });

                connectionInfo.quamevelLog.logger.Info($"GetExSmartAUserStatus 호출");
                connectionInfo.LogSystemSend("GetExSmartAUserStatus 호출");

                string jsonResult = RequestPlatform(connectionInfo.ServerURL, QuamevelEndPoint.csbEndPoint,
                    VSBServices.ReAppSvc, VSBMethods.getExSmartaUserStatus, connectionInfo.TokenID,
                    jsonParam, connectionInfo.HashKey, Web_ContentType.application_json, connectionInfo.CompanyNo);
                connectionInfo.quamevelLog.logger.Info($"GetExSmartAUserStatus 호출완료");
                connectionInfo.LogSystemSend("GetExSmartAUserStatus 호출완료");

                // RequestPlatform reports a network failure as the text "NetworkError" in place of
                // JSON. The throw lands in this method's own catch, which logs it and also shows
                // the E031 warning, so two forms appear.
                if (jsonResult.Equals("NetworkError", StringComparison.CurrentCultureIgnoreCase))
                {
                    ExecuteForm.Run_WaringForm("E033", Resources.User_Network_Unstable);
                    throw new Exception("인터넷 상태 불안정");
                }

                // A reply that deserializes to null, or that lacks serverMsg or resultCode where
                // it is read, throws and ends in the E031 warning.
                Hashmap hashmap = JsonUtil.DeserializeJson<Hashmap>(jsonResult);

                if (hashmap.serverMsg.Equals("error", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Among error replies, E2001 gets the session-expiry message; any other code
                    // logs errorMessage and shows E031.
                    if (hashmap.resultCode.Equals("E2001", StringComparison.CurrentCultureIgnoreCase))
                    {
                        ExecuteForm.Run_InfoForm("세션이 만료되었습니다. 다시 접속해주세요.");                                         //세션 만료
                    }
                    else
                    {
                        connectionInfo.quamevelLog.logger.Error($"GetUserADInfo 호출에 실패했습니다. : {hashmap.errorMessage}");
                        ExecuteForm.Run_WaringForm("E031", Resources.UserInfo_Get_Failed);
                    }
                }
                else if (hashmap.resultCode.Equals("9999"))
                {
                    // A non-error reply with resultCode "9999" shows a warning that starts with
                    // serverMsg; any other non-error reply shows nothing.
                    ExecuteForm.Run_WaringForm(String.Empty, $"{hashmap.serverMsg} 사용자가 접속중입니다. 접속을 종료한 후 사용할 수 있습니다.");
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                ExecuteForm.Run_WaringForm("E031", Resources.UserInfo_Get_Failed);
            }
        }

        /// <summary>
        /// Raised once a channel: the pumps and a failed handshake read report a close that CloseChannel
        /// would report again.
        /// </summary>
        private void Disconnection(int closeCode)
        {
            // IsClose is tested and set under the lock, so when two threads call at once only one
            // of them passes.
            lock (closeObject)
            {
                if (IsClose) return;
                IsClose = true;
            }
            // The event is raised after the lock is released, so a handler that calls back into
            // the channel does not run while closeObject is held.
            base.Disconnected(new EventArgs(), closeCode);
        }

        /// <summary>
        /// Serializes the whole HandShakeData as UTF-8 JSON and writes it to the remote socket in
        /// one SendData call, with no length prefix or delimiter; the reader finds the end of a
        /// reply by matching braces.
        /// </summary>
        private void DataSend(HandShakeData handShakeData)
        {
            string jSon = JsonUtil.SerializeJSon(handShakeData);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jSon);

            //Gateway Server
            sc_Client.SendData(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The reply is read until its JSON object is whole, however many reads it takes.
        /// </summary>
        private bool DataReceive(ref HandShakeData handShakeData)
        {
            bool isReceive = false;
            string received = SecureChannel.ReceiveJson(sc_Client);

            //Gateway Server
            if (received == null)
            {
                // A failed read closes the channel with code -2 before reporting false; the caller's
                // close that follows raises no second event.
                CloseChannel(-2);
                isReceive = false;
            }
            else
            {
                // The reply replaces the caller's object, so the next DataSend sends the server's
                // fields back with only message changed.
                handShakeData = JsonUtil.DeserializeJson<HandShakeData>(received);

                isReceive = true;
            }

            return isReceive;
        }

        /// <summary>
        /// Runs three request and reply rounds on the remote socket. First it sends the
        /// credentials, expects "SecureChannel" (exact case) and answers "UesrConnectCheck". Next
        /// it expects "True" or "False" in any case and answers "Connecting", or it gets "PreData"
        /// and returns "preData". Last it expects exactly "true" and keeps that reply's seqNum. Any
        /// other message, or a failed read, returns "false".
        /// </summary>
        private string HandShakeChannel()
        {
            string isDelivery = "false";

            //Server HandShake
            HandShakeData sndHandShakeData = new HandShakeData();
            sndHandShakeData.adPW = connectionInfo.ADInfo.password_PreData;
            // Only the part after the first backslash is sent: "domain\name" gives "name", and
            // "a\b\c" gives "b".
            sndHandShakeData.adUserName = connectionInfo.ADInfo.id_PreData.Split('\\')[1];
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

            // The VM address is sent only when the PreData VM is reached through a gateway.
            if (Convert.ToBoolean(connectionInfo.PreDataVmInfo.UseGateway))
            {
                sndHandShakeData.VMIP = connectionInfo.PreDataVmInfo.IP;
                sndHandShakeData.VMPORT = connectionInfo.PreDataVmInfo.PORT.ToString();
            }
            DataSend(sndHandShakeData);

            if (DataReceive(ref sndHandShakeData))
            {
                // The ?. guards only against a null reply object; a reply whose message is null
                // throws NullReferenceException, which the caller's catch turns into
                // VmByHostNameBindFailed.
                if (sndHandShakeData?.message.Equals("SecureChannel") == true)
                {
                    sndHandShakeData.message = "UesrConnectCheck";
                    DataSend(sndHandShakeData);
                }
                else
                {
                    return isDelivery;
                }
            }
            else
            {
                return isDelivery;
            }

            if (DataReceive(ref sndHandShakeData))
            {
                // Either answer continues the handshake; the code does not act on which of the two
                // came back.
                if (sndHandShakeData?.message.Equals("True", StringComparison.CurrentCultureIgnoreCase) == true
                    || sndHandShakeData?.message.Equals("False", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    sndHandShakeData.message = "Connecting";
                    DataSend(sndHandShakeData);
                }
                else if (sndHandShakeData?.message.Equals("PreData", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    return "preData";
                }
                else
                {
                    return "false";
                }
            }
            else
            {
                return "false";
            }

            if (DataReceive(ref sndHandShakeData))
            {
                // This check is case-sensitive, unlike the round before, so "True" fails here.
                if (sndHandShakeData?.message.Equals("true") == true)
                {
                    // The server's sequence number is stored in connectionInfo, which is where the
                    // handshakes read seqNum from.
                    connectionInfo.SequenceNum = sndHandShakeData.seqNum;
                }
                else
                {
                    return isDelivery;
                }
            }
            else
            {
                return isDelivery;
            }

            isDelivery = "true";

            return isDelivery;
        }

        #endregion

        #region ▷▷ MSTSC

        /// <summary>
        /// Use Local MSTSC Server(등록정보 창)
        /// </summary>
        private void AcceptMSTSCServer()
        {
            preData_Server?.Close();

            preData_Server = new MSTSC_Server("127.0.0.1", 0, 5, "PreData");

            preData_Server.OnConnected += Mstsc_Server_OnConnected;
        }

        private void Mstsc_Server_OnConnected(object sender)
        {
            try
            {
                // The local-to-remote pump gets its own background thread so that the callback
                // returns at once; any error while starting the thread is ignored.
                Thread mstscThread = new Thread(DeliveryMSTSCData)
                {
                    IsBackground = true
                };
                mstscThread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Server MSTSC의 데이터 처리(Use MSTSC Server)
        /// </summary>
        private void DeliveryMSTSCData()
        {
            // Copies each local read to the remote socket until the local side stops; any
            // exception in the loop or in the close is swallowed, and the thread then ends without
            // a report.
            try
            {
                int recvLen = 0;
                while (true)
                {
                    // The loop also ends when the listener or its socket is gone; in that case the
                    // close after the loop is what reports -1.
                    if (!(preData_Server?.WorkSocket?.Connected == true)) break;

                    recvLen = preData_Server.ReceiveData(mstscServerByte);
                    // A zero or negative read reports -1 after a 100 ms pause; the
                    // CloseChannel(-1) after the loop then only closes the sockets, because
                    // IsClose is already set.
                    if (recvLen <= 0)
                    {
                        Thread.Sleep(100);
                        Disconnection(-1);
                        break;
                    }
                    // The ?. skips the send while no remote client exists.
                    sc_Client?.SendData(mstscServerByte, 0, recvLen);
                }
                // Both pump loops can run this; Disconnection raises the event once.
                CloseChannel(-1);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Data를 MSTSC을 시용하여 SecureChannel로 전달 (use MSTSC Client)
        /// </summary>
        private void DeliverySCData()
        {
            // Remote-to-local copy, started only after a successful handshake; it mirrors
            // DeliveryMSTSCData but reports -2.
            int recvLen = 0;

            while (true)
            {
                // Checked before each read, so the loop ends once the remote socket no longer
                // reports itself connected.
                if (!(sc_Client.WorkSocket?.Connected ?? false)) break;

                recvLen = sc_Client.ReceiveData(scClientByte);
                if (recvLen <= 0)
                {
                    Disconnection(-2);
                    break;
                }
                preData_Server?.SendData(scClientByte, 0, recvLen);
            }
            // After the Disconnection(-2) above, this call only closes the sockets; it reports -2
            // itself only when the loop ended on the connection check.
            CloseChannel(-2);
        }
        #endregion

    }
}
