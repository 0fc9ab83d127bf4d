using System;
using System.Net.Sockets;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 게이트웨이 / VM / 로컬 RDP 연결 소켓의 기본 클래스
    /// </summary>
    public abstract class DCloudSocket
    {
        public delegate void OnConnectHandler(object sender);

        private OnConnectHandler onConnected;
        private bool isConnectedPending;
        private readonly object eventLock = new object();

        /// <summary>
        /// 연결 완료(또는 연결 시간 초과) 시 발생.
        /// 생성자에서 연결을 시작하므로, 구독 전에 발생한 연결은 구독할 때 (별도 스레드에서) 전달한다.
        /// </summary>
        public event OnConnectHandler OnConnected
        {
            add
            {
                // Reading and clearing the pending flag under the lock delivers a missed
                // connection to exactly one subscriber, the first one added after it.
                bool isPending;
                lock (eventLock)
                {
                    onConnected += value;
                    isPending = isConnectedPending;
                    isConnectedPending = false;
                }
                if (isPending)
                {
                    // The handler runs on a new background thread, so it does not run inside the
                    // caller's += statement.
                    new System.Threading.Thread(() => value(this)) { IsBackground = true }.Start();
                }
            }
            remove
            {
                lock (eventLock)
                {
                    onConnected -= value;
                }
            }
        }

        /// <summary>
        /// 로그용 클래스 타입
        /// </summary>
        protected Type ClassType { get; set; }

        /// <summary>
        /// 데이터를 주고받는 소켓
        /// </summary>
        public Socket WorkSocket { get; protected set; }

        protected object lockObject = new object();

        protected void Connected()
        {
            OnConnectHandler handler;
            lock (eventLock)
            {
                handler = onConnected;
                // With no subscriber yet, the connection is remembered instead of lost. The
                // handler is then invoked outside the lock, so it may subscribe or unsubscribe
                // without deadlock.
                isConnectedPending = handler == null;
            }
            handler?.Invoke(this);
        }

        /// <summary>
        /// SIO_KEEPALIVE_VALS 값 (onoff, keepalivetime, keepaliveinterval)
        /// </summary>
        protected byte[] GetKeepAliveValue(int time, int interval)
        {
            // Three uints in host byte order: on/off = 1, time, interval (milliseconds). For
            // example, time 5000 and interval 1000 give 01 00 00 00 | 88 13 00 00 | E8 03 00 00 on
            // little-endian hosts.
            byte[] value = new byte[12];
            BitConverter.GetBytes((uint)1).CopyTo(value, 0);
            BitConverter.GetBytes((uint)time).CopyTo(value, 4);
            BitConverter.GetBytes((uint)interval).CopyTo(value, 8);
            return value;
        }

        public abstract void Close();

        public int SendData(byte[] buffer, int offset, int size)
        {
            try
            {
                // Any exception, including one from an unset WorkSocket, becomes -1, so callers
                // test for a negative count instead of catching.
                return WorkSocket.Send(buffer, offset, size, SocketFlags.None);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 한 번 수신한다. 연결 종료나 오류 시 0 이하
        /// </summary>
        public int ReceiveData(byte[] buffer)
        {
            return ReceiveData(buffer, buffer.Length);
        }

        public int ReceiveData(byte[] buffer, int size)
        {
            try
            {
                // 0 means the peer closed the connection and -1 means an exception. size must not
                // exceed buffer.Length, or the call fails with -1.
                return WorkSocket.Receive(buffer, 0, size, SocketFlags.None);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// 보안 채널 / 파일 채널 / 로그오프 채널의 기본 클래스
    /// </summary>
    public abstract class DCloudChannel
    {
        public const string HANDSHAKE_SUCCESS = "true";
        public const string HANDSHAKE_FAIL = "false";
        public const string RECEIVE_FAIL = "receiveFail";
        public const string PREDATA = "PreData";

        public delegate void OnConnectHandler(object sender);

        public delegate void OnDisconnectHandler(object sender, int dis_Code);

        public event OnConnectHandler OnConnected;

        public event OnDisconnectHandler OnDisconnected;

        /// <summary>
        /// 채널 종료 여부
        /// </summary>
        public bool IsClose { get; set; }

        public abstract void OpenChannel();

        public abstract void CloseChannel(int dis_Code);

        protected void Connected()
        {
            // Unlike DCloudSocket.OnConnected, no pending state is kept, so a handler added after
            // this call never sees the connection.
            OnConnected?.Invoke(this);
        }

        protected void Disconnected(EventArgs e, int dis_Code)
        {
            OnDisconnected?.Invoke(this, dis_Code);
        }
    }
}
