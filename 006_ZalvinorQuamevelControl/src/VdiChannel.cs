/*
 * Relays bytes between a local loopback listener and the remote gateway or VDI VM. It uses the
 * same three-round JSON handshake as the other channels, here with the VDI credentials and a plain
 * true or false result. OpenChannel clears IsClose and creates the remote client, then the
 * listener. A successful handshake starts the remote-to-local pump, and the listener's callback
 * starts the local-to-remote one. The pumps, a failed handshake and the socket checks all end in
 * CloseChannel, which closes both sockets and raises Disconnected through Disconnection once per
 * open.
 */
using System;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using System.Threading;
using System.Net.Sockets;
using Zalvinor.Quamevel.Control.WinWrapper;

namespace Zalvinor.Quamevel.Control
{
    class VdiChannel : DCloudChannel
    {
        /// <summary>
        /// Each read takes at most 4096 bytes; each pump thread owns one of these arrays.
        /// </summary>
        private readonly byte[] mstscServerByte = new byte[4096];
        private readonly byte[] scClientByte = new byte[4096];

        DCloudSocket sc_Client;
        DCloudSocket vdi_Server;

        ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        private readonly Type classType = typeof(VdiChannel);
        /// <summary>
        /// Lock that CloseChannel holds while it tests and sets IsClose.
        /// </summary>
        private readonly Object closeObject = new Object();

        public override void OpenChannel()
        {
            try
            {
                // Cleared on each open so the channel can close and report again.
                IsClose = false;
                // A nonzero UseGateway connects to the first VDIVMGatewayInfo entry; otherwise the
                // connection goes straight to the VM.
                if (connectionInfo.VDIVmInfo.UseGateway != 0)
                    sc_Client = new SC_Client(connectionInfo.VDIVMGatewayInfo[0].ip, Convert.ToInt32(connectionInfo.VDIVMGatewayInfo[0].port));
                else
                    sc_Client = new SC_Client(connectionInfo.VDIVmInfo.IP, Convert.ToInt32(connectionInfo.VDIVmInfo.PORT));

                sc_Client.OnConnected += Sc_Client_OnConnected;

                AcceptMSTSCServer();
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }

        public override void CloseChannel(int dis_Code)
        {
            // Both pump threads and a failed handshake can call this; the lock with IsClose makes
            // the close and the event happen once.
            lock (closeObject)
            {
                if (!IsClose)
                {
                    IsClose = true;
                    sc_Client?.Close();
                    vdi_Server?.Close();

                    if (dis_Code != 0)
                    {
                        this.Disconnection(dis_Code);
                    }
                }
            }
        }

        /// <summary>
        /// A false handshake closes with HandShake; a dead socket or any exception, such as a reply
        /// with a null message, closes with VmByVdiWorkSocketBindFailed.
        /// </summary>
        private void Sc_Client_OnConnected(object sender)
        {
            try
            {
                if (sc_Client?.WorkSocket?.Connected == true)
                {
                    //Server Handshake
                    if (this.HandShakeChannel())
                    {
                        Thread scClienThread = new Thread(DeliverySCData)
                        {
                            IsBackground = true
                        };
                        // The pump runs on an STA background thread, which does not keep the
                        // process alive.
                        scClienThread.SetApartmentState(ApartmentState.STA);
                        scClienThread.Start();

                        this.Connected();
                    }
                    else
                        this.CloseChannel((int)ClientCloseCode.HandShake);
                }
                else
                    this.CloseChannel((int)ClientCloseCode.VmByVdiWorkSocketBindFailed);
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                this.CloseChannel((int)ClientCloseCode.VmByVdiWorkSocketBindFailed);
            }
        }

        /// <summary>
        /// Has no guard of its own: CloseChannel calls it only under the lock and only on the first
        /// close, so the event is raised once per open.
        /// </summary>
        private void Disconnection(int closeCode)
        {
            this.Disconnected(new EventArgs(), closeCode);
        }

        #region ▶ HandShake

        private void DataSend(HandShakeData handShakeData)
        {
            string jSon = JsonUtil.SerializeJSon(handShakeData);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jSon);

            //Gateway Server
            sc_Client.SendData(bytes, 0, bytes.Length);
        }

        private bool DataReceive(ref HandShakeData handShakeData)
        {
            bool isReceive = false;
            // Uses SecureChannel's brace-counting reader, so a reply split across several reads
            // arrives whole.
            string received = SecureChannel.ReceiveJson(sc_Client);

            //Gateway Server
            if (received == null)
            {
                // A failed handshake read closes nothing here: the caller closes with HandShake.
                isReceive = false;
            }
            else
            {
                // The reply replaces the caller's object for the next round.
                handShakeData = JsonUtil.DeserializeJson<HandShakeData>(received);

                isReceive = true;
            }

            return isReceive;
        }

