using System;
using System.Xml;
using System.Collections;

namespace TalriVia
{
	/// <summary>
	/// DOTCOMM class that uses InProc to communicate with FaxCOM services
	/// </summary>
	/// <exclude />
	/// <excludetoc />
    public class DOTFAX_NET_COMMUNICATOR
	{
		/// <summary>
		/// Null until open succeeds and again after close; start_send_port uses it without a null
		/// check.
		/// </summary>
		private IPFS_CLIENT ipfs_client = null;
        DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback = null;

		/// <summary>
		/// Create an instance of a DOTFAX_NET_COMMUNICATOR
		/// </summary>
        public DOTFAX_NET_COMMUNICATOR()
        { }

		/// <summary>
		///  close sessions with IPC to communicate with the FAXCOM services
		/// </summary>
        public void close()
        {
            try
            {
                if (ipfs_client != null) { ipfs_client.Dispose(); ipfs_client = null; }
            }
            catch { }
        }
			
		/// <summary>
		/// start casting out broadcast packets to find the service
		/// </summary>
        public void open(int receive_session_count, XmlNode ipfs_cfg_node)
        {
            try
            {
                // cast out to know which service to latch onto
                ipfs_client = new IPFS_CLIENT(accept_session_callback);

                FB_ERROR cfg_error;
                if (ipfs_cfg_node != null)
                { cfg_error = ipfs_client.set_config(ipfs_cfg_node); }
                else
                { cfg_error = ipfs_client.set_config(); }

                // A config error number of 0 means success; any other value aborts open, and the
                // client is released before rethrowing.
                if (cfg_error != null && cfg_error.error_number != 0)
                { FB_EXCEPTION.throw_fb_exception(cfg_error); }

                ipfs_client.run(IPFS_RECEIVE_STATE.INBOUND_SESSIONS, receive_session_count, false);
            }
            catch (Exception e)
            { close(); throw e; }
        }

		/// <summary>
		/// accept the inbound session request and reply to it
		/// </summary>
        bool accept_session_callback(IPFS_CLIENT_SESSION ipfs_session)
        {
            DOTFAX_XML_DESERIALIZER xml_deserializer;
            DOTFAX_PORT port;
            DOTFAX_NET_SESSION net_session;
            DOTFAX_NET_COMMUNICATOR_SESSION dotfax_session;
            DOTFAX_PROCESS_CALLBACK process_callback;

            try
            {
                // deserialize session open message
                xml_deserializer = new DOTFAX_XML_DESERIALIZER(ipfs_session.endpoint_pre_open_xml);
                // The first object of the pre-open XML must be a port struct; anything else
                // rejects the session.
                if ((port = (DOTFAX_PORT)xml_deserializer.read_object(typeof(DOTFAX_PORT))) == null)
                { return false; }
                if (ipfs_session.append_to_sip_call_id != null)
                {
                    port.fax_status.sip_call_id_str_ptr += ipfs_session.append_to_sip_call_id;
                }

                // With no receive handler registered, every inbound session is rejected.
                if (start_receive_port_callback == null)
                { return false; }

                net_session = new DOTFAX_NET_SESSION(ipfs_session, ipfs_client.log);

                // create a dotfax session instance
                dotfax_session = new DOTFAX_NET_COMMUNICATOR_SESSION(port, null, null, net_session);

                // callback with port to let caller accept the receive, set callbacks
                if (!start_receive_port_callback(dotfax_session, out dotfax_session.status_changed_callback, out process_callback, out dotfax_session.debug_callback))
                {
                    net_session.show.line_write("start_receive_port_callback returned false");
                    return false;
                }
                // set up the language specific show callback setup for logging
                net_session.show = dotfax_session.show;
                net_session.show.line_write("Good start receive port callback - session_id = {0}", net_session.ipfs_session.session_id_str);
                // The session is marked open only after the handler accepts it; a false return
                // leaves it unopened.
                net_session.ipfs_session_open = true;
            }
            catch
            { return false; }
            return true;
        }

