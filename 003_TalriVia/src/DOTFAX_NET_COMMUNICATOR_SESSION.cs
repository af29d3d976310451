using System;
using System.Text;
using System.Threading;
using System.IO;

namespace TalriVia
{
	/// <summary>
	/// DOTCOMM session class that uses InProc to communicate with FaxCOM services
	/// </summary>
	/// <exclude />
	/// <excludetoc />
	public class DOTFAX_NET_COMMUNICATOR_SESSION : DOTFAX_SESSION
	{
        internal bool _aborting = false;
        internal DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback;
        internal DOTFAX_DEBUG_CALLBACK debug_callback;
        private DOTFAX_NET_SESSION net_session;
        private UInt16 server_transfer_page_number;
        private MemoryStream audio_ms = null;

        internal DOTFAX_NET_COMMUNICATOR_SESSION(DOTFAX_PORT port, DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
                                                        DOTFAX_DEBUG_CALLBACK debug_callback, DOTFAX_NET_SESSION net_session)
            : base(port)
        {
            this.status_changed_callback = status_changed_callback;
            this.debug_callback = debug_callback;
                this.net_session = net_session;
            // Debug image files for this session are named from the client-side session id, so
            // send and receive sessions on one client do not overwrite each other's files.
            this.debug_image_base_name = "client_" + net_session.ipfs_session.session_id_str;
        }

        /// <summary>
        /// show callbacks
        /// </summary>
        public override SHOW show
        {
            get { return net_session.show; }
            set { net_session.show = value; }
        }

        /// <summary>
        /// waitt event that is signalled when client has something to recv
        /// </summary>
        public override AutoResetEvent wait_event
        {
            // The same event is set by the transport when data arrives and by the aborting setter,
            // so a waiter wakes up for either reason.
            get { return net_session.ipfs_session.action_event; }
        }

        /// <summary>
        /// abort session
        /// </summary>
        public override bool aborting
        {
            get { return _aborting; }
            set
            {
                // Any assignment, even false, sets the abort flag; once set it stays set for the
                // life of the session. Signalling the event releases any thread blocked in a wait
                // so it can see the flag.
                _aborting = true;
                if (net_session != null)
                { net_session.ipfs_session.action_event.Set(); }
            }
        }

        // ============================================================================

        /// <summary>
        /// number of available audio KBytes that are available to receive
        /// </summary>
        public override UInt32 audio_read_buffer_count
        {
            get
            {
                if (audio_ms == null)
                { return 0; }

                // Byte count of audio buffered since the last read_audio_data call; zero until the
                // first audio payload arrives while in receiver mode.
                return (UInt32)audio_ms.Length;
            }
        }

        // ============================================================================

        void set_error_and_all_done(UInt32 error_code, UInt32 extended_error_code)
        {
            // make sure that we keep the 1st error that comes in 
            if (port.fax_status.error_code == 0)
            {
                // Only the first error is kept; later errors still force the stopped state below
                // but do not overwrite the code.
                port.fax_status.error_code = error_code;
                port.fax_status.extended_error_code = extended_error_code;
                port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.ERROR_BIT;
            }

            // in any error all fax functions stop - need to be in protocol state none
            port.fax_status.protocol_state = FAX_PROTOCOL_STATE.NONE;
            // Any error means no protocol is running, so baud and protocol are reported as cleared
            // and flagged as changed for the callback.
            port.fax_status.baud_rate = 0;
            port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.BAUD_RATE_BIT | FAX_STATUS_DELTA_BITS.PROTOCOL_BIT;

            // if we are not in complete send or receive mode - force command state to error because it has not been set here
            if ((port.fax_status.mode & FAX_STATUS_MODE.READY_FOR_MORE_PAGES) == 0)
            {
                // While READY_FOR_MORE_PAGES is set the page handshake owns the mode, so
                // WORK_COMPLETE is only forced outside it; the read and write loops stop on
                // WORK_COMPLETE.
                port.fax_status.mode |= FAX_STATUS_MODE.WORK_COMPLETE;
                port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.MODE_BIT;
            }
        }

        // ============================================================================

