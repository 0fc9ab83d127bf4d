/*
 * Moves one file over its own TCP connection between this client and the VM of a chosen session,
 * reaching the VM directly or through the first gateway. OpenChannel builds a File_Client. When
 * its connect attempt ends, File_Client_OnConnected sends a JSON handshake, and StartFileChannel
 * then sends the length-prefixed FileChannelInfo and runs the download or upload named by its
 * Type. The transfer paths end in CloseChannel, which closes the socket and reports the disconnect
 * to the base class. The VM, gateway list and AD credentials are picked once in the constructor
 * from the shared ConnectionInfo singleton.
 */
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalvinor.Quamevel.Control
{
    public class FileChannel : DCloudChannel
    {
        private DCloudSocket file_Client;
        private FileChannelInfo fileChannel_Info = null;
        /// <summary>
        /// file_Buf carries each chunk and the one-byte existence flag, and fileLength_Buf carries
        /// the 4-byte length. result_Length keeps the count of the last send or receive, which
        /// Send_ServerToClient checks after its loop.
        /// </summary>
        private FileByte fileByte = new FileByte(8192, 4);
        private ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        private readonly Type classType = typeof(FileChannel);

        /// <summary>
        /// Fixed per channel by the constructor's type argument; OpenChannel and HandShakeChannel
        /// read them.
        /// </summary>
        private readonly Vminfo vmInfo;
        private readonly List<Gatewayinfo> gatewayInfo;
        private readonly string adID, adPW;

        /// <param name="type">the session whose VM holds the files: CloudApp, PlatformManager or PreData</param>
        public FileChannel(FileChannelInfo fileChannel_Info, string type = "CloudApp")
        {
            this.fileChannel_Info = fileChannel_Info;
            // Any type other than the two named cases, including the default "CloudApp", uses the
            // app VM, its gateways and the main AD account.
            switch (type)
            {
                case "PlatformManager":
                    vmInfo = connectionInfo.PlatformManagerVmInfo; gatewayInfo = connectionInfo.PlatformManagerVMGatewayInfo;
                    adID = connectionInfo.ADInfo.id_PlatformManager; adPW = connectionInfo.ADInfo.password_PlatformManager;
                    break;
                case "PreData":
                    vmInfo = connectionInfo.PreDataVmInfo; gatewayInfo = connectionInfo.PreDataVMGatewayInfo;
                    adID = connectionInfo.ADInfo.id_PreData; adPW = connectionInfo.ADInfo.password_PreData;
                    break;
                default:
                    vmInfo = connectionInfo.AppVmInfo; gatewayInfo = connectionInfo.AppVMGatewayInfo;
                    adID = connectionInfo.ADInfo.id; adPW = connectionInfo.ADInfo.password;
                    break;
            }
        }

        public override void OpenChannel()
        {
            try
            {
                // A reopened channel drops its earlier client before building a new one.
                file_Client?.Close();

                // With a gateway, the socket goes to the first gateway entry and the VM's own
                // address travels later in the handshake; without one it goes straight to the VM.
                // An empty gateway list throws here and is only logged by the catch.
                if (Convert.ToBoolean(vmInfo.UseGateway))
                {
                    // A host name instead of an IPv4 literal makes the File_Client constructor
                    // throw, and a non-numeric port makes Convert.ToInt32 throw; the catch below
                    // only logs either, and no handler is attached.
                    file_Client = new File_Client(gatewayInfo[0].ip, Convert.ToInt32(gatewayInfo[0].port));
                }
                else
                {
                    file_Client = new File_Client(vmInfo.IP, Convert.ToInt32(vmInfo.PORT));
                }

                // The handler is attached after the constructor has begun connecting. File_Client
                // calls its base Connected only after its connect callback sets its event or 10
                // seconds pass.
                file_Client.OnConnected += new DCloudSocket.OnConnectHandler(File_Client_OnConnected);
            }
            catch (Exception eo)
            {
                connectionInfo.quamevelLog.logger.Error(eo.ToString());
            }

        }

        /// <summary>
        /// dis_Code is not read. Every caller here passes 0, and the base is told of the disconnect
        /// with a null sender and code 0.
        /// </summary>
        public override void CloseChannel(int dis_Code)
        {
            file_Client?.Close();

            base.Disconnected(null, 0);
        }

        private void File_Client_OnConnected(object sender)
        {
            try
            {
                // WorkSocket is set only by a successful connect callback in File_Client, so a
                // refused or timed-out connect leaves it null and the channel closes.
                if (file_Client?.WorkSocket?.Connected ?? false)
                {
                    // HandShakeChannel returns true once its send returns; a failure inside it
                    // throws into the catch below instead.
                    if (HandShakeChannel())
                    {
                        StartFileChannel();
                    }
                    else
                    {
                        CloseChannel(0);
                    }
                }
                else
                {
                    CloseChannel(0);
                }
            }
            catch (Exception eo)
            {
                // A throw from the handshake or the transfer is logged here and closes the
                // channel. Examples are an AD id with no backslash, or a failing send outside the
                // transfer methods' own try blocks.
                connectionInfo.quamevelLog.logger.Error(eo.ToString());
                CloseChannel(0);
            }
        }

        /// <summary>
        /// Fills the handshake from the shared ConnectionInfo and the chosen session's AD account,
        /// then sends it as UTF-8 JSON without reading a reply.
        /// </summary>
        public bool HandShakeChannel()
        {
            HandShakeData handShakeData = new HandShakeData();
            handShakeData.adPW = adPW;               //AD PassWord
            handShakeData.adUserName = adID.Split('\\')[1];//AD 계정 정보
            handShakeData.randomKey = connectionInfo.RandomKey;               //Random Key
            handShakeData.seqNum = connectionInfo.SequenceNum;                 //Sequence번호
            handShakeData.tokenID = connectionInfo.TokenID;                 //Token ID
            handShakeData.url = connectionInfo.ServerURL;                //URL
            handShakeData.UserID = connectionInfo.UserID;
            handShakeData.IP = connectionInfo.LocalIP;
            handShakeData.Mac = connectionInfo.LocalMac;
            handShakeData.osType = ResourcesUtil.GetOSInfo();
            handShakeData.connectType = RDPGWType.RDPSEC_TLS.ToString();
            handShakeData.deviceID = "PC";
            // The VM address goes in only when OpenChannel opened the socket to a gateway.
            if (Convert.ToBoolean(vmInfo.UseGateway))
            {
                handShakeData.VMIP = vmInfo.IP;
                handShakeData.VMPORT = vmInfo.PORT.ToString();
            }

            DataSend(handShakeData);
            return true;
        }

        /// <summary>
        /// The handshake JSON goes without a length prefix, unlike the payload of
        /// Send_FileChannelInfo.
        /// </summary>
        private void DataSend(HandShakeData handShakeData)
        {
            string jsonData = JsonUtil.SerializeJSon(handShakeData);
            byte[] sendData = Encoding.UTF8.GetBytes(jsonData);

            file_Client.SendData(sendData, 0, sendData.Length);
        }

        private bool DataReceive(ref HandShakeData handShakeData)
        {
            bool bRet = false;
            byte[] receiveData = new byte[8192];

            int int_Ret = file_Client.ReceiveData(receiveData);
            if (int_Ret <= 0)
            {
                CloseChannel(0);
                bRet = false;
            }
            else
            {
                string jsonData = Encoding.UTF8.GetString(receiveData);
                handShakeData = JsonUtil.DeserializeJson<HandShakeData>(jsonData);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Runs after the handshake on the same socket: first the channel info, then exactly one
        /// transfer direction, each of which ends by closing the channel.
        /// </summary>
        private void StartFileChannel()
        {
            Send_FileChannelInfo();

            // The type is compared by value: each form names the two directions its own way.
            Enum.TryParse(fileChannel_Info.Type, true, out FileChannelType type);
            // A Type that fails to parse leaves type at the enum's default value, so it closes the
            // channel unless that value is one of these two.
            if (type == FileChannelType.ServerToClient)
            {
                Send_ServerToClient();
            }
            else if (type == FileChannelType.ClientToServer)
            {
                Send_ClientToServer();
            }
            else
            {
                CloseChannel(0);
            }
        }

        /// <summary>
        /// Frames the info as a 4-byte length in the machine's byte order, then the UTF-8 JSON. On
        /// a little-endian machine, 120 bytes of JSON go as 78 00 00 00 followed by those 120
        /// bytes.
        /// </summary>
        private void Send_FileChannelInfo()
        {
            string json = JsonUtil.SerializeJSon(fileChannel_Info);
            byte[] b = Encoding.UTF8.GetBytes(json);
            byte[] bl = BitConverter.GetBytes(b.Length);

            file_Client.SendData(bl, 0, 4);
            file_Client.SendData(b, 0, b.Length);
        }

        /// <summary>
        /// Download. The peer sends a one-byte existence flag, then, for an existing file, a 4-byte
        /// length and the raw bytes. The client writes them to fileChannel_Info.Path and answers
        /// with the 4-byte integer 1122.
        /// </summary>
        private void Send_ServerToClient()
        {
            //파일 존재여부 받기

            fileByte.result_Length = file_Client.ReceiveData(fileByte.file_Buf, 1);
            // BitConverter.ToBoolean reads byte 0 only, so any nonzero value means the file
            // exists.
            fileChannel_Info.Exists = BitConverter.ToBoolean(fileByte.file_Buf, 0);

            if (fileChannel_Info.Exists)
            {
                try
                {
                    // 파일 길이 받기
                    fileByte.result_Length = file_Client.ReceiveData(fileByte.fileLength_Buf, 4);
                    fileChannel_Info.FileLength = BitConverter.ToInt32(fileByte.fileLength_Buf, 0);

                    // 파일 받기
                    FileInfo fileInfo = new FileInfo(fileChannel_Info.Path);
                    // The target directory tree is created if missing, before the FileStream opens
                    // the path.
                    DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.DirectoryName);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                        System.Threading.Thread.Sleep(100);
                    }

                    // FileMode.Create truncates an existing file, so an earlier copy at Path is
                    // replaced.
                    using (FileStream fs = new FileStream(fileChannel_Info.Path, FileMode.Create))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fs))
                        {
                            int receivedLength = 0;
                            int ReadLength = fileChannel_Info.FileLength;
                            // ReadLength counts down what is still owed. With FileLength 20000 and
                            // 8192-byte receives, the loop writes 8192, 8192, then 3616 bytes and
                            // stops at 0. A length of 0 skips the loop; result_Length still holds
                            // the length receive's count, so an empty file is written and
                            // acknowledged.
                            while (ReadLength > 0)
                            {
                                fileByte.result_Length = file_Client.ReceiveData(fileByte.file_Buf);

                                if (fileByte.result_Length <= 0)
                                {
                                    break;
                                }
                                else
                                {
                                    writer.Write(fileByte.file_Buf, 0, fileByte.result_Length);
                                    ReadLength -= fileByte.result_Length;
                                    receivedLength += fileByte.result_Length;
                                }
                            }
                            // A connection lost before the whole file (or its length) came gets no ack; what was
                            // received is dropped below.
                            if (fileByte.result_Length <= 0)
                                throw new EndOfStreamException(string.Format("{0}: {1} of {2} bytes received", fileChannel_Info.Path, receivedLength, fileChannel_Info.FileLength));
                            // The acknowledgement goes only after the whole length has arrived,
                            // while the file is still open.
                            byte[] ack = BitConverter.GetBytes(1122);
                            fileByte.result_Length = file_Client.SendData(ack, 0, 4);
                        }
                    }

                    // Checks the file on disk once the streams are closed. The success message
                    // goes both to the local log and through LogSystemSend.
                    FileInfo fi = new FileInfo(fileChannel_Info.Path);
                    if (fi.Exists == true)
                    {
                        connectionInfo.quamevelLog.logger.Info(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                        connectionInfo.LogSystemSend(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                    }
                    else
                    {
                        connectionInfo.quamevelLog.logger.Error(string.Format("{0} 받기 실패", fileChannel_Info.Path));
                    }

                    CloseChannel(0);
                }
                catch (Exception eo)
                {
                    connectionInfo.quamevelLog.logger.Error(eo.ToString());
                    // Only a short transfer deletes the partial file; any other exception, such as
                    // an I/O error, leaves whatever was written.
                    if (eo is EndOfStreamException)
                        File.Delete(fileChannel_Info.Path);
                    CloseChannel(0);
                }
            }
            else
            {
                // A file the peer reports missing is logged as complete and still acknowledged
                // with 1122, the same answer as after a transfer.
                connectionInfo.quamevelLog.logger.Info(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                connectionInfo.LogSystemSend(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                byte[] ack1 = BitConverter.GetBytes(1122);
                fileByte.result_Length = file_Client.SendData(ack1, 0, 4);

                CloseChannel(0);
            }
        }

        /// <summary>
        /// Upload. Sends a one-byte existence flag, the length in 4 bytes, then the file in reads
        /// of up to 8192 bytes, and finally waits for one reply. The file is read from
        /// fileChannel_Info.File, while the log lines name fileChannel_Info.Path.
        /// </summary>
        private void Send_ClientToServer()
        {
            FileInfo fi = new FileInfo(fileChannel_Info.File);

            // BitConverter.GetBytes(bool) yields one byte, 1 or 0, which matches the one-byte flag
            // the download side reads.
            byte[] msgFileExist = BitConverter.GetBytes(fi.Exists);
            fileByte.result_Length = file_Client.SendData(msgFileExist, 0, 1);

            if (fi.Exists)
            {
                try
                {
                    //파일 길이 Send
                    fileByte.result_Length = file_Client.SendData(BitConverter.GetBytes(fi.Length), 0, 4);

                    //파일 Send
                    using (FileStream fileStream = new FileStream(fileChannel_Info.File, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(fileStream))
                        {
                            do
                            {
                                // Stops when the read returns 0 at end of file, or when a send
                                // returns 0 or less. A 20000-byte file whose reads fill the buffer
                                // goes as 8192, 8192 and 3616 bytes.
                                fileByte.result_Length = binaryReader.Read(fileByte.file_Buf, 0, 8192);
                                if (fileByte.result_Length <= 0)
                                {
                                    break;
                                }
                                else
                                {
                                    fileByte.result_Length = file_Client.SendData(fileByte.file_Buf, 0, fileByte.result_Length);
                                }
                            } while (fileByte.result_Length > 0);

                            // Blocks for the peer's reply before closing. Only the return of the
                            // call matters here; the reply's bytes are not read.
                            fileByte.result_Length = file_Client.ReceiveData(fileByte.file_Buf, fileByte.file_Buf.Length);
                        }
                    }

                    // The source is deleted only when Remove is set, after the reply has come and
                    // the streams are closed.
                    if (fileChannel_Info.Remove)
                    {
                        fi.Delete();
                    }

                    connectionInfo.quamevelLog.logger.Info(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                    connectionInfo.LogSystemSend(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                    CloseChannel(0);
                }
                catch (Exception eo)
                {
                    connectionInfo.quamevelLog.logger.Error(eo.ToString());
                    CloseChannel(0);
                }
            }
            else
            {
                // With no local file only the 0 flag is sent, and the channel closes without
                // exchanging an acknowledgement.
                connectionInfo.quamevelLog.logger.Info(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                connectionInfo.LogSystemSend(string.Format("{0} 받기 완료", fileChannel_Info.Path));
                CloseChannel(0);
            }
        }
    }
}
