/*
 * Keeps a pool of fax ports drawn from three backends (a porta fax object, locally loaded direct
 * drivers and a net client), hands free ports to outgoing sends and incoming sessions, and loads
 * and unloads the backends on background threads. init resets the shared lists and starts
 * load_client_thread_proc, which creates every backend's ports and reports through
 * init_done_callback; uninit clears the receive hooks and starts unload_client_thread_proc, which
 * reports through the same field. Each backend's ports sit in one of three free lists by
 * capability (send only, send and receive, receive only). start_send and the receive callbacks
 * take a port off its list under a lock on the class type, then on the port. The app calls
 * set_send_receive_ready after init to wire incoming faxes to its own callback.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;


namespace TalriVia
{
	public static class DOTFAX_COMMUNICATOR
	{
		internal static DOTFAX_NET_COMMUNICATOR net_client = null;
		internal static DOTFAX_DIRECT direct = null;
		public static DOTFAX_PORTA_FAX dotfax_porta_fax = null;

		/// <summary>
		/// All ports of every backend. add_port_to_lists appends to it during loading, and
		/// init_success rebuilds it grouped by capability once loading succeeds.
		/// </summary>
		public static LinkedList<DOTFAX_COMMUNICATOR_PORT> port_list;

		/// <summary>
		/// Free ports that can send. start_send and a receive on a FAX_OUT port decrement it; a
		/// refused receive adds the port back.
		/// </summary>
		public static int available_send_port_count;

		/// <summary>
		/// Set by init before any work starts and cleared once load fails or unload ends, so a
		/// second init throws until then.
		/// </summary>
		static bool running = false; 

		/// <summary>
		/// Loaded direct drivers. Each is added before its init runs, so cleanup also uninitialises
		/// a driver whose init failed.
		/// </summary>
		static List<DOTFAX_COMMUNICATOR_DRIVER> driver_list = null;
		static DOTFAX_COMMUNICATOR_INIT_OUTPUT_CALLBACK init_output_callback;
		static DOTFAX_COMMUNICATOR_INIT_DONE_CALLBACK init_done_callback;

		/// <summary>
		/// Settings from the last init; the load thread and create_net_port read it.
		/// </summary>
		internal static DOTFAX_COMMUNICATOR_SETTINGS settings = null;
		internal static XmlNode ipfs_cfg_node = null;
		static string[] driver_names_to_load;
		static PORTA_FAX_INIT_PARAMS porta_fax_init_params = null;

		/// <summary>
		/// App hook for incoming faxes; while it is null, every receive attempt from any backend is
		/// declined.
		/// </summary>
		static DOTFAX_COMMUNICATOR_START_RECEIVE_CALLBACK start_receive_callback = null;

		internal static DOTFAX_COMMUNICATOR_AVAILABLE_SEND_PORTS_CALLBACK available_send_ports_callback = null;

		/// <summary>
		/// Reads four bytes at offset with BitConverter's machine byte order and swaps them; on a
		/// little-endian machine, bytes 00 00 01 02 read as 0x02010000 and come back as 0x00000102
		/// (258).
		/// </summary>
		internal static uint get_reversed_dword_from_buffer(byte[] buffer, uint offset)
		{
			return reverse_dword(BitConverter.ToUInt32(buffer, (int)offset));
		}

		/// <summary>
		/// Reverses the byte order of a 32-bit value, e.g. 0x11223344 becomes 0x44332211: each byte
		/// is masked and shifted to the mirrored position.
		/// </summary>
		internal static uint reverse_dword(uint dword_to_reverse)
		{
			return (dword_to_reverse >> 24)
					 | ((dword_to_reverse & 0x00FF0000) >> 8)
					 | ((dword_to_reverse & 0x0000FF00) << 8)
					 | (dword_to_reverse << 24);
		}

		/// <summary>
		/// Returns the first port in linked_list whose driver and device names match the request; a
		/// null or empty desired name matches any port. The caller still has to remove the returned
		/// port from its own free list.
		/// </summary>
		static DOTFAX_COMMUNICATOR_PORT find_send_port(DOTFAX_START_SEND_PORT start_send_port, LinkedList<DOTFAX_COMMUNICATOR_PORT> linked_list)
		{
			foreach (DOTFAX_COMMUNICATOR_PORT port in linked_list)
			{

				if ((start_send_port.desired_driver_name == null) || (start_send_port.desired_driver_name == string.Empty) || (start_send_port.desired_driver_name == port.driver_name))
				{
					if ((start_send_port.desired_device_name == null) || (start_send_port.desired_device_name == string.Empty) || (start_send_port.desired_device_name == port.port_name))
					{
						// A direct port is also tracked in the direct backend's own free list. It
						// is skipped while a session is bound to it, and otherwise removed there
						// so that backend cannot hand it out too. Locks go free list first, then
						// port.
						if (port.direct_port != null)
						{
							lock (direct.send_capable_free_list)
							{
								lock (port.direct_port)
								{
									if (port.direct_port.direct_session != null)
										continue;
									LinkedListNode<DOTFAX_DIRECT_PORT> remove_node;
									remove_node = direct.send_capable_free_list.Find(port.direct_port);
									direct.send_capable_free_list.Remove(remove_node);
								}
							}
						}
						return port;


					}
				}
			}
			return null;
		}

		public static void start_send(object app_object,
								DOTFAX_START_SEND_PORT start_send_port,
								DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback,
								DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback,
								DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback,
								DOTFAX_COMMUNICATOR_START_SEND_PAGE_CALLBACK start_send_page_callback,
								DOTFAX_COMMUNICATOR_READ_SEND_HEADER_IMAGE_CALLBACK read_send_header_image_callback,
								DOTFAX_COMMUNICATOR_READ_SEND_PAGE_IMAGE_CALLBACK read_send_page_image_callback,
								out DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port)
		{
			
			// JBIG_FINE is masked out of the allowed image types when the library reports no JBIG
			// support.
			if (!DOTFAX_W32.is_jbig_supported())
				start_send_port.allowed_image_types &= ~FAX_IMAGE_TYPES.JBIG_FINE;

			DOTFAX_COMMUNICATOR_PORT port;
			// The class-type lock serialises port selection against the receive callbacks, so no
			// port is given to two jobs.
			lock (typeof(DOTFAX_COMMUNICATOR))
			{
				//first dibs to the porta fax always
				if ((port = find_send_port(start_send_port, porta_fax_linked_lists.send_only_capable_free_list)) == null)
					if ((port = find_send_port(start_send_port, direct_linked_lists.send_only_capable_free_list)) == null)
						if ((port = find_send_port(start_send_port, net_linked_lists.send_only_capable_free_list)) == null)
							if ((port = find_send_port(start_send_port, porta_fax_linked_lists.send_and_receive_capable_free_list)) == null)
								if ((port = find_send_port(start_send_port, direct_linked_lists.send_and_receive_capable_free_list)) == null)
									if ((port = find_send_port(start_send_port, net_linked_lists.send_and_receive_capable_free_list)) == null)
										FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOT_FAX_MSG_SEND_PORT_NOT_FOUND);

				available_send_port_count--;
				// Taking the port out of its capability list keeps later sends and receives from
				// picking it; capable_free_list_node is the node add_port_to_lists stored for
				// this.
				port.capable_free_list.Remove(port.capable_free_list_node);

				lock (port)
				{
					port.app_object = app_object;
					port.mode |= DOTFAX_COMMUNICATOR_PORT_MODE.SENDING;

					dotfax_communicator_port = port;
				}

			}


			// Runs after the class lock is released; progress and completion come back through the
			// supplied callbacks rather than through this method.
			port.start_send(start_send_port,
							status_changed_callback,
							fax_done_callback,
							debug_callback,
							start_send_page_callback,
							read_send_header_image_callback,
							read_send_page_image_callback);
			return;   //dotfax_communicator will call back from another thread
		}

		/// <summary>
		/// Finds the port whose direct port is bound to this exact session object, compared by
		/// reference. Every port in the list needs a non-null direct_port, so this is only used
		/// with the direct backend's lists.
		/// </summary>
		static DOTFAX_COMMUNICATOR_PORT get_port_for_direct_session(LinkedList<DOTFAX_COMMUNICATOR_PORT> linked_list, DOTFAX_SESSION direct_session)
		{
			foreach (DOTFAX_COMMUNICATOR_PORT port in linked_list)
			{
				if (Object.ReferenceEquals(port.direct_port.direct_session, direct_session))
					return port;
			}
			return null;
		}

		/// <summary>
		/// Shared body of the three backend receive hooks. It reserves a free port for the incoming
		/// session, asks the app whether to accept, and either starts the port's receive or puts
		/// the port back. It returns true only when the port's receive was started.
		/// </summary>
		static bool start_receive_port_callback(DOTFAX_COMMUNICATOR_LINKED_LISTS linked_lists,
												DOTFAX_SESSION session,
												out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
												out DOTFAX_PROCESS_CALLBACK process_callback,
												out DOTFAX_DEBUG_CALLBACK debug_callback)
		{
			DOTFAX_COMMUNICATOR_PORT port = null;
			lock (typeof(DOTFAX_COMMUNICATOR))
			{
				// The outs are set first so every early false return leaves them null.
				status_changed_callback = null;
				process_callback = null;
				debug_callback = null;
				if (start_receive_callback == null)
					return false;
			   
				// The direct lists are recognised by reference. A direct session can only use the
				// port bound to it, while the other backends take the first free port,
				// receive-only before send-and-receive.
				if (linked_lists == direct_linked_lists) //need a port that was linked to this direct dotfax session
				{
					if ((port = get_port_for_direct_session(linked_lists.receive_only_capable_free_list, session)) == null)
						if ((port = get_port_for_direct_session(linked_lists.send_and_receive_capable_free_list, session)) == null)
							return false;
				}

				else
				{
					LinkedListNode<DOTFAX_COMMUNICATOR_PORT> node;

					if ((node = linked_lists.receive_only_capable_free_list.First) == null)
						if ((node = linked_lists.send_and_receive_capable_free_list.First) == null)
							return false;
					port = node.Value;
				}
				lock (port)
				{
					port.capable_free_list.Remove(port.capable_free_list_node);
					// A send-capable port stops counting as free for sending while it receives;
					// e.g. a send-and-receive net port drops the count from 3 to 2.
					if ((port.mode & DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT) != 0)
						available_send_port_count--;
					port.mode |= DOTFAX_COMMUNICATOR_PORT_MODE.RECEIVING;
					port.session = session;
				}
			}

			// The app's decision is made outside the class lock; the port stays reserved while it
			// decides.
			port.dotfax_port = session.port; 
			if (!start_receive_callback(port,
									   out port.app_object,
									   out port.accept_receive,
									   out port.status_changed_callback,
									   out port.fax_done_callback,
									   out port.debug_callback,
									   out port.start_receive_page_callback,
									   out port.write_receive_page_image_callback))
			{
				// Refused: the session binding and RECEIVING flag are undone. If the port is in no
				// list (node.List is null), it is re-inserted and the send count restored, e.g.
				// from 2 back to 3.
				port.session = null;
				port.dotfax_port = null;
				lock (typeof(DOTFAX_COMMUNICATOR))
				{
					lock (port)
					{
						port.mode &= ~DOTFAX_COMMUNICATOR_PORT_MODE.RECEIVING;
						if (port.capable_free_list_node.List == null)
						{
							port.insert_in_capable_list();
							if ((port.mode & DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT) != 0)
								available_send_port_count++;
						}
					}
				}
				return false;
			}
				port.start_receive(session,
								  out status_changed_callback,
								  out process_callback,
								  out debug_callback);
			return true;
		}

		/// <summary>
		/// Wrappers of this form bind one backend's lists to the shared receive logic so each
		/// backend gets a delegate of the plain DOTFAX_START_RECEIVE_PORT_CALLBACK shape.
		/// </summary>
		static bool direct_start_receive_port_callback_func(DOTFAX_SESSION session,
													out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
													out DOTFAX_PROCESS_CALLBACK process_callback,
													out DOTFAX_DEBUG_CALLBACK debug_callback)
		{
			
			return start_receive_port_callback(direct_linked_lists,session, out status_changed_callback, out process_callback, out debug_callback);
			
		}

		static bool porta_fax_start_receive_port_callback_func(DOTFAX_SESSION session,
															out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
															out DOTFAX_PROCESS_CALLBACK process_callback,
															out DOTFAX_DEBUG_CALLBACK debug_callback)
		{
			return start_receive_port_callback(porta_fax_linked_lists, session, out status_changed_callback, out process_callback, out debug_callback);
		}

		static bool net_client_start_receive_port_callback_func(DOTFAX_SESSION session,
													out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
													out DOTFAX_PROCESS_CALLBACK process_callback,
													out DOTFAX_DEBUG_CALLBACK debug_callback)
		{

			return start_receive_port_callback(net_linked_lists, session, out status_changed_callback, out process_callback, out debug_callback);

		}

		/// <summary>
		/// Stores the app's hooks and gives each loaded backend a receive hook, or null when
		/// start_receive_callback is null so no backend offers incoming sessions. uninit calls this
		/// with two nulls for that reason.
		/// </summary>
		public static void set_send_receive_ready(DOTFAX_COMMUNICATOR_START_RECEIVE_CALLBACK start_receive_callback,
												 DOTFAX_COMMUNICATOR_AVAILABLE_SEND_PORTS_CALLBACK available_send_ports_callback)
		{
			DOTFAX_COMMUNICATOR.start_receive_callback = start_receive_callback;
			DOTFAX_COMMUNICATOR.available_send_ports_callback = available_send_ports_callback;

			if (direct != null)
				direct.start_receive_port_callback = (start_receive_callback != null) ? new DOTFAX_START_RECEIVE_PORT_CALLBACK(direct_start_receive_port_callback_func) : null;
			if (dotfax_porta_fax != null)
				dotfax_porta_fax.set_start_receive_port_callback((start_receive_callback != null) ? new DOTFAX_START_RECEIVE_PORT_CALLBACK(porta_fax_start_receive_port_callback_func) : null);

			if (net_client != null)
			{
				net_client.set_start_receive_port_callback((start_receive_callback != null) ? new DOTFAX_START_RECEIVE_PORT_CALLBACK(net_client_start_receive_port_callback_func) : null);
			 
				// The net client is also told directly whether receiving is on, besides getting
				// the hook.
				net_client.set_receive_state(start_receive_callback != null);
			}
 
			// If sending ports are already free, the app is told at once, so it can start sending
			// without waiting for a later event.
			if ((available_send_port_count > 0) && available_send_ports_callback != null)
				available_send_ports_callback();
		}

		/// <summary>
		/// Matches the unmanaged display callback signature used for driver init and uninit; only
		/// message_str is forwarded to the current output callback, and the pointer, type and
		/// wparam are dropped.
		/// </summary>
		internal static void init_overlay_display_proc_unmanaged(IntPtr app_void_ptr, uint message_type, string message_str, uint wparam)
		{
			init_output_callback(message_str);
		}

		static void dotfax_direct_init_output_callback(string str)
		{
			init_output_callback(str);
		}

		/// <summary>
		/// Registers a new port: appends it to port_list, numbers it by its 1-based position there,
		/// and files its reusable list node in the free list matching its FAX_IN/FAX_OUT bits. A
		/// mode with neither bit is rejected through throw_fb_exception.
		/// </summary>
		static void add_port_to_lists(DOTFAX_COMMUNICATOR_PORT port, DOTFAX_COMMUNICATOR_LINKED_LISTS linked_lists)
		{
			port_list.AddLast(port);
			port.channel_number = port_list.Count;
			port.capable_free_list_node = new LinkedListNode<DOTFAX_COMMUNICATOR_PORT>(port);

			if ((port.mode & (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT)) == 0)
				FB_EXCEPTION.throw_fb_exception("Cant have a port that is not set for send or receive");
			else if ((port.mode & (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT))
												== (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT))
			{
				// Both bits set, e.g. FAX_IN | FAX_OUT, puts the port in the send-and-receive
				// list; a single bit picks the send-only or receive-only list.
				port.capable_free_list = linked_lists.send_and_receive_capable_free_list;
			}
			else if ((port.mode & (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT))
												== DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT)
			{
				port.capable_free_list = linked_lists.send_only_capable_free_list;
			}
			else if ((port.mode & (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT))
												== DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN)
			{
				port.capable_free_list = linked_lists.receive_only_capable_free_list;
			}
			port.capable_free_list.AddLast(port.capable_free_list_node);

		}

		/// <summary>
		/// Names porta fax ports by number, e.g. 7 becomes "PF_0007", and opens them on the shared
		/// porta fax object with no direct port and no debug output.
		/// </summary>
		static DOTFAX_COMMUNICATOR_PORT create_porta_fax_port(DOTFAX_COMMUNICATOR_PORT_MODE mode, int port_number)
		{
			string port_name_str;
			port_name_str = String.Format("PF_{0:D4}",port_number);
			DOTFAX_COMMUNICATOR_PORT port = new DOTFAX_COMMUNICATOR_PORT();
			port.open(mode,
					  null,
					  dotfax_porta_fax,
					  "PORTA_FAX",
					  port_name_str,
					  null);
			return port;

		}

		/// <summary>
		/// Builds a net port named e.g. "NET_PORT_0003". Debug output goes to the console or a file
		/// when the setting is "CONSOLE" or "FILE" (case-insensitive); any other value, null
		/// included, means LOG, and then the SHOW object is created but never opened.
		/// </summary>
		static DOTFAX_COMMUNICATOR_PORT create_net_port(DOTFAX_COMMUNICATOR_PORT_MODE mode, int port_number)
		{
			SHOW_TYPE_AND_MODE show_type;
			string port_name_str;
			port_name_str = String.Format("NET_PORT_{0:D4}",port_number);
			if (String.Compare(settings.net_settings.debug_show_output_str, "CONSOLE", true) == 0)
				show_type = SHOW_TYPE_AND_MODE.SHOW_TYPE_CONSOLE;
			else if (String.Compare(settings.net_settings.debug_show_output_str, "FILE", true) == 0)
				show_type = SHOW_TYPE_AND_MODE.SHOW_TYPE_FILE;
			else
				show_type = SHOW_TYPE_AND_MODE.SHOW_TYPE_LOG;
			SHOW show = new SHOW();
			if (show_type != SHOW_TYPE_AND_MODE.SHOW_TYPE_LOG)
			{
				// A file target is named after the port with a ".dbg" extension in the configured
				// folder; the header gives the current UTC time in RFC 1123 ("r") form.
				show.open(show_type,
						  SHOW_SUBSYS.SHOW_SUBSYS_FAX_NET_CLIENT,
						  settings.net_settings.debug_show_file_path,
						  port_name_str + ".dbg",
						  port_name_str,
						  SHOW_FORMAT.SHOW_FORMAT_DEFAULT);
				show.write_line(DateTime.UtcNow.ToString("r"));
				show.write_line("DotFax Net Client debug for {0}", port_name_str);
				show.change_mode(SHOW_TYPE_AND_MODE.SHOW_MODE_STANDARD);
			}
			DOTFAX_COMMUNICATOR_PORT port = new DOTFAX_COMMUNICATOR_PORT();
			port.open(mode,
					  null,
					  null,
					  "IPFS",
					  port_name_str,
					  show);
			return port;

		}



		/// <summary>
		/// Skipped when the net client is turned off or no net settings exist. Port numbers run on
		/// across the three groups: with 2 send, 1 send-and-receive and 2 receive ports, numbers 1
		/// and 2 send, 3 does both, 4 and 5 receive, and the client is opened with 3
		/// receive-capable channels.
		/// </summary>
		static void init_net_client()
		{
			DOTFAX_COMMUNICATOR_NET_SETTINGS net = settings.net_settings;

			if (!settings.use_net_client || net == null)
				return;
			net_client = new DOTFAX_NET_COMMUNICATOR();
			net_client.open(net.receive_port_count + net.send_and_receive_port_count, DOTFAX_COMMUNICATOR.ipfs_cfg_node);

			for (int i = 1; i <= net.send_port_count; i++)
			{

				DOTFAX_COMMUNICATOR_PORT port;
				port = create_net_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT, i);
				add_port_to_lists(port, net_linked_lists);
			}
			for (int i = 1; i <= net.send_and_receive_port_count; i++)
			{

				DOTFAX_COMMUNICATOR_PORT port;
				port = create_net_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN |
									   DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT,
									   net.send_port_count + i);
				add_port_to_lists(port, net_linked_lists);
			}
			for (int i = 1; i <= net.receive_port_count; i++)
			{

				DOTFAX_COMMUNICATOR_PORT port;
				port = create_net_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN,
									   net.send_port_count + net.send_and_receive_port_count + i);
				add_port_to_lists(port, net_linked_lists);
			}
		}

		static void copy_list(LinkedList<DOTFAX_COMMUNICATOR_PORT> list_to_copy)
		{
			foreach (DOTFAX_COMMUNICATOR_PORT port in list_to_copy)
			{
				port_list.AddLast(port);
			}
		}

		/// <summary>
		/// Rebuilds port_list grouped by capability (send only, send and receive, receive only),
		/// each group in porta fax, direct, net order. It then reports success with a null error.
		/// Channel numbers set earlier by add_port_to_lists are not recomputed.
		/// </summary>
		static void init_success()
		{
			port_list = new LinkedList<DOTFAX_COMMUNICATOR_PORT>();
			copy_list(porta_fax_linked_lists.send_only_capable_free_list);
			copy_list(direct_linked_lists.send_only_capable_free_list);
			copy_list(net_linked_lists.send_only_capable_free_list);

			copy_list(porta_fax_linked_lists.send_and_receive_capable_free_list);
			copy_list(direct_linked_lists.send_and_receive_capable_free_list);
			copy_list(net_linked_lists.send_and_receive_capable_free_list);

			copy_list(porta_fax_linked_lists.receive_only_capable_free_list);
			copy_list(direct_linked_lists.receive_only_capable_free_list);
			copy_list(net_linked_lists.receive_only_capable_free_list);
			init_done_callback(null);
		}

		/// <summary>
		/// Runs on its own thread from uninit. It closes each port and a net port's debug output,
		/// then shuts down the net client, direct layer and drivers, and porta fax. Failures from
		/// the net client are swallowed; any other exception ends the unload and is passed to
		/// init_done_callback as an error.
		/// </summary>
		static void unload_client_thread_proc()
		{
			DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK init_overlay_display_proc_unmanaged_callback = new DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK(init_overlay_display_proc_unmanaged);
			
			try
			{

				foreach (DOTFAX_COMMUNICATOR_PORT port in port_list)
				{
					port.close();
					if (port.is_net_port)
					{
						port.show.close();
					}
				}
				if (net_client != null)
				{
					try { net_client.close(); }
					catch { }
					net_client = null;
				}
				// The direct layer exists only when drivers were loaded, so it is shut down only
				// in that case, before the drivers it runs on.
				if ((driver_list != null) && (driver_list.Count > 0))
				{
					direct.uninit_dotfax_direct();
					direct = null;
					foreach (DOTFAX_COMMUNICATOR_DRIVER driver in driver_list)
					{
						driver.uninit(init_overlay_display_proc_unmanaged_callback);
					}
				}
				driver_list = null;
				if (dotfax_porta_fax != null)
				{
					dotfax_porta_fax.uninit();
					dotfax_porta_fax = null;
				}
				running = false;
				init_done_callback(null);
			}

			catch (Exception exception)
			{
				running = false;
				FB_ERROR error = DOTFAX.get_fb_error_from_exception(exception);
				init_done_callback(error);
			}
		}

		internal static DOTFAX_COMMUNICATOR_GLOBAL_DEBUG_CALLBACK global_debug_callback;

		/// <summary>
		/// Adapts the porta fax debug callback to the app's global one, dropping the session
		/// argument.
		/// </summary>
		static void global_debug_callback_func(DOTFAX_SESSION session, string debug_str)
		{
			global_debug_callback(debug_str);
		}

		/// <summary>
		/// Runs on its own thread from init. It brings up the net client, the porta fax ports and
		/// the direct drivers in that order, then calls init_success. Any exception shuts down
		/// whatever was opened and reports the error.
		/// </summary>
		static void load_client_thread_proc()
		{
			int i;
			
			try
			{
				init_net_client();

				// The porta fax backend is set up only when it is enabled and both its config and
				// init params are present. Its ports are numbered across the send,
				// send-and-receive and receive groups the same way as net ports.
				if (settings.use_porta_fax && settings.porta_fax_config != null && porta_fax_init_params != null)
				{
					dotfax_porta_fax = new DOTFAX_PORTA_FAX();
					dotfax_porta_fax.init(settings.porta_fax_config, porta_fax_init_params,
											(global_debug_callback != null) ? new DOTFAX_DEBUG_CALLBACK(global_debug_callback_func) : null,
											settings.use_diversion_as_dnis, settings.use_to_as_dnis,
											settings.send_phone_number_filter_str, settings.send_caller_id_filter_str,
											settings.receive_phone_number_filter_str, settings.receive_caller_id_filter_str);

					for (i = 1; i <= settings.porta_fax_config.config_unmanaged.send_device_count; i++)
					{
						DOTFAX_COMMUNICATOR_PORT port;
						port = create_porta_fax_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT, i);
						add_port_to_lists(port,porta_fax_linked_lists);
					}
					for (i = 1; i <= settings.porta_fax_config.config_unmanaged.send_and_receive_device_count; i++)
					{

						DOTFAX_COMMUNICATOR_PORT port;
						port = create_porta_fax_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN |
													 DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT,
													 (int)settings.porta_fax_config.config_unmanaged.send_device_count + i);
						add_port_to_lists(port, porta_fax_linked_lists);
					}
					for (i = 1; i <= settings.porta_fax_config.config_unmanaged.receive_device_count; i++)
					{

						DOTFAX_COMMUNICATOR_PORT port;
						port = create_porta_fax_port(DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN,
													 (int)(settings.porta_fax_config.config_unmanaged.send_device_count + settings.porta_fax_config.config_unmanaged.send_and_receive_device_count + i));
						add_port_to_lists(port, porta_fax_linked_lists);
					}

				}
				if (driver_names_to_load != null && driver_names_to_load.Length > 0)
				{
					DOTFAX_COMMUNICATOR_DRIVER driver;
					DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK init_overlay_display_proc_unmanaged_callback;

					init_overlay_display_proc_unmanaged_callback = new DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK(init_overlay_display_proc_unmanaged);

					driver_list = new List<DOTFAX_COMMUNICATOR_DRIVER>();
					foreach (string driver_name in driver_names_to_load)
					{
						driver = new DOTFAX_COMMUNICATOR_DRIVER(driver_name);
						driver_list.Add(driver);
						driver.init(init_overlay_display_proc_unmanaged_callback);
						// A non-zero low byte of the driver's init return value is treated as
						// failure, and the whole value is wrapped in an FB_ERROR and raised,
						// ending the load.
						if ((driver.init_overlay_return_value & 0xFF) != 0)
							FB_EXCEPTION.throw_fb_exception(new FB_ERROR(driver.init_overlay_return_value));
					}

					direct = new DOTFAX_DIRECT();
					// The direct layer is initialised only after every driver loaded without
					// error, and its ports then become communicator ports.
					direct.init_dotfax_direct(dotfax_direct_init_output_callback, driver_names_to_load);
					foreach (DOTFAX_DIRECT_PORT direct_port in direct.ports)
					{
						DOTFAX_COMMUNICATOR_PORT_MODE port_mode = 0;
						// The device's SEND bit maps to FAX_OUT and RECEIVE to FAX_IN; a device
						// with neither makes add_port_to_lists reject it, which fails the whole
						// load.
						if (((byte)direct_port.port.device.fax_device.mode & (byte)DOTFAX_PORT_MODE.DOTFAX_PORT_MODE_SEND) != 0)
							port_mode |= DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT;
						if (((byte)direct_port.port.device.fax_device.mode & (byte)DOTFAX_PORT_MODE.DOTFAX_PORT_MODE_RECEIVE) != 0)
							port_mode |= DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN;

						DOTFAX_COMMUNICATOR_PORT port = new DOTFAX_COMMUNICATOR_PORT();
						port.open(port_mode,
								  direct_port,
								  null,
								  direct_port.port.device.driver_name,
								  direct_port.port.device.fax_device.fax_device_name,
								  direct_port.show);
						add_port_to_lists(port, direct_linked_lists);

					}
				}
				init_success();
			}
			catch (Exception exception)
			{
				FB_ERROR error = DOTFAX.get_fb_error_from_exception(exception);
				// uninit returns at once while running is false, so what the load opened is shut down
				// here; doing_uninit lets the direct port threads leave so that close can join them.
				DOTFAX.doing_uninit = true;
				DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK cleanup_callback = new DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK(init_overlay_display_proc_unmanaged);
				// Every shutdown step is wrapped on its own so one failing step does not stop the
				// rest. port_list at this point holds the ports add_port_to_lists registered.
				try
				{
					foreach (DOTFAX_COMMUNICATOR_PORT port in port_list)
					{
						port.close();
						if (port.is_net_port)
							port.show.close();
					}
				}
				catch { }
				if (net_client != null)
				{
					try { net_client.close(); }
					catch { }
					net_client = null;
				}
				if (direct != null)
				{
					try { direct.uninit_dotfax_direct(); }
					catch { }
					direct = null;
				}
				if (driver_list != null)
				{
					foreach (DOTFAX_COMMUNICATOR_DRIVER driver in driver_list)
					{
						try { driver.uninit(cleanup_callback); }
						catch { }
					}
					driver_list = null;
				}
				if (dotfax_porta_fax != null)
				{
					try { dotfax_porta_fax.uninit(); }
					catch { }
					dotfax_porta_fax = null;
				}
				running = false;
				init_done_callback(error);
			}
		}

		/// <summary>
		/// Returns once the unload thread is started, or at once when nothing is running; in that
		/// case uninit_done_callback(null) runs synchronously.
		/// </summary>
		public static void uninit(DOTFAX_COMMUNICATOR_INIT_OUTPUT_CALLBACK uninit_output_callback,
									 DOTFAX_COMMUNICATOR_INIT_DONE_CALLBACK uninit_done_callback)
		{

			try
			{
				if (!running)
				{
					uninit_done_callback(null);
					return;
				}
				// The shared callback fields are replaced so the unload thread reports to the
				// callers of uninit rather than of init.
				init_output_callback = uninit_output_callback;
				init_done_callback = uninit_done_callback;

				DOTFAX.doing_uninit = true;  //so callbacks will not do too much

				DOTFAX_COMMUNICATOR.set_send_receive_ready(null, null);  //no more incoming faxes

				new Thread(unload_client_thread_proc).Start();
			}

			catch (Exception exception)
			{
				FB_ERROR error = DOTFAX.get_fb_error_from_exception(exception);
				running = false;
				uninit_done_callback(error);
			}
		}

		/// <summary>
		/// Starts loading and returns; the result arrives later through init_done_callback,
		/// normally from the load thread. It throws if a previous init has not yet finished
		/// unloading or failing.
		/// </summary>
		public static void init(DOTFAX_COMMUNICATOR_INIT_OUTPUT_CALLBACK init_output_callback,
								DOTFAX_COMMUNICATOR_INIT_DONE_CALLBACK init_done_callback,
								DOTFAX_COMMUNICATOR_SETTINGS settings,
								PORTA_FAX_INIT_PARAMS porta_fax_init_params,
								DOTFAX_COMMUNICATOR_GLOBAL_DEBUG_CALLBACK global_debug_callback,
								XmlNode ipfs_cfg_node)
		{
			if (running)
				throw new Exception("Dotfax Communicator already running");
			running = true;
			DOTFAX_COMMUNICATOR.init_output_callback = init_output_callback;
			DOTFAX_COMMUNICATOR.init_done_callback = init_done_callback;
			DOTFAX_COMMUNICATOR.settings = settings;
			DOTFAX_COMMUNICATOR.ipfs_cfg_node = ipfs_cfg_node;
			DOTFAX_COMMUNICATOR.porta_fax_init_params = porta_fax_init_params;
			DOTFAX_COMMUNICATOR.global_debug_callback = global_debug_callback;

			// Clears the flag a previous uninit or failed load left set.
			DOTFAX.doing_uninit = false;

			// Direct drivers are loaded only when load_and_use_direct_drivers is set; otherwise
			// the driver step of the load thread is skipped.
			if (settings.load_and_use_direct_drivers)
				driver_names_to_load = settings.driver_names_to_load;
			else
				driver_names_to_load = null;

			try
			{
				DOTFAX_W32.is_jbig_supported(); //just to force the dll to be loaded during initialization
				// Fresh lists and a zero send count are set before the load thread starts, since
				// that thread and later callers all use them.
				port_list = new LinkedList<DOTFAX_COMMUNICATOR_PORT>();
				direct_linked_lists = new DOTFAX_COMMUNICATOR_LINKED_LISTS();
				net_linked_lists = new DOTFAX_COMMUNICATOR_LINKED_LISTS();
				porta_fax_linked_lists = new DOTFAX_COMMUNICATOR_LINKED_LISTS();
				available_send_port_count = 0;

				new Thread(load_client_thread_proc).Start();
			}
			catch (Exception exception)
			{
				FB_ERROR error = DOTFAX.get_fb_error_from_exception(exception);

				running=false;
				init_done_callback(error);
			}
		}

		/// <summary>
		/// One set of capability free lists per backend, replaced by each init;
		/// start_receive_port_callback compares against direct_linked_lists by reference to pick
		/// its matching rule.
		/// </summary>
		static DOTFAX_COMMUNICATOR_LINKED_LISTS direct_linked_lists=null;
		static DOTFAX_COMMUNICATOR_LINKED_LISTS net_linked_lists=null;
		static DOTFAX_COMMUNICATOR_LINKED_LISTS porta_fax_linked_lists=null;

	}

	/// <summary>
	/// Kernel32 imports for loading a library and looking up an exported function, plus the
	/// delegate types for driver init and its display callback.
	/// </summary>
	class DOTFAX_COMMUNICATOR_INTEROP
	{
		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
		public static extern IntPtr LoadLibrary(string dllname);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
		public static extern void FreeLibrary(IntPtr instance);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
		public static extern IntPtr GetProcAddress(IntPtr instance, string proc_name);

		/// <summary>
		/// Display callback handed to unmanaged code: cdecl, with message_str marshalled as an ANSI
		/// string; init_overlay_display_proc_unmanaged has this shape.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public delegate void INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK(IntPtr app_void_ptr, UInt32 message_type,
															[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string message_str, 
											   UInt32 wparam);

		/// <summary>
		/// Stdcall entry signature taking the display callback, an app pointer and an ANSI command
		/// line, and returning a 32-bit code.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public delegate UInt32 INIT_OVERLAY_UNMANAGED(INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK display_proc, IntPtr app_void_ptr,
															[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string cmd_line_str);
	}


}
