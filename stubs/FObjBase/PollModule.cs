// Stand-in for the FObjBase library's poll module, which no registry serves: one background
// thread calls every registered handler over and over, each no more often than its interval.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FObjBase.PollModule
{
    public delegate void PollHandler();

    public enum POLL_CONFIG
    {
        Add,
        Remove,
    }

    public static class Current
    {
        class Entry
        {
            public PollHandler Handler;
            public TimeSpan Interval;
            public DateTime LastCall = DateTime.MinValue;
        }

        static readonly object sync = new object();
        static readonly List<Entry> entries = new List<Entry>();
        static Thread thread;

        /// <summary>
        /// Add appends the handler, Remove takes out the first entry equal to it. Either may be
        /// called from inside a handler or from another thread; it takes effect from the next pass.
        /// </summary>
        public static void Poll_Config( POLL_CONFIG config , PollHandler handler , TimeSpan interval = default ) {
            lock ( sync ) {
                if ( config == POLL_CONFIG.Remove ) {
                    int index = entries.FindIndex( entry => entry.Handler == handler );
                    if ( index >= 0 )
                        entries.RemoveAt( index );
                    return;
                }
                entries.Add( new Entry { Handler = handler , Interval = interval } );
                if ( thread == null ) {
                    thread = new Thread( Run ) { IsBackground = true , Name = "FObjBase.PollModule" };
                    thread.Start();
                }
            }
        }

        static void Run() {
            while ( true ) {
                Entry[] pass;
                lock ( sync )
                    pass = entries.ToArray();
                foreach ( Entry entry in pass ) {
                    DateTime now = DateTime.UtcNow;
                    if ( now - entry.LastCall < entry.Interval )
                        continue;
                    entry.LastCall = now;
                    entry.Handler();
                }
                Thread.Sleep( 1 );
            }
        }
    }
}
