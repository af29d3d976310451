/*
 * Runs the client side of the session protocol as HTTP posts. Each post is an XmlBin message built
 * by EXCHANGE_WRITER: a root element, the presence element, then either a parked read or the
 * commands the sessions have pending. The response's elements are handed to the sessions. Two
 * background threads share the sessions dictionary: the writer posts whenever it is woken (or
 * every 5 s) and keeps posting while the answers say there is more to send, and the reader posts
 * parked reads back to back. set_config must come before run, because url and the buffer settings
 * come from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Called for a receive session the server offers; true accepts it, false refuses it.
    /// </summary>
    public delegate bool IPFS_CLIENT_ACCEPT_SESSION_CALLBACK(IPFS_CLIENT_SESSION ipfs_session);

    /// <summary>
    /// The client end of IPFS: its sessions travel as XmlBin HTTP posts to the server named by
    /// &lt;IPFS&gt;&lt;Client&gt;&lt;LoginUrl&gt;. A writer thread posts session data (SR, RRA/RRN, SU, SW,
    /// CS) as it comes; a reader thread keeps a parked read (CR) open for what the server sends.
    /// Every post carries the client presence (CP), which tells the server how many receive
    /// sessions it may offer.
    /// </summary>
    public class IPFS_CLIENT : IDisposable
    {
        public IPFS_ACTIVITY_LOG log;
        /// <summary>
        /// Stays DisableReceive until run sets it through the property.
        /// </summary>
        IPFS_RECEIVE_STATE _receive_state = IPFS_RECEIVE_STATE.DisableReceive;

        IPFS_CLIENT_ACCEPT_SESSION_CALLBACK accept_session_callback;
        string url;
        IPFS_BUF_CFG send_buf_cfg, receive_buf_cfg;
        /// <summary>
        /// Sent with every parked read, and also used to set the reader's timeout.
        /// </summary>
        int park_seconds;
        /// <summary>
        /// Upper limit on receive sessions; it is reported in the presence and enforced in
        /// offer_receive_session.
        /// </summary>
        int receive_session_count;
        bool one_exchange;
        /// <summary>
        /// Made once per client and written as an attribute of the root element of every post.
        /// </summary>
        readonly string client_instance = IPFS_CORE.make_id_str();

        /// <summary>
        /// Keyed by session_id_str and touched only under its own lock. Both threads copy the
        /// values to a list before looping, so Add and Remove from other threads cannot break the
        /// iteration.
        /// </summary>
        Dictionary<string, IPFS_CLIENT_SESSION> sessions = new Dictionary<string, IPFS_CLIENT_SESSION>();
        /// <summary>
        /// An AutoResetEvent, so several Set calls made before the writer waits collapse into one
        /// wake-up.
        /// </summary>
        AutoResetEvent writer_event = new AutoResetEvent(false);
        /// <summary>
        /// Volatile so the reader and writer threads see the flag set by Dispose without taking a
        /// lock.
        /// </summary>
        volatile bool disposing;
        Thread writer_thread, reader_thread;
        /// <summary>
        /// The reader's request in flight, guarded by lock(this) so that Dispose can abort it; null
        /// when no parked read is open.
        /// </summary>
        HttpWebRequest parked_read;
        /// <summary>
        /// Presence as of the last exchange that returned. A post that throws leaves it unchanged,
        /// so the change is sent again.
        /// </summary>
        string posted_presence;

        /// <summary>
        /// Whether the server may offer receive sessions; a change goes to the server at once.
        /// </summary>
        public IPFS_RECEIVE_STATE receive_state
        {
            get { return _receive_state; }
            set { _receive_state = value; wake_writer(); }
        }

        public IPFS_CLIENT(IPFS_CLIENT_ACCEPT_SESSION_CALLBACK accept_session_callback)
        {
            this.accept_session_callback = accept_session_callback;
            // Starts at the Brief level; set_config(cfg_node) sets the level from configuration.
            log = new IPFS_CLIENT_LOG("Brief");
        }

        /// <summary>
        /// Reads the &lt;IPFS&gt; section of the first configuration file Global.xml names, where the
        /// setup program keeps the IPFS client's settings.
        /// </summary>
        public FB_ERROR set_config()
        {
            GLOBAL_XML_CFG global_cfg = new GLOBAL_XML_CFG();
            FB_ERROR fb_err;
            // A null FB_ERROR means success, both here and in the return value.
            if ((fb_err = global_cfg.read_global_cfg()) != null)
                return fb_err;
            // Only the first configuration file named by Global.xml is read.
            XmlNode cfg_node = IPFS_CORE.load_ipfs_config(global_cfg.all_cfg_file_names[0], out fb_err);
            if (cfg_node == null)
                return fb_err;
            return set_config(cfg_node);
        }

        public FB_ERROR set_config(XmlNode cfg_node)
        {
            // An empty LoginUrl returns an error before any other setting is applied.
            url = IPFS_CORE.xml_node_str(cfg_node, "Client/LoginUrl").Trim();
            if (url.Length == 0)
                return new FB_ERROR(IPFS_MSG_CLASS.NoConfigOption, "IPFS/Client/LoginUrl", "IPFS");
            log.set_log_level(cfg_node, null, "IPFS_CLIENT", null);
            // Send sessions are built with send_buf_cfg, and offered receive sessions with
            // receive_buf_cfg.
            send_buf_cfg = new IPFS_BUF_CFG(cfg_node, true, 32768, 65536);
            receive_buf_cfg = new IPFS_BUF_CFG(cfg_node, false, 32768, 65536);
            // Defaults to 20 seconds when the option is absent.
            park_seconds = IPFS_CORE.xml_node_int(cfg_node, "Client/ParkSeconds", 20);
            IPFS_CORE.set_SetTcpKeepAlive(cfg_node, 0);
            // the parked read and the writer each hold a connection
            IPFS_CORE.set_ConnectionLimit(cfg_node, 4);
            IPFS_CORE.set_UseNagleAlgorithm(cfg_node, false);
            IPFS_CORE.set_TrustAllCertificates(cfg_node);
            IPFS_CORE.set_UseLocalProxy(cfg_node);
            return null;
        }

        public void run(IPFS_RECEIVE_STATE receive_state, int receive_session_count, bool one_exchange)
        {
            // Going through the property sets writer_event before the writer thread exists. The
            // event stays signaled, so the writer's first WaitOne returns at once and the first
            // presence goes out immediately.
            this.receive_state = receive_state;
            this.receive_session_count = receive_session_count;
            this.one_exchange = one_exchange;
            writer_thread = new Thread(writer_thread_proc);
            writer_thread.IsBackground = true;
            writer_thread.Start();
            reader_thread = new Thread(reader_thread_proc);
            reader_thread.IsBackground = true;
            reader_thread.Start();
        }

        /// <summary>
        /// Opens a send session: the server gets both pre-open XMLs with the SR, and the session
        /// is connected once it answers (SRA).
        /// </summary>
        public IPFS_SESSION create_send_session(string con_serv_pre_open_xml, string endpoint_pre_open_xml, bool uses_receive_session)
        {
            // StartOutboundConnect makes the writer's next post write the SR and move the session
            // to WaitOutboundConnect.
            IPFS_CLIENT_SESSION session = new IPFS_CLIENT_SESSION(this, send_buf_cfg);
            session.init_local_started(con_serv_pre_open_xml, endpoint_pre_open_xml, false,
                IPFS_SESSION_STATE.StartOutboundConnect, log, IPFS_SESSION.TRACE_MODE.None);
            session.is_send = true;
            session.uses_receive_session = uses_receive_session;
            // The session is added before the writer is woken, so the writer's next snapshot of
            // the dictionary includes it.
            lock (sessions)
                sessions.Add(session.session_id_str, session);
            wake_writer();
            return session;
        }

        internal void wake_writer()
        {
            // Any exception from Set is swallowed, so session notifications never throw into the
            // caller.
            try { writer_event.Set(); }
            catch { }
        }

        /// <summary>
        /// The order matters. Closes are queued first, then disposing is set and the writer woken.
        /// The writer treats that round as its last, sends the closes, and exits. The parked read
        /// is aborted so the reader returns, each join waits up to 10 s, and only then are sessions
        /// and the log disposed.
        /// </summary>
        public void Dispose()
        {
            if (disposing)
                return;
            List<IPFS_CLIENT_SESSION> open;
            lock (sessions)
                open = new List<IPFS_CLIENT_SESSION>(sessions.Values);
            // close_session(0) skips flushing and only marks each session, so the writer has a
            // close or a refusal to send.
            foreach (IPFS_CLIENT_SESSION session in open)
                session.close_session(0);
            disposing = true;
            wake_writer();
            lock (this)
            {
                // Checked under the same lock that exchange uses to register the request. Either
                // this sees the request and aborts it, or exchange sees disposing and throws.
                if (parked_read != null)
                    parked_read.Abort();
            }
            if (writer_thread != null)
                writer_thread.Join(10 * 1000);
            if (reader_thread != null)
                reader_thread.Join(10 * 1000);
            foreach (IPFS_CLIENT_SESSION session in open)
                session.Dispose();
            ((IPFS_CLIENT_LOG)log).Dispose();
        }

        void writer_thread_proc()
        {
            while (true)
            {
                // Without a wake-up the writer still runs every 5 s.
                writer_event.WaitOne(5 * 1000, false);
                // Dispose lets the last closes go out first.
                bool last = disposing;
                try
                {
                    // post returns true while answers show a session can send more, so the writer
                    // keeps posting until nothing is left.
                    while (post(false))
                    {
                    }
                }
                catch (Exception e)
                {
                    log.write("IPFS_CLIENT writer", e);
                    // The 1 s pause keeps a failing server from causing a tight retry loop; on the
                    // last round the thread exits instead.
                    if (!last)
                        Thread.Sleep(1000);
                }
                if (last)
                    break;
            }
        }

        void reader_thread_proc()
        {
            while (!disposing)
            {
                try
                {
                    // Blocks until the server answers the parked read or the timeout passes. An
                    // abort from Dispose throws, and the disposing check then ends the loop
                    // quietly.
                    post(true);
                }
                catch (Exception e)
                {
                    if (disposing)
                        break;
                    log.write("IPFS_CLIENT reader", e);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// One exchange. The reader's post parks a read; the writer's post carries what the
        /// sessions have to send and returns true if there is more to send at once.
        /// </summary>
        bool post(bool parked_read_post)
        {
            EXCHANGE_WRITER ew = new EXCHANGE_WRITER(IPFS_CORE.ClientInstance_str, client_instance);
            XmlTextWriter tw = ew.tw;
            bool has_session_data = false;
            List<IPFS_CLIENT_SESSION> list;
            lock (sessions)
                list = new List<IPFS_CLIENT_SESSION>(sessions.Values);

            // Counts send sessions that take a receive session and are not closed.
            int uses_receive_sessions = 0;
            foreach (IPFS_CLIENT_SESSION session in list)
                if (session.uses_receive_session && session.session_state != IPFS_SESSION_STATE.Closed)
                    ++uses_receive_sessions;
            // With a count of 2 and one session taking a receive session, the string starts
            // "2,1,". Any change in the three values makes it differ from posted_presence.
            string presence = receive_session_count + "," + uses_receive_sessions + "," + (int)receive_state;
            tw.WriteStartElement(IPFS_CORE.ClientPresence_str);
            tw.WriteAttributeString(IPFS_CORE.MaxRcvSessionCount_str, receive_session_count.ToString());
            tw.WriteAttributeString(IPFS_CORE.UsesRcvSession_str, uses_receive_sessions.ToString());
            tw.WriteAttributeString(IPFS_CORE.ClientRcvState_str, ((int)receive_state).ToString());
            tw.WriteEndElement();
            // A changed presence alone is enough to make the writer post.
            if (presence != posted_presence)
                has_session_data = true;

            // The reader's post always goes out, whether or not anything changed.
            if (parked_read_post)
            {
                tw.WriteStartElement(IPFS_CORE.ClientRead_str);
                tw.WriteAttributeString(IPFS_CORE.ParkSeconds_str, park_seconds.ToString());
                tw.WriteEndElement();
            }
            else
            {
                foreach (IPFS_CLIENT_SESSION session in list)
                {
                    bool remove = false;
                    IPFS_SESSION_IO after_lock_flags_ntf = 0;
                    // The session's lock is held while its commands are written, so its state and
                    // buffers cannot change halfway through.
                    lock (session)
                    {
                        if (session._session_state == IPFS_SESSION_STATE.StartOutboundConnect)
                        {
                            tw.WriteStartElement(IPFS_CORE.SendRequest_str);
                            tw.WriteAttributeString(IPFS_CORE.SessionId_str, session.session_id_str);
                            // Free space in the session's incoming buffer, which is the amount the
                            // server may send.
                            tw.WriteAttributeString(IPFS_CORE.MaxCliRcv_str, session.in_buf.space_in_buffer.ToString());
                            tw.WriteStartElement(IPFS_CORE.ConServPreOpenXml_str);
                            tw.WriteRaw(session.con_serv_pre_open_xml);
                            tw.WriteEndElement();
                            tw.WriteStartElement(IPFS_CORE.EndPointPreOpenXml_str);
                            tw.WriteRaw(session.endpoint_pre_open_xml);
                            tw.WriteEndElement();
                            tw.WriteEndElement();
                            // Changing the state makes sure the SR is written only once;
                            // process_response accepts an SRA only in this state.
                            session._session_state = IPFS_SESSION_STATE.WaitOutboundConnect;
                            has_session_data = true;
                        }
                        if (session.answer_pending)
                        {
                            // Cleared here so the answer is written only once. Acceptance moves
                            // the session to WaitInboundConnect, and refusal closes it.
                            session.answer_pending = false;
                            tw.WriteStartElement(session.answer_accept ? IPFS_CORE.ReceiveRequestAck_str : IPFS_CORE.ReceiveRequestNak_str);
                            tw.WriteAttributeString(IPFS_CORE.SessionId_str, session.session_id_str);
                            tw.WriteAttributeString(IPFS_CORE.MaxCliRcv_str, session.in_buf.space_in_buffer.ToString());
                            tw.WriteEndElement();
                            if (session.answer_accept)
                                session._session_state = IPFS_SESSION_STATE.WaitInboundConnect;
                            else
                                session._session_state = IPFS_SESSION_STATE.Closed;
                            has_session_data = true;
                        }
                        // Writes buffered outgoing data (XML, plus binary into ew.xmlbs) and freed
                        // receive space. The flags it sets are acted on after the lock is
                        // released.
                        if (session.export_xml_data_and_receive_freed(tw, ew.xmlbs, ref after_lock_flags_ntf) > 0)
                            has_session_data = true;
                        if (session.close_pending)
                        {
                            session.close_pending = false;
                            session.emit_CloseSession_xml(new XML_TEXT_TAGLIST(tw));
                            has_session_data = true;
                        }
                        // A refused offer is closed and its answer_pending cleared in this same
                        // pass, so it is removed right after its RRN is written.
                        remove = session._session_state == IPFS_SESSION_STATE.Closed && !session.answer_pending;
                    }
                    if ((after_lock_flags_ntf & IPFS_SESSION_IO.ACTION_EVENT) != 0)
                        session.set_action_event();
                    if (remove)
                    {
                        lock (sessions)
                            sessions.Remove(session.session_id_str);
                    }
                }
                // A writer post with nothing new returns without any network traffic.
                if (!has_session_data)
                    return false;
            }

            // The parked read gets park_seconds plus 30 s (20 gives 50 000 ms), so a server
            // holding the read for the park time does not trip the timeout. Writer posts get 60 s.
            XMLBIN_RECEIVE response = exchange(ew, parked_read_post ? (park_seconds + 30) * 1000 : 60 * 1000, parked_read_post);
            posted_presence = presence;
            // The reader's post always yields false, so only the writer loops on the result.
            return process_response(response) && !parked_read_post;
        }

        XMLBIN_RECEIVE exchange(EXCHANGE_WRITER ew, int timeout_ms, bool parked_read_post)
        {
            byte[] xml, bin;
            // Closes the root element. The lengths of the two parts go into the x-xmlbin header,
            // and their sum into ContentLength.
            ew.finish(out xml, out bin);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.Timeout = request.ReadWriteTimeout = timeout_ms;
            request.Headers[XMLBIN.x_xmlbin_header] = XMLBIN.make_x_xmlbin_header_value(xml.Length, bin.Length);
            request.ContentLength = xml.Length + bin.Length;
            if (parked_read_post)
            {
                lock (this)
                {
                    // Throwing here, under the lock, means a read that starts after Dispose has
                    // aborted the old one can never park.
                    if (disposing)
                        throw new ObjectDisposedException("IPFS_CLIENT");
                    parked_read = request;
                }
            }
            try
            {
                using (Stream s = request.GetRequestStream())
                {
                    // The body is the XML followed directly by the binary part; the header tells
                    // the receiver where one ends.
                    s.Write(xml, 0, xml.Length);
                    // (on Mono an empty write sends the body again)
                    if (bin.Length > 0)
                        s.Write(bin, 0, bin.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return EXCHANGE_WRITER.read_xmlbin(response.Headers[XMLBIN.x_xmlbin_header], response.GetResponseStream());
                }
            }
            finally
            {
                if (parked_read_post)
                {
                    // Cleared in finally so Dispose never aborts a request that has already
                    // finished.
                    lock (this)
                        parked_read = null;
                }
            }
        }

        /// <summary>
        /// Takes in what the server sent: answers to send requests (SRA), offered receive sessions
        /// (RR), and session data (SW, SU, CS). Returns true if a session has more to send now.
        /// </summary>
        bool process_response(XMLBIN_RECEIVE response)
        {
            bool more_to_send = false;
            foreach (XmlNode node in response.DocumentElement.ChildNodes)
            {
                // Whitespace and other non-element nodes are skipped.
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                string sid = IPFS_CORE.xml_attr_str(node.Attributes, IPFS_CORE.SessionId_str);
                IPFS_CLIENT_SESSION session;
                lock (sessions)
                    sessions.TryGetValue(sid, out session);

                if (node.Name == IPFS_CORE.ReceiveRequest_str)
                {
                    // An offer for a session id already present is ignored.
                    if (session == null)
                        offer_receive_session(node, sid);
                }
                else if (session == null)
                    log.write("IPFS_CLIENT: no session " + sid, node.OuterXml, true);
                else if (node.Name == IPFS_CORE.SendRequestAck_str)
                {
                    lock (session)
                    {
                        // A duplicate SRA, or one arriving after the session changed state, leaves
                        // the state alone. The event and the extra post still happen.
                        if (session._session_state == IPFS_SESSION_STATE.WaitOutboundConnect)
                        {
                            // The server's free space limits how much this session may send.
                            session.set_remote_receive_space_in_buffer(IPFS_CORE.xml_attr_int(node.Attributes, IPFS_CORE.MaxSrvRcv_str));
                            session._session_state = IPFS_SESSION_STATE.Connected;
                        }
                    }
                    session.set_action_event();
                    // Makes the writer post again at once, so data written before the connection
                    // completed goes out.
                    more_to_send = true;
                }
                else if (import_session_command(session, response, node))
                    more_to_send = true;
            }
            return more_to_send;
        }

        void offer_receive_session(XmlNode node, string sid)
        {
            // The session is created and added even when it will be refused, so close_session can
            // queue the RRN.
            IPFS_CLIENT_SESSION session = new IPFS_CLIENT_SESSION(this, receive_buf_cfg);
            session.init_remote_started(
                IPFS_CORE.xml_node_xml(node, IPFS_CORE.ConServPreOpenXml_str),
                IPFS_CORE.xml_node_xml(node, IPFS_CORE.EndPointPreOpenXml_str),
                sid,
                IPFS_SESSION_STATE.StartInboundConnect,
                IPFS_CORE.xml_attr_int(node.Attributes, IPFS_CORE.MaxSrvRcv_str),
                one_exchange,
                log,
                IPFS_SESSION.TRACE_MODE.None);
            // Counts receive sessions plus send sessions that take a receive session, without the
            // new one. With receive_session_count 2 and two such sessions open, 2 >= 2 and the
            // offer is refused.
            int open_receive_sessions = 0;
            lock (sessions)
            {
                foreach (IPFS_CLIENT_SESSION s in sessions.Values)
                    if ((!s.is_send || s.uses_receive_session) && s.session_state != IPFS_SESSION_STATE.Closed)
                        ++open_receive_sessions;
                sessions.Add(sid, session);
            }
            if (receive_state != IPFS_RECEIVE_STATE.EnableReceive || open_receive_sessions >= receive_session_count ||
                accept_session_callback == null)
            {
                // In StartInboundConnect, close_session(0) sets answer_pending with acceptance
                // false, so the writer sends an RRN.
                session.close_session(0);
                return;
            }
            // The application may take its time to accept, so it is asked on a thread of its own.
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool accept = false;
                try
                {
                    accept = accept_session_callback(session);
                }
                catch (Exception e)
                {
                    // An exception from the callback is logged and counts as a refusal.
                    log.write("IPFS_CLIENT accept", e);
                }
                lock (session)
                {
                    // Once the writer has sent an answer the state has moved on, so a callback
                    // finishing late does not change that answer.
                    if (session._session_state == IPFS_SESSION_STATE.StartInboundConnect)
                    {
                        session.answer_pending = true;
                        session.answer_accept = accept;
                    }
                }
                // Wakes the writer so the answer goes out without waiting up to 5 s.
                wake_writer();
            });
        }

        /// <summary>
        /// SW, SU or CS for a session, on either end. Returns true if freed remote space lets the
        /// session send more now.
        /// </summary>
        internal static bool import_session_command(IPFS_SESSION session, XMLBIN_RECEIVE xml_bin, XmlNode node)
        {
            bool more_to_send = false;
            IPFS_SESSION_IO after_lock_flags_ntf = 0;
            // The command is applied under the session's lock; the action event is raised only
            // after the lock is released.
            lock (session)
            {
                switch (node.Name)
                {
                    case IPFS_CORE.SessionWrite_str:
                        session.import_xml_data(xml_bin, node, ref after_lock_flags_ntf);
                        break;
                    case IPFS_CORE.SessionUpdate_str:
                        // The FreedBytes attribute is added to the remote space; the result says
                        // whether that lets the session send more.
                        more_to_send = session.add_remote_freed_this_much(IPFS_CORE.xml_attr_int(node.Attributes, IPFS_CORE.FreedBytes_str));
                        break;
                    case IPFS_CORE.CloseSession_str:
                        session.parse_CloseSession_node(node);
                        break;
                }
            }
            if ((after_lock_flags_ntf & IPFS_SESSION_IO.ACTION_EVENT) != 0)
                session.set_action_event();
            return more_to_send;
        }

        /// <summary>
        /// An XmlBin message being written: XML commands under one root element, their binary
        /// data side by side.
        /// </summary>
        internal class EXCHANGE_WRITER
        {
            /// <summary>
            /// Holds the XML part, while xmlbs collects the binary data the commands refer to.
            /// </summary>
            internal MemoryStream ms = new MemoryStream();
            internal XmlTextWriter tw;
            internal IPFS_XMLBIN_SEND xmlbs = new IPFS_XMLBIN_SEND();

            internal EXCHANGE_WRITER(string attr_name, string attr_value)
            {
                // Written without a byte order mark, so the XML bytes begin with the root element.
                tw = new XmlTextWriter(ms, IPFS_CORE.utf8_without_bom);
                tw.WriteStartElement("IPFS");
                if (attr_name != null)
                    tw.WriteAttributeString(attr_name, attr_value);
            }

            internal void finish(out byte[] xml, out byte[] bin)
            {
                tw.WriteEndElement();
                tw.Flush();
                xml = ms.ToArray();
                bin = ((MemoryStream)xmlbs.get_stream()).ToArray();
            }

            internal static XMLBIN_RECEIVE read_xmlbin(string x_xmlbin, Stream stream)
            {
                // A missing header gives an empty XMLBIN_RECEIVE, and the whole stream is parsed
                // by stream_to_doc.
                XMLBIN_RECEIVE xml_bin = x_xmlbin == null ? null : XMLBIN.parse_x_xmlbin(x_xmlbin);
                if (xml_bin == null)
                    xml_bin = new XMLBIN_RECEIVE();
                if (!xml_bin.stream_to_doc(stream))
                    throw new IOException(xml_bin.last_error_str);
                if (xml_bin.bin_data == null)
                    xml_bin.bin_data = new byte[0];
                return xml_bin;
            }
        }
    }

    /// <summary>
    /// The activity log of an IPFS client, written through the logging service.
    /// </summary>
    internal class IPFS_CLIENT_LOG : IPFS_ACTIVITY_LOG_SERVER
    {
        internal IPFS_CLIENT_LOG(string log_level)
            : base(null, log_level, "IPFS_CLIENT", null)
        {
        }

        /// <summary>
        /// Empty, so an exception written to this log triggers nothing beyond the log entry.
        /// </summary>
        internal override void logged_exception(Exception e)
        {
        }
    }
}