        void set_error_from_exception(Exception e)
        {
            // Logs the exception, maps it to an error pair, records it as the session error and
            // notifies the caller at once.
            net_session.show.line_write("Exception: " + e.ToString());
            FB_ERROR fb_error = DOTFAX.get_fb_error_from_exception(e);
            set_error_and_all_done(fb_error.error_number, fb_error.extended_error_number);
            status_changed_callback(this);
        }

        // ============================================================================

        // if the delta bits say the receive next page has been acked
        // then update the current page number
        // then flush the ipfs status message to the caller
        void update_receive_next_page(FAX_STATUS temp_fax_status)
        {
            // if that received a NEXT_RECEIVE_PAGE command or a NEXT_SEND_PAGE command
            // then UPDATE the transfer_page_number in the status packet
            if ((temp_fax_status.status_delta_bits & FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER_BIT) != 0)
            {
                // The service's own page number is kept privately and the bit is cleared, so the
                // caller never sees the service's page number directly.
                server_transfer_page_number = temp_fax_status.transfer_page_number;
                temp_fax_status.status_delta_bits &= ~FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER_BIT;
            }
            // if the server's current mode has changed and it is in the receive next page state
            // then just update the mode so that the sender can receive again
            // check to see if the transfer_page_number changed if so just send the mode
            // otherwise take the whole delta info out of the receive so that the caller 
            // does not see that it just has a better mode - the caller still thinks it is 
            // sitting on the last page - if the service is really in recv next page state then
            // let the state machine find out that it is waiting an ack for too long and then
            // the error msg will get through to stop it
            if ((temp_fax_status.status_delta_bits & FAX_STATUS_DELTA_BITS.MODE_BIT) != 0 &&
                (temp_fax_status.mode & FAX_STATUS_MODE.READY_FOR_MORE_PAGES) != 0 &&
                 server_transfer_page_number < port.fax_status.transfer_page_number)
            {
                // The service reports ready for more pages for a page the client has already moved
                // past. For example, if the client is on page 3 and the service still reports page
                // 2, the mode bit is hidden. If nothing else in the mode changed, the mode delta
                // is dropped entirely.
                temp_fax_status.mode &= ~FAX_STATUS_MODE.READY_FOR_MORE_PAGES;
                if (temp_fax_status.mode == port.fax_status.mode)
                { temp_fax_status.status_delta_bits &= ~FAX_STATUS_DELTA_BITS.MODE_BIT; }
            }
        }

        // ============================================================================

