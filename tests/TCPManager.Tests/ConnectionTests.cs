using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using TCPManager;
using Xunit;
using static Loopback;

public class ConnectionTests
{
    [Fact]
    public void ListenerAcceptsEnabledConnectionAndHandsItsPacketsToParsePacket() {
        var ep = FreeEndPoint();
        var lines = new BlockingCollection<string>();
        var accepted = new BlockingCollection<(bool IsConnected, bool Enable)>();
        var listen = EchoServer( ep , lines );
        listen.ConnectAction = conn => accepted.Add( (conn.IsConnected, conn.Enable) );
        listen.Enable = true;
        var client = OneReplyClient( ep , new BlockingCollection<string>() );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( Bytes( "hello\nworld\n" ) );
        };
        client.Enable = true;

        Assert.Equal( (true, true) , Next( accepted ) );
        Assert.Equal( "hello\n" , Next( lines ) );
        // Both packets came in one burst; the second is parsed without waiting for more input.
        Assert.Equal( "world\n" , Next( lines ) );
        listen.Enable = false;
    }

    [Fact]
    public void DisabledListenerRefusesNewClientsAndKeepsServingItsConnection() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        var stopped = new ManualResetEventSlim();
        listen.ConnectAction = conn => {
            if ( !conn.IsConnected ) return;
            listen.Enable = false;
            stopped.Set();
        };
        listen.Enable = true;
        var replies = new BlockingCollection<string>();
        int count = 0;
        var client = new TCPCConn( ep , ( conn , inBuf ) => {
            int len = LineLength( inBuf );
            if ( len > 0 ) {
                replies.Add( Text( inBuf , len ) );
                if ( ++count == 1 ) conn.SendPacket( Bytes( "second\n" ) );
                else conn.Enable = false;
            }
            return len;
        } );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( Bytes( "first\n" ) );
        };
        client.Enable = true;

        Assert.True( stopped.Wait( TimeSpan.FromSeconds( 10 ) ) );
        using ( var probe = new Socket( AddressFamily.InterNetwork , SocketType.Stream , ProtocolType.Tcp ) ) {
            var refused = Assert.Throws<SocketException>( () => probe.Connect( ep ) );
            Assert.Equal( SocketError.ConnectionRefused , refused.SocketErrorCode );
        }
        Assert.Equal( "first\n" , Next( replies ) );
        Assert.Equal( "second\n" , Next( replies ) );
    }

    [Fact]
    public void ClientConnectsAndReportsIt() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        var events = new BlockingCollection<bool>();
        var client = new TCPCConn( ep , ( conn , inBuf ) => inBuf.Length );
        client.ConnectEvent += conn => {
            events.Add( conn.IsConnected );
            conn.Enable = false;
        };
        client.Enable = true;

        Assert.True( Next( events ) );
        listen.Enable = false;
    }

    [Fact]
    public void ClientEnabledBeforeItsServerConnectsOnceTheServerListens() {
        var ep = FreeEndPoint();
        var connected = new ManualResetEventSlim();
        var replies = new BlockingCollection<string>();
        var client = OneReplyClient( ep , replies );
        client.ConnectEvent += conn => {
            if ( !conn.IsConnected ) return;
            connected.Set();
            conn.SendPacket( Bytes( "hello\n" ) );
        };
        Socket refused = client.sock;
        client.Enable = true;

        Assert.False( connected.Wait( TimeSpan.FromSeconds( 2 ) ) );
        // A failed attempt is not retried on its socket.
        Assert.NotSame( refused , client.sock );
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        Assert.Equal( "hello\n" , Next( replies ) );
        listen.Enable = false;
    }

    [Fact]
    public void PacketsCrossInOrderWhenOnlyPartIsTakenAndWaitForTheirWholeLine() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        var line = new byte[300000];
        for ( int i = 0 ; i < line.Length ; i++ )
            line[i] = (byte)( 'a' + i % 26 );
        line[line.Length - 1] = (byte)'\n';
        var replies = new BlockingCollection<byte[]>();
        var client = new TCPCConn( ep , ( conn , inBuf ) => {
            int len = LineLength( inBuf );
            if ( len > 0 ) {
                replies.Add( inBuf.AsSpan( 0 , len ).ToArray() );
                if ( len == line.Length ) conn.SendPacket( Bytes( "end\n" ) );
                else conn.Enable = false;
            }
            return len;
        } );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( line );
        };
        client.Enable = true;

        Assert.Equal( line , Next( replies ) );
        Assert.Equal( Bytes( "end\n" ) , Next( replies ) );
        listen.Enable = false;
    }

    [Fact]
    public void DisablingConnectionClosesItsSocketAndReportsOnce() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        var events = new List<bool>();
        var done = new ManualResetEventSlim();
        var client = new TCPCConn( ep , ( conn , inBuf ) => inBuf.Length );
        client.ConnectEvent += conn => {
            events.Add( conn.IsConnected );
            if ( !conn.IsConnected ) return;
            conn.Enable = false;
            conn.Enable = false;
            done.Set();
        };
        client.Enable = true;

        Assert.True( done.Wait( TimeSpan.FromSeconds( 10 ) ) );
        Assert.Equal( new[] { true , false } , events );
        Assert.Throws<ObjectDisposedException>( () => client.sock.Available );
        listen.Enable = false;
    }

    [Fact]
    public void ConnectionClosedByItsParserWithAReplyQueuedLeavesThePollLoopRunning() {
        var ep = FreeEndPoint();
        var listen = EchoServer( ep , null );
        listen.Enable = true;
        var events = new BlockingCollection<bool>();
        var client = new TCPCConn( ep , ( conn , inBuf ) => {
            conn.SendPacket( Bytes( "bye\n" ) );
            conn.Enable = false;
            return inBuf.Length;
        } );
        client.ConnectEvent += conn => {
            events.Add( conn.IsConnected );
            if ( conn.IsConnected ) conn.SendPacket( Bytes( "hello\n" ) );
        };
        client.Enable = true;
        Assert.True( Next( events ) );
        Assert.False( Next( events ) );

        var replies = new BlockingCollection<string>();
        var second = OneReplyClient( ep , replies );
        second.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( Bytes( "again\n" ) );
        };
        second.Enable = true;
        Assert.Equal( "again\n" , Next( replies ) );
        listen.Enable = false;
    }

    [Fact]
    public void ParserThatNeverConsumesEndsConnectionOnceInputIsFull() {
        var ep = FreeEndPoint();
        int held = 0;
        var closed = new ManualResetEventSlim();
        var listen = new TCPListen( ep , ( conn , inBuf ) => {
            held = inBuf.Length;
            return 0;
        } );
        listen.ConnectAction = conn => {
            if ( !conn.IsConnected ) closed.Set();
        };
        listen.Enable = true;
        var client = new TCPCConn( ep , ( conn , inBuf ) => inBuf.Length );
        client.ConnectEvent += conn => {
            if ( conn.IsConnected ) conn.SendPacket( new byte[400000] );
        };
        client.Enable = true;

        Assert.True( closed.Wait( TimeSpan.FromSeconds( 10 ) ) );
        Assert.Equal( 327680 , held );
        listen.Enable = false;
    }
}
