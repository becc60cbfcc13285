/*
 * Integration tests that start a loopback echo listener and a client, then wait on blocking queues
 * filled by connection callbacks to check timing and reconnection. Each test takes a free port,
 * enables the listener before the client, reads results through Next with a timeout, and disables
 * the listener at the end. The timer tests expect idle-output callbacks more than five seconds
 * apart and a close after over thirty seconds of silence. The reconnect tests expect a fresh
 * socket after a dropped connection, and a new connection after the parser returns -1.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using TCPManager;
using Xunit;
using static Loopback;

// Each class below waits on a timer of seconds; xunit runs the classes side by side, and on a
// machine of few cores only as many at once as this allows.
[assembly: CollectionBehavior( MaxParallelThreads = 8 )]

public class IdleOutputTests
{
    [Fact]
    public void IdleConnectionAsksForHeartbeatAtMostOnceAnInterval() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        DateTime connectedAt = default;
        var idle = new BlockingCollection<DateTime>();
        listen.ConnectAction = conn => connectedAt = DateTime.Now;
        listen.OutputIsEmptyWithLongTimeAction = conn => idle.Add( DateTime.Now );
        listen.Enable = true;
        // This parser consumes every received byte without waiting for a newline, and the client
        // never sends, so the connection stays idle.
        var client = new TCPCConn( ep , ( conn , inBuf ) => inBuf.Length );
        client.Enable = true;

        // Each wait allows 15 seconds, enough for one interval of more than five seconds plus
        // slack.
        DateTime first = Next( idle , 15 );
        DateTime second = Next( idle , 15 );
        Assert.True( first - connectedAt > TimeSpan.FromSeconds( 5 ) );
        Assert.True( second - first > TimeSpan.FromSeconds( 5 ) );
        listen.Enable = false;
    }
}

public class SilenceTests
{
    [Fact]
    public void ConnectionThatReceivesNothingIsClosedAfterThirtySeconds() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        DateTime connectedAt = default;
        var silentFor = new BlockingCollection<TimeSpan>();
        listen.ConnectAction = conn => {
            if ( conn.IsConnected ) {
                // Only the first connect time is kept, so the measured silence starts at the
                // earliest connection.
                if ( connectedAt == default ) connectedAt = DateTime.Now;
            }
            else silentFor.Add( DateTime.Now - connectedAt );
        };
        listen.Enable = true;
        var client = new TCPCConn( ep , ( conn , inBuf ) => inBuf.Length );
        client.Enable = true;

        // The 45-second limit leaves room beyond the expected 30-second close.
        Assert.True( Next( silentFor , 45 ) > TimeSpan.FromSeconds( 30 ) );
        listen.Enable = false;
    }
}

public class ReconnectTests
{
    [Fact]
    public void ClientWhoseConnectionFailsConnectsAgainOnANewSocket() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        int accepted = 0;
        listen.ConnectAction = conn => {
            // The server drops the first connection at once; the client's heartbeat then fails.
            if ( conn.IsConnected && ++accepted == 1 ) conn.Enable = false;
        };
        listen.Enable = true;
        var sockets = new BlockingCollection<Socket>();
        var replies = new BlockingCollection<string>();
        var client = OneReplyClient( ep , replies );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) sockets.Add( conn.sock );
        };
        // The heartbeat that fails on the dropped connection stays queued for the next one.
        client.OutputIsEmptyWithLongTimeEvent += conn => conn.SendPacket( Bytes( "ping\n" ) );
        client.Enable = true;

        Socket first = Next( sockets );
        // Reconnecting can take a while, so the second socket gets up to 30 seconds.
        Assert.NotSame( first , Next( sockets , 30 ) );
        Assert.Equal( "ping\n" , Next( replies ) );
        listen.Enable = false;
    }

    [Fact]
    public void ClientEndsConnectionOnParseErrorAndStartsAgainWithoutTheBadBytes() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        var replies = new BlockingCollection<string>();
        int connects = 0;
        var client = new TCPCConn( ep , ( conn , inBuf ) => {
            int len = LineLength( inBuf );
            if ( len > 0 ) {
                // Returning -1 marks a parse error, which the test expects to end the connection.
                if ( Text( inBuf , len ) == "bad\n" ) return -1;
                replies.Add( Text( inBuf , len ) );
                conn.Enable = false;
            }
            return len;
        } );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( Bytes( ++connects == 1 ? "bad\n" : "good\n" ) );
        };
        client.Enable = true;

        Assert.Equal( "good\n" , Next( replies ) );
        // Two connects show the client reconnected exactly once before the good reply arrived.
        Assert.Equal( 2 , connects );
        listen.Enable = false;
    }
}
