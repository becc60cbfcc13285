using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using FObjBase;
using FObjBase.PollModule;

namespace TCPManager
{
    /// <summary>
    /// Provides an interface to make data requests over TCP / IP to a server.
    /// </summary>
    public class TCPCConn : TCPConn {

        enum STATE{
            Connected ,
            Not_Connect ,
            Connecting ,
            Err_Connect ,
        }
        #region Members
        /// <summary>
        /// The client runs through Not_Connect, Connecting, Connected, and Err_Connect, which waits
        /// one second before retrying.
        /// </summary>
        STATE state;

        DateTime conn_delay_time;
        IPEndPoint ep
            ;

        PollHandler onpoll_func;
        public IPEndPoint RemoteEP {
            get{
                if ( ep != null )
                    return new IPEndPoint( ep.Address , ep.Port );
                else return null;
            }
            set{
                ep = new IPEndPoint( value.Address , value.Port );
            }
        }
        #endregion

        



        /// <summary>
        /// 连接目标 地址 端口
        /// tcp 客户端 构造
        /// </summary>
        /// <param name="ipep"></param>
        public TCPCConn( IPEndPoint ipep, ParsePacketHandler func ) {
            RemoteEP = ipep;
            // One delegate instance is kept so the same handler that was added can later be
            // removed from the poll list.
            onpoll_func = ()=>{ OnPoll(); };
            ParsePacket = func;
            ReStart();
        }

        /// <summary>
        /// (重/启)启 - 状态初始化，核心初始化
        /// </summary>
        void ReStart() {
            // Every restart makes a new socket, because a closed socket cannot connect again, and
            // drops the input left from the old one.
            this.sock = new Socket( AddressFamily.InterNetwork , SocketType.Stream , ProtocolType.Tcp );
            this.in_buffer.Clear();
            this.sock.Blocking = false;
            this.state = STATE.Not_Connect;
            Current.Poll_Config( POLL_CONFIG.Add , onpoll_func ,TimeSpan.FromMilliseconds(1) );
        }

        #region Remotely TCP API
        protected override void Stop() {
            base.Stop();
            // The poll registration is removed here; ReStart adds it back.
            Current.Poll_Config( POLL_CONFIG.Remove , onpoll_func );
            IsConnected = false;
        }

        public override int OnPoll() {
            // Enable starts false, so nothing connects until the caller sets Enable to true.
            if ( !Enable ) return 0;
            
            switch ( state ) {
                case STATE.Not_Connect:
                    try {
                        // A non-blocking Connect normally throws WouldBlock while the connection
                        // is still in progress.
                        sock.Connect( RemoteEP );
                    }
                    catch ( SocketException e ) {
                        if ( e.SocketErrorCode != System.Net.Sockets.SocketError.WouldBlock ) {
                            Stop();
                            ReStart();
                            this.conn_delay_time = DateTime.Now;
                            state = STATE.Err_Connect;
                            break;
                        } //非阻塞连接： 进来即认为连接中
                    }
                    // Reached after WouldBlock or an immediate success; either way Connecting
                    // confirms the result later.
                    this.conn_delay_time = DateTime.Now;
                    state = STATE.Connecting;
                    break;

                case STATE.Connecting:
                    if ( sock.Connected ) {
                        state = STATE.Connected;
                        // Restarting both timers stops the connect wait from counting as silence
                        // right after connecting.
                        first_poll = true;
                        Init();
                        IsConnected = true;
                    }
                    else {
                        // A failed attempt shows as an error, or as writable but not connected
                        // (Connected is read after the Poll, so a connection made in between is not
                        // taken for a failure); it waits in Err_Connect, then tries on a new socket.
                        if ( sock.Poll( 0 , SelectMode.SelectError ) || sock.Poll( 0 , SelectMode.SelectWrite ) && !sock.Connected ) {
                            Stop();
                            ReStart();
                            this.conn_delay_time = DateTime.Now;
                            state = STATE.Err_Connect;
                        }
                    }
                    break;

                case STATE.Connected:
                    // base.OnPoll already disabled and closed the socket and removed the poll
                    // registration, so the connection is rebuilt here.
                    if ( base.OnPoll() < 0 ) {
                        // Enable must be true again, or the re-added poll handler returns at once
                        // and never reconnects.
                        Enable = true;
                        ReStart();
                        state = STATE.Err_Connect;
                    }
                    break;

                case STATE.Err_Connect:
                    if ( DateTime.Now - conn_delay_time > TimeSpan.FromMilliseconds( 1000 ) )
                        state = STATE.Not_Connect;
                    break;
            }
            return 0;
        }

        #endregion
    }
}
