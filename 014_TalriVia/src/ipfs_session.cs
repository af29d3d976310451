/*
 * Provides a flow-controlled, sequenced data session carried over XML messages. Callers write into
 * an outbound buffer and read from an inbound buffer. The export method turns outbound data into
 * SW elements with D children whose bytes go to a separate binary stream, and reports locally
 * freed space in SU elements. The import method applies SW elements in sequence order and holds
 * any that arrive early. The remote's free space is tracked as a credit, and sending happens only
 * while that credit is above a quarter of its starting value. The public methods lock the session
 * and then call the abstract io_notification only after releasing the lock. Before use, a session
 * must be constructed and then initialized with init_local_started or init_remote_started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using TalriVia;

namespace TalriVia
{
    /// <summary>
    /// Subclasses supply io_notification, flush and close_session. The export, import and
    /// close-message methods take no lock themselves, while the public reads, writes and accessors
    /// lock on this.
    /// </summary>
    public abstract class IPFS_SESSION
    {
        /// <summary>
        /// Written into the SID attribute of every exported element and into each log line, so both
        /// sides can match messages to the session.
        /// </summary>
        public string session_id_str;

        public string endpoint_pre_open_xml;
        public string con_serv_pre_open_xml;
        public bool one_exchange;               // An IPFC HTTP exchange is in process, session has been initialized with C-GET, S-SESPOST
        public string create_response_xml;      // used for exchange

        /// <summary>
        /// Its number and message are the default close status set by init. A session that closes
        /// without parsing a close message therefore reports an unknown remote error.
        /// </summary>
        static readonly FB_ERROR fb_err_unknown_remote_err = new FB_ERROR(IPFS_MSG_CLASS.err_30061_IPFC_AN_UNKNOWN_REMOTE_ERR); // "Unknown error;"

        /// <summary>
        /// These codes are stored in open_close_status and sent as the Stat attribute of a close
        /// message. When one is parsed, FAST_CLOSE skips waiting for pending data. On a session
        /// that never connected, NO_ERROR is turned into SESSION_REJECTED.
        /// </summary>
        internal const uint OC_STAT_NO_ERROR = 0;                       // No error
        internal const uint OC_STAT_FAST_CLOSE = 100;                   // C-FASTCLOSE or FASTCLOSE 
        internal const uint OC_STAT_SESSION_REJECTED = 101;             // C-SESPOST can't be accepted
        internal const uint OC_STAT_NO_ANSWER_REPLY = 102;              // IPCC_FLAG_NO_ANSWER_REPLY is set to true
        internal const uint OC_STAT_START_TIMEOUT = 103;                // ANSWER miscommunication timed out
        internal const uint OC_STAT_CS_TO_PS_UNANSWERED = 104;          // CSStartAnswer2 not reply to PSInitAnswer1 since PSStartAnswer didn't set relay session open success
        internal const uint OC_STAT_GENERIC_ANSWER_FAILURE = 105;       // ANSWER miscommunication

        /// <summary>
        /// Signalled by set_action_event to wake a thread waiting in do_flush. Dispose sets it to
        /// null, and that null is what marks a session as disposed.
        /// </summary>
        public AutoResetEvent action_event;
        /// <summary>
        /// The group event is signalled only while this flag is true and the event exists. The flag
        /// is volatile because set_action_event reads it both inside and outside the session lock.
        /// </summary>
        internal volatile bool group_action_event_set;
        internal AutoResetEvent group_action_event;
        /// <summary>
        /// The session state. Outside the lock it should be read through the session_state
        /// property.
        /// </summary>
        internal IPFS_SESSION_STATE _session_state;
        IPFS_ACTIVITY_LOG log;

        /// <summary>
        /// Credit: the number of bytes the remote can still accept. It drops by the length of each
        /// exported D item and grows through add_remote_freed_this_much. The original value is the
        /// full credit, which do_flush compares against to tell whether the remote has read
        /// everything.
        /// </summary>
        internal int remote_receive_space_in_buffer, original_remote_receive_space_in_buffer;
        /// <summary>
        /// A quarter of the original credit; export starts only when the credit is strictly above
        /// it. For example, 65536 gives 16384, so with credit 16384 nothing is sent until more is
        /// freed.
        /// </summary>
        int export_if_remote_receive_space_above_this;

        /// <summary>
        /// Bytes the local reader has consumed since the last SU element. The export sends this as
        /// FB and then resets it to zero.
        /// </summary>
        int local_receive_buf_freed_this_much;
        /// <summary>
        /// True only while do_flush is waiting for remote receipt. It makes
        /// add_remote_freed_this_much wake that waiter on every credit update.
        /// </summary>
        bool doing_flush_on_remote_receive;

        /// <summary>
        /// Sequence numbers count SW messages, not bytes. The send number grows once per SW that
        /// carries data, and the receive number is the SQN expected next. The close number starts
        /// at uint.MaxValue so the delayed-close check in common_read cannot fire until a close
        /// message sets it.
        /// </summary>
        uint next_send_sequence_number, next_receive_sequence_number, close_at_this_sequence_number;

        // only accessed from within session lock

        internal IPFS_BUFFER in_buf, out_buf;

        internal uint open_close_status;
        internal uint close_status_num;
        internal string close_status_str;

        internal bool send_first_write_ack_to_remote;

        internal bool is_send;

        /// <summary>
        /// UpdateOnImport and UpdateOnExport fall back to Off, raising ACCELERATION_DONE, the first
        /// time a D item whose type is exactly Stream is imported or exported, respectively.
        /// </summary>
        internal enum ACCELERATION_STATE { Off, UpdateOnImport, UpdateOnExport }
        /// <summary>
        /// Reset whenever an export writes any element.
        /// </summary>
        internal IPFS_TIMEOUT export_last_ticks;
        internal ACCELERATION_STATE acceleration_state;
        /// <summary>
        /// When a Stream write leaves out_buf with less free space than this (a quarter of its
        /// size), downshift_counter is set to 4. That write and each later non-Packet write then
        /// decrement the counter and raise DOWNSHIFT, four notifications in all.
        /// </summary>
        int downshift_counter, downshift_if_out_buf_space_below_this;

        /// <summary>
        /// Holds an SW message that arrived ahead of the expected sequence number, together with
        /// its binary payload, until the messages before it arrive.
        /// </summary>
        class OUT_OF_SEQ_RCV
        {
            public uint seq_num;
            public byte[] bin_data;
            public XmlNode cmd_node;
            public OUT_OF_SEQ_RCV(
                uint seq_num, byte[] bin_data, XmlNode cmd_node)
            {
                this.seq_num = seq_num;
                this.bin_data = bin_data;
                this.cmd_node = cmd_node;
            }
        }
        /// <summary>
        /// Keyed by sequence number, so Values[0] is always the lowest held message. A duplicate
        /// SQN makes Add throw, and import_xml_data catches and logs that.
        /// </summary>
        SortedList<uint, OUT_OF_SEQ_RCV> out_of_sequence_rcv = new SortedList<uint, OUT_OF_SEQ_RCV>();

        /// <summary>
        /// Always called after the session lock is released, with flags describing what changed, so
        /// the handler never runs under this session's lock.
        /// </summary>
        internal abstract void io_notification(IPFS_SESSION_IO io);

        /// <summary>
        /// Only sizes the two buffers and the downshift threshold. Sequence state, the event and
        /// the credit are set later by the init methods.
        /// </summary>
        internal IPFS_SESSION(
            IPFS_BUF_CFG buf_size_cfg)
        {
            in_buf.init(this, buf_size_cfg.in_size, true);
            out_buf.init(this, buf_size_cfg.out_size, false);
            downshift_if_out_buf_space_below_this = buf_size_cfg.out_size / 4;
        }

        /// <summary>
        /// Creates a fresh session id and starts with zero credit. Because export needs credit
        /// above the threshold, nothing is sent until the remote reports space through
        /// set_remote_receive_space_in_buffer or add_remote_freed_this_much.
        /// </summary>
        internal void init_local_started(
            string con_serv_pre_open_xml,
            string endpoint_pre_open_xml,
            bool one_exchange,
            IPFS_SESSION_STATE session_state,
            IPFS_ACTIVITY_LOG log, // describes host of `this'
            TRACE_MODE trace_mode)
        {
            init_remote_started(
                con_serv_pre_open_xml,
                endpoint_pre_open_xml,
                IPFS_CORE.create_session_id(),
                session_state,
                0,
                one_exchange,
                log,
                trace_mode);
        }

        /// <summary>
        /// Resets all per-session state: ids, credit, close status, sequence counters, pending
        /// out-of-order messages, event and acceleration. It is also used directly when the id and
        /// credit come from the remote's open message.
        /// </summary>
        internal void init_remote_started(
            string con_serv_pre_open_xml,
            string endpoint_pre_open_xml,
            string session_id_str,
            IPFS_SESSION_STATE session_state,
            int remote_receive_space_in_buffer,
            bool one_exchange,
            IPFS_ACTIVITY_LOG log, // describes host of `this'
            TRACE_MODE trace_mode)
        {
            this.con_serv_pre_open_xml = con_serv_pre_open_xml;
            this.endpoint_pre_open_xml = endpoint_pre_open_xml;
            this.session_id_str = session_id_str;
            this._session_state = session_state;
            this.one_exchange = one_exchange;
            this.log = log;
            // Sets the current credit, the original credit and the export threshold together.
            set_remote_receive_space_in_buffer(remote_receive_space_in_buffer);
            open_close_status = 0;
            // Stays the close status unless parse_CloseSession_node later replaces it.
            close_status_num = fb_err_unknown_remote_err.error_number;
            close_status_str = fb_err_unknown_remote_err.error_message;

            next_send_sequence_number = next_receive_sequence_number = 0;
            // uint.MaxValue means no close sequence is known yet.
            close_at_this_sequence_number = uint.MaxValue;
            local_receive_buf_freed_this_much = 0;
            doing_flush_on_remote_receive = false;
            send_first_write_ack_to_remote = false;
            out_of_sequence_rcv.Clear();

            // A new event is created on every init. set_action_event and do_flush depend on it
            // being non-null.
            action_event = new AutoResetEvent(false);
            export_last_ticks = new IPFS_TIMEOUT(0);
            acceleration_state = ACCELERATION_STATE.Off;
            downshift_counter = 0;
        }
        /// <summary>
        /// Under the lock, marks the session Closed and releases the buffers and event. Because the
        /// action_event null check gates the release, a second call only sets the state again.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                this._session_state = IPFS_SESSION_STATE.Closed;
                if (action_event != null)
                {
                    in_buf.Dispose();
                    out_buf.Dispose();

                    try
                    {
                        // Closing the handle may throw, and the exception is ignored so the
                        // remaining fields are still cleared.
                        action_event.Close();
                    }
                    catch { }
                    action_event = null;
                    out_of_sequence_rcv = null;
                }
            }
        }
        /// <summary>
        /// Wakes the session waiter and, if enabled, the group waiter. Set on a handle closed by a
        /// concurrent Dispose throws ObjectDisposedException, and that is swallowed.
        /// </summary>
        internal void set_action_event()
        {
            if (action_event != null)
            {
                try { action_event.Set(); }
                catch { }
            }
            if (group_action_event_set && group_action_event != null)
            {
                try { group_action_event.Set(); }
                catch { }
            }
        }
        /// <summary>
        /// For example, 32768 sets both credits to 32768 and the export threshold to 8192.
        /// </summary>
        internal void set_remote_receive_space_in_buffer(int how_much)
        {
            original_remote_receive_space_in_buffer = remote_receive_space_in_buffer = how_much;
            export_if_remote_receive_space_above_this = original_remote_receive_space_in_buffer / 4;
        }

        /// <summary>
        /// Adds credit returned by the remote. It returns true only when there is pending output,
        /// the credit is above the threshold, and the next queued item fits. With threshold 8192
        /// and credit 4000, freeing 6000 gives 10000 and returns true if out_buf holds data that
        /// fits.
        /// </summary>
        internal bool add_remote_freed_this_much(int how_much)
        {
            remote_receive_space_in_buffer += how_much;
            if (doing_flush_on_remote_receive)
                set_action_event();
            return
                out_buf.bytes_in_buffer > 0 &&
                remote_receive_space_in_buffer > export_if_remote_receive_space_above_this &&
                out_buf.dti_queue.next_out_fits_in_buffer(remote_receive_space_in_buffer);
        }

        public void trace(string message)
        {
        }

        /// <summary>
        /// Returns the number of bytes out_buf accepted, which can be fewer than write_length, or 0
        /// when not Connected.
        /// </summary>
        public int write(
            byte[] write_from_buf,
            int write_from_buf_offset,
            int write_length,
            IPFS_DATA_TYPE type)
        {
            return common_write(
                null, // stream == NULL
                write_from_buf,
                write_from_buf_offset,
                write_length,
                type);
        }

        /// <summary>
        /// Same as the array overload, but the bytes are taken from the stream.
        /// </summary>
        public int write(
            Stream write_from_stream,
            int write_length,
            IPFS_DATA_TYPE type)
        {
            return common_write(
                write_from_stream,
                null, // buf == NULL
                0,
                write_length,
                type);
        }

        /// <summary>
        /// Writes into out_buf only while Connected, chooses the notification flags under the lock,
        /// and notifies after the lock is released. The return value is the count out_buf accepted.
        /// </summary>
        int common_write(
            Stream write_from_stream,
            byte[] write_from_buf,
            int write_from_buf_offset,
            int write_length,
            IPFS_DATA_TYPE type)
        {
            int len = 0;
            IPFS_SESSION_IO after_lock_flags_ntf = 0;
            lock (this)
            {
                if (this._session_state == IPFS_SESSION_STATE.Connected)
                {
                    if ((len = out_buf.write(
                            write_from_stream,
                            write_from_buf,
                            write_from_buf_offset,
                            write_length,
                            type)) > 0)
                    {
                        // Counts only Stream writes that leave less than a quarter of out_buf
                        // free.
                        if (out_buf.space_in_buffer < downshift_if_out_buf_space_below_this && (type & IPFS_DATA_TYPE.Stream) != 0)
                        {
                            // acceleration_state should normally be off
                            downshift_counter = 4;
                        }
                        // Export is requested only when the credit is above the threshold.
                        // Otherwise the data waits until add_remote_freed_this_much reports enough
                        // space.
                        if (remote_receive_space_in_buffer > export_if_remote_receive_space_above_this)
                        {
                            after_lock_flags_ntf = IPFS_SESSION_IO.OUT_BUF | IPFS_SESSION_IO.WRITE;
                        }
                    }
                }
                // This runs even when the session is not Connected or the write stored nothing.
                if (downshift_counter > 0 && (type & IPFS_DATA_TYPE.Packet) == 0)
                {
                    downshift_counter--;
                    after_lock_flags_ntf |= IPFS_SESSION_IO.DOWNSHIFT;
                }
            }
            if (after_lock_flags_ntf != 0)
                io_notification(after_lock_flags_ntf);
            return len;
        }

        /// <summary>
        /// Returns the number of bytes copied, and type receives the data type of what was read.
        /// </summary>
        public int read(
            byte[] read_to_buf,
            int read_to_buf_offset,
            int read_length,
            out IPFS_DATA_TYPE type)
        {
            return common_read(
                null, // stream == NULL
                read_to_buf,
                read_to_buf_offset,
                read_length,
                out type);
        }

        /// <summary>
        /// Same as the array overload, but the bytes are copied into the stream.
        /// </summary>
        public int read(
            Stream read_to_stream,
            int read_length,
            out IPFS_DATA_TYPE type)
        {
            return common_read(
                read_to_stream,
                null, // buf == NULL
                0,
                read_length,
                out type);
        }

        /// <summary>
        /// Reads from in_buf under the lock. When the session is not Connected it returns 0 with
        /// type Unknown. Freed space is reported in batches, and the session closes once a pending
        /// close has been fully drained.
        /// </summary>
        int common_read(
            Stream read_to_stream,
            byte[] read_to_buf,
            int read_to_buf_offset,
            int read_length,
            out IPFS_DATA_TYPE type)
        {
            IPFS_SESSION_IO after_lock_flags_ntf = 0;
            int what_was_in_buffer = 0;
            lock (this)
            {
                if (this._session_state != IPFS_SESSION_STATE.Connected)
                    type = IPFS_DATA_TYPE.Unknown;
                else
                {
                    if ((what_was_in_buffer = in_buf.read(
                            read_to_stream,
                            read_to_buf,
                            read_to_buf_offset,
                            read_length,
                            out type)) > 0)
                    {
                        // The remote is told about freed space only after at least 2048 bytes are
                        // read, or when in_buf empties. For example, reads of 1000 and 1000 stay
                        // silent while data remains, and a third read of 1000 makes 3000 and
                        // triggers IN_BUF|READ. The counter is cleared only when an SU is
                        // exported.
                        if ((local_receive_buf_freed_this_much += what_was_in_buffer) >= /*min_exported*/2048 ||
                            in_buf.bytes_in_buffer == 0)
                            after_lock_flags_ntf = IPFS_SESSION_IO.IN_BUF | IPFS_SESSION_IO.READ;
                        // Data remains, so another waiting reader is woken.
                        if (in_buf.bytes_in_buffer > 0)
                            after_lock_flags_ntf |= IPFS_SESSION_IO.ACTION_EVENT;
                    }
                    // This completes a close that parse_CloseSession_node deferred. Once every SW
                    // up to the close SQN has been applied and all buffered data has been read,
                    // the session becomes Closed and DELAYED_CLOSE is raised.
                    if (next_receive_sequence_number >= close_at_this_sequence_number &&
                        in_buf.bytes_in_buffer == 0)
                    {
                        // Already got and buffered all until close...
                        this._session_state = IPFS_SESSION_STATE.Closed;
                        after_lock_flags_ntf |= IPFS_SESSION_IO.DELAYED_CLOSE;
                    }
                }
            }
            if (after_lock_flags_ntf != 0)
            {
                // When ACTION_EVENT is the only flag, just the event is set. Any other combination
                // also goes to io_notification.
                if (after_lock_flags_ntf != IPFS_SESSION_IO.ACTION_EVENT)
                    io_notification(after_lock_flags_ntf);
                if ((after_lock_flags_ntf & IPFS_SESSION_IO.ACTION_EVENT) != 0)
                    set_action_event();
            }
            return what_was_in_buffer;
        }

        /// <summary>
        /// Appends this session's SU and SW elements to tw and returns a rough size estimate: 50
        /// per element header, the data length plus 25 per D item, and 25 for an acknowledgement.
        /// It returns 0 when nothing was written or the state is not Connected or StartClose.
        /// </summary>
        internal int export_xml_data_and_receive_freed(XmlTextWriter tw, IPFS_XMLBIN_SEND ipfs_xmlbs, ref IPFS_SESSION_IO after_lock_flags_ntf)
        {
            if (_session_state != IPFS_SESSION_STATE.Connected && _session_state != IPFS_SESSION_STATE.StartClose)
                return 0;

            int compute_estimated_len = 0;
            try
            {
                bool started_write_element = false;

                // Reports the bytes the local reader consumed so the remote can increase its
                // credit for us.
                if (local_receive_buf_freed_this_much > 0)
                {
                    tw.WriteStartElement("SU"); // S-SESSUPDATE
                    tw.WriteAttributeString("SID", session_id_str);
                    tw.WriteAttributeString("FB", local_receive_buf_freed_this_much.ToString());
                    tw.WriteEndElement();
                    local_receive_buf_freed_this_much = 0;
                    compute_estimated_len += 50;
                }

                if (out_buf.bytes_in_buffer > 0 &&
                    remote_receive_space_in_buffer > export_if_remote_receive_space_above_this)
                {
                    // The action event is flagged as soon as export begins, so a waiter such as
                    // do_flush can recheck.
                    after_lock_flags_ntf |= IPFS_SESSION_IO.ACTION_EVENT;
                    do
                    {
                        IPFS_DATA_TYPE_INFO dti;
                        IPFS_DATA_TYPE read_type;
                        int xlen;

                        out_buf.peek_next_read(out dti);
                        // A zero-length queue entry means the queue and the buffer disagree.
                        // Export stops here, leaving the remaining data in place.
                        if ((xlen = dti.length) == 0)
                        {
                            // Synchronization failure?
                            log.write("Error: Export sync failure, bytes=" + out_buf.bytes_in_buffer + ",space=" + out_buf.space_in_buffer + ",q=" + out_buf.dti_queue.count + ",sid=" + session_id_str);
                            break;
                        }
                        // Stream items may be split to fit the credit. For example, with credit
                        // 3000 and a 5000-byte item, 3000 bytes are sent now and the rest stays
                        // queued.
                        if ((dti.type & IPFS_DATA_TYPE.Packet) == 0) // is either XmlUtf8 or UInt8
                        {
                            if (xlen > remote_receive_space_in_buffer)
                                xlen = remote_receive_space_in_buffer;
                        }
                        else
                        {
                            // Do not fragment Packet list
                            if (remote_receive_space_in_buffer < xlen)
                            {
                                // A Packet larger than the remaining credit stays whole in the
                                // queue, and this SW ends here.
                                break;
                            }
                        }

                        // The SW element is opened only when the first item actually fits, so no
                        // empty SW is ever written.
                        if (!started_write_element)
                        {
                            started_write_element = true;
                            tw.WriteStartElement("SW"); // S-SESSWRITE
                            tw.WriteAttributeString("SID", session_id_str);
                            tw.WriteAttributeString("SQN", next_send_sequence_number.ToString());
                            compute_estimated_len += 50;
                        }

                        tw.WriteStartElement("D"); // data
                        if ((dti.type & IPFS_DATA_TYPE.Packet) == 0)
                            tw.WriteAttributeString("F", (dti.type & IPFS_DATA_TYPE.XmlUtf8) == 0 ? "SB" : "SX"); // Stream, B-Binary/X-XmlStream
                        else
                            tw.WriteAttributeString("F", (dti.type & IPFS_DATA_TYPE.XmlUtf8) == 0 ? "PB" : "PX"); // Packet, B-Binary/X-XmlStream
                        // B is the length and O is the start of these bytes in the binary stream.
                        // The import side uses the same two values to slice bin_data.
                        tw.WriteAttributeString("B", xlen.ToString());
                        Stream xlen_to_stream = ipfs_xmlbs.get_stream();
                        tw.WriteAttributeString("O", xlen_to_stream.Position.ToString());
                        // The bytes are copied into the binary stream, which advances Position so
                        // the next D item's O follows directly.
                        int xlen2 = out_buf.read(
                            xlen_to_stream,
                            null, //buf == NULL, use stream logic
                            0,
                            xlen,
                            out read_type);
                        if (xlen2 != xlen)
                        {
                            // Synchronization failure?
                            log.write("Error: Mismatched export bytes, SID=" + session_id_str);
                        }
                        compute_estimated_len += xlen + 25;

                        if (acceleration_state == ACCELERATION_STATE.UpdateOnExport)
                        {
                            if (read_type == IPFS_DATA_TYPE.Stream)
                            {
                                acceleration_state = ACCELERATION_STATE.Off;
                                after_lock_flags_ntf |= IPFS_SESSION_IO.ACCELERATION_DONE;
                            }
                        }
                        tw.WriteEndElement();

                        // The credit is reduced by the requested length, even when a size mismatch
                        // was logged.
                        remote_receive_space_in_buffer -= xlen;
                    } while (remote_receive_space_in_buffer > 0 && out_buf.bytes_in_buffer > 0);
                }

                // The send sequence advances only for an SW that carried data, matching the single
                // receive increment per SW on the other side.
                if (started_write_element)
                {
                    tw.WriteEndElement();
                    ++next_send_sequence_number;
                    after_lock_flags_ntf |= IPFS_SESSION_IO.OUT_BUF | IPFS_SESSION_IO.READ;
                }
                else if (send_first_write_ack_to_remote)
                {
                    tw.WriteStartElement("SW"); // S-SESSWRITE
                    tw.WriteAttributeString("SID", session_id_str);
                    tw.WriteAttributeString("SQN", "+");       // flag to indicate receive of first S-write
                    tw.WriteEndElement();
                    compute_estimated_len += 25;
                }
                // The acknowledgement flag is cleared whether or not anything was written, so it
                // is sent at most once.
                send_first_write_ack_to_remote = false;
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown. The returned estimate covers whatever
                // was written before the failure.
                log.write(exp);
            }
            // Any output at all resets the last-export timer.
            if (compute_estimated_len > 0)
                export_last_ticks.reset(0);

            return compute_estimated_len;
        }

        /// <summary>
        /// Applies one received SW. The first SW moves a WaitInboundConnect session to Connected.
        /// An SW that arrives early is held; an in-order SW is written into in_buf, and then any
        /// held SWs that now follow in sequence are applied as well.
        /// </summary>
        internal void import_xml_data(
            XMLBIN_RECEIVE xml_bin,
            XmlNode cmd_node, // <S-WRITE, xml_bin.xml_node = <C/S-SESSWRITE
            ref IPFS_SESSION_IO after_lock_flags_ntf)
        {
            try
            {
                // A missing SQN throws a NullReferenceException here, which the catch at the end
                // logs.
                string sqn = cmd_node.Attributes["SQN"].Value;
                if (_session_state != IPFS_SESSION_STATE.Connected)
                {
                    if (_session_state != IPFS_SESSION_STATE.WaitInboundConnect)
                        return;
                    // Session becomes connected after rcv of 1st S-write, at which point its protocol b/c different.
                    _session_state = IPFS_SESSION_STATE.Connected;
                    // A "+" SQN is only an acknowledgement. It connects the session and wakes
                    // waiters without consuming a sequence number.
                    if (sqn == "+")
                    {
                        after_lock_flags_ntf |= IPFS_SESSION_IO.ACTION_EVENT;
                        return;
                    }
                }
                // A non-numeric SQN throws a FormatException here, which is caught and logged.
                uint msgSeqNum = uint.Parse(sqn);
                byte[] bin_data = xml_bin.bin_data;
                if (next_receive_sequence_number != msgSeqNum)
                {
                    // Every S-write carries at least one byte counted against our receive space,
                    // so messages still outstanding can never lie further ahead than that space.
                    uint seq_ahead = unchecked(msgSeqNum - next_receive_sequence_number);
                    // Because the subtraction is unchecked, an SQN that is behind wraps to a huge
                    // distance and is rejected. For example, expecting 10 and receiving 7 gives
                    // 4294967293, which is dropped. Receiving 13 with 4096 bytes free gives 3, so
                    // it is held.
                    if (seq_ahead > (uint)Math.Max(in_buf.space_in_buffer, 0))
                    {
                        log.write("Error: Sequence out of range,SQN=" + msgSeqNum + ",NSQ=" + next_receive_sequence_number + ",SID=" + session_id_str, cmd_node.OuterXml, DebugIsXML: true);
                        return;
                    }
                    out_of_sequence_rcv.Add(msgSeqNum, new OUT_OF_SEQ_RCV(msgSeqNum, bin_data, cmd_node));
                    if (log.is_debug)
                        log.write("OOS+" + msgSeqNum + "@" + next_receive_sequence_number + "," + session_id_str, cmd_node.OuterXml, true);
                }
                else
                {
                    // Used at the end to tell whether the reader could have been waiting on an
                    // empty buffer.
                    int pre_buf_in_len = in_buf.bytes_in_buffer;
                    while (true)
                    {
                        foreach (XmlNode d in cmd_node.ChildNodes /*C-Write <D*/)
                        {
                            IPFS_DATA_TYPE ipfs_data_type = IPFS_DATA_TYPE.Unknown;
                            int length = -1, offset = -1;
                            foreach (XmlAttribute a in d.Attributes)
                            {
                                // Attributes are identified by their first character only; any
                                // other names are ignored.
                                switch (a.Name[0])
                                {
                                    case 'F':
                                        ipfs_data_type |= (a.Value[0] == 'P' ? IPFS_DATA_TYPE.Packet : IPFS_DATA_TYPE.Stream);
                                        if (a.Value[1] == 'X')
                                            ipfs_data_type |= IPFS_DATA_TYPE.XmlUtf8;
                                        break;
                                    case 'B':
                                        length = int.Parse(a.Value);
                                        break;
                                    case 'O':
                                        offset = int.Parse(a.Value);
                                        break;
                                }
                            }
                            // A D element missing B or O is logged and skipped, and the other D
                            // elements in the same SW are still applied.
                            if (length < 0 || offset < 0)
                            {
                                log.write("Error: Invalid data format,SID=" + session_id_str, d.OuterXml, DebugIsXML: true); // note: hence debug logging of possible error-reporting failure
                            }
                            else
                            {
                                // Copies bin_data[offset .. offset+length) into in_buf with the
                                // type decoded from F.
                                int l2 = in_buf.write(
                                    null,
                                    bin_data,
                                    offset,
                                    length,
                                    ipfs_data_type);
                                if (l2 != length)
                                {
                                    log.write("Error: Mismatched import bytes,"
                                        + "SID" + "=" + session_id_str
                                        + ",wrote=" + l2 + ",data=" + bin_data.Length
                                        + ",sib=" + in_buf.space_in_buffer
                                        + ",q=" + in_buf.dti_queue.count
                                        + ",snd=" + is_send,
                                        d.OuterXml, DebugIsXML: true); ;
                                }
                                if (acceleration_state == ACCELERATION_STATE.UpdateOnImport)
                                {
                                    if (ipfs_data_type == IPFS_DATA_TYPE.Stream)
                                    {
                                        acceleration_state = ACCELERATION_STATE.Off;
                                        after_lock_flags_ntf |= IPFS_SESSION_IO.ACCELERATION_DONE;
                                    }
                                }
                            }
                        }
                        // One increment per SW, matching the sender's one increment per
                        // data-carrying SW.
                        ++next_receive_sequence_number;

                        if (out_of_sequence_rcv.Count == 0)
                            break;
                        // Held messages are drained in sequence order. For example, expecting 5
                        // with 6 and 8 held: applying 5 moves to 6, the held 6 is applied, then 7
                        // is expected, 8 does not match, and the loop stops.
                        OUT_OF_SEQ_RCV oosr = out_of_sequence_rcv.Values[0];
                        if (oosr.seq_num != next_receive_sequence_number)
                            break; // wait until this out_of_seq msg in series
                        if (log.is_debug)
                            log.write("OOS-" + next_receive_sequence_number + "," + session_id_str);
                        out_of_sequence_rcv.RemoveAt(0);
                        bin_data = oosr.bin_data;
                        cmd_node = oosr.cmd_node;
                    }
                    // ACTION_EVENT is added only when in_buf was empty before this import, since
                    // only then can a reader be waiting for data.
                    after_lock_flags_ntf |= (pre_buf_in_len == 0 ?
                        IPFS_SESSION_IO.IN_BUF | IPFS_SESSION_IO.WRITE | IPFS_SESSION_IO.ACTION_EVENT // makes available to async read sleeping thread
                        : IPFS_SESSION_IO.IN_BUF | IPFS_SESSION_IO.WRITE); // adds more
                }
            }
            catch (Exception exp)
            {
                // The log entry includes the sequence position, direction and state to help place
                // the failure.
                string sid_com = "SID=" + session_id_str + ",NSQ=" + next_receive_sequence_number
                    + ",SND=" + is_send + "," + _session_state.ToString();
                log.write(null, exp, sid_com, cmd_node);
            }
        }

        /// <summary>
        /// SQN is the number of data-carrying SWs sent so far, which the remote uses as its
        /// close_at_this_sequence_number. Our side becomes Closed immediately.
        /// </summary>
        internal void emit_CloseSession_xml(XML_TEXT_TAGLIST tl)
        {
            tl.BeginSection("CS"); // C/S-SESSCLOSE
            tl.AddAttr("SID", session_id_str);
            tl.AddAttr("SQN", next_send_sequence_number.ToString());
            tl.AddAttr("Stat", open_close_status.ToString());
            tl.EndSection();
            _session_state = IPFS_SESSION_STATE.Closed;
        }

        /// <summary>
        /// Records the status carried by a close message. A session that never connected is
        /// rejected. A normal close is deferred while SWs are still outstanding or received data is
        /// unread, and is completed later by common_read. The method returns the resulting state.
        /// </summary>
        internal IPFS_SESSION_STATE parse_CloseSession_node(XmlNode node)
        {
            MESSAGE_DLL_RETURN msg_ret;
            FB_RESOURCE_MSG msg;
            if (_session_state == IPFS_SESSION_STATE.Connected ||
                _session_state == IPFS_SESSION_STATE.StartClose)
            {
                // While Connected or StartClose a missing StatusNum means no error. In other
                // states it defaults to the unknown-remote-error number.
                close_status_num = IPFS_CORE.xml_node_uint(node, "StatusNum", OC_STAT_NO_ERROR);
                close_status_str = IPFS_CORE.xml_node_str(node, "Status", null);
            }
            else
            {
                close_status_num = IPFS_CORE.xml_node_uint(node, "StatusNum", (uint)IPFS_MSG_CLASS.err_30061_IPFC_AN_UNKNOWN_REMOTE_ERR); // IPFC_AN_UNKNOWN_REMOTE_ERR "Unknown error"
                close_status_str = IPFS_CORE.xml_node_str(node, "Status", null);
            }
            // Fill in Status at the client.
            if (close_status_str == null)
            {
                if (close_status_num == 0)
                    close_status_str = "Ok";
                else if ((msg = FB_MSG.get_msg(close_status_num, out msg_ret)) != null && msg_ret == MESSAGE_DLL_RETURN.OK)
                    close_status_str = msg.brief_str;
                else
                    close_status_str = "Error";
            }

            XmlAttributeCollection xnpa = node.Attributes;

            // FAST_CLOSE skips this block and closes at once, even with undelivered or unread
            // data.
            if ((open_close_status = IPFS_CORE.xml_attr_uint(xnpa, "Stat")) != OC_STAT_FAST_CLOSE)
            {
                if (_session_state == IPFS_SESSION_STATE.Unknown ||
                    _session_state == IPFS_SESSION_STATE.WaitOutboundConnect
                    )
                {
                    // NO_ERROR becomes SESSION_REJECTED, so a refused open always reports a
                    // nonzero reason.
                    if (open_close_status == OC_STAT_NO_ERROR)
                        open_close_status = OC_STAT_SESSION_REJECTED;
                    this._session_state = IPFS_SESSION_STATE.Closed;
                    set_action_event();
                    return _session_state; // rejected
                }

                // Wait until next_receive_sequence_number is equal/greater to close at sequence,
                // and then also data has been read. There is not a consistent expectation as to
                // whether reads are blocking or non-blocking, or whether the write side or read
                // side initiates a call to close. But, since reads and writes can happen until
                // close in arbitrary order, additional measures need to be taken to insure both
                // that all written data is received, and that all received data is read.

                close_at_this_sequence_number = IPFS_CORE.xml_attr_uint(xnpa, "SQN");
                string debug_trace;
                // Here debug_trace acts as a three-way flag. null means nothing is pending. An
                // empty string means data is pending but debug logging is off, and text means
                // pending and logged.
                if (next_receive_sequence_number < close_at_this_sequence_number)
                {
                    // Close is out of sequence, with data yet to be received...
                    debug_trace = log.is_debug ?
                        "Received CloseSession OOS, " + session_id_str
                        : String.Empty;
                }
                else if (in_buf.bytes_in_buffer > 0)
                {
                    // Close is now in sequence, but remaining buffered data exists yet to be read...
                    debug_trace = log.is_debug ?
                        "Received CloseSession, rcv bytes remain=" + in_buf.bytes_in_buffer + "," + session_id_str
                        : String.Empty;
                }
                else
                    debug_trace = null;
                if (debug_trace != null)
                {
                    if (debug_trace.Length > 0)
                        log.write(debug_trace, node.OuterXml, true);
                    // The state is left unchanged. The close finishes in common_read once reading
                    // catches up.
                    set_action_event(); // need to wake a possible sleeping thread
                    return _session_state;
                }
                // Otherwise fall through if there is no data more to receive; i.e.
                // receiving side initiated close after write completed and all data in buffered was read.
            }

            // Reached for FAST_CLOSE, or when every SW up to the close SQN has arrived and in_buf
            // is empty.
            this._session_state = IPFS_SESSION_STATE.Closed;
            set_action_event();
            return _session_state;
        }

        /// <summary>
        /// Peeks at in_buf under the lock, so the result describes the next read's item at that
        /// moment.
        /// </summary>
        public void peek_next_read(out IPFS_DATA_TYPE_INFO dti)
        {
            lock (this)
            {
                in_buf.peek_next_read(out dti);
            }
        }

        /// <summary>
        /// Repeats a locked check and a wait on action_event until the output is flushed, the
        /// session is Closed, or wait_ms runs out. Flushed means out_buf is empty and, if asked,
        /// the remote's credit is back to its original value. For example, with wait_ms 1000 and
        /// 300 ticks already elapsed, the next wait lasts at most 700.
        /// </summary>
        internal bool do_flush(int wait_ms, bool wait_for_remote_receive)
        {
            bool flushed = false;
            IPFS_TIMEOUT ended = new IPFS_TIMEOUT(wait_ms);
            int wait_chunk;
            while (true)
            {
                lock (this)
                {
                    // Set on every pass so that credit updates from the remote wake this loop.
                    doing_flush_on_remote_receive = wait_for_remote_receive;
                    if (_session_state == IPFS_SESSION_STATE.Closed)
                    {
                        break;
                    }
                    if (out_buf.bytes_in_buffer == 0 &&
                        (!wait_for_remote_receive || remote_receive_space_in_buffer == original_remote_receive_space_in_buffer))
                    {
                        flushed = true;
                        break;
                    }
                }
                if ((wait_chunk = wait_ms - ended.get_elapsed_ticks()) <= 0)
                    break;
                // Wakes early when output is exported, input arrives, or credit returns. Otherwise
                // it times out and the conditions are checked again.
                action_event.WaitOne(wait_chunk, false);
            }
            lock (this)
            {
                // Cleared so that later credit updates stop signalling a flush that has ended.
                doing_flush_on_remote_receive = false;
            }
            return flushed;
        }

        public abstract bool flush(int wait_ms, bool wait_for_remote_receive);
        public abstract void close_session(int flush_ms);

        /// <summary>
        /// Like the other accessors below, this is a snapshot taken under the lock that may already
        /// be out of date when returned.
        /// </summary>
        public int write_bytes_in_buffer
        {
            get
            {
                int value;
                lock (this)
                {
                    value = out_buf.bytes_in_buffer;
                }
                return value;
            }
        }
        public int write_space_in_buffer
        {
            get
            {
                int value;
                lock (this)
                {
                    value = out_buf.space_in_buffer;
                }
                return value;
            }
        }
        public int read_bytes_in_buffer
        {
            get
            {
                int value;
                lock (this)
                {
                    value = in_buf.bytes_in_buffer;
                }
                return value;
            }
        }
        public int read_space_in_buffer
        {
            get
            {
                int value;
                lock (this)
                {
                    value = in_buf.space_in_buffer;
                }
                return value;
            }
        }
        /// <summary>
        /// Reads free space, the number of queued fragments and the state under a single lock, so
        /// the three values agree with one another.
        /// </summary>
        public IPFS_SESSION_STATE get_write_state(
            out int write_space_in_buffer,
            out int written_fragments_in_buffer)
        {
            IPFS_SESSION_STATE value;
            lock (this)
            {
                write_space_in_buffer = out_buf.space_in_buffer;
                written_fragments_in_buffer = out_buf.dti_queue.count;
                value = _session_state;
            }
            return value;
        }

        public IPFS_SESSION_STATE session_state
        {
            get
            {
                IPFS_SESSION_STATE value;
                lock (this)
                {
                    value = _session_state;
                }
                return value;
            }
        }

        /// <summary>
        /// Has a single value, None.
        /// </summary>
        internal enum TRACE_MODE
        {
            None
        }
    }

    // Objects in the list are for values that need to be periodically serviced, and are sorted by the the tick at
    //   which the list is updated: the least-recently updated item is at the top of the list.
    // Regarding the value put into the list:  Positive numbers are tick-counts that will remain in the list for a defined period of time, 
    //   their related items are updated only as-needed.  Negative numbers are for items that need servicing more often than the 
    //   standard interval, the more-negative the value, the higher the list priority.
    class PRIORITIZED_EXPORT<TValue> : SortedList<int, TValue>
    {
        /// <summary>
        /// Negative keys sort before positive ones. Among negatives, the more negative comes first;
        /// among positives, the larger comes first. For example, -5, -2, 100 and 300 sort as -5,
        /// -2, 300, 100. Equal keys never compare as 0, so duplicate keys are accepted and key
        /// lookups such as ContainsKey never find a match.
        /// </summary>
        class SORT_PRIORITY : IComparer<int>
        {
            public int Compare(int ticks_x, int ticks_y)
            {
                if (ticks_x < 0) // x=[negative]
                {
                    if (ticks_y < 0) // x=[negative], y=[negative]
                    {
                        if (ticks_x >= ticks_y)
                            return 1;
                        if (ticks_x < ticks_y)
                            return -1;
                        return 0;
                    }
                    return -1;
                }
                // x=[positive]
                if (ticks_y < 0) // x=[positive], y=[negative]
                    return 1;
                // x=[positive], y=[positive]
                if (ticks_x <= ticks_y)
                    return 1;
                if (ticks_x > ticks_y)
                    return -1;
                return 0;
            }
        }
        /// <summary>
        /// One comparer instance is shared by every list, since it holds no state.
        /// </summary>
        static SORT_PRIORITY sort_priority = new SORT_PRIORITY();
        /// <summary>
        /// The smallest int, so it sorts ahead of any other key.
        /// </summary>
        public const int FIRST_IN_LIST_INT_VALUE = Int32.MinValue;

        public PRIORITIZED_EXPORT()
            : base(sort_priority)
        {
        }
    }

    /// <summary>
    /// Sizes, in bytes, for a session's outbound and inbound buffers.
    /// </summary>
    public class IPFS_BUF_CFG
    {
        public int out_size; // sender's out buffer
        public int in_size; // receiver's in buffer

        public IPFS_BUF_CFG(
            IPFS_BUF_CFG copy_obj)
        {
            this.out_size = copy_obj.out_size;
            this.in_size = copy_obj.in_size;
        }

        /// <summary>
        /// Reads the Sending or Receiving child of cfg_node. If that child is missing both defaults
        /// are used; otherwise each size falls back to its own default when absent.
        /// </summary>
        public IPFS_BUF_CFG(
            XmlNode cfg_node,
            bool sending,
            int default_out_size,
            int default_in_size)
        {
            XmlNode buf = cfg_node.SelectSingleNode(sending ? "Sending" : "Receiving");
            if (buf == null)
            {
                out_size = default_out_size;
                in_size = default_in_size;
                return;
            }
            this.out_size = IPFS_CORE.xml_node_int(buf, "OutBufferBytes", default_out_size);
            this.in_size = IPFS_CORE.xml_node_int(buf, "InBufferBytes", default_in_size);
        }

        /// <summary>
        /// Returns a new object with the element-wise maximum of both inputs, leaving them
        /// unchanged. For example, out 8192 / in 4096 and out 4096 / in 16384 give out 8192 / in
        /// 16384.
        /// </summary>
        static internal IPFS_BUF_CFG get_max(
            IPFS_BUF_CFG max1,
            IPFS_BUF_CFG max2)
        {
            IPFS_BUF_CFG rsl = new IPFS_BUF_CFG(max1);
            if (rsl.in_size < max2.in_size)
                rsl.in_size = max2.in_size;
            if (rsl.out_size < max2.out_size)
                rsl.out_size = max2.out_size;
            return rsl;
        }
    }
}
