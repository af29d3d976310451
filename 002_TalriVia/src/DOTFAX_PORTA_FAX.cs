/*
 * Connects a fax engine (PORTA_FAX) to a session and port layer. init creates one port object per
 * configured device and puts each one in both ports and free_ports. It then starts the engine with
 * callbacks for incoming receive sessions, outgoing send sessions and global signals.
 * start_send_port takes a free port, builds the engine's session parameters (translating flag sets
 * and running optional regex filters) and hands the session to the port's thread; the engine then
 * calls start_send_session_callback_func with the same host session. Incoming calls take a free
 * port only when a receive handler is registered. uninit shuts the engine down, waits for its
 * completion callback, and closes the ports.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using porta_fax_dotnet;
using fax_comm_dotnet = TalriVia;

namespace TalriVia
{
	public class DOTFAX_PORTA_FAX
	{
		public PORTA_FAX porta_fax = null;
		/// <summary>
		/// Every port created by init, kept so uninit can close each one.
		/// </summary>
		internal List<DOTFAX_PORTA_FAX_PORT> ports = null;
		/// <summary>
		/// Ports not yet given to a session; both session starters remove the first entry while
		/// holding a lock on this list, so concurrent calls never get the same port.
		/// </summary>
		internal List<DOTFAX_PORTA_FAX_PORT> free_ports = null;
		/// <summary>
		/// Set true at the start of uninit and false at the start of init.
		/// </summary>
		internal bool doing_uninit = false;

		/// <summary>
		/// Both DNIS switches are copied from init's arguments.
		/// </summary>
		internal bool use_diversion_as_dnis = false;
		internal bool use_to_as_dnis = false;
		/// <summary>
		/// Each filter stays null unless init received a non-empty pattern for it; only the two
		/// send filters are applied in this class, inside start_send_port.
		/// </summary>
		internal REGEX_FILTER send_phone_number_regex_filter = null;
		internal REGEX_FILTER send_caller_id_regex_filter = null;
		internal REGEX_FILTER receive_phone_number_regex_filter = null;
		internal REGEX_FILTER receive_caller_id_regex_filter = null;

		/// <summary>
		/// Handles the engine's global signal without looking at the action value: it drains every
		/// pending global debug string, passing each to global_debug_callback with a null session,
		/// until the read returns null.
		/// </summary>
		private void signal_global_action_needed_callback_func(ACTIONS action)
		{
			if(global_debug_callback != null && porta_fax != null)
			{
				string global_debug_data;

				while((global_debug_data = porta_fax.read_global_debug_data()) != null)
					global_debug_callback(null, global_debug_data);
			}
		}

		/// <summary>
		/// Copies flags bit by bit, so any input bit other than T30, T38_IP and MEETME is dropped;
		/// for example T30|MEETME becomes T30|MEET_ME, and zero gives zero.
		/// </summary>
		internal TalriVia.TRANSFER_TYPES fax_comm_to_porta_fax_transfer_types(fax_comm_dotnet.FAX_TRANSFER_TYPES transfer_types)
		{
			TalriVia.TRANSFER_TYPES porta_fax_transfer_types = 0;

			if((transfer_types & fax_comm_dotnet.FAX_TRANSFER_TYPES.T30) != 0)
				porta_fax_transfer_types |= TalriVia.TRANSFER_TYPES.T30;

			if((transfer_types & fax_comm_dotnet.FAX_TRANSFER_TYPES.T38_IP) != 0)
				porta_fax_transfer_types |= TalriVia.TRANSFER_TYPES.T38;

			if((transfer_types & fax_comm_dotnet.FAX_TRANSFER_TYPES.MEETME) != 0)
				porta_fax_transfer_types |= TalriVia.TRANSFER_TYPES.MEET_ME;

			return(porta_fax_transfer_types);
		}

		/// <summary>
		/// Inverse of the mapping above; engine bits without a counterpart here, such as SNIFFER,
		/// are dropped.
		/// </summary>
		internal fax_comm_dotnet.FAX_TRANSFER_TYPES porta_fax_to_fax_comm_transfer_types(TalriVia.TRANSFER_TYPES transfer_types)
		{
			fax_comm_dotnet.FAX_TRANSFER_TYPES fax_comm_transfer_types = 0;

			if((transfer_types & TalriVia.TRANSFER_TYPES.T30) != 0)
				fax_comm_transfer_types |= fax_comm_dotnet.FAX_TRANSFER_TYPES.T30;

			if((transfer_types & TalriVia.TRANSFER_TYPES.T38) != 0)
				fax_comm_transfer_types |= fax_comm_dotnet.FAX_TRANSFER_TYPES.T38_IP;

			if((transfer_types & TalriVia.TRANSFER_TYPES.MEET_ME) != 0)
				fax_comm_transfer_types |= fax_comm_dotnet.FAX_TRANSFER_TYPES.MEETME;

			return(fax_comm_transfer_types);
		}

		/// <summary>
		/// Maps each of the twelve resolution and width bits to the engine bit of the same name;
		/// unlisted bits are dropped and zero stays zero.
		/// </summary>
		internal TalriVia.IMAGE_TYPES fax_comm_to_porta_fax_image_types(fax_comm_dotnet.FAX_IMAGE_TYPES image_types)
		{
			TalriVia.IMAGE_TYPES porta_fax_image_types = 0;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_NORMAL_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.NORMAL_RES_NORMAL_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_A4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.NORMAL_RES_A4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_B4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.NORMAL_RES_B4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_NORMAL_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.FINE_RES_NORMAL_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_A4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.FINE_RES_A4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_B4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.FINE_RES_B4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_NORMAL_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.SUPERFINE_RES_NORMAL_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_A4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.SUPERFINE_RES_A4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_B4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.SUPERFINE_RES_B4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_NORMAL_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.F300_RES_NORMAL_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_A4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.F300_RES_A4_WIDTH;

			if((image_types & fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_B4_WIDTH) != 0)
				porta_fax_image_types |= TalriVia.IMAGE_TYPES.F300_RES_B4_WIDTH;

			return(porta_fax_image_types);
		}

		/// <summary>
		/// Inverse of fax_comm_to_porta_fax_image_types, with the same twelve bits.
		/// </summary>
		internal fax_comm_dotnet.FAX_IMAGE_TYPES porta_fax_to_fax_comm_image_types(TalriVia.IMAGE_TYPES image_types)
		{
			fax_comm_dotnet.FAX_IMAGE_TYPES fax_comm_image_types = 0;

			if((image_types & TalriVia.IMAGE_TYPES.NORMAL_RES_NORMAL_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_NORMAL_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.NORMAL_RES_A4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_A4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.NORMAL_RES_B4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.NORMAL_RES_B4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.FINE_RES_NORMAL_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_NORMAL_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.FINE_RES_A4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_A4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.FINE_RES_B4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.FINE_RES_B4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.SUPERFINE_RES_NORMAL_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_NORMAL_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.SUPERFINE_RES_A4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_A4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.SUPERFINE_RES_B4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.SUPERFINE_RES_B4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.F300_RES_NORMAL_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_NORMAL_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.F300_RES_A4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_A4_WIDTH;

			if((image_types & TalriVia.IMAGE_TYPES.F300_RES_B4_WIDTH) != 0)
				fax_comm_image_types |= fax_comm_dotnet.FAX_IMAGE_TYPES.F300_RES_B4_WIDTH;

			return(fax_comm_image_types);
		}

		/// <summary>
		/// Engine callback for an incoming call; returning 0 accepts the session, and the error
		/// code refuses it.
		/// </summary>
		private UInt32 start_receive_session_callback_func(PORTA_HOST_SESSION porta_host_session, PORTA_FAX_SESSION_PARAMS session_params, out PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback, out PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback)
		{
			DOTFAX_PORTA_FAX_PORT port = null;
			DOTFAX_PORTA_FAX_SESSION dot_fax_session = null;

			lock(free_ports)
			{
				// A port is taken only when one is free and a receive handler is registered, so
				// without a handler every incoming call is refused.
				if(free_ports.Count > 0 && start_receive_port_callback != null)
				{
					port = free_ports[0];
					free_ports.RemoveAt(0);
				}
			}

			if(port != null)
			{
				try
				{
					dot_fax_session = new DOTFAX_PORTA_FAX_SESSION(this, port, porta_host_session, null, null, null);
					// Linking the host session to the wrapper before initialising lets later
					// engine callbacks find the wrapper through app_object.
					porta_host_session.app_object = dot_fax_session;
					dot_fax_session.init_from_porta_fax_session(false, session_params);

					// The handler is copied at call time, so a later
					// set_start_receive_port_callback affects only later calls.
					dot_fax_session.start_receive_port_callback = start_receive_port_callback;

					get_optional_send_t30_frame_callback = new PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK(dot_fax_session.get_optional_send_t30_frame_callback_func);
					signal_action_needed_callback = new PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK(dot_fax_session.signal_action_needed_callback_func);

					dot_fax_session.mode |= DOTFAX_PORTA_FAX_SESSION_MODE.SESSION_STARTED_MASK | DOTFAX_PORTA_FAX_SESSION_MODE.RECEIVING_MASK;
					port.start_session = dot_fax_session;

					// The application accepts by returning true and fills in the session's status,
					// process and debug callbacks; only then is the port thread woken and success
					// returned.
					if(dot_fax_session.start_receive_port_callback(dot_fax_session, out(dot_fax_session.status_changed_callback), out(dot_fax_session.process_callback), out(dot_fax_session.debug_callback)))
					{
						port.thread_event.Set();
						return(0);
					}
				}
				catch
				{
				}
				// Reached when the handler declines or anything above throws; exceptions are
				// swallowed so none reach the engine, and the half-built session is closed.
				if(dot_fax_session != null)
				{
					dot_fax_session.close();
					dot_fax_session = null;
				}
			}

			// The out delegates are cleared before the refusal code is returned.
			porta_host_session = null;
			get_optional_send_t30_frame_callback = null;
			signal_action_needed_callback = null;

			return((UInt32)DOTFAX_MSG_CLASS.DOTFAX_MSG__PENDING_RETURN_ERROR_TO_HOST);
		}

		/// <summary>
		/// Engine callback for an outgoing session; the host session is the one built in
		/// start_send_port, so app_object already holds the wrapper and no port is taken here.
		/// </summary>
		private UInt32 start_send_session_callback_func(PORTA_HOST_SESSION porta_host_session, PORTA_FAX_SESSION_PARAMS session_params, out PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback, out PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback)
		{
			DOTFAX_PORTA_FAX_SESSION dot_fax_session = (DOTFAX_PORTA_FAX_SESSION)porta_host_session.app_object;

			dot_fax_session.mode |= DOTFAX_PORTA_FAX_SESSION_MODE.SESSION_STARTED_MASK;

			get_optional_send_t30_frame_callback = new PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK(dot_fax_session.get_optional_send_t30_frame_callback_func);
			signal_action_needed_callback = new PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK(dot_fax_session.signal_action_needed_callback_func);

			dot_fax_session.init_from_porta_fax_session(true, session_params);

			return(0);
		}

		/// <summary>
		/// Starts an outgoing fax on the first free port and returns its session; if no port is
		/// free, a NO_FREE_PORTS exception is thrown.
		/// </summary>
		public DOTFAX_SESSION start_send_port(DOTFAX_START_SEND_PORT start_send_port, DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback, DOTFAX_PROCESS_CALLBACK process_callback, DOTFAX_DEBUG_CALLBACK debug_callback)
		{
			PORTA_FAX_SESSION_PARAMS session_params = new PORTA_FAX_SESSION_PARAMS();
			PORTA_HOST_SESSION porta_host_session = new PORTA_HOST_SESSION(porta_fax);
			DOTFAX_PORTA_FAX_PORT port = null;
			DOTFAX_PORTA_FAX_SESSION dot_fax_session = null;

			lock(free_ports)
			{
				if(free_ports.Count > 0)
				{
					port = free_ports[0];
					free_ports.RemoveAt(0);
				}
			}

			if(port != null)
			{
				try
				{
					dot_fax_session = new DOTFAX_PORTA_FAX_SESSION(this, port, porta_host_session, status_changed_callback, process_callback, debug_callback);
					// The port's fax_comm record keeps the caller's values as given, while
					// session_params gets the engine-side translations.
					dot_fax_session.mode |= DOTFAX_PORTA_FAX_SESSION_MODE.SENDING_MASK;
					dot_fax_session.port.fax_comm.local_csid = start_send_port.local_csid;
					dot_fax_session.port.fax_comm.sub_address = start_send_port.sub_address;
					dot_fax_session.port.fax_comm.caller_id = start_send_port.caller_id;
					dot_fax_session.port.fax_comm.allowed_send_transfer_types = start_send_port.allowed_transfer_types;
					session_params.allowed_transfer_types = fax_comm_to_porta_fax_transfer_types(start_send_port.allowed_transfer_types);
					// Sniffer mode is added only to the engine's transfer types, not to the
					// recorded allowed_send_transfer_types.
					if(start_send_port.sniffer_mode)
						session_params.allowed_transfer_types |= TalriVia.TRANSFER_TYPES.SNIFFER;
					dot_fax_session.port.fax_comm.allowed_send_image_types = start_send_port.allowed_image_types;
					session_params.allowed_image_types = fax_comm_to_porta_fax_image_types(start_send_port.allowed_image_types);

					// Each array entry is translated separately and copied into unmanaged memory
					// as 32-bit integers; for example three entries need 3 × 4 = 12 bytes, with
					// the length stored alongside.
					if(start_send_port.allowed_image_types_array != null && start_send_port.allowed_image_types_array.Length > 0)
					{
						int[] dot_fax_image_type_array = new int[start_send_port.allowed_image_types_array.Length];

						for(uint index = 0;index < start_send_port.allowed_image_types_array.Length;index++)
							dot_fax_image_type_array[index] = (int)fax_comm_to_porta_fax_image_types(start_send_port.allowed_image_types_array[index]);

						session_params.allowed_image_types_array_length = (UInt32)dot_fax_image_type_array.Length;
						session_params.allowed_image_types_array = Marshal.AllocHGlobal(dot_fax_image_type_array.Length * Marshal.SizeOf(typeof(UInt32)));
						Marshal.Copy(dot_fax_image_type_array, 0, session_params.allowed_image_types_array, dot_fax_image_type_array.Length);
					}

					// The unfiltered number is recorded on fax_comm, while the request URI gets
					// the filtered one when a send filter exists.
					dot_fax_session.port.fax_comm.dial_number = session_params.sip_request_uri_str = start_send_port.dial_number;
					if(send_phone_number_regex_filter != null)
					{
						string error_str;

						session_params.sip_request_uri_str = send_phone_number_regex_filter.run(session_params.sip_request_uri_str, out(error_str));
					}

					session_params.sip_from_uri_str = start_send_port.caller_id;
					if(send_caller_id_regex_filter != null)
					{
						string error_str;

						session_params.sip_from_uri_str = send_caller_id_regex_filter.run(session_params.sip_from_uri_str, out(error_str));
					}
					session_params.sip_user_name_str = start_send_port.sip_user_name_str;
					session_params.sip_password_str = start_send_port.sip_password_str;
					session_params.sip_custom_tags_str = start_send_port.sip_custom_tags_str;

					// Lets start_send_session_callback_func recover this wrapper from the host
					// session.
					porta_host_session.app_object = dot_fax_session;

					// On the port's own thread the send starts immediately; from any other thread
					// the parameters are parked on the session and the port thread is woken to
					// start it. In both paths start_session is assigned before the event is set,
					// so the thread sees it when woken.
					if(port.thread == System.Threading.Thread.CurrentThread)
					{
						port.start_session = dot_fax_session;
						dot_fax_session.start_send_session(session_params);
						port.thread_event.Set();
					}
					else
					{
						dot_fax_session.start_send_session_params = session_params;
						port.start_session = dot_fax_session;
						port.thread_event.Set();
					}
				}
				catch(Exception ex)
				{
					// Once the session object exists its close handles cleanup; before that, only
					// the unmanaged image-type array has been allocated, so it is freed directly.
					if(dot_fax_session != null)
						dot_fax_session.close();
					else
						if(session_params.allowed_image_types_array != IntPtr.Zero)
							Marshal.FreeHGlobal(session_params.allowed_image_types_array);

					throw(ex);
				}
			}
			else
			{
				FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG__NO_FREE_PORTS);
				return(null);
			}

			return(dot_fax_session);
		}

		/// <summary>
		/// Set by the engine's shutdown completion callback; uninit polls it.
		/// </summary>
		private bool shutdown_completion_called = false;
		private void porta_fax_shutdown_completion_callback_func()
		{
			shutdown_completion_called = true;
		}

		/// <summary>
		/// Tears down in a fixed order: the engine is shut down and closed before any port is
		/// closed. Both references are nulled afterwards, so a repeated call skips work already
		/// done.
		/// </summary>
		public void uninit()
		{
			doing_uninit = true;

			if(porta_fax != null)
			{
				shutdown_completion_called = false;

				porta_fax.shutdown_porta_fax(new PORTA_FAX.SHUTDOWN_COMPLETION_CALLBACK(porta_fax_shutdown_completion_callback_func));

				// Blocks in 100 ms steps until the engine reports that shutdown is complete.
				while(shutdown_completion_called == false)
					System.Threading.Thread.Sleep(100);

				porta_fax.close();
				porta_fax = null;
			}

			if(ports != null)
			{
				foreach(DOTFAX_PORTA_FAX_PORT port in ports)
					port.close();

				ports = null;
			}
		}

		/// <summary>
		/// Builds all ports before starting the engine, so a port is free by the time the engine
		/// can deliver an incoming call.
		/// </summary>
		public void init(PORTA_FAX_CONFIG config, PORTA_FAX_INIT_PARAMS init_params, DOTFAX_DEBUG_CALLBACK global_debug_callback, bool use_diversion_as_dnis, bool use_to_as_dnis, string send_phone_number_filter_str, string send_caller_id_filter_str, string receive_phone_number_filter_str, string receive_caller_id_filter_str)
		{
			doing_uninit = false;
			this.use_diversion_as_dnis = use_diversion_as_dnis;
			this.use_to_as_dnis = use_to_as_dnis;
			ports = new List<DOTFAX_PORTA_FAX_PORT>();
			free_ports = new List<DOTFAX_PORTA_FAX_PORT>();
			this.global_debug_callback = global_debug_callback;

			// The port count is the sum of the three device counts; for example 2 send, 3 receive
			// and 1 combined device give six ports, numbered 1 to 6, each opened and placed in
			// both lists.
			for(int port_index = 0;port_index < config.config_unmanaged.send_device_count + config.config_unmanaged.receive_device_count + config.config_unmanaged.send_and_receive_device_count;port_index++)
			{
				DOTFAX_PORTA_FAX_PORT dot_fax_port = new DOTFAX_PORTA_FAX_PORT(port_index + 1, this);
				dot_fax_port.open();
				ports.Add(dot_fax_port);
				free_ports.Add(dot_fax_port);
			}
			// An empty or null pattern leaves that filter as it was.
			if(!string.IsNullOrEmpty(send_phone_number_filter_str))
				send_phone_number_regex_filter = new REGEX_FILTER(send_phone_number_filter_str);
			if(!string.IsNullOrEmpty(send_caller_id_filter_str))
				send_caller_id_regex_filter = new REGEX_FILTER(send_caller_id_filter_str);
			if(!string.IsNullOrEmpty(receive_phone_number_filter_str))
				receive_phone_number_regex_filter = new REGEX_FILTER(receive_phone_number_filter_str);
			if(!string.IsNullOrEmpty(receive_caller_id_filter_str))
				receive_caller_id_regex_filter = new REGEX_FILTER(receive_caller_id_filter_str);

			porta_fax = new PORTA_FAX();

			try
			{
				// The engine gets the receive, send and global-signal callbacks here; if this
				// throws, uninit releases the engine and the opened ports before the exception is
				// rethrown.
				porta_fax.init_porta_fax(config, init_params, new PORTA_FAX.START_RECEIVE_SESSION_CALLBACK(start_receive_session_callback_func), new PORTA_FAX.START_SEND_SESSION_CALLBACK(start_send_session_callback_func), new PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK(signal_global_action_needed_callback_func));
			}
			catch(Exception ex)
			{
				uninit();

				throw(ex);
			}
		}

		/// <summary>
		/// Registers the handler that accepts or declines incoming calls; it can be set before or
		/// after init, because it is read at each incoming call.
		/// </summary>
		public void set_start_receive_port_callback(DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback)
		{
			this.start_receive_port_callback = start_receive_port_callback;
		}

		DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback = null;
		/// <summary>
		/// Receives the engine's global debug text, always with a null session.
		/// </summary>
		DOTFAX_DEBUG_CALLBACK global_debug_callback = null;
	}
}
