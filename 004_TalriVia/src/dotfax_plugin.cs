/*
 * Connects the generic fax plugin framework to a network fax communicator. init_dotfax_plugin
 * reads port counts and SIP defaults from the registry and writes one device subkey per port. For
 * each port it clones a template plugin and starts a worker thread, then opens one shared static
 * communicator that hands incoming calls to start_receive_port_callback. Each worker sleeps on its
 * event until a dial, a reset or an accepted incoming call wakes it, then runs send_fax or
 * receive_fax to move bytes between the unmanaged image ring buffer and the session. The session
 * reports progress through status_changed_callback, and uninit_dotfax_plugin stops the workers,
 * removes the devices and deletes their registry subkeys.
 */
using System;
using System.Xml;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TalriVia
{
    public class DOTFAX_PLUGIN : PLUGIN_FAX
    {
        /// <summary>
        /// Number of ports created with FAX_IN during init; it is passed to net_communicator.open.
        /// </summary>
        private static int available_receive_capable_port_count = 0;

        /// <summary>
        /// Set at the start of uninit and cleared at init; process_thread_func checks it after each
        /// wake, so setting a worker's event while this is true ends that worker.
        /// </summary>
        static public bool doing_uninit = false;
        /// <summary>
        /// Registry defaults read at init; send_fax uses them when the per-job SIP authentication
        /// username or caller id is empty.
        /// </summary>
        static private string sip_user_name_str = null;
        static private string sip_password_str = null;
        static private string caller_id_str = null;
        /// <summary>
        /// One communicator shared by all plugin instances; it also serves as the lock that makes
        /// fax_comm_set_auto_answer_mode run one instance at a time.
        /// </summary>
        static private DOTFAX_NET_COMMUNICATOR net_communicator = null;
        /// <summary>
        /// Last receive state pushed to the communicator; set_receive_state is called only when a
        /// newly computed state differs from it.
        /// </summary>
        static private bool can_receive_state = false;

        /// <summary>
        /// The worker thread and its auto-reset wake event are created in create_port, not in the
        /// constructor, so the template plugin built in init has neither.
        /// </summary>
        private Thread process_thread;
        private AutoResetEvent process_thread_event;
        /// <summary>
        /// Current session: assigned by send_fax for outgoing calls or start_receive for incoming
        /// ones, and closed and nulled by the worker on abort.
        /// </summary>
        private DOTFAX_SESSION session;
        /// <summary>
        /// Written by fax_comm_release_holdup and read by start_receive_port_callback once OFF_HOOK
        /// clears, to decide whether the incoming call proceeds.
        /// </summary>
        internal bool accept_call;

        /// <summary>
        /// Sets the device type and mode, then identical send and receive image masks and identical
        /// send and receive transfer masks.
        /// </summary>
        public DOTFAX_PLUGIN()
        {
            fax_device.specific_fax_device_type = FAX_DEVICE_TYPE.DOTFAX;
            fax_device.mode |= FAX_DEVICE_MODE.DOTFAX;

            // set allowed image / transfer types
            fax_device.allowed_send_image_types =
                FAX_IMAGE_TYPES.T4_1D |
                FAX_IMAGE_TYPES.RAW |
                FAX_IMAGE_TYPES.DCM3 |
                FAX_IMAGE_TYPES.TEXT_PLAIN |
                FAX_IMAGE_TYPES.TEXT_FORMATTED |
                FAX_IMAGE_TYPES.TIFF6_GRAY5 |
                FAX_IMAGE_TYPES.UNIDRVHI |
                FAX_IMAGE_TYPES.TIFF6_BILEVEL |
                FAX_IMAGE_TYPES.T4_2D;

            fax_device.allowed_receive_image_types =
                FAX_IMAGE_TYPES.T4_1D |
                FAX_IMAGE_TYPES.RAW |
                FAX_IMAGE_TYPES.DCM3 |
                FAX_IMAGE_TYPES.TEXT_PLAIN |
                FAX_IMAGE_TYPES.TEXT_FORMATTED |
                FAX_IMAGE_TYPES.TIFF6_GRAY5 |
                FAX_IMAGE_TYPES.UNIDRVHI |
                FAX_IMAGE_TYPES.TIFF6_BILEVEL |
                FAX_IMAGE_TYPES.T4_2D;

            fax_device.allowed_send_transfer_types =
                FAX_TRANSFER_TYPES.ECHOFAX |
                FAX_TRANSFER_TYPES.V34FAX |
                FAX_TRANSFER_TYPES.FDT;

            fax_device.allowed_receive_transfer_types =
                FAX_TRANSFER_TYPES.ECHOFAX |
                FAX_TRANSFER_TYPES.V34FAX |
                FAX_TRANSFER_TYPES.FDT;
        }

        /// <summary>
        /// Called by the session and directly after a send or receive starts; under the plugin lock
        /// it copies the session port's state into this plugin, and it signals waiters only after
        /// the lock is released.
        /// </summary>
        private void status_changed_callback(DOTFAX_SESSION session)
        {
            FAX_IMAGE_TYPES image_type;

            lock (this)
            {
                // Call information is copied only when the session flags DOTFAX_CALL. The
                // allowed-type masks are intersected, not assigned, so they can only narrow:
                // plugin transfer types ECHOFAX|V34FAX|FDT against port FDT leaves FDT.
                if ((session.port.fax_status.status_delta_bits & FAX_STATUS_DELTA_BITS.DOTFAX_CALL) != 0)
                {
                    //
                    // update fax comm information
                    //
                    fax_comm.dial_number =
                        session.port.fax_comm.dial_number;
                    fax_comm.local_csid =
                        session.port.fax_comm.local_csid;
                    fax_comm.remote_csid =
                        session.port.fax_comm.remote_csid;
                    fax_comm.remote_dtmf_digits =
                        session.port.fax_comm.remote_dtmf_digits;
                    fax_comm.sub_address =
                        session.port.fax_comm.sub_address;
                    fax_comm.dial_prefix_used =
                        session.port.fax_comm.dial_prefix_used;
                    fax_comm.caller_id =
                        session.port.fax_comm.caller_id;
                    fax_comm.allowed_send_image_types &=
                        session.port.fax_comm.allowed_send_image_types;
                    fax_comm.allowed_receive_image_types &=
                        session.port.fax_comm.allowed_receive_image_types;
                    fax_comm.allowed_send_transfer_types &=
                        session.port.fax_comm.allowed_send_transfer_types;
                    fax_comm.allowed_receive_transfer_types &=
                        session.port.fax_comm.allowed_receive_transfer_types;

                    // The narrowed masks are then masked against what the device supports, before
                    // the remaining negotiation fields (DIS, NSF) are copied.
                    mask_allowed_with_supported();

                    fax_comm.received_dial_number_type =
                        session.port.fax_comm.received_dial_number_type;
                    fax_comm.received_ring_type =
                        session.port.fax_comm.received_ring_type;
                    fax_comm.dis_length =
                        session.port.fax_comm.dis_length;
                    fax_comm.dis =
                        session.port.fax_comm.dis;
                    fax_comm.nsf1_length =
                        session.port.fax_comm.nsf1_length;
                    fax_comm.nsf1 =
                        session.port.fax_comm.nsf1;
                    fax_comm.nsf2_length =
                        session.port.fax_comm.nsf2_length;
                    fax_comm.nsf2 =
                        session.port.fax_comm.nsf2;
                }

                // In manual-receive mode the port's DONT_CLOSE_ON_NEXT_FAX bit is cleared. If the
                // port mode then equals the plugin's mode, the SET_MODE delta is dropped so no
                // mode change is reported.
                if ((mode & PLUGIN_FAX_MODE.MANUAL_RECEIVE) != 0)
                {
                    session.port.fax_status.mode &= ~FAX_STATUS_MODE.DONT_CLOSE_ON_NEXT_FAX;
                    if (session.port.fax_status.mode == fax_status.mode)
                        session.port.fax_status.status_delta_bits &= ~FAX_STATUS_DELTA_BITS.SET_MODE;
                }

                fax_status.mode =
                    session.port.fax_status.mode;
                fax_status.protocol_state =
                    session.port.fax_status.protocol_state;
                fax_status.baud_rate =
                    session.port.fax_status.baud_rate;
                fax_status.page_count =
                    session.port.fax_status.page_count;

                // Keeps the first nonzero error: once the plugin holds an error code, later
                // session errors do not overwrite it.
                if (fax_status.error_code == 0)
                {
                    fax_status.error_code =
                        session.port.fax_status.error_code;
                    fax_status.extended_error_code =
                        session.port.fax_status.extended_error_code;
                }

                fax_status.connect_seconds =
                    session.port.fax_status.connect_seconds;
                fax_status.dial_seconds =
                    session.port.fax_status.dial_seconds;
                fax_status.v21_frame_error_count =
                    session.port.fax_status.v21_frame_error_count;
                fax_status.ecm_frame_error_count =
                    session.port.fax_status.ecm_frame_error_count;
                fax_status.rtp_count =
                    session.port.fax_status.rtp_count;
                fax_status.rtn_count =
                    session.port.fax_status.rtn_count;
                // The previous image type is saved so that transfer size and free space are
                // recomputed only when the image type actually changes.
                image_type =
                    fax_status.current_image_type;
                fax_status.current_image_type =
                    session.port.fax_status.current_image_type;
                fax_status.current_transfer_type =
                    session.port.fax_status.current_transfer_type;
                fax_status.modulation_page_bytes_sent =
                    session.port.fax_status.modulation_page_bytes_sent;
                fax_status.sip_call_id_str_ptr =
                    session.port.fax_status.sip_call_id_str_ptr;

                // Transfer-size and free-kbytes deltas are stripped from the session's bits,
                // because this plugin derives those from its own buffer through
                // set_status_transfer_size_and_free_kbytes.
                base.set_status_delta_bits(
                    session.port.fax_status.status_delta_bits &
                    ~(FAX_STATUS_DELTA_BITS.TRANSFER_SIZE | FAX_STATUS_DELTA_BITS.FREE_KBYTES));

                if (image_type != fax_status.current_image_type)
                    set_status_transfer_size_and_free_kbytes();

                // Any audio the session has buffered is drained into the unmanaged audio buffer on
                // every status update.
                if (session.audio_read_buffer_count > 0)
                {
                    write_audio_data_to_unmanaged_audio_buffer
                        (session.read_audio_data());
                }
            }

            // The wait event is signalled outside the lock, after all fields are consistent.
            check_and_set_wait_status_change_event();
        }


        //-----------------------------------------------------------------------------
        // primary handlers
        //-----------------------------------------------------------------------------

        private void send_fax()
        {

            // Runs on the worker thread when SEND mode is set. It opens a send session, then loops
            // draining the image ring buffer into session writes and page ends until abort or
            // DONE. Any exception records the error, marks the command done and signals waiters.
            show.line_write("send_fax");

            try
            {

                // mega_dial_number overrides the comm dial number when set. A null or empty job
                // caller id falls back to the registry caller id, and the queued flag comes from
                // PLUGIN_FAX_MODE.QUEUED.
                DOTFAX_START_SEND_PORT start_send_port = new DOTFAX_START_SEND_PORT
                    (mega_dial_number != null ? mega_dial_number : fax_comm.dial_number,
                    fax_comm.allowed_send_transfer_types,
                    fax_comm.allowed_send_image_types,
                    fax_comm.local_csid, fax_comm.sub_address,
                    (fax_comm.caller_id == null || fax_comm.caller_id.Length == 0) ? 
                        caller_id_str : fax_comm.caller_id,
                    ((mode & PLUGIN_FAX_MODE.QUEUED) != 0) ? true : false,
                    String.Empty, String.Empty);

                // Username and password are chosen as a pair by whether the job's authentication
                // username is non-empty. A set job user takes the job password even if that is
                // empty; otherwise both registry values are used.
                start_send_port.sip_user_name_str = (sip_authentication_username != null &&
                    sip_authentication_username.Length > 0) ? sip_authentication_username : sip_user_name_str;
                start_send_port.sip_password_str = (sip_authentication_username != null &&
                    sip_authentication_username.Length > 0) ? sip_authentication_password : sip_password_str;
                start_send_port.sip_custom_tags_str = sip_custom_tags;
                // IMMEDIATE_PAGE in the comm mode turns on sniffer_mode for this send.
                if ((fax_comm.mode & FAX_COMM_MODE.IMMEDIATE_PAGE) != 0)
                    start_send_port.sniffer_mode = true;

                // Whether the device also has FAX_IN is passed to the communicator together with
                // this plugin's status callback.
                session = net_communicator.start_send_port
                    (start_send_port,
                    ((fax_device.mode & FAX_DEVICE_MODE.FAX_IN) != 0) ? true : false,
                    new DOTFAX_STATUS_CHANGED_CALLBACK(this.status_changed_callback), null, show);

                // Called once directly so the new session's initial state reaches the plugin
                // before the first loop check.
                status_changed_callback(session);

                while (true)
                {
                    // Abort and DONE are checked at the top of every pass; both arrive through
                    // status_changed_callback or fax_comm_reset.
                    if (fax_status.command_state == FAX_COMMAND_STATE.ABORTING ||
                        (fax_status.mode & FAX_STATUS_MODE.DONE) != 0)
                    {
                        break;
                    }

                    byte[] buf = null;
                    DOTFAX_END_SEND_PAGE end_send_page = null;
                    uint foo_to_transfer, transfer_from_buffer_size, waiting_in_buffer;

                    lock (this)
                    {
                        if (image_buffer_count > 0)
                        {
                            // Bytes are drained only when at least 256 are buffered or PAGE mode
                            // marks the page complete, so small amounts are batched; the whole
                            // buffered count goes into one array.
                            if (image_buffer_count >= 256 ||
                                (mode & PLUGIN_FAX_MODE.PAGE) != 0)
                            {
                                foo_to_transfer = 0;
                                transfer_from_buffer_size = (uint)image_buffer_count;
                                buf = new byte[transfer_from_buffer_size];
                                // The copy is split at image_buffer_end_ptr. With 300 bytes
                                // buffered and 100 before the end, it copies 100 and advances the
                                // read pointer by 100, then copies the remaining 200 from the new
                                // out pointer.
                                while (true)
                                {
                                    waiting_in_buffer = (uint)((int)image_buffer_end_ptr - (int)image_buffer_out_ptr);
                                    if (transfer_from_buffer_size > waiting_in_buffer)
                                        transfer_from_buffer_size = waiting_in_buffer;
                                    Marshal.Copy(image_buffer_out_ptr, buf, (int)foo_to_transfer, (int)transfer_from_buffer_size);
                                    _fax_comm_put_read_image_ptr(transfer_from_buffer_size);
                                    if ((foo_to_transfer += transfer_from_buffer_size) >= buf.Length)
                                        break;
                                    transfer_from_buffer_size = (uint)buf.Length - foo_to_transfer;
                                }
                            }
                        }

                        // A page end is built only after the buffer is fully drained in PAGE mode.
                        // Clearing PAGE ensures it is sent once per page, carrying the PALS flag
                        // and page_line_count.
                        if (image_buffer_count == 0 && (mode & PLUGIN_FAX_MODE.PAGE) != 0)
                        {
                            end_send_page = new DOTFAX_END_SEND_PAGE
                                ((mode & PLUGIN_FAX_MODE.PALS) == 0 ? false : true, page_line_count);
                            mode &= ~PLUGIN_FAX_MODE.PAGE;
                            set_status_transfer_size_and_free_kbytes();
                        }
                    }

                    check_and_set_wait_status_change_event();

                    // Writes and page ends go to the session outside the plugin lock, so handlers
                    // that take the lock are not held up by network I/O. When there is nothing to
                    // send, wait_and_update_status is called instead.
                    if (buf != null || end_send_page != null)
                    {
                        if (buf != null)
                            session.write(new DOTFAX_WRITE(buf));
                        if (end_send_page != null)
                        {
                            session.end_send_page(end_send_page);
                        }
                    }
                    else
                    {
                        session.wait_and_update_status();
                    }
                }
            }
            catch (System.Exception e)
            {
                lock (this)
                {
                    set_exception_error_and_all_done(e);
                }
                check_and_set_wait_status_change_event();
            }


            show.line_write("EXIT send_fax");
        }


        /// <summary>
        /// Runs on the worker thread in RECEIVE mode after an incoming call is accepted. It accepts
        /// with the local CSID and allowed receive types, then copies each block read from the
        /// session into the image ring buffer until abort or DONE.
        /// </summary>
        private void receive_fax()
        {
            try
            {
                show.line_write("receive_fax");

                session.accept_receive
                    (new DOTFAX_ACCEPT_RECEIVE(fax_comm.local_csid, fax_comm.allowed_receive_transfer_types,
                    fax_comm.allowed_receive_image_types));

                while (true)
                {
                    if (fax_status.command_state == FAX_COMMAND_STATE.ABORTING ||
                        (fax_status.mode & FAX_STATUS_MODE.DONE) != 0)
                        break;

                    byte[] buf;
                    // A manual receive request is consumed once: the flag is cleared under the
                    // lock, and the session is asked for the next page before any further read.
                    if ((mode & PLUGIN_FAX_MODE.MANUAL_RECEIVE) != 0)
                    {
                        lock (this) { mode &= ~PLUGIN_FAX_MODE.MANUAL_RECEIVE; }
                        session.next_receive_page(new DOTFAX_NEXT_RECEIVE_PAGE());
                        continue;
                    }
                    // A null read means no data is ready yet, so the loop waits on the session
                    // instead.
                    buf = session.read();
                    if (buf != null)
                    {
                        int foo_to_transfer;
                        int transfer_from_buffer_size;
                        int waiting_in_buffer;

                        foo_to_transfer = 0;
                        while (true)
                        {
                            if (fax_status.command_state == FAX_COMMAND_STATE.ABORTING ||
                                (fax_status.mode & FAX_STATUS_MODE.DONE) != 0)
                                break;

                            lock (this)
                            {
                                // The copy size is the free space (io_buffer_size minus
                                // image_buffer_count), capped by the bytes before the buffer end
                                // and the bytes left in buf. For example, size 4096, count 4000
                                // and a 500-byte block copies 96, then retries after the host
                                // frees space.
                                transfer_from_buffer_size = io_buffer_size - image_buffer_count;
                                if (transfer_from_buffer_size > 0)
                                {
                                    waiting_in_buffer = (int)image_buffer_end_ptr - (int)image_buffer_in_ptr;
                                    if (transfer_from_buffer_size > waiting_in_buffer)
                                        transfer_from_buffer_size = waiting_in_buffer;
                                    if (transfer_from_buffer_size > buf.Length - foo_to_transfer)
                                        transfer_from_buffer_size = buf.Length - foo_to_transfer;
                                    Marshal.Copy(buf, foo_to_transfer, image_buffer_in_ptr, transfer_from_buffer_size);
                                    _fax_comm_put_write_image_ptr((uint)transfer_from_buffer_size);
                                    if ((foo_to_transfer += transfer_from_buffer_size) >= buf.Length)
                                        break;
                                }
                            }

                            // Signals waiters on every pass, including passes where the buffer was
                            // full and nothing was copied; the 10 ms sleep paces retries until the
                            // host consumes data.
                            check_and_set_wait_status_change_event();

                            Thread.Sleep(10);
                        }
                        show.line_write("Done transferring {0} bytes to io buffer", buf.Length);
                    }
                    else
                        session.wait_and_update_status();
                }
            }
            catch (System.Exception e)
            {
                lock (this)
                {
                    set_exception_error_and_all_done(e);
                }
                check_and_set_wait_status_change_event();
            }

            show.line_write("EXIT receive_fax");
        }


        /// <summary>
        /// Worker loop. Each wake first checks doing_uninit, then waits while OFF_HOOK is set, then
        /// dispatches to abort cleanup, send_fax or receive_fax. Send and receive run to completion
        /// on this thread, and sets made while it is busy collapse into one later wake of the
        /// auto-reset event.
        /// </summary>
        private void process_thread_func()
        {
            show.line_write("process_thread_func Enter");

            while (true)
            {
                process_thread_event.WaitOne();

                if (doing_uninit)
                    break;

                // OFF_HOOK is set by start_receive and cleared by fax_comm_release_holdup, so an
                // incoming call is not processed until the host has accepted or rejected it.
                while ((fax_status.mode & FAX_STATUS_MODE.OFF_HOOK) != 0)
                    Thread.Sleep(10);

                // On abort the session is closed and dropped and the comm state reset, all under
                // the lock, before waiters are signalled.
                if (fax_status.command_state == FAX_COMMAND_STATE.ABORTING)
                {
                    lock (this)
                    {
                        if (session != null)
                        {
                            session.close();
                            session = null;
                        }
                        _fax_comm_reset();
                    }
                    check_and_set_wait_status_change_event();
                }
                else if ((fax_status.mode & FAX_STATUS_MODE.SEND) != 0)
                {
                    send_fax();
                }
                else if ((fax_status.mode & FAX_STATUS_MODE.RECEIVE) != 0)
                {
                    receive_fax();
                }
            }

            show.line_write("process_thread_func Exit");
        }


        //-----------------------------------------------------------------------------
        // event handlers
        //-----------------------------------------------------------------------------

        public override uint fax_comm_open(IntPtr fax_comm_ptr)
        {
            // Returns the base open's error number directly. On an exception the port is closed
            // and the exception is mapped: only an exact FB_EXCEPTION keeps its own number, and
            // any other type, subclasses included, yields the generic verify code.
            uint error_number;

            try
            {
                lock (this)
                {
                    if ((error_number = _fax_comm_open(fax_comm_ptr)) != 0)
                        return error_number;
                }
            }
            catch (System.Exception e)
            {
                fax_comm_close();
                if (e.GetType() == typeof(FB_EXCEPTION))
                    error_number = ((FB_EXCEPTION)e).fb_error.error_number;
                else
                    error_number = (uint)FB_MSG_CLASSES.VERIFY |
                        (uint)VERIFY_MSG_CLASS.FUNCTION_CALL_FAILED;
            }

            return error_number;
        }


        /// <summary>
        /// Closes under the plugin lock so no status callback or handler interleaves with the
        /// close.
        /// </summary>
        public override void fax_comm_close()
        {
            show.line_write("close");

            lock (this)
            {
                _fax_comm_close();
            }
        }


        /// <summary>
        /// Marks the command ABORTING and flags the session, then wakes the worker, which closes
        /// the session and resets comm state. Running send and receive loops also exit on ABORTING,
        /// and all exceptions here are swallowed.
        /// </summary>
        public override void fax_comm_reset()
        {
            try
            {
                show.line_write("reset");
                lock (this)
                {
                    fax_status.command_state = FAX_COMMAND_STATE.ABORTING;
                    set_status_delta_bits(FAX_STATUS_DELTA_BITS.COMMAND_STATE);
                    if (session != null)
                        session.aborting = true;
                }
                show.line_write("reset process_thread_event.Set");
                process_thread_event.Set();
                check_and_set_wait_status_change_event();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Holds the communicator lock across the scan of all plugins, so concurrent calls from
        /// different ports compute and push the shared receive state one at a time. Receiving is
        /// enabled if any DOTFAX plugin has nonzero rings_before_answer; rings of 0, 2 and 0 give
        /// true.
        /// </summary>
        public override void fax_comm_set_auto_answer_mode()
        {
            show.line_write("set_auto_answer_mode");

            bool receive_state;
            DOTFAX_PLUGIN dotfax_plugin;

            lock (net_communicator)
            {
                lock (this)
                {
                    _fax_comm_set_auto_answer_mode();
                }
                receive_state = false;
                foreach (PLUGIN_FAX plugin_fax in plugin_list)
                {
                    if (plugin_fax.GetType() == typeof(DOTFAX_PLUGIN))
                    {
                        dotfax_plugin = (DOTFAX_PLUGIN)plugin_fax;
                        lock (dotfax_plugin)
                        {
                            if (dotfax_plugin.fax_comm.rings_before_answer != 0)
                            {
                                receive_state = true;
                                break;
                            }
                        }
                    }
                }
                if (receive_state != can_receive_state)
                {
                    can_receive_state = receive_state;
                    show.line_write("set_receive_state = {0}", can_receive_state);
                    net_communicator.set_receive_state(can_receive_state);
                }
            }

            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// On a successful base dial the worker is woken to dispatch on the resulting status mode;
        /// a failure is recorded as the command's error.
        /// </summary>
        public override void fax_comm_dial(bool dont_use_dial_prefix)
        {
            show.line_write("dial");
            lock (this)
            {
                try
                {
                    _fax_comm_dial(dont_use_dial_prefix);
                    process_thread_event.Set();
                }
                catch (System.Exception e)
                {
                    set_exception_error_and_all_done(e);
                }
            }
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// Always ends the command with a fax-device error; this plugin does not start a receive
        /// from this request.
        /// </summary>
        public override void fax_comm_manual_receive()
        {
            show.line_write("manual_receive");
            lock (this)
            {
                set_error_and_all_done((uint)FB_MSG_CLASSES.FAX_DEVICE |
                    (uint)FAX_DEVICE_MSG_CLASS.CANT_FINISH_COMMAND_WHIILE_NOT_ENABLED);
            }
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// After the host reports bytes consumed from the image buffer, session.wait_event is set
        /// outside the lock.
        /// </summary>
        public override void fax_comm_put_read_image_ptr(uint count_to_put)
        {
            show.line_write("put_read_image_ptr = {0}", count_to_put);
            lock (this)
            {
                try
                {
                    _fax_comm_put_read_image_ptr(count_to_put);
                }
                catch (System.Exception e)
                {
                    set_exception_error_and_all_done(e);
                }
            }
            session.wait_event.Set();
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// After the host reports bytes added to the image buffer, session.wait_event is set
        /// outside the lock.
        /// </summary>
        public override void fax_comm_put_write_image_ptr(uint count_to_put)
        {
            show.line_write("put_write_image_ptr = {0}", count_to_put);
            lock (this)
            {
                try
                {
                    _fax_comm_put_write_image_ptr(count_to_put);
                }
                catch (System.Exception e)
                {
                    set_exception_error_and_all_done(e);
                }
            }
            session.wait_event.Set();
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// Logs the transfer limit and buffered count, advances to the next receive page and sets
        /// session.wait_event.
        /// </summary>
        public override void fax_comm_next_receive_transfer_page()
        {

            lock (this)
            {
                try
                {

                    show.line_write("next_receive_transfer_page max_image_transfer_size = {0} image_buffer_count = {1}",
                        fax_status.max_image_transfer_size, image_buffer_count);
                    _fax_comm_next_receive_transfer_page();

                }
                catch (System.Exception e)
                {
                    set_exception_error_and_all_done(e);
                }
            }
            session.wait_event.Set();
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// Ends the host's send page and recomputes transfer size and free space under the lock,
        /// then sets session.wait_event.
        /// </summary>
        public override void fax_comm_end_send_transfer_page
            (bool more_pages_to_follow, uint page_line_count)
        {

            show.line_write("end_send_transfer_page");
            lock (this)
            {
                try
                {

                    _fax_comm_end_send_transfer_page(more_pages_to_follow, page_line_count);
                    set_status_transfer_size_and_free_kbytes();

                }
                catch (System.Exception e)
                {
                    set_exception_error_and_all_done(e);
                }
            }
            session.wait_event.Set();
            check_and_set_wait_status_change_event();
        }


        /// <summary>
        /// Clearing OFF_HOOK releases both waiting loops: the communicator thread polling in
        /// start_receive_port_callback and the worker in process_thread_func.
        /// </summary>
        public override void fax_comm_release_holdup(bool accept_call)
        {
            lock (this)
            {
                base.fax_comm_release_holdup(accept_call);
                this.accept_call = accept_call;
                fax_status.mode &= ~FAX_STATUS_MODE.OFF_HOOK;
            }
        }


        /// <summary>
        /// Binds an incoming session to this plugin. It sets OFF_HOOK and RECEIVE on both plugin
        /// and port status, leaves auto-answer, starts at page 1 and flags every status delta. It
        /// then returns the status callback and invokes it once.
        /// </summary>
        internal void start_receive(DOTFAX_SESSION session, out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback)
        {
            show.line_write("START RECEIVE");

            session.show = this.show;
            this.session = session;

            status_changed_callback =
                new DOTFAX_STATUS_CHANGED_CALLBACK(this.status_changed_callback);

            fax_status.mode |= FAX_STATUS_MODE.OFF_HOOK | FAX_STATUS_MODE.RECEIVE;
            session.port.fax_status.mode |= FAX_STATUS_MODE.OFF_HOOK | FAX_STATUS_MODE.RECEIVE;
            mode &= ~PLUGIN_FAX_MODE.AUTO_ANSWER;

            fax_status.transfer_page_number = 1;
            set_status_transfer_size_and_free_kbytes();
            set_status_delta_bits(FAX_STATUS_DELTA_BITS.ALL);

            status_changed_callback(session);
        }


        /// <summary>
        /// Called by the communicator for an incoming call. It scans plugin_list from the end for
        /// the first FAX_IN DOTFAX plugin with neither SEND nor RECEIVE, polls every 10 ms until
        /// its holdup is released, and returns true only when the call is accepted. The process and
        /// debug callbacks are always null.
        /// </summary>
        private static bool start_receive_port_callback
            (DOTFAX_SESSION session, out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
             out DOTFAX_PROCESS_CALLBACK process_callback, out DOTFAX_DEBUG_CALLBACK debug_callback)
        {
            status_changed_callback = null;
            process_callback = null;
            debug_callback = null;

            try
            {
                DOTFAX_PLUGIN dotfax_plugin_to_use = null;

                for (int i = PLUGIN_FAX.plugin_list.Count - 1; i >= 0; i--)
                {
                    PLUGIN_FAX plugin_fax = (PLUGIN_FAX)PLUGIN_FAX.plugin_list[i];

                    if (plugin_fax.GetType() != typeof(DOTFAX_PLUGIN))
                        continue;

                    if ((((DOTFAX_PLUGIN)plugin_fax).fax_device.mode & FAX_DEVICE_MODE.FAX_IN) == 0)
                        continue;

                    DOTFAX_PLUGIN dotfax_plugin = (DOTFAX_PLUGIN)plugin_fax;

                    lock (dotfax_plugin)
                    {
                        if ((dotfax_plugin.fax_status.mode & (FAX_STATUS_MODE.SEND | FAX_STATUS_MODE.RECEIVE)) != 0)
                            continue;
                        dotfax_plugin.start_receive(session, out status_changed_callback);
                        dotfax_plugin_to_use = dotfax_plugin;
                        break;
                    }
                }

                // If no idle plugin was found, this is skipped and false is returned with every
                // out callback null.
                if (dotfax_plugin_to_use != null)
                {
                    dotfax_plugin_to_use.show.line_write("Waiting release holdup...");
                    while ((dotfax_plugin_to_use.fax_status.mode & FAX_STATUS_MODE.OFF_HOOK) != 0)
                        Thread.Sleep(10);

                    lock (dotfax_plugin_to_use)
                    {
                        if (dotfax_plugin_to_use.accept_call)
                        {
                            dotfax_plugin_to_use.show.line_write("Call accepted...");
                            // Acceptance wakes the worker, which then sees RECEIVE mode and runs
                            // receive_fax.
                            dotfax_plugin_to_use.process_thread_event.Set();
                            return true;
                        }
                        else
                        {
                            dotfax_plugin_to_use.show.line_write("Call rejected...");
                            // A rejected call ends the command with error code 0, but
                            // status_changed_callback stays set because start_receive already
                            // assigned it.
                            dotfax_plugin_to_use.set_error_and_all_done(0);
                            dotfax_plugin_to_use.check_and_set_wait_status_change_event();
                        }
                    }
                }
            }
            catch
            {
                // Any exception during selection or waiting reports the call as not taken.
                return false;
            }

            return false;
        }


        /// <summary>
        /// Opens the subkey writable if it exists; otherwise it is created.
        /// </summary>
        private static RegistryKey open_or_create_reg_key(RegistryKey parent_reg_key, string key_name)
        {
            RegistryKey reg_key;
            if ((reg_key = parent_reg_key.OpenSubKey(key_name, true)) != null)
                return reg_key;
            return parent_reg_key.CreateSubKey(key_name);
        }


        /// <summary>
        /// Creates port number n as device DFPI_ plus n zero-padded to four digits (7 gives
        /// DFPI_0007). The mode is written as fax_out, fax_in or fax_out,fax_in.
        /// </summary>
        static private void create_port(DOTFAX_PLUGIN default_dotfax_plugin, RegistryKey icanfax_reg_key,
            uint port_number, string default_fax_driver_name, FAX_DEVICE_MODE fax_device_mode)
        {
            RegistryKey reg_key;
            string fax_device_name = "DFPI_" + String.Format("{0:D4}", port_number);

            reg_key = icanfax_reg_key.CreateSubKey(fax_device_name);
            StringBuilder sb = new StringBuilder();
            if ((fax_device_mode & FAX_DEVICE_MODE.FAX_OUT) != 0)
                sb.Append("fax_out");
            if ((fax_device_mode & FAX_DEVICE_MODE.FAX_IN) != 0)
            {
                if (sb.ToString() != string.Empty)
                    sb.Append(',');
                sb.Append("fax_in");
            }
            reg_key.SetValue("mode", sb.ToString());
            // fax_driver_name is written only when the default differs from PLUGIN_FAX_W32. Keys
            // without the value match through the default in the cleanup loops of init and uninit.
            if (default_fax_driver_name != "PLUGIN_FAX_W32")
                reg_key.SetValue("fax_driver_name", "PLUGIN_FAX_W32");
            reg_key.Close();

            // The template's public state is cloned, then given its own name and mode and
            // registered as a device before its worker exists.
            DOTFAX_PLUGIN dotfax_plugin =
                (DOTFAX_PLUGIN)Utils.clone_publics(default_dotfax_plugin);
            dotfax_plugin.fax_device.fax_device_name = fax_device_name;
            dotfax_plugin.fax_device.mode = fax_device_mode;
            dotfax_plugin.add_fax_device();

            dotfax_plugin.process_thread_event = new AutoResetEvent(false);
            // Each port gets its own worker thread with a 131072-byte maximum stack, named after
            // the device.
            dotfax_plugin.process_thread = new Thread(dotfax_plugin.process_thread_func, 131072);
            dotfax_plugin.process_thread.Name = fax_device_name;
            dotfax_plugin.process_thread.Start();
        }


        /// <summary>
        /// Writes only absent values, so settings already in the registry are kept.
        /// </summary>
        static private void reg_set_value_if_not_exist(
            RegistryKey reg_key, string value_name, Object value_data)
        {
            if (reg_key.GetValue(value_name) == null)
                reg_key.SetValue(value_name, value_data);
        }


        /// <summary>
        /// Setting doing_uninit first makes every worker exit when woken. Receiving is turned off
        /// and the incoming-call callback removed before the workers are stopped.
        /// </summary>
        static internal void uninit_dotfax_plugin()
        {
            doing_uninit = true;

            try
            {
                if (net_communicator != null)
                {
                    try
                    {
                        net_communicator.set_receive_state(false);
                        net_communicator.set_start_receive_port_callback(null);
                    }
                    catch
                    {
                    }
                }

                // The index advances only past plugins of other types. After remove_fax_device it
                // stays put, so the loop depends on that call dropping the entry from plugin_list.
                for (int i = 0; i < PLUGIN_FAX.plugin_list.Count; )
                {
                    PLUGIN_FAX plugin_fax = (PLUGIN_FAX)PLUGIN_FAX.plugin_list[i];

                    if (plugin_fax.GetType() == typeof(DOTFAX_PLUGIN))
                    {
                        DOTFAX_PLUGIN dotfax_plugin = (DOTFAX_PLUGIN)plugin_fax;
                        if (dotfax_plugin.process_thread != null)
                        {
                            // Join waits for any send or receive in progress to end by itself. The
                            // set event stays set until the worker next waits, and then it sees
                            // doing_uninit and exits.
                            dotfax_plugin.process_thread_event.Set();
                            dotfax_plugin.process_thread.Join();
                        }
                        if (dotfax_plugin.process_thread_event != null)
                        {
                            dotfax_plugin.process_thread_event.Close();
                            dotfax_plugin.process_thread_event = null;
                        }
                        plugin_fax.remove_fax_device();
                    }
                    else
                    {
                        i++;
                    }
                }
                if (net_communicator != null)
                {
                    try
                    {
                        net_communicator.close();
                    }
                    catch
                    {
                    }
                    net_communicator = null;
                }
            }
            catch
            {
            }


            // Registry cleanup: deletes each device subkey whose name starts with DFPI_ (ignoring
            // case) and whose fax_driver_name, or the parent's default when absent, equals
            // PLUGIN_FAX_W32 ignoring case. Errors are swallowed.
            RegistryKey fnm_reg_key = null, fnmi_reg_key = null;
            try
            {
                fnm_reg_key = Utils.open_registry_base_path_key(false);
                if ((fnmi_reg_key = fnm_reg_key.OpenSubKey("Icanfax", true)) != null)
                {
                    string default_fax_driver_name =
                         fnmi_reg_key.GetValue("fax_driver_name", "").ToString().Trim().ToUpper();
                    if (default_fax_driver_name == string.Empty)
                        default_fax_driver_name = "PLUGIN_FAX_W32";

                    foreach (string key_name in fnmi_reg_key.GetSubKeyNames())
                    {
                        bool delete_it = false;
                        RegistryKey reg_key;

                        if ((reg_key = fnmi_reg_key.OpenSubKey(key_name)) != null)
                        {
                            if (String.Compare(reg_key.GetValue("fax_driver_name",
                                default_fax_driver_name).ToString().Trim(), "PLUGIN_FAX_W32", true) == 0 &&
                                key_name.StartsWith("DFPI_", StringComparison.OrdinalIgnoreCase))
                            {
                                delete_it = true;
                            }
                            reg_key.Close();
                        }

                        if (delete_it)
                            fnmi_reg_key.DeleteSubKeyTree(key_name);
                    }

                    fnmi_reg_key.Close();
                    fnmi_reg_key = null;
                }
            }
            catch
            {
            }
            finally
            {
                if (fnmi_reg_key != null)
                    fnmi_reg_key.Close();
                if (fnm_reg_key != null)
                    fnm_reg_key.Close();
            }
        }

        /// <summary>
        /// Builds the template plugin and reads its settings, SIP defaults and three port counts
        /// from the dotfax_plugin key, and requires at least one count to be nonzero. It then
        /// rebuilds the DFPI_ device subkeys, creates the ports and opens the communicator. On any
        /// failure it runs uninit and rethrows.
        /// </summary>
        static internal void init_dotfax_plugin()
        {

            RegistryKey fnm_reg_key = null, fnmi_reg_key = null;

            uint send_and_receive_port_count = 0;
            uint send_port_count = 0;
            uint receive_port_count = 0;

            doing_uninit = false;

            try
            {
                DOTFAX_PLUGIN default_dotfax_plugin =
                    (DOTFAX_PLUGIN)new DOTFAX_PLUGIN();
                default_dotfax_plugin.audio_read_buffer_size = 24000;

                fnm_reg_key = Utils.open_registry_base_path_key(true);

                if ((fnmi_reg_key = fnm_reg_key.OpenSubKey("dotfax_plugin")) == null)
                    FB_EXCEPTION.throw_fb_exception
                        (FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.CANT_OPEN_REGISTRY_KEY);

                default_dotfax_plugin.read_device_registry(fnmi_reg_key);
                // Missing values are read as empty strings, not null.
                sip_user_name_str = fnmi_reg_key.GetValue("sip_user_name", "").ToString();
                sip_password_str = fnmi_reg_key.GetValue("sip_password", "").ToString();
                caller_id_str = fnmi_reg_key.GetValue("caller_id", "").ToString();

                //
                // send_and_receive_port_count
                //
                send_and_receive_port_count = Utils.read_registry_uint(fnmi_reg_key, 
                    "send_and_receive_port_count", send_and_receive_port_count);

                //
                // send_port_count
                //
                send_port_count = Utils.read_registry_uint(fnmi_reg_key, "send_port_count", send_port_count);

                //
                // receive_port_count
                //
                receive_port_count = Utils.read_registry_uint(fnmi_reg_key, "receive_port_count", receive_port_count);

                // For example, counts of 0, 0 and 0 throw here before any registry key is written.
                if (send_and_receive_port_count + send_port_count + receive_port_count == 0)
                    FB_EXCEPTION.throw_fb_exception("No port counts specified");

                fnmi_reg_key.Close();
                fnmi_reg_key = null;

                if ((fnmi_reg_key = open_or_create_reg_key(fnm_reg_key, "Icanfax")) == null)
                    FB_EXCEPTION.throw_fb_exception
                        (FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.CANT_OPEN_REGISTRY_KEY);

                string default_fax_driver_name =
                     fnmi_reg_key.GetValue("fax_driver_name", "").ToString().Trim().ToUpper();
                if (default_fax_driver_name == string.Empty)
                {
                    default_fax_driver_name = "PLUGIN_FAX_W32";
                    fnmi_reg_key.SetValue("fax_driver_name", default_fax_driver_name);
                }

                // Stale DFPI_ keys from a previous run are deleted by the same rule as in uninit,
                // so port numbering starts again at 1.
                foreach (string key_name in fnmi_reg_key.GetSubKeyNames())
                {
                    bool delete_it = false;
                    RegistryKey reg_key;

                    if ((reg_key = fnmi_reg_key.OpenSubKey(key_name)) != null)
                    {
                        if (String.Compare(reg_key.GetValue("fax_driver_name",
                            default_fax_driver_name).ToString().Trim(), "PLUGIN_FAX_W32", true) == 0 &&
                            key_name.StartsWith("DFPI_", StringComparison.OrdinalIgnoreCase))
                        {
                            delete_it = true;
                        }
                        reg_key.Close();
                    }

                    if (delete_it)
                        fnmi_reg_key.DeleteSubKeyTree(key_name);
                }

                reg_set_value_if_not_exist(fnmi_reg_key, "queues_path", "queues");
                reg_set_value_if_not_exist(fnmi_reg_key, "pause_before_send", "0");
                reg_set_value_if_not_exist(fnmi_reg_key, "receive_fax_format", "T6");
                reg_set_value_if_not_exist(fnmi_reg_key, "post_receive_convert", "false");
                reg_set_value_if_not_exist(fnmi_reg_key, "allow_dialing_same_number", "true");
                reg_set_value_if_not_exist(fnmi_reg_key, "failed_send_retry_attempts", 0);

                //
                // create and associate plugins
                //
                {
                    uint port_number = 0;
                    available_receive_capable_port_count = 0;

                    // Ports are numbered consecutively: send-and-receive first, then send-only,
                    // then receive-only. Counts 2, 1 and 1 give DFPI_0001 and DFPI_0002 for both
                    // directions, DFPI_0003 for out and DFPI_0004 for in, with 3 receive-capable
                    // ports.
                    while (send_and_receive_port_count-- != 0)
                    {
                        create_port(default_dotfax_plugin, fnmi_reg_key,
                            ++port_number, default_fax_driver_name,
                            FAX_DEVICE_MODE.FAX_IN | FAX_DEVICE_MODE.FAX_OUT);
                        available_receive_capable_port_count++;
                    }
                    while (send_port_count-- != 0)
                        create_port(default_dotfax_plugin, fnmi_reg_key,
                            ++port_number, default_fax_driver_name,
                            FAX_DEVICE_MODE.FAX_OUT);
                    while (receive_port_count-- != 0)
                    {
                        create_port(default_dotfax_plugin, fnmi_reg_key,
                            ++port_number, default_fax_driver_name, FAX_DEVICE_MODE.FAX_IN);
                        available_receive_capable_port_count++;
                    }

                    fnmi_reg_key.Close();
                    fnmi_reg_key = null;

                    // The communicator is opened only after every port exists, so
                    // start_receive_port_callback finds the full plugin_list.
                    net_communicator = new DOTFAX_NET_COMMUNICATOR();
                    net_communicator.open(available_receive_capable_port_count, (XmlNode)null);
                    net_communicator.set_start_receive_port_callback(
                        new DOTFAX_START_RECEIVE_PORT_CALLBACK(start_receive_port_callback));
                }
            }
            catch (System.Exception e)
            {
                // A partial init is torn down through uninit_dotfax_plugin before the exception is
                // rethrown; the finally block still closes any open keys.
                uninit_dotfax_plugin();
                throw e;
            }
            finally
            {
                if (fnmi_reg_key != null)
                    fnmi_reg_key.Close();
                if (fnm_reg_key != null)
                    fnm_reg_key.Close();
            }
        }

    }

}
