/*
 * Accepts incoming TCP clients and drives them from the poll loop. The constructor makes a
 * non-blocking socket and registers OnPoll through Current.Poll_Config at a 1 ms interval, but
 * nothing is accepted until Enable is set true to bind and listen. Each poll accepts at most one
 * pending client, wraps it in a TCPConn sharing ParsePacket and the two actions, then polls every
 * connection and drops any that report a negative result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using FObjBase.PollModule;

namespace TCPManager
{
    /// <summary>
    /// TCP 通讯 - 侦听客户端
    /// </summary>
    public class TCPListen {
        private Socket sock;

        public System.Action<TCPConn> ConnectAction;
        public System.Action<TCPConn> OutputIsEmptyWithLongTimeAction;

        public System.Net.IPEndPoint LocalEP {
            get{
                return new System.Net.IPEndPoint( ep.Address , ep.Port );
            }
            set{
                // The setter writes into the existing ep field, so until the constructor runs the
                // endpoint is Any:20006; the getter hands out a copy.
                ep.Address = value.Address;
                ep.Port = value.Port;
            }
        }

        List<TCPConn> conns = new List<TCPConn>();

        System.Net.IPEndPoint ep = new System.Net.IPEndPoint( System.Net.IPAddress.Any , 20006 );
        public ParsePacketHandler ParsePacket = null;

        public TCPListen( System.Net.IPEndPoint ep , ParsePacketHandler func ){
            LocalEP = ep;
            ParsePacket = func;
            
            sock = new System.Net.Sockets.Socket( System.Net.Sockets.AddressFamily.InterNetwork , System.Net.Sockets.SocketType.Stream , System.Net.Sockets.ProtocolType.Tcp );
            sock.Blocking = false;

            Current.Poll_Config( POLL_CONFIG.Add , this.OnPoll , TimeSpan.FromMilliseconds( 1 ) );
        }

        public bool Enable {
            set{
                if ( value ) StartListen();
                else StopListen();
            }
        }
        /// <summary>
        /// 开始侦听
        /// </summary>
        private void StartListen() {
            sock.Bind( LocalEP );
            sock.Listen( 10 );
        }

        /// <summary>
        /// 停止侦听
        /// </summary>
        private void StopListen() {
            sock.Close();
        }

        /// <summary>
        /// 轮询侦听接受连接
        /// </summary>
        private void OnPoll() {
            try {
                List<System.Net.Sockets.Socket> readsockets = new List<Socket>();
                readsockets.Add( this.sock );
                
                // With a zero timeout Select returns at once and removes the socket from the list
                // unless a connection is pending, so Accept below does not block.
                System.Net.Sockets.Socket.Select( readsockets, null , null ,0 );
                if ( readsockets.Count > 0 ) {
                    Socket sock_new = sock.Accept();

                    TCPConn conn = new TCPConn( sock_new );
                    conn.ParsePacket = ParsePacket;
                    // Handlers are attached before IsConnected is set, so the false-to-true change
                    // below raises ConnectEvent to ConnectAction.
                    if ( ConnectAction != null )
                        conn.ConnectEvent += ConnectAction;
                    if ( OutputIsEmptyWithLongTimeAction != null )
                        conn.OutputIsEmptyWithLongTimeEvent += OutputIsEmptyWithLongTimeAction;
                    conn.Enable = true;
                    conn.IsConnected = true;
                    conns.Add( conn );
                }
            }
            catch ( System.Net.Sockets.SocketException ) {}
            // Before Bind, Accept throws InvalidOperationException; after Close, Select throws
            // ObjectDisposedException, which derives from it.
            catch ( InvalidOperationException ) {}

            SConns_Poll();
        }

        /// <summary>
        /// 轮询客户端连接
        /// </summary>
        private void SConns_Poll() {
            int count = conns.Count();
            int index = 0;
            // Removing shrinks count and leaves index in place, so the element that slides into
            // the freed slot is polled next.
            while ( index < count ) {
                TCPConn conn = conns.ElementAt( index );
                if ( conn != null ) {
                    if ( conn.OnPoll() < 0 ) {
                        // Setting Enable to false closes the socket through Stop before the
                        // connection is dropped.
                        conn.Enable = false;
                        conns.RemoveAt( index );
                        count--;
                    }
                    else index++;
                }
                else {
                    count--;
                    conns.RemoveAt( index );
                }
            }
        }
    }
}
