using System;

namespace TalriVia
{
    /// <summary>
    /// A session of IPFS_CLIENT: a send session it opened (SR) or a receive session the server
    /// offered it (RR). Its buffered data and freed space go out with the client's next exchange.
    /// </summary>
    public class IPFS_CLIENT_SESSION : IPFS_SESSION
    {
        // Added by the application to the SIP call id of every port this session reports.
        public string append_to_sip_call_id;

        internal IPFS_CLIENT client;
        // A send session on a port that can also receive: it takes one of the receive sessions.
        internal bool uses_receive_session;
        // Receive sessions: the answer (RRA or RRN) still to send to the server.
        internal bool answer_pending, answer_accept;
        // A CS still to send.
        internal bool close_pending;

        // close_session(-1) flushes for up to this long.
        const int default_close_flush_ms = 30 * 1000;

        internal IPFS_CLIENT_SESSION(
            IPFS_CLIENT client,
            IPFS_BUF_CFG buf_size_cfg)
            : base(buf_size_cfg)
        {
            this.client = client;
        }

        /// <summary>
        /// Data written, space freed by a read, or a close: the client's writer sends it.
        /// </summary>
        internal override void io_notification(IPFS_SESSION_IO io)
        {
            if (client != null && (io & (IPFS_SESSION_IO.OUT_BUF | IPFS_SESSION_IO.IN_BUF)) != 0)
                client.wake_writer();
        }

        public override bool flush(int wait_ms, bool wait_for_remote_receive)
        {
            return do_flush(wait_ms, wait_for_remote_receive);
        }

        /// <summary>
        /// Flushes what was written (a negative flush_ms waits up to 30 s, 0 not at all), then
        /// tells the server the session is closed; a receive session not yet answered is refused.
        /// </summary>
        public override void close_session(int flush_ms)
        {
            if (flush_ms != 0)
                flush(flush_ms < 0 ? default_close_flush_ms : flush_ms, false);
            lock (this)
            {
                if (_session_state == IPFS_SESSION_STATE.StartInboundConnect)
                {
                    answer_pending = true;
                    answer_accept = false;
                }
                else if (_session_state != IPFS_SESSION_STATE.Closed &&
                         _session_state != IPFS_SESSION_STATE.StartOutboundConnect)
                    close_pending = true;
                else
                    _session_state = IPFS_SESSION_STATE.Closed;
            }
            if (client != null)
                client.wake_writer();
        }
    }
}
