using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TCPManager;
using Xunit;

/// <summary>
/// Shared helpers: a free loopback endpoint, the one-line-per-packet parser of the example, and
/// a time-limited wait on what the poll thread's callbacks report.
/// </summary>
static class Loopback
{
    public static IPEndPoint FreeEndPoint() {
        var probe = new TcpListener( IPAddress.Loopback , 0 );
        probe.Start();
        int port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
        probe.Stop();
        return new IPEndPoint( IPAddress.Loopback , port );
    }

    public static int LineLength( byte[] inBuf ) => Array.IndexOf( inBuf , (byte)'\n' ) + 1;

    public static byte[] Bytes( string text ) => Encoding.ASCII.GetBytes( text );

    public static string Text( byte[] inBuf , int len ) => Encoding.ASCII.GetString( inBuf , 0 , len );

    /// <summary>
    /// A listener that hands each whole line to lines and sends it back.
    /// </summary>
    public static TCPListen EchoServer( IPEndPoint ep , BlockingCollection<string> lines ) {
        var listen = new TCPListen( ep , ( conn , inBuf ) => {
            int len = LineLength( inBuf );
            if ( len > 0 ) {
                lines?.Add( Text( inBuf , len ) );
                conn.SendPacket( inBuf.AsSpan( 0 , len ).ToArray() );
            }
            return len;
        } );
        return listen;
    }

    /// <summary>
    /// A client that hands the first whole line it gets to replies, then closes.
    /// </summary>
    public static TCPCConn OneReplyClient( IPEndPoint ep , BlockingCollection<string> replies ) {
        return new TCPCConn( ep , ( conn , inBuf ) => {
            int len = LineLength( inBuf );
            if ( len > 0 ) {
                replies.Add( Text( inBuf , len ) );
                conn.Enable = false;
            }
            return len;
        } );
    }

    public static T Next<T>( BlockingCollection<T> queue , double seconds = 10 ) {
        Assert.True( queue.TryTake( out T item , TimeSpan.FromSeconds( seconds ) ) , "timed out" );
        return item;
    }
}