        /// <summary>
        /// Returns true only after all three rounds succeed. Unlike the other channels, the second
        /// round accepts only "True" or "False" in that exact case and has no PreData outcome, so
        /// every failure is a plain false.
        /// </summary>
        private bool HandShakeChannel()
        {
            bool isDelivery = false;

            //Server HandShake
            HandShakeData sndHandShakeData = new HandShakeData();
            sndHandShakeData.adPW = connectionInfo.ADInfo.password_VDI;
            // An id with a backslash sends only the part after the first one ("domain\name" gives
            // "name"); an id without a backslash is sent whole, so no index error arises here.
            if (connectionInfo.ADInfo.id_VDI.Split('\\') != null && connectionInfo.ADInfo.id_VDI.Split('\\').Length > 1)
            {
                sndHandShakeData.adUserName = connectionInfo.ADInfo.id_VDI.Split('\\')[1];
            }
            else
            {
                sndHandShakeData.adUserName = connectionInfo.ADInfo.id_VDI;
            }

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

            // Convert.ToBoolean is true for any nonzero flag, matching OpenChannel's != 0 test, so
            // the VM address is sent exactly when the connection goes through the gateway.
            if (Convert.ToBoolean(connectionInfo.VDIVmInfo.UseGateway))
            {
                sndHandShakeData.VMIP = connectionInfo.VDIVmInfo.IP;
                sndHandShakeData.VMPORT = connectionInfo.VDIVmInfo.PORT.ToString();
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
                    return isDelivery;
                }
            }
            else
            {
                return isDelivery;
            }

            if (DataReceive(ref sndHandShakeData))
            {
                if (sndHandShakeData?.message.Equals("True") == true || sndHandShakeData?.message.Equals("False") == true)
                {
                    sndHandShakeData.message = "Connecting";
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
                // Case-sensitive check; the returned seqNum is stored in connectionInfo for later
                // handshakes.
                if (sndHandShakeData?.message.Equals("true") == true)
                {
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

            isDelivery = true;
            return isDelivery;
        }

        #endregion

        #region ▶ MSTSC

        /// <summary>
        /// Use Local MSTSC Server(등록정보 창)
        /// </summary>
        private void AcceptMSTSCServer()
        {
            vdi_Server?.Close();

            // Any earlier listener is closed before it is replaced.
            vdi_Server = new MSTSC_Server("127.0.0.1", 0, 5, "VDI");

            vdi_Server.OnConnected += Mstsc_Server_OnConnected;
        }

        private void Mstsc_Server_OnConnected(object sender)
        {
            try
            {
                // Only a live accepted socket starts the local pump; otherwise the channel closes
                // with VdiPortListenFail.
                if (vdi_Server?.WorkSocket?.Connected == true)
                {
                    Thread mstscThread = new Thread(DeliveryMSTSCData)
                    {
                        IsBackground = true
                    };
                    mstscThread.SetApartmentState(ApartmentState.STA);
                    mstscThread.Start();
                }
                else
                    this.CloseChannel((int)ClientCloseCode.VdiPortListenFail);
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                this.CloseChannel((int)ClientCloseCode.VdiPortListenFail);
            }
        }

        /// <summary>
        /// Data를 MSTSC을 시용하여 SecureChannel로 전달 (use MSTSC Client)
        /// </summary>
        private void DeliverySCData()
        {
            // Remote-to-local copy; when the remote side stops, it closes with ResourceDisconnect.
            int recvLen = 0;

            while (true)
            {
                if (!(sc_Client.WorkSocket?.Connected ?? false)) break;

                recvLen = sc_Client.ReceiveData(scClientByte);
                if (recvLen <= 0)
                {
                    break;
                }
                vdi_Server?.SendData(scClientByte, 0, recvLen);
            }
            connectionInfo.quamevelLog.logger.Info($"VDI RDPGateway와 접속 끊김 이벤트 발생");
            connectionInfo.LogSystemSend("VDI RDPGateway와 접속 끊김 이벤트 발생");
            this.CloseChannel((int)ClientCloseCode.ResourceDisconnect);
        }

        /// <summary>
        /// Local-to-remote copy; after the loop it waits two seconds and closes with
        /// DisConnectCode. Example: if the gateway drops first, DeliverySCData closes with
        /// ResourceDisconnect and sets IsClose, so this later call closes nothing and raises no
        /// second event. Whichever pump reaches CloseChannel first sets the code that is reported.
        /// </summary>
        private void DeliveryMSTSCData()
        {
            int recvLen = 0;
            while (true)
            {
                if (!(vdi_Server?.WorkSocket?.Connected == true)) break;
                recvLen = vdi_Server.ReceiveData(mstscServerByte);
                
                if (recvLen <= 0) break;

                // The ?. skips the send while no remote client exists.
                sc_Client?.SendData(mstscServerByte, 0, recvLen);
            }
            System.Threading.Thread.Sleep(2000);
            connectionInfo.quamevelLog.logger.Info($"vdi_Server와 접속 끊김 이벤트 발생");
            connectionInfo.LogSystemSend("vdi_Server와 접속 끊김 이벤트 발생");
            this.CloseChannel((int)ClientCloseCode.DisConnectCode);
        }
        #endregion
    }
}
