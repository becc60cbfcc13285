using System;
using System.Net;
using System.Text;
using System.Threading;
using TCPManager;

// One packet is one text line ending in '\n'.
static int LineLength( byte[] inBuf ) {
    return Array.IndexOf( inBuf , (byte)'\n' ) + 1;
}

if ( args.Length >= 2 && args[0] == "server" ) {
    var listen = new TCPListen( new IPEndPoint( IPAddress.Any , int.Parse( args[1] ) ) , ( conn , inBuf ) => {
        int len = LineLength( inBuf );
        if ( len > 0 ) {
            Console.WriteLine( Encoding.UTF8.GetString( inBuf , 0 , len - 1 ) );
            conn.SendPacket( inBuf[..len] );
        }
        return len;
    } );
    listen.Enable = true;
    Console.WriteLine( $"listening on port {args[1]}" );
    Thread.Sleep( Timeout.Infinite );
}
else if ( args.Length >= 4 && args[0] == "client" ) {
    int next = 3;
    var done = new ManualResetEventSlim();
    var client = new TCPCConn( new IPEndPoint( IPAddress.Parse( args[1] ) , int.Parse( args[2] ) ) , ( conn , inBuf ) => {
        int len = LineLength( inBuf );
        if ( len > 0 ) {
            Console.WriteLine( Encoding.UTF8.GetString( inBuf , 0 , len - 1 ) );
            if ( ++next < args.Length )
                conn.SendPacket( Encoding.UTF8.GetBytes( args[next] + "\n" ) );
            else
                done.Set();
        }
        return len;
    } );
    client.ConnectEvent += conn => {
        if ( conn.IsConnected && next < args.Length )
            conn.SendPacket( Encoding.UTF8.GetBytes( args[next] + "\n" ) );
    };
    client.Enable = true;
    done.Wait();
}
else {
    Console.WriteLine( "usage: server PORT | client HOST PORT TEXT..." );
    return 1;
}
return 0;
