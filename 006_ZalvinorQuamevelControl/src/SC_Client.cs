/*
 * Starts an asynchronous outbound TCP connection to a given address and raises the base Connected
 * event once the attempt finishes or ten seconds pass, whichever comes first. The connect callback
 * sets WorkSocket only on success and then signals a reset event. A separate background thread
 * waits on that event and then raises Connected, so subscribers must check WorkSocket themselves.
 * Close shuts down and disposes the socket under the base lock.
 */
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Log;
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// RDP GateWay Client
    /// </summary>
    public class SC_Client : DCloudSocket
    {
        /// <summary>
        /// classType
        /// </summary>
        private readonly Type classType = typeof(SC_Client);

        /// <summary>
        /// ConnectionInfo Instance
        /// </summary>
        ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        /// <summary>
        /// RDPGateWay연결을 담당하는 Socket
        /// </summary>
        private Socket scSocket;

        /// <summary>
        /// asyncconnect 콜백 메소드
        /// </summary>
        private readonly AsyncCallback connectCallback;

        /// <summary>
        /// 연결 Timeout
        /// </summary>
        private ManualResetEvent connectTimeout;

        /// <summary>
        /// RDPGateWay와 연결을 맺는 생성자
        /// </summary>
        /// <param name="serverIp">RDPGateWay Ip</param>
        /// <param name="serverPort">RDPGateWay Port</param>
        public SC_Client(string serverIp, int serverPort)
        {
            #region Code 리네임
            ClassType = classType;
            #endregion

            connectTimeout = new ManualResetEvent(false);
            connectCallback = new AsyncCallback(ConnectCallbackMethod);
            scSocket?.Close();
            scSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // NoDelay turns off Nagle batching so that small relay writes are sent at once.
            scSocket.NoDelay = true;
            // The event is manual-reset, so the waiting thread still sees the signal even if the
            // callback sets it before WaitOne begins.
            Thread timeoutThread = new Thread(ConnectTimeout)
            {
                IsBackground = true
            };
            timeoutThread.SetApartmentState(ApartmentState.STA);
            timeoutThread.Start();
            scSocket.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIp), serverPort), connectCallback, scSocket);
        }

        /// <summary>
        /// RDPGateWay 접속 callback 함수
        /// </summary>
        /// <param name="asyncResult">IAsyncResult 객체</param>
        private void ConnectCallbackMethod(IAsyncResult asyncResult)
        {
            try
            {
                // Because Connected is checked before EndConnect, a failed attempt skips
                // EndConnect and leaves WorkSocket unset without logging anything.
                if (asyncResult.AsyncState is Socket workSocket && workSocket.Connected)
                {
                    workSocket.EndConnect(asyncResult);
                    // Keep-alive values built from 3000 and 500 by the base helper are applied
                    // before WorkSocket is published to the relay code.
                    scSocket?.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveValue(3000, 500), null);
                    WorkSocket = scSocket;
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
                scSocket?.Dispose();
                scSocket = null;
            }
            finally
            {
                // Signaling in finally releases the timeout thread on success and on failure
                // alike.
                connectTimeout?.Set();
            }
        }

        /// <summary>
        /// 접속 타임아웃
        /// </summary>
        private void ConnectTimeout()
        {
            // The result of WaitOne is ignored: Connected is raised once per instance, whether the
            // callback signaled or 10000 ms elapsed.
            connectTimeout.WaitOne(10000, false);
            Connected();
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
                    if (scSocket != null && scSocket.Connected)
                    {
                        scSocket.Shutdown(SocketShutdown.Both);
                        scSocket.Close();
                    }

                    if (WorkSocket != null && WorkSocket.Connected)
                    {
                        WorkSocket.Shutdown(SocketShutdown.Both);
                        WorkSocket.Close();
                    }
                }
                catch (SocketException se)
                {
                    // NotConnected errors are expected here and are not logged;
                    // ObjectDisposedException from a socket already disposed is swallowed by the
                    // next catch.
                    if (se.SocketErrorCode != SocketError.NotConnected)
                        connectionInfo.quamevelLog.logger.Error(se);
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    scSocket?.Dispose();
                    WorkSocket?.Dispose();
                }

                // After a successful connect, scSocket and WorkSocket are the same socket, so the
                // finally block disposes it twice, which Socket allows.
                scSocket = null;
                WorkSocket = null;
            }
        }
    }
}
