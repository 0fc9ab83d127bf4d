/*
 * Opens one client TCP socket to an IPv4 address and port. The constructor starts a background
 * thread that waits up to 10 seconds on connectTimeout, then begins an asynchronous connect. On
 * success the callback sets WorkSocket, and on any outcome it sets the event, so the waiting
 * thread calls base.Connected at once instead of after the timeout. Close shuts the socket down
 * and closes it under the base lock.
 */
using Zalvinor.Quamevel.Library;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zalvinor.Quamevel.Control
{
    class File_Client : Zalvinor.Quamevel.Library.DCloudSocket
    {
        private Socket fileClientSocket;
        private readonly AsyncCallback connectCallback;
        private ManualResetEvent connectTimeout;
        private readonly Type classType = typeof(File_Client);
        private ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        public File_Client(String ip, int port)
        {
            base.ClassType = classType;


            connectTimeout = new ManualResetEvent(false);
            connectCallback = new AsyncCallback(ConnectCallbackMethod);
            fileClientSocket?.Close();
            fileClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            Thread asyncThread = new Thread(new ThreadStart(ConnectTimeout));
            asyncThread.IsBackground = true;
            asyncThread.Start();
            // IPAddress.Parse needs a literal address; a host name throws FormatException out of
            // the constructor.
            fileClientSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(ip), port), connectCallback, fileClientSocket);
        }

        private void ConnectCallbackMethod(IAsyncResult asyncResult)
        {
            try
            {
                Socket socket = asyncResult.AsyncState as Socket;
                socket.EndConnect(asyncResult);

                // WorkSocket is published only after the keep-alive values from
                // base.GetKeepAliveValue are applied.
                fileClientSocket?.IOControl(IOControlCode.KeepAliveValues, base.GetKeepAliveValue(10000, 1000), null);

                base.WorkSocket = fileClientSocket;
            }
            catch (Exception eo)
            {
                connectionInfo.quamevelLog.logger.Error(eo.ToString());
                // A failed connect leaves WorkSocket unset; FileChannel's handler uses that to
                // tell failure from success.
                fileClientSocket = null;

            }
            finally
            {
                connectTimeout?.Set();
            }
        }

        private void ConnectTimeout()
        {
            connectTimeout.WaitOne(10000, false);
            // Runs after success, failure or the 10-second timeout alike, so listeners must check
            // WorkSocket.
            base.Connected();
        }

        //Client 종료
        public override void Close()
        {
            lock (lockObject)
            {
                try
                {
                    fileClientSocket?.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException eo)
                {
                    // NotConnected arises when shutting down a socket whose connect failed or
                    // never finished, and it is not logged.
                    if (eo.SocketErrorCode != SocketError.NotConnected)
                    {
                        connectionInfo.quamevelLog.logger.Error(eo.ToString());
                    }
                }

                try
                {
                    fileClientSocket?.Close();
                }
                catch (SocketException eo)
                {
                    if (eo.SocketErrorCode != SocketError.NotConnected)
                    {
                        connectionInfo.quamevelLog.logger.Error(eo.ToString());
                    }
                }
                fileClientSocket = null;
            }
        }
    }
}
