/*
 * Exposes the web server's connection, thread and request counters held in FB_WEBSITE_STATS.
 * get_stats copies all eight into a caller's struct under FB_WEBSITE_STATS.lock_object, and
 * reset_stats zeroes the peak and cumulative counters.
 */
namespace TalriVia
{
    public class WEB_SERVER_STATS
    {
        public struct GET_STATS
        {
            public uint         current_thread_count;
            public uint         peak_thread_count;
            public uint         current_connection_count;
            public uint         peak_connection_count;
            public uint         connections_accepted;
            public uint         current_request_count;
            public uint         peak_request_count;
            public uint         requests_processed;
        }

        public static void reset_stats()
        {
            // Takes the lock on the type object, which is a different object from the
            // FB_WEBSITE_STATS.lock_object that get_stats uses.
            lock (typeof(WEB_SERVER_STATS))
            {
                // don't touch CurrenThreadCount, CurrentTcpCount, CurrentRequestCount
                FB_WEBSITE_STATS.RequestsProcessed =
                FB_WEBSITE_STATS.PeakRequestCount =
                FB_WEBSITE_STATS.TcpAccepted =
                FB_WEBSITE_STATS.PeakTcpCount =
                FB_WEBSITE_STATS.PeakThreadCount = 0;
            }
        }

        /// <summary>
        /// The struct is passed by ref so the caller's copy is filled in place, with all eight
        /// values read while holding one lock.
        /// </summary>
        public static void get_stats(ref GET_STATS gs)
        {
            lock (FB_WEBSITE_STATS.lock_object)
            {
                gs.current_thread_count = FB_WEBSITE_STATS.CurrentThreadCount;
                gs.peak_thread_count = FB_WEBSITE_STATS.PeakThreadCount;

                gs.current_connection_count = FB_WEBSITE_STATS.CurrentTcpCount;
                gs.peak_connection_count = FB_WEBSITE_STATS.PeakTcpCount;
                gs.connections_accepted = FB_WEBSITE_STATS.TcpAccepted;

                gs.current_request_count = FB_WEBSITE_STATS.CurrentRequestCount;
                gs.peak_request_count = FB_WEBSITE_STATS.PeakRequestCount;
                gs.requests_processed = FB_WEBSITE_STATS.RequestsProcessed;
            }
        }
    }
}
