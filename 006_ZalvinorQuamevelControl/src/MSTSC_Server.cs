/*
 * Opens a TCP listener on a given local address and port, accepts one incoming connection
 * asynchronously, stores it in the base class as WorkSocket, then raises Connected so subscribers
 * can start relaying. The port actually bound is written back into the shared ConnectionInfo
 * singleton, in a field chosen by the type string, so a caller that passes port 0 can learn which
 * port the system assigned. Close tears down both the listener and the accepted socket under the
 * base lock.
 */
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Log;
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// RDP Server
    /// </summary>
    public class MSTSC_Server : DCloudSocket
    {
        /// <summary>
        /// classType
        /// </summary>
        private readonly Type classType = typeof(MSTSC_Server);
        /// <summary>
        /// ConnectionInfo Instance
        /// </summary>
        ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        /// <summary>
        /// MSTSC.exe와 통신하기 위한 Server
        /// </summary>
        private Socket mstscSocket;

        /// <summary>
        /// accept callback method
        /// </summary>
        private readonly AsyncCallback asyncAcceptCallback;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="serverIp"></param>
        /// <param name="serverPort"></param>
        /// <param name="backLog"></param>
        public MSTSC_Server(string serverIp, int serverPort, int backLog, string type)
        {
            #region Code 리네임
            ClassType = classType;
            #endregion

            asyncAcceptCallback = new AsyncCallback(AcceptCallbackMethod);
            // IPAddress.Parse throws FormatException on a malformed address, and Bind throws if
            // the port is already taken; neither is caught here, so the constructor passes them to
            // its caller.
            IPEndPoint localIPEndPoint = new IPEndPoint(IPAddress.Parse(serverIp), serverPort);
            mstscSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mstscSocket.Bind(localIPEndPoint);
            mstscSocket.Listen(backLog);
            // Only one BeginAccept is issued and the callback does not issue another, so this
            // listener accepts a single connection.
            mstscSocket.BeginAccept(asyncAcceptCallback, mstscSocket);

            // With port 0 the system picks a free port, and LocalEndPoint read after Bind reports
            // it; for example, type "PlatformManager" stores it in PlatformManagerPort. Matching
            // ignores case, and a type string that matches none of the four names stores nothing.
            if (mstscSocket.LocalEndPoint is IPEndPoint ipEndPoint)
                if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                    connectionInfo.MSTSCPort = ipEndPoint.Port;
                else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                    connectionInfo.VDIPort = ipEndPoint.Port;
                else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                    connectionInfo.PreDataPort = ipEndPoint.Port;
                else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                    connectionInfo.PlatformManagerPort = ipEndPoint.Port;
        }

        /// <summary>
        /// mstsc.exe에서 접속이 들어 올 경우 Callback 함수
        /// </summary>
        /// <param name="asyncResult">mstsc.exe 연결 IAsyncResult 객체</param>
        private void AcceptCallbackMethod(IAsyncResult asyncResult)
        {
            try
            {
                // If EndAccept throws, for example because the listener was closed first,
                // WorkSocket is cleared and Connected is not raised.
                WorkSocket = mstscSocket.EndAccept(asyncResult);
                Connected();
            }
            catch (Exception)
            {
                WorkSocket = null;
            }
        }

        /// <summary>
        /// 사용한 socket을 닫아준다.
        /// </summary>
        public override void Close()
        {
            lock (lockObject)
            {
                try
                {
                    // A listening socket normally reports Connected as false, so its Shutdown is
                    // then skipped; the finally block still disposes it.
                    if (mstscSocket != null && mstscSocket.Connected)
                    {
                        mstscSocket?.Shutdown(SocketShutdown.Both);
                        mstscSocket?.Close();
                    }

                    if (WorkSocket != null && WorkSocket.Connected)
                    {
                        WorkSocket?.Shutdown(SocketShutdown.Both);
                        WorkSocket?.Close();
                    }
                }
                catch (SocketException se)
                {
                    // NotConnected is expected when the peer has already gone, so it is not
                    // logged.
                    if (se.SocketErrorCode != SocketError.NotConnected)
                        connectionInfo.quamevelLog.logger.Error(se.ToString());
                }
                finally
                {
                    mstscSocket?.Dispose();
                    WorkSocket?.Dispose();
                }

                // Clearing both fields lets a second Close pass the null checks without touching
                // disposed sockets.
                mstscSocket = null;
                WorkSocket = null;
            }
        }
    }
}
