using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace TCPManager
{
    /// <summary>
    /// Tcp 收到报文时产生回调，返回 与 当前 Tcp 通讯对象
    /// 回调里 产生解包，针对已收到的 收包区[inBuff]中的数据，
    ///        根据自定义的 标准，产生 封包长度-1/0/＞0 的值，
    ///        -1 代表 有误，0 代表 inBuff 还不够组成一个完整报文，n ＞ 0 代表 inBuff 前 n 个字节 已组成了 1 个完整的报文
    /// </summary>
    /// <param name="conn"></param>
    /// <param name="inBuf"></param>
    public delegate int ParsePacketHandler( TCPConn conn , byte[] inBuf );

    public class TCPConn
    {
        #region Delegate / Event
        public event System.Action<TCPConn> OutputIsEmptyWithLongTimeEvent;
        #endregion

        #region Member
        /// <summary>
        /// Upper limit on buffered input; Receive_Poll stops reading once in_buffer reaches this
        /// many bytes.
        /// </summary>
        private const int MAX_BUFFER = 327680;
        private const int Send_Error_timer = 5000;

        /// <summary>
        /// Idle time with an empty output buffer before OutputIsEmptyWithLongTimeEvent is raised.
        /// </summary>
        TimeSpan Heartbeat_Interval = TimeSpan.FromSeconds( 5 );
        /// <summary>
        /// A connection that receives nothing for longer than this is closed by OnPoll with -2.
        /// </summary>
        TimeSpan Silent_Time = TimeSpan.FromSeconds( 30 );

        protected int packet_start = 0 , packet_len = 0;
        protected List<byte> in_buffer = new List<byte>( MAX_BUFFER );
        protected List<byte> out_buffer = new List<byte>( MAX_BUFFER );
        protected DateTime heartbeat_time = DateTime.Now;
        protected DateTime comm_time;

        public System.Net.Sockets.Socket sock;

        public ParsePacketHandler ParsePacket = null;

        protected bool first_poll = true;
        protected bool isconnected = false;
        protected bool enable = false;
        #endregion


        #region Function
        /// <summary>
        /// 构造
        /// </summary>
        public TCPConn() { }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="sock"></param>
        public TCPConn( Socket sock ) {
            this.sock = sock;
        }

        /// <summary>
        /// 发送数据包
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public virtual int SendPacket( byte[] buffer ) {
            int len = buffer.Length;

            out_buffer.AddRange( buffer ); //写入输出 缓存区
            return len;
        }

        /// <summary>
        /// 清除已处理的 [包] 部分
        /// </summary>
        protected virtual int Clear_Packet() {
            if ( packet_start > 0 ) {
                in_buffer.RemoveRange( 0 , packet_start );
            }
            return in_buffer.Count();
        }

        /// <summary>
        /// 心跳区分 发送轮询
        /// </summary>
        /// <returns></returns>
        int Send_Poll2() {
            // With data queued the idle event is skipped and the data is sent straight away.
            if ( out_buffer.Count() == 0 ) {//闲时发心跳
                if ( DateTime.Now - heartbeat_time > this.Heartbeat_Interval ) {//心跳
                    if ( OutputIsEmptyWithLongTimeEvent != null )
                        OutputIsEmptyWithLongTimeEvent( this );
                }
                else return 0;
            }//先将数据 抛出去 再分析 i/o 服务的完整性
            // Reset on both paths, so the idle event fires at most once per interval while nothing
            // is queued.
            heartbeat_time = DateTime.Now;

            return Send_Poll();
        }

        /// <summary>
        /// i/o 报文发送轮询
        /// </summary>
        /// <returns></returns>
        int Send_Poll() {
            int sendLen = 0;
            int result;
            if ( out_buffer.Count() == 0 ) return 0;
            else {
                while ( out_buffer.Count() > 0 ) {
                    try {
                        // The whole queue is copied and offered each time; only the accepted count
                        // is removed, so a partial send leaves the rest queued in order.
                        result = sock.Send( out_buffer.ToArray() );
                    }
                    catch ( SocketException e ) {
                        // WouldBlock means the send buffer is full; the data stays queued for the
                        // next poll.
                        if ( e.SocketErrorCode == SocketError.WouldBlock ) break; // This is normal under this condition.
                        return -1; //undefine
                    }

                    if ( result > 0 ) {
                        out_buffer.RemoveRange( 0 , result );
                        sendLen += result;
                    }
                    else {
                        break;
                    }
                }
           
                return sendLen;
            }
        }

        /// <summary>
        /// 节点 i/o 服务之 接收轮询 
        /// </summary>
        /// <returns></returns>
        int Receive_Poll() {
            int recLen = 0;
            int result;

            while ( true ) {
                try{
                    result = sock.Available;
                }
                catch ( SocketException ) {
                    // An error before any byte arrived is reported as a failure; otherwise this
                    // call's bytes are reported first.
                    if ( recLen == 0 ) return -1;
                    return recLen;
                }
                // A socket already closed through Enable is reported as a failure, so its
                // listener drops it.
                catch ( ObjectDisposedException ) { return -1; }
                if ( 0 == result )
                    return recLen;

                // Reads are capped so in_buffer never grows past MAX_BUFFER; with 327000 bytes
                // held, at most 680 more are read.
                int room = MAX_BUFFER - in_buffer.Count;
                if ( room <= 0 ) {
                    // A full buffer with nothing read counts as an error, so a parser that never
                    // consumes input ends the connection.
                    if ( recLen == 0 ) return -1;
                    return recLen;
                }
                if ( result > room )
                    result = room;

                byte[] buffer = new byte[result];

                try{
                    result = sock.Receive( buffer );
                }
                catch ( SocketException ) {
                    if ( recLen == 0 ) return -1;
                    return recLen;
                }

                if ( result > 0 ) {
                    in_buffer.AddRange( buffer ); // 写入输入缓存区
                    recLen += result;
                    // Only a successful read refreshes comm_time; sent data does not keep a
                    // connection alive.
                    comm_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Runs its body only once per first_poll, so both timers start at the first poll rather
        /// than at construction.
        /// </summary>
        protected void Init() {
            if ( first_poll ) {
                comm_time = DateTime.Now;
                heartbeat_time = DateTime.Now;
                first_poll = false;
            }
        }

        /// <summary>
        /// 轮询 i/o 服务核心
        /// </summary>
        /// <returns>连接状态</returns>
        public virtual int OnPoll() {
            int result = 0;
            Init();

            int ciReceive = Receive_Poll();
            if ( ciReceive < 0 ) {
                result = -1;//连接出错
            }
            else {
                // The silence timeout is checked only on polls that received nothing.
                if ( ciReceive == 0 ) {
                    //超时关闭连接
                    if ( DateTime.Now - comm_time > this.Silent_Time ) {
                        result = -2;
                    }
                }
                else {
                    // The parser sees a copy and is called again while it takes whole packets, so
                    // packets that arrive together are all handled; -1 ends the connection.
                    int parsedSize;
                    do {
                        parsedSize = ParsePacket( this , in_buffer.ToArray() );
                        if ( parsedSize > 0 ) {
                            in_buffer.RemoveRange( 0 , parsedSize );
                        }
                    } while ( parsedSize > 0 && in_buffer.Count > 0 );
                    if ( parsedSize < 0 )
                        result = -1;
                }
                // A connection that the parser closed has no socket left to send on.
                if ( result == 0 && enable ) {
                    int ciSend = Send_Poll2();
                    if ( ciSend < 0 )
                        result = -1;//连接出错
                }
            }

            // Any failure or timeout disables the connection, which closes its socket through
            // Enable.
            if(result != 0)
                Enable = false;

            return result;
        }
        #endregion


        #region I/O Mem Property

        /// <summary>
        /// TCP 活动/关闭 连接 时 事件
        /// </summary>
        public event System.Action<TCPConn> ConnectEvent;

        public virtual bool IsConnected {
            get {
                return isconnected;
            }
            set {
                // The event fires only on a real change, so repeated Stop calls do not raise it
                // again.
                if ( isconnected != value ) {//触发事件
                    this.isconnected = value;
                    if ( this.ConnectEvent != null )
                        this.ConnectEvent( this );
                }
            }
        }

        public bool Enable {
            get { return enable; }
            set { 
                enable = value;
                // Setting false always calls Stop, even if already disabled.
                if ( enable == false )//禁止则隐式关闭连接
                    Stop();
            }
        }

        protected virtual void Stop() {
            if ( this.sock != null )
                this.sock.Close();
            IsConnected = false;
        }
        #endregion

        #region Transaction ID
        private uint tran_id; // 命令对应标识 - 来自应用层的数据访问请求

        public uint TranID {
            get { return tran_id; }
            set { tran_id = value; }
        }
        #endregion
    }

}