		/// <summary>
		/// Start a dotfax session
		/// </summary>
        public DOTFAX_SESSION start_send_port(DOTFAX_START_SEND_PORT start_send_port_params, bool uses_a_receive_session,
            DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
            DOTFAX_DEBUG_CALLBACK debug_callback, SHOW show)
        {
            DOTFAX_NET_COMMUNICATOR_SESSION dotfax_session = null;
            IPFS_CLIENT_SESSION ipfs_session = null;
            // Debug text can arrive before the session object exists, so it is queued and replayed
            // once the port reply creates the session.
            ArrayList queued_debug = new ArrayList();
            if (show == null) { show = new SHOW(); }

            try
            {
                // create a send session
                show.line_write_object("start_send_port", start_send_port_params);
                ipfs_session = (IPFS_CLIENT_SESSION)ipfs_client.create_send_session(String.Empty,
                                            DOTFAX_XML_SERIALIZER.write_object_to_xml_str(start_send_port_params),
                                            uses_a_receive_session);
                DOTFAX_NET_SESSION net_session = new DOTFAX_NET_SESSION((IPFS_SESSION)ipfs_session, ipfs_client.log);
                net_session.ipfs_session_open = true;
                net_session.show = show;

                show.line_write("create send session id = {0}", net_session.ipfs_session.session_id_str);

                while (true)
                {
                    IPFS_DATA_TYPE type;
                    // Each reply must arrive within 30 seconds or the send setup fails with a read
                    // timeout.
                    byte[] read_xml = net_session.ipfs_read(out type, 30 * 1000);
                    if ((type & IPFS_DATA_TYPE.HAS_NON_BLOCKING_DATA) == 0)
                    { FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.IPFS_READ_TIMEOUT); }

                    DOTFAX_XML_DESERIALIZER xml_deserializer = new DOTFAX_XML_DESERIALIZER(read_xml);
                    Object return_object;
                    if ((return_object = xml_deserializer.read_object(
                        typeof(DOTFAX_PORT),
                        typeof(FB_ERROR),
                        typeof(DOTFAX_DEBUG)))
                            == null)
                    {   // got something back from xml that could not read into our objects - die
                        xml_deserializer.show_read_object_error(show,
                            typeof(DOTFAX_PORT),
                            typeof(FB_ERROR),
                            typeof(DOTFAX_DEBUG));
                        FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.XML_DESERIALIZE_ERROR);
                    }
                    if (return_object is FB_ERROR)
                    { FB_EXCEPTION.throw_fb_exception((FB_ERROR)return_object); }

                    // callback with a status
                    if (return_object is DOTFAX_DEBUG)
                    {
                        if (debug_callback != null)
                        { queued_debug.Add(((DOTFAX_DEBUG)return_object).debug_str); }
                    }
                    else if (return_object is DOTFAX_PORT)
                    {
                        show.line_write_object("start_send_port receive_xml", return_object);

                        // everything ok - save the session
                        dotfax_session = new DOTFAX_NET_COMMUNICATOR_SESSION((DOTFAX_PORT)return_object, status_changed_callback, debug_callback, net_session);
                        // debug_callback is not null here whenever the queue has entries, because
                        // entries are only added when it is set.
                        foreach (string queued_debug_str in queued_debug)
                        { debug_callback(dotfax_session, queued_debug_str); }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                show.line_write("start_send_port EXCEPTION:\r\n" + e.ToString());

                // close the ipfs session in case of error
                if (ipfs_session != null)
                { ipfs_session.close_session(0); ipfs_session = null; }
                throw e;
            }

            return dotfax_session;
        }

		/// <summary>
		/// accept the remote packets and setup as a client session listening for a data session call
		/// </summary>
        public void set_start_receive_port_callback(DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback)
        {
            this.start_receive_port_callback = start_receive_port_callback;
        }

		/// <summary>
		/// set the ability to receive inbound connections
		/// </summary>
        public void set_receive_state(bool can_receive)
        {
            if (ipfs_client != null)
            { ipfs_client.receive_state = (can_receive ? IPFS_RECEIVE_STATE.INBOUND_SESSIONS : IPFS_RECEIVE_STATE.NONE); }
        }

    } // END OF DOTFAX_COMMUNICATOR CLASS
}