        // return true when status MSG read - false if the session lost or not status message waiting
        // return false if error or disconnected
        bool _update_status()
        {
            // The cast assumes this session was built over a client-side IPFS session; both
            // constructors in the communicator pass one.
            IPFS_CLIENT_SESSION cs = (IPFS_CLIENT_SESSION)net_session.ipfs_session;
            try
            {
                IPFS_DATA_TYPE_INFO type_info;

                // only try and read a status message if still connected
                while (true)
                {
                    // Each pass stops on abort or on completed work before touching the transport,
                    // so an errored session does not keep reading.
                    if (aborting)
                    { break; }

                    // abort a fax if an error - so it can close
                    if ((port.fax_status.mode & FAX_STATUS_MODE.WORK_COMPLETE) != 0)
                    { break; }

                    if (cs.session_state != IPFS_SESSION_STATE.OPEN)
                    {
                        net_session.show.line_write("session disconnected");
                        // Thrown into the catch below, which records the error and returns false.
                        FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.INVALID_STATE);
                    }

                    // try to read the next XML packet
                    cs.peek_next_read(out type_info);
                    if ((type_info.type & IPFS_DATA_TYPE.HAS_NON_BLOCKING_DATA) != 0)
                    {
                        // get the status packet
                        bool read_status_packets = false;
                        // Non-blocking data is one XML block that may hold several serialized
                        // objects, read whole; a short read is treated as an error.
                        byte[] read_xml = new byte[type_info.length];
                        if (cs.read(read_xml, 0, type_info.length, out type_info.type) != read_xml.Length)
                        {
                            net_session.show.line_write("ipfs_read packet error");
                            FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.IPFS_READ_PACKET_ERROR);
                        }

                        DOTFAX_XML_DESERIALIZER xml_deserializer = new DOTFAX_XML_DESERIALIZER(read_xml);

                        // there can be many packets inside a bint so loop
                        object read_object = null;
                        DOTFAX_PORT port_return = null;
                        FAX_COMM fax_comm_return = null;
                        FAX_STATUS fax_status_return = null;

                        while ((read_object = xml_deserializer.read_object(
                                                             typeof(DOTFAX_PORT),
                                                             typeof(FAX_STATUS),
                                                             typeof(FAX_COMM),
                                                             typeof(FB_ERROR),
                                                             typeof(DOTFAX_DEBUG)))
                                 != null)
                        {
                            // data packet - a port struct for receive
                            if (read_object is DOTFAX_PORT)
                            {
                                port_return = (DOTFAX_PORT)read_object;
                                // append to the sip call id received if anything is queued at this side
                                if (cs.append_to_sip_call_id != null)
                                {
                                    // Any local suffix is added to the call id on every incoming
                                    // port struct, so the caller always sees the same combined id.
                                    port_return.fax_status.sip_call_id_str_ptr += cs.append_to_sip_call_id;
                                }
                                fax_status_return = port_return.fax_status;
                                update_receive_next_page(fax_status_return);
                                // update it so the app knows it is the current page
                                // even though the service compares with the received last page - 
                                // the service doesn't have a timeout on receiving a recv next page
                                // acked so it wouldn't know it has already went to the next page version
                                fax_status_return.transfer_page_number = port.fax_status.transfer_page_number;
                                read_status_packets = true;
                            }
                            // status packet - a status struct with filter bits
                            else if (read_object is FAX_STATUS)
                            {
                                fax_status_return = (FAX_STATUS)read_object;
                                if (fax_status_return.status_delta_bits != 0)
                                {
                                    update_receive_next_page(fax_status_return);
                                    // The incoming delta bits replace the stored ones, so the
                                    // callback sees only what this packet changed. Each bit then
                                    // copies just its own fields into the port status.
                                    port.fax_status.status_delta_bits = fax_status_return.status_delta_bits;
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.MODE_BIT) != 0)
                                    {
                                        port.fax_status.mode = fax_status_return.mode;

                                        // save the post image last lines of a page to report back to the software
                                        if ((port.fax_status.mode & FAX_STATUS_MODE.READY_FOR_MORE_PAGES) != 0 &&
                                            (port.fax_status.mode & FAX_STATUS_MODE.END_OF_PAGE_SCAN_LINES) != 0)
                                        {
                                            // Scan line counts are only taken when the mode marks
                                            // a finished page with end-of-page line data.
                                            port.fax_status.end_of_page_scan_line_count = fax_status_return.end_of_page_scan_line_count;
                                            port.fax_status.end_of_page_bad_scan_line_count = fax_status_return.end_of_page_bad_scan_line_count;
                                        }
                                    }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.BAUD_RATE_BIT) != 0)
                                    {
                                        port.fax_status.baud_rate = fax_status_return.baud_rate;
                                        port.fax_status.highest_image_rate = fax_status_return.highest_image_rate;
                                        port.fax_status.lowest_image_rate = fax_status_return.lowest_image_rate;
                                    }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.COMMAND_STATE_BIT) != 0)
                                    { port.fax_status.command_state = fax_status_return.command_state; }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.SECONDS_BIT) != 0)
                                    {
                                        port.fax_status.connect_seconds = fax_status_return.connect_seconds;
                                        port.fax_status.dial_seconds = fax_status_return.dial_seconds;
                                    }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE_BIT) != 0)
                                    { port.fax_status.current_image_type = fax_status_return.current_image_type; }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.TRANSFER_STATE_BIT) != 0)
                                    { port.fax_status.current_transfer_type = fax_status_return.current_transfer_type; }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.ERROR_BIT) != 0)
                                    {
                                        port.fax_status.error_code = fax_status_return.error_code;
                                        port.fax_status.extended_error_code = fax_status_return.extended_error_code;
                                    }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.ERROR_COUNTS_BIT) != 0)
                                    {
                                        port.fax_status.v21_frame_error_count = fax_status_return.v21_frame_error_count;
                                        port.fax_status.ecm_frame_error_count = fax_status_return.ecm_frame_error_count;
                                        port.fax_status.rtn_count = fax_status_return.rtn_count;
                                        port.fax_status.rtp_count = fax_status_return.rtp_count;
                                    }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.TIFF_TAG_BIT) != 0)
                                    { port.fax_status.modulation_page_bytes_sent = fax_status_return.modulation_page_bytes_sent; }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.PAGE_COUNT_BIT) != 0)
                                    { port.fax_status.page_count = fax_status_return.page_count; }
                                    if ((fax_status_return.status_delta_bits & FAX_STATUS_DELTA_BITS.PROTOCOL_BIT) != 0)
                                    { port.fax_status.protocol_state = fax_status_return.protocol_state; }
                                    // From here on the merged port status, not the partial packet,
                                    // is what gets reported and stored.
                                    fax_status_return = port.fax_status;
                                    read_status_packets = true;
                                }
                            }
                            // comm struct packet - open a new fax point to point session to another modem
                            else if (read_object is FAX_COMM)
                            {
                                fax_comm_return = (FAX_COMM)read_object;
                                read_status_packets = true;
                            }
                            // error packet received
                            else if (read_object is FB_ERROR)
                            {
                                FB_ERROR fb_error = (FB_ERROR)read_object;
                                net_session.show.line_write_object("receive_xml", fb_error);
                                set_error_and_all_done(fb_error.error_number, fb_error.extended_error_number);
                                read_status_packets = true;
                            }
                            // debug callback
                            else if (read_object is DOTFAX_DEBUG)
                            {
                                // Debug strings are passed straight through and do not count as a
                                // status read, so a block holding only debug text ends the loop
                                // without a status callback.
                                if (debug_callback != null)
                                { debug_callback(this, ((DOTFAX_DEBUG)read_object).debug_str); }
                            }
                        } // END OF WHILE READING OBJECTS IN ONE BINT

                        // No status was changed, so the loop ends without a callback.
                        if (!read_status_packets)
                        { break; }

                        // callback with the session handle for modifications and the status info
                        // only need to callback if there are fax_port or fax_status
                        if (port_return != null || fax_comm_return != null || fax_status_return != null)
                        {
                            if (net_session.show.show_handle != IntPtr.Zero)
                            { net_session.show.line_write(net_session.get_status_changed_str("receive_xml", port_return, fax_comm_return, fax_status_return)); }


                            // update the current state - the incoming message is up to date
                            // for modifiable areas - status and comm (not port and not error)
                            if (port_return != null)
                            { port = port_return; }
                            else
                            {
                                if (fax_comm_return != null)
                                { port.fax_comm = fax_comm_return; }
                                if (fax_status_return != null)
                                { port.fax_status = fax_status_return; }
                            }
                        } // END OF SOMETHING TO CALLBACK FOR

                        // At most one status block is handled per call; the loop ends after the
                        // callback.
                        status_changed_callback(this);
                        break;
                    } // END OF STATUS MESSAGE WAS WAITING
                    else if (type_info.type == IPFS_DATA_TYPE.PAYLOAD &&
                        (port.fax_status.mode & FAX_STATUS_MODE.RECEIVER) != 0 &&
                         type_info.length > 0)
                    {
                        // Audio payload is only buffered while receiving. Chunks are appended
                        // until read_audio_data drains them, and the loop continues to look for
                        // more data.
                        if (audio_ms == null)
                        { audio_ms = new MemoryStream(); }

                        cs.read(audio_ms, type_info.length, out type_info.type);
                        status_changed_callback(this);
                    }
                    else
                    {
                        // NONE means nothing is queued, so false tells wait_and_update_status to
                        // block for data. Other types stay unread for read().
                        if (type_info.type == IPFS_DATA_TYPE.NONE)
                        { return false; }
                        break;
                    }
                } // END OF LOOP WHILE FC CONNECTED AND THERE WAS A STATUS MESSAGE WAITING

            } // END OF TRY()
            catch (Exception e)
            {
                set_error_from_exception(e);
            net_session.show.line_write("EXIT _update_status false Exception - {0}", e.Message);
                return false;
            }

            return true;
        }

        // ============================================================================

        /// <summary>
        /// do a non blocking update of the session status - 
        /// </summary>
        public override void update_status()
        {
            _update_status();
        }

        /// <summary>
        /// blocking update the session status
        /// </summary>
        public override void wait_and_update_status()
        {
            if (!_update_status())
            {
                // If nothing was waiting, block for up to 180 seconds for the action event, then
                // make one more pass. A timeout is thrown to the caller, not recorded.
                if (!net_session.ipfs_session.action_event.WaitOne(180 * 1000, false))
                { FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.SESSION_TIMEOUT); }
                _update_status();
            }
        }

        // ============================================================================

        void ipfs_write_and_update_status(byte[] data, int write_from_buf_offset, int write_length, IPFS_DATA_TYPE type)
        {
            // loop until ipfs is gone or no space left in buffer
            try
            {
                while (true)
                {
                    // Incoming status is drained before every write attempt, so an error or a
                    // finished page from the service stops the write.
                    _update_status();

                    if (aborting)
                    { return; }

                    // abort a fax if an error - so it can close
                if ((port.fax_status.mode & FAX_STATUS_MODE.WORK_COMPLETE) != 0)
                { return; }

                    // if data remains - write it to the handle
                    if (net_session.ipfs_session.write_space_in_buffer > 0)
                    {
                        // The transport may accept only part of the data; offset and length
                        // advance until everything is written. Between writes it waits up to 180 s
                        // for buffer space.
                        int bytes_written = net_session.ipfs_session.write(data, write_from_buf_offset, write_length, type);
                        write_from_buf_offset += bytes_written;
                        if ((write_length -= bytes_written) == 0)
                        { break; }
                    }
                    else
                    {
                        if (!net_session.ipfs_session.action_event.WaitOne(180 * 1000, false))
                        { FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.SESSION_TIMEOUT); }
                    }
                }
            }
            catch (Exception e)
            { set_error_from_exception(e); }
        }

        // ============================================================================

        /// <summary>
        /// write a 40 millisecond frame of data to the transmitter
        /// </summary>
        public override void write(DOTFAX_WRITE write)
        {
            try
            {
                net_session.show.line_write(String.Format("WRITE DATA count = {0} ->", write.count));
                // Outgoing page data is mirrored to the debug page image before it is sent.
                write_debug_page(write.data, write.offset, write.count);

                ipfs_write_and_update_status(write.data, write.offset, write.count, IPFS_DATA_TYPE.PAYLOAD);
            }
            catch (Exception e)
            { set_error_from_exception(e); }
        }

        // ============================================================================

        /// <summary>
        /// read a 40 millisecond frame of data from the transmitter
        /// </summary>
        public override byte[] read()
        {
            try
            {
                IPFS_DATA_TYPE_INFO type_info;
                while (true)
                {
                    if (aborting)
                    { return null; }

                    // abort a fax if an error - so it can close
                    if ((port.fax_status.mode & FAX_STATUS_MODE.WORK_COMPLETE) != 0)
                    { return null; }

                    // page done - nothing more to read
                    if ((port.fax_status.mode & FAX_STATUS_MODE.READY_FOR_MORE_PAGES) != 0)
                    { return null; }

                    net_session.ipfs_session.peek_next_read(out type_info);
                    if ((type_info.type & IPFS_DATA_TYPE.HAS_NON_BLOCKING_DATA) != 0)
                    { _update_status(); }
                    else if (type_info.length > 0)
                    {
                        byte[] return_data = new byte[type_info.length];
                        net_session.ipfs_session.read(return_data, 0, type_info.length, out type_info.type);
                        net_session.show.line_write(String.Format("<- READ DATA count = {0}", return_data.Length));
                        write_debug_page(return_data, 0, return_data.Length);
                        return return_data;
                    }
                    // Waits without wait_and_update_status: its _update_status takes a payload
                    // that comes in while receiving as audio, and that payload is this page's
                    // data. The next pass peeks again; a lost session is recorded as the error.
                    else if (net_session.ipfs_session.session_state != IPFS_SESSION_STATE.OPEN)
                    { _update_status(); }
                    else if (!net_session.ipfs_session.action_event.WaitOne(180 * 1000, false))
                    { FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.SESSION_TIMEOUT); }
                }
            }
            catch (Exception e)
            { set_error_from_exception(e); }
            return null;
        }

        // ============================================================================

        /// <summary>
        /// read a 40ms buffer of audio data from the transmitter
        /// </summary>
        public override byte[] read_audio_data()
        {
            if (audio_ms != null)
            {
                byte[] return_bytes = audio_ms.ToArray();
                // The buffer is drained: the caller gets all queued audio and the next read starts
                // empty. An empty array means no audio yet.
                audio_ms.SetLength(0);
                return return_bytes;
            }
            return new byte[0];
        }

        // ============================================================================

        /// <summary>
        /// close the current page, wait for the end of page handshake
        /// </summary>
        public override void end_send_page(DOTFAX_END_SEND_PAGE end_send_page)
        {
            try
            {
                // The client moves to the next page number before sending, so status from the
                // service for the old page can be told apart.
                port.fax_status.transfer_page_number++;
                string s = DOTFAX_XML_SERIALIZER.write_object_to_xml_str(end_send_page);
                net_session.show.line_write_object("end_send_page", end_send_page);
                byte[] xml = System.Text.Encoding.UTF8.GetBytes(s);
                ipfs_write_and_update_status(xml, 0, xml.Length, IPFS_DATA_TYPE.XML);
            }
            catch (Exception e)
            {
                set_error_from_exception(e);
            }
        }

        // ============================================================================

        /// <summary>
        /// send next receive page
        /// </summary>
        public override void next_receive_page(DOTFAX_NEXT_RECEIVE_PAGE next_receive_page)
        {
            try
            {
                port.fax_status.transfer_page_number++;
                // The local ready flag is cleared straight away, so read() waits for the new page
                // instead of returning null.
                port.fax_status.mode &= ~FAX_STATUS_MODE.READY_FOR_MORE_PAGES;

                string s = DOTFAX_XML_SERIALIZER.write_object_to_xml_str(next_receive_page);
                net_session.show.line_write("NEXT_RECEIVE_PAGE ++transfer_page_number = {0}", port.fax_status.transfer_page_number);
                if (port.fax_status.protocol_state == FAX_PROTOCOL_STATE.NONE)
                {
                    // If the protocol has already stopped, the session is marked finished with
                    // error code 0 so the caller's loops end.
                    set_error_and_all_done(0, 0);
                }
                status_changed_callback(this);
                byte[] xml = System.Text.Encoding.UTF8.GetBytes(s);
                ipfs_write_and_update_status(xml, 0, xml.Length, IPFS_DATA_TYPE.XML);
            }
            catch (Exception e)
            {
                set_error_from_exception(e);
            }
        }

        // ============================================================================

        /// <summary>
        /// answer a fax call for a receiver 
        /// </summary>
        public override void accept_receive(DOTFAX_ACCEPT_RECEIVE accept_receive)
        {
            bool send_close = false;

            // wait until session opens
            while (net_session.ipfs_session.session_state != IPFS_SESSION_STATE.OPEN)
            {
                if (net_session.ipfs_session.session_state == IPFS_SESSION_STATE.CLOSED)
                { send_close = true; break; }
                // Waits up to 30 s on each wake-up for the session to open; a timeout or a closed
                // state closes this session.
                if (!net_session.ipfs_session.action_event.WaitOne(30 * 1000, true))
                { send_close = true; break; }
            }

            // close if not open
            if (send_close)
            { close(); return; }

            try
            {
                string s = DOTFAX_XML_SERIALIZER.write_object_to_xml_str(accept_receive);
                net_session.show.line_write_object("accept_receive", accept_receive);
                byte[] xml = Encoding.UTF8.GetBytes(s);
                // Sent directly rather than through the status-merging write loop; the xml byte
                // array above is not used.
                net_session.ipfs_write_xml(s);
            }
            catch (Exception e)
            {
                set_error_from_exception(e);
            }
        }

        // ============================================================================

        // client side close syncs with an close from the service - then releases its own close flag
        /// <summary>
        /// close all of the session resources
        /// </summary>
        public override void close()
        {
            try
            {
                if (audio_ms != null)
                { audio_ms.Dispose(); audio_ms = null; }
                if (net_session != null)
                { net_session.show.line_write("close"); }

                // The base close runs before the network session is closed, so its work still has
                // a live session and logger.
                base.close();

                if (net_session != null)
                {
                    net_session.show.line_write("close DONE");
                    // The network session is dropped after closing, so a second close skips this
                    // block and the abort setter skips signalling.
                    net_session.close(-1);
                    net_session = null;
                }
            }
            catch { }
        }

    } // END OF DOTFAX_NET_COMMUNICATOR_SESSION CLASS
}
