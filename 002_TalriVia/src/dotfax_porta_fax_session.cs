/*
 * Wraps one call on a native fax engine's host session in the session interface the rest of the
 * program uses, turning the engine's status reports and received T.30 frames into FAX_STATUS and
 * FAX_COMM fields. The engine reports pending work through signal_action_needed_callback_func,
 * which ORs flags into a shared pending set and signals an AutoResetEvent. update_status takes and
 * clears that set and handles each flag, and the blocking read, write and close loops wait on the
 * event and then call update_status. Private mode bits carry state between calls: holdup release,
 * a deferred end of session, and whether image data can be read or written. close ends the engine
 * session, waits for termination and returns the port to the owner's pool of free ports.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalriVia
{
	public class DOTFAX_PORTA_FAX_SESSION : DOTFAX_SESSION
	{
		SHOW _show = new SHOW();
		public override SHOW show { get { return _show; } set { _show = value; } }

		// The unprocessed caller ID as received by porta_fax before any filtering has been applied.
		public string pre_filtered_received_caller_id;
		public string pre_filtered_did_received_dial_number;

		/// <summary>
		/// Builds the port's device capabilities from the engine configuration, then replaces the
		/// placeholder port handed to the base constructor with a named port that has fresh comm
		/// and status objects.
		/// </summary>
		internal DOTFAX_PORTA_FAX_SESSION(DOTFAX_PORTA_FAX dotfax_porta_fax, DOTFAX_PORTA_FAX_PORT dotfax_porta_fax_port, PORTA_HOST_SESSION porta_host_session,
			DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback, DOTFAX_PROCESS_CALLBACK process_callback, DOTFAX_DEBUG_CALLBACK debug_callback) : base(new DOTFAX_PORT())
		{
			FAX_DEVICE fax_device = new FAX_DEVICE();

			// A configured value of zero means no restriction: every bit is set, so every transfer
			// type the conversion maps is allowed, for both sending and receiving.
			fax_device.allowed_send_transfer_types = fax_device.allowed_receive_transfer_types = dotfax_porta_fax.porta_fax_to_fax_comm_transfer_types(dotfax_porta_fax.porta_fax.config.config_unmanaged.allowed_transfer_types == 0 ? unchecked((TRANSFER_TYPES) (~ 0)) : dotfax_porta_fax.porta_fax.config.config_unmanaged.allowed_transfer_types);
			fax_device.allowed_receive_image_types = fax_device.allowed_send_image_types = dotfax_porta_fax.porta_fax_to_fax_comm_image_types(dotfax_porta_fax.porta_fax.config.config_unmanaged.allowed_image_types == 0 ? unchecked((IMAGE_TYPES) (~ 0)) : dotfax_porta_fax.porta_fax.config.config_unmanaged.allowed_image_types);

			this.porta_host_session = porta_host_session;
			this.dotfax_porta_fax = dotfax_porta_fax;

			port = new DOTFAX_PORT("PORTA_FAX", fax_device);
			port.fax_comm = new FAX_COMM();
			port.fax_status = new FAX_STATUS();

			this.dotfax_porta_fax_port = dotfax_porta_fax_port;

			this.status_changed_callback = status_changed_callback;
			this.process_callback = process_callback;
			this.debug_callback = debug_callback;
            // Starts unsignalled, so the first wait blocks until the engine reports an action or
            // aborting is set.
            _wait_event = new AutoResetEvent(false);
		}

		/// <summary>
		/// Runs its body only once: the CLOSE_DONE flag is tested and set under the lock, so a
		/// second or concurrent call returns at once. Any exception ends the close quietly.
		/// </summary>
		public override void close()
		{
			try
			{
				lock (this)
				{
					if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.CLOSE_DONE_MASK)!=0) return;
					mode |= DOTFAX_PORTA_FAX_SESSION_MODE.CLOSE_DONE_MASK;
				}

				base.close();

				if (porta_host_session!=null)
				{
					// The engine session is wound down only if it was started. If no end was
					// requested yet, one is requested here with a fixed nonzero argument, unlike
					// the zero used on the normal end paths, and the flag stops a second request.
					if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.SESSION_STARTED_MASK)!=0)
					{
						if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.START_END_SESSION_CALLED_MASK)==0)
						{
							mode |= DOTFAX_PORTA_FAX_SESSION_MODE.START_END_SESSION_CALLED_MASK;
							porta_host_session.start_end_session(18415627u);
						}

						// Blocks until the engine reports DONE. Each pass waits on the event and
						// runs update_status, which sets TERMINATED when it handles DONE.
						while((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.TERMINATED)==0)
						{
							wait_and_update_status();
						}
					}
					// Drains any debug text still buffered before the host session is closed.
					// Errors here are ignored so the close can go on.
					if (debug_callback!=null)
					{
						try
						{
							string s;
							while((s=porta_host_session.read_debug_data())!=null) debug_callback(this, s);
						}
						catch{}
					}

					porta_host_session.close();
				}

				// Releases the unmanaged image-type array held in the send parameters, if a send
				// session had one allocated.
				if (start_send_session_params!=null && start_send_session_params.allowed_image_types_array!=IntPtr.Zero)
				{
					Marshal.FreeHGlobal(start_send_session_params.allowed_image_types_array);
				}
				
				// Locks the free list, which other sessions share, then puts this port back and
				// clears its link to a session. Nulling the field keeps the port from being added
				// twice.
				lock (dotfax_porta_fax.free_ports)
				{
					if (dotfax_porta_fax_port!=null)
					{
						dotfax_porta_fax.free_ports.Add(dotfax_porta_fax_port);
						
						dotfax_porta_fax_port.start_session = null;
						dotfax_porta_fax_port = null;
					}
				}
			}
			catch (Exception) {}
		}

		internal DOTFAX_PORTA_FAX dotfax_porta_fax;
		internal DOTFAX_PORTA_FAX_PORT dotfax_porta_fax_port;
		internal PORTA_HOST_SESSION porta_host_session;
		/// <summary>
		/// Parameters of a send session. close frees the unmanaged array they hold.
		/// </summary>
		internal PORTA_FAX_SESSION_PARAMS start_send_session_params;
		
		internal DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback;
		internal DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback;
		internal DOTFAX_PROCESS_CALLBACK process_callback;
		internal DOTFAX_DEBUG_CALLBACK debug_callback;

		/// <summary>
		/// Bit flags private to this session: started, close done, end requested or deferred,
		/// holdup state, and receive or send data readiness.
		/// </summary>
		internal DOTFAX_PORTA_FAX_SESSION_MODE mode;
		
		/// <summary>
		/// Asks the engine to start sending on this host session. A nonzero error code is stored,
		/// the session is marked terminated at once and listeners are told, because no engine
		/// actions will follow a failed start.
		/// </summary>
		internal void start_send_session(PORTA_FAX_SESSION_PARAMS session_params)
		{
			port.fax_status.error_code = dotfax_porta_fax.porta_fax.start_send_session(porta_host_session, session_params, out port.fax_status.extended_error_code, false);
			if (port.fax_status.error_code!=0)
			{
				port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.TERMINATED;
				port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.ERROR_CODE | FaxComm.FAX_STATUS_DELTA_BITS.MODE;
				status_changed_callback(this);
			}
		}

		private bool _aborting;

		/// <summary>
		/// Setting this, whatever the value given, marks the session as aborting and wakes any
		/// thread blocked on the event, so read and write loops see the flag and return.
		/// </summary>
		public override bool aborting { get { return _aborting; } set { _aborting = true; _wait_event.Set(); } }
		
		/// <summary>
		/// Action flags the engine has raised but update_status has not yet handled. Access is
		/// guarded by the session lock.
		/// </summary>
		ACTIONS action;
		
		AutoResetEvent _wait_event;
		public override AutoResetEvent wait_event { get { return _wait_event; } }
		
		uint _audio_read_buffer_count = 0;
		/// <summary>
		/// Nonzero while the engine has audio waiting. update_status sets it to 1 and
		/// read_audio_data resets it to 0.
		/// </summary>
		public override uint audio_read_buffer_count { get { uint result; lock (this) result=_audio_read_buffer_count; return result; } }

		HOLDUP_MODE holdup_mode;

		/// <summary>
		/// The holdup is released only when both halves are present: the engine asked for release
		/// (NEED_RELEASE_HOLDUP) and a decision was made (HOLDUP_MODE_VALID). These arrive in
		/// either order, so both paths call this method. Clearing both bits makes the release
		/// happen once.
		/// </summary>
		void check_and_release_holdup()
		{
			if ((mode & (DOTFAX_PORTA_FAX_SESSION_MODE.HOLDUP_MODE_VALID_MASK | DOTFAX_PORTA_FAX_SESSION_MODE.NEED_RELEASE_HOLDUP_MASK))==(DOTFAX_PORTA_FAX_SESSION_MODE.HOLDUP_MODE_VALID_MASK | DOTFAX_PORTA_FAX_SESSION_MODE.NEED_RELEASE_HOLDUP_MASK))
			{
				mode &= ~(DOTFAX_PORTA_FAX_SESSION_MODE.HOLDUP_MODE_VALID_MASK | DOTFAX_PORTA_FAX_SESSION_MODE.NEED_RELEASE_HOLDUP_MASK);
				porta_host_session.release_holdup(0, holdup_mode, null);
			}
		}
		
		public override void update_status()
		{
			ACTIONS action;
			
			// Takes the pending actions and clears them in one locked step. Flags the engine
			// raises after this point collect for the next pass and are not lost.
			lock (this)
			{
				action=this.action;
				this.action = 0;
			}
			
			if ((action & ACTIONS.DEBUG_DATA_NEEDED)!=0 && debug_callback!=null)
			{
				string s;
				while((s=porta_host_session.read_debug_data())!=null) debug_callback(this, s);
			}

			if ((action & ACTIONS.STATUS_NEEDED)!=0)
			{
				PORTA_FAX_STATUS status;

				// Each engine status field is copied only when its delta bit is set, and the
				// matching FAX_STATUS delta bit is raised. This method only adds delta bits and
				// never clears them.
				status=porta_host_session.read_session_status();

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.MODE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODE;
	
					// Mode bits are only ever added here: RINGING and HANGING_UP stay set once
					// seen.
					if ((status.mode & PortaFax.SESSION_STATUS_MODE_BITS.IN_CALLED_STATE)!=0) port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.RINGING;
					if ((status.mode & PortaFax.SESSION_STATUS_MODE_BITS.IN_HANGUP_STATE)!=0) port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.HANGING_UP;
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.PROTOCOL_STATE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.PROTOCOL_STATE;
					// Engine protocol states not listed leave the previous protocol_state
					// unchanged, though the delta bit is still raised.
					switch (status.protocol_state)
					{
						case PROTOCOL_STATE.RESYNCING: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.RESYNCING; break;
						case PROTOCOL_STATE.ESTABLISHING_SEND_MODEM_PARMS: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.ESTABLISHING_SEND_MODEM_PARMS; break;
						case PROTOCOL_STATE.ESTABLISHING_SEND_TRAINING: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.ESTABLISHING_SEND_TRAINING; break;
						case PROTOCOL_STATE.TRANSFERRING_IMAGE_DATA: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.TRANSFERRING_IMAGE_DATA; break;
						case PROTOCOL_STATE.TRANSFERRING_ECM_COMMAND_DATA: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.TRANSFERRING_ECM_COMMAND_DATA; break;
						case PROTOCOL_STATE.RECEIVING_RESPONSE: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.RECEIVING_RESPONSE; break;
						case PROTOCOL_STATE.SENDING_RESPONSE: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.SENDING_RESPONSE; break;
						case PROTOCOL_STATE.GENERATING_TONE: port.fax_status.protocol_state = FaxComm.FAX_PROTOCOL_STATE.GENERATING_TONE; break;
					}
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.BAUD_RATE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODEM_PARMS;
					port.fax_status.baud_rate = (FaxComm.FAX_BAUD_RATE) status.baud_rate;
					port.fax_status.highest_image_rate = (FaxComm.FAX_BAUD_RATE) status.highest_image_rate;
					port.fax_status.lowest_image_rate = (FaxComm.FAX_BAUD_RATE) status.lowest_image_rate;
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.PAGE_NUMBER)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.PAGE_COUNT;
					// The engine counts the page in progress, and page_count holds finished pages.
					// For example, engine page 3 gives page_count 2.
					port.fax_status.page_count = (ushort) (status.page_number-1);
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.ERROR_CODE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.ERROR_CODE;
					port.fax_status.error_code = (T30_ERROR) status.error_code;
					port.fax_status.extended_error_code = (T30_ERROR) status.extended_error_code;
				}

				// Either timer changing updates both, since they share the single TIMERS delta
				// bit.
				if ((status.status_delta_bits & (PORTA_FAX_STATUS_DELTA_BITS.CONNECT_SECONDS | PORTA_FAX_STATUS_DELTA_BITS.DIAL_SECONDS))!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.TIMERS;
					port.fax_status.connect_seconds = (ushort) status.connect_seconds;
					port.fax_status.dial_seconds = (ushort) status.dial_seconds;
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE;
					
					port.fax_status.current_image_type = dotfax_porta_fax.porta_fax_to_fax_comm_image_types(status.current_image_type);
					// At hangup, an image type in the SG3, SC3 or SM3 group also sets
					// COPY_QUALITY_OK.
					if ((status.mode & PortaFax.SESSION_STATUS_MODE_BITS.IN_HANGUP_STATE)!=0 && (status.current_image_type & (PORTA_IMAGE_TYPES.SG3 | PORTA_IMAGE_TYPES.SC3 | PORTA_IMAGE_TYPES.SM3))!=0)
					{
						port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODE; port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.COPY_QUALITY_OK;
					}
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.CURRENT_TRANSFER_TYPE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.CURRENT_TRANSFER_TYPE;
					port.fax_status.current_transfer_type = dotfax_porta_fax.porta_fax_to_fax_comm_transfer_types(status.current_transfer_type);
				}

				// An audio-type report with the XBOX_TYPE bit set is shown to listeners as
				// OVERFLOW_OCCURRED.
				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.CURRENT_AUDIO_TYPE)!=0 && (status.current_audio_type & PORTA_AUDIO_TYPES.XBOX_TYPE)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODE;
					port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.OVERFLOW_OCCURRED;
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.IMAGE_PAGE_BYTES_SENT)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODULATION_PAGE_BYTES_SENT;
					port.fax_status.modulation_page_bytes_sent = status.image_page_bytes_sent;
				}

				if ((status.status_delta_bits & PORTA_FAX_STATUS_DELTA_BITS.ERROR_COUNTS)!=0)
				{
					port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.ERROR_COUNTS;
					port.fax_status.v21_frame_error_count = (ushort) status.v21_frame_error_count;
					port.fax_status.ecm_frame_error_count = (ushort) status.ecm_frame_error_count;
					port.fax_status.rtn_count = (ushort) status.rtn_count;
					port.fax_status.rtp_count = (ushort) status.rtp_count;
				}
			}

			if ((action & ACTIONS.AUDIO_DATA_NEEDED)!=0)
			{
				// Counts as a single pending buffer however many times the engine signals, until
				// read_audio_data is called.
				_audio_read_buffer_count = 1;
			}
			
			// The next two flags only arm the read and write loops. Those loops clear them when
			// the engine has no more data or space.
			if ((action & ACTIONS.HAVE_RECEIVE_IMAGE_DATA)!=0)
			{
				mode |= DOTFAX_PORTA_FAX_SESSION_MODE.HAVE_RECEIVE_IMAGE_DATA_MASK;
			}
			
			if ((action & ACTIONS.NEED_SEND_IMAGE_DATA)!=0)
			{
				mode |= DOTFAX_PORTA_FAX_SESSION_MODE.NEED_SEND_IMAGE_DATA_MASK;
			}
			
			if ((action & ACTIONS.HAVE_RECEIVED_T30_FRAME)!=0)
			{
				int frame_length;
				IntPtr frame_ptr;

				// Drains every queued received frame. A frame is a 3-byte header followed by its
				// data, and byte 2 is the frame id. Its low bit is cleared so both values of that
				// bit match the same id.
				while((frame_length=porta_host_session.read_received_t30_frame(out frame_ptr))>0)
				{
					var frame_id=(T30_FRAME_ID) ((byte) Marshal.ReadByte(frame_ptr, 2) & ~1);
					if (frame_id==T30_FRAME_ID.DCS || frame_id==T30_FRAME_ID.DIS || frame_id==T30_FRAME_ID.SUB)
					{
						StringBuilder sb=new StringBuilder(20);
						
						// Frame ids are held in reverse order in the frame. At most 20 characters
						// are copied into the builder.
						dotfax_porta_fax.porta_fax.copy_backwards_frame_id_to_string_unmanaged(frame_ptr, (uint) frame_length, sb, 20);
						
						if (frame_id==T30_FRAME_ID.DIS || frame_id==T30_FRAME_ID.DCS)
						{
							port.fax_comm.remote_csid=sb.ToString();
							port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
						}
						else if (frame_id==T30_FRAME_ID.SUB)
						{
							port.fax_comm.sub_address=sb.ToString();
							port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
						}
					}
					else if (frame_id==T30_FRAME_ID.NSF)
					{
						// The first NSF frame fills nsf1, the second fills nsf2, and any later
						// ones are dropped. Each buffer is 64 bytes, and its data starts after the
						// 3-byte header.
						if (port.fax_comm.nsf1_length==0)
						{
							port.fax_comm.nsf1_length=(byte) (frame_length-3);
							if (port.fax_comm.nsf1_length>64) port.fax_comm.nsf1_length=64; // cap this we can call back again if more is available to be received
							port.fax_comm.nsf1=new byte[64];
							Marshal.Copy(new IntPtr(frame_ptr.ToInt64()+3), port.fax_comm.nsf1, 0, port.fax_comm.nsf1_length);
							port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
						}
						else if (port.fax_comm.nsf2_length==0)
						{
							port.fax_comm.nsf2_length=(byte) (frame_length-3);
							if (port.fax_comm.nsf2_length>64) port.fax_comm.nsf2_length=64; // cap this we can call back again if more is available to be received
							port.fax_comm.nsf2=new byte[64];
							Marshal.Copy(new IntPtr(frame_ptr.ToInt64()+3), port.fax_comm.nsf2, 0, port.fax_comm.nsf2_length);
							port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
						}
					}
					else if (frame_id==T30_FRAME_ID.EDIS && port.fax_comm.dis_length==0)
					{
						port.fax_comm.dis_length=(byte) (frame_length-3);
						if (port.fax_comm.dis_length>15) port.fax_comm.dis_length=15; // cap this we can call back again if more is available to be received
						port.fax_comm.dis=new byte[15];
						Marshal.Copy(new IntPtr(frame_ptr.ToInt64()+3), port.fax_comm.dis, 0, port.fax_comm.dis_length);
						port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
					}
				}
			}

			if ((action & ACTIONS.RELEASE_HOLDUP)!=0)
			{
				mode |= DOTFAX_PORTA_FAX_SESSION_MODE.NEED_RELEASE_HOLDUP_MASK;
				check_and_release_holdup();
			}
			
			// An end-of-session request that arrives while a received page is complete but not yet
			// handled by next_receive_page is deferred through NEED_START_SESSION_END. Otherwise
			// it is passed to the engine at once.
			if ((action & ACTIONS.START_END_SESSION)!=0)
			{
				if ((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.END_OF_PAGE_OK)==0)
				{
					mode |= DOTFAX_PORTA_FAX_SESSION_MODE.START_END_SESSION_CALLED_MASK;
                    porta_host_session.start_end_session(0);
				}
				else
				{
					mode |= DOTFAX_PORTA_FAX_SESSION_MODE.NEED_START_SESSION_END_MASK;
				}
			}
			
			if ((action & ACTIONS.DONE)!=0)
			{
				port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.TERMINATED;
				port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.MODE;
			}

			// Listeners are notified only when something changed: a delta bit is set or audio is
			// waiting.
			if (status_changed_callback!=null)
			{
				if (port.fax_status.status_delta_bits!=0 || _audio_read_buffer_count>0)
				{
					status_changed_callback(this);
				}
			}

		}
		
		/// <summary>
		/// Returns without blocking once the session has terminated. Otherwise it blocks until the
		/// engine signals an action or aborting is set, then handles the pending actions.
		/// </summary>
		public override void wait_and_update_status()
		{
			if ((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.TERMINATED)!=0) return;
			_wait_event.WaitOne();
			update_status();
		}

		/// <summary>
		/// Sends the buffer in as many pieces as the engine accepts, advancing write.offset and
		/// reducing write.count as it goes. For example, with count 1000 and 600 accepted, offset
		/// moves by 600 and count becomes 400. The send flag is then cleared and the loop waits for
		/// the engine to ask for more. It returns early on abort or termination.
		/// </summary>
		public override void write(DOTFAX_WRITE write)
		{
			while(true)
			{
				if (_aborting) return;
				if ((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.TERMINATED)!=0) return;

				if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.NEED_SEND_IMAGE_DATA_MASK)!=0)
				{
					int written;
					written = porta_host_session.write_image_data(write.data, write.offset, write.count);
					write.offset += written;
					write.count -= written;
					if (write.count==0) return;
					mode &= ~DOTFAX_PORTA_FAX_SESSION_MODE.NEED_SEND_IMAGE_DATA_MASK;
				}
			
				wait_and_update_status();
			}
		}

		/// <summary>
		/// Returns the next chunk of received image data for the current page. It returns null on
		/// abort, on termination, or once the page has ended. The last case lasts until
		/// next_receive_page clears END_OF_PAGE_OK.
		/// </summary>
		public override byte[] read()
		{
			while(true)
			{
				if (_aborting) return null;
				if ((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.TERMINATED)!=0) return null;
				if ((port.fax_status.mode & FaxComm.FAX_STATUS_MODE.END_OF_PAGE_OK)!=0) return null;

				if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.HAVE_RECEIVE_IMAGE_DATA_MASK)!=0)
				{
					int frame_length;
					byte[] image_data;

					// A positive length is data, a negative length marks the end of the page and
					// stores its scan-line counts, and zero means nothing is buffered yet. On zero
					// the receive flag is cleared and the loop waits for the engine to report more
					// data.
					frame_length=porta_host_session.read_image_data(out image_data, out port.fax_status.end_of_page_scan_line_count, out port.fax_status.end_of_page_bad_scan_line_count);
					if (frame_length>0)
					{
						write_debug_page(image_data, 0, image_data.Length);

						return image_data;
					}
					else if (frame_length<0)
					{
						port.fax_status.mode |= FaxComm.FAX_STATUS_MODE.END_OF_PAGE_OK;
						port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.MODE;
						status_changed_callback(this);
						return null;
					}
					mode &= ~DOTFAX_PORTA_FAX_SESSION_MODE.HAVE_RECEIVE_IMAGE_DATA_MASK;
				}
				
				wait_and_update_status();
			}
		}

		public override byte[] read_audio_data()
		{
			_audio_read_buffer_count = 0;

			return porta_host_session.read_audio_data();
		}

		/// <summary>
		/// Ends the current outgoing page by writing no data with a special count: -1 when more
		/// pages follow, -2 for the last page. The page number is then advanced.
		/// </summary>
		public override void end_send_page(DOTFAX_END_SEND_PAGE end_send_page)
		{
			if (_aborting) return;

			porta_host_session.write_image_data(null, 0, end_send_page.more_pages_to_follow?-1:-2);
            
			port.fax_status.transfer_page_number++;
			
			port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER;
			status_changed_callback(this);
		}

		/// <summary>
		/// Moves on to the next received page: raises the page number, clears the end-of-page state
		/// and its scan-line counts, and so lets read return data again. It then sends any
		/// end-of-session request deferred in update_status.
		/// </summary>
		public override void next_receive_page(DOTFAX_NEXT_RECEIVE_PAGE next_receive_page)
		{
			port.fax_status.transfer_page_number++;
			port.fax_status.mode &= ~FaxComm.FAX_STATUS_MODE.END_OF_PAGE_OK;
			port.fax_status.end_of_page_scan_line_count=0;
			port.fax_status.end_of_page_bad_scan_line_count=0;
			port.fax_status.status_delta_bits |= FaxComm.FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER | FAX_STATUS_DELTA_BITS.MODE;
			status_changed_callback(this);
			
			if ((mode & DOTFAX_PORTA_FAX_SESSION_MODE.NEED_START_SESSION_END_MASK)!=0)
			{
				mode |= DOTFAX_PORTA_FAX_SESSION_MODE.START_END_SESSION_CALLED_MASK;
                porta_host_session.start_end_session(0);
			}
		}

		/// <summary>
		/// Applies the receiver's choices to the engine parameters. The parameters are read with a
		/// lock and must be written back to release it. The answer then counts as an accept
		/// decision for the holdup, which is released at once if the engine already asked for it.
		/// </summary>
		public override void accept_receive(DOTFAX_ACCEPT_RECEIVE accept_receive)
		{
			PORTA_FAX_SESSION_PARAMS session_params = porta_host_session.and_lock_session_params;

			port.fax_comm.local_csid=accept_receive.local_csid;
            port.fax_comm.allowed_receive_transfer_types = accept_receive.allowed_transfer_types;
			session_params.allowed_transfer_types = dotfax_porta_fax.fax_comm_to_porta_fax_transfer_types(accept_receive.allowed_transfer_types);
            port.fax_comm.allowed_receive_image_types = accept_receive.allowed_image_types;
			session_params.allowed_image_types = dotfax_porta_fax.fax_comm_to_porta_fax_image_types(accept_receive.allowed_image_types);
			if (accept_receive.nsf!=null)
			{
				// A local NSF supplied by the caller fills nsf1, capped at 64 bytes, so it is sent
				// later by the optional-frame callback.
				port.fax_comm.nsf1_length=(byte) accept_receive.nsf.Length;
				if (port.fax_comm.nsf1_length>64) port.fax_comm.nsf1_length=64; // cap this we can call back again if more is available to be received
				port.fax_comm.nsf1=new byte[64];
				Array.Copy(accept_receive.nsf, port.fax_comm.nsf1, port.fax_comm.nsf1_length);
			}

			porta_host_session.write_and_unlock_session_params(session_params);

			port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM;
			status_changed_callback(this);
            holdup_mode = HOLDUP_MODE.NEED_RECEIVER_ACCEPT;
			
			mode |= DOTFAX_PORTA_FAX_SESSION_MODE.HOLDUP_MODE_VALID_MASK;
			check_and_release_holdup();
		}

		/// <summary>
		/// Called by the engine to report work. Flags are ORed in so repeated signals before
		/// update_status runs are merged, and the event wakes one waiting thread.
		/// </summary>
		internal void signal_action_needed_callback_func(ACTIONS action)
		{
			lock (this)
			{
				this.action |= action;
			}

			_wait_event.Set();
		}

		/// <summary>
		/// Called by the engine to fill an optional outgoing frame. The data is written after a
		/// 3-byte header, and the return value is the full length including that header. A return
		/// of 0 means the frame is not sent.
		/// </summary>
		internal int get_optional_send_t30_frame_callback_func(T30_FRAME_ID frame_id, IntPtr frame_ptr)
		{
			int frame_length=0;
			switch(frame_id)
			{
				case T30_FRAME_ID.NSF:
				{
					if (port.fax_comm.nsf1_length>0)
					{
						frame_length=3+port.fax_comm.nsf1_length;
						Marshal.Copy(port.fax_comm.nsf1, 0, new IntPtr(frame_ptr.ToInt64()+3), port.fax_comm.nsf1_length);
					}
				}
				break;
				case T30_FRAME_ID.SUB:
				{
					if (!string.IsNullOrEmpty(port.fax_comm.sub_address))
					{
						dotfax_porta_fax.porta_fax.copy_string_to_backwards_frame_id_unmanaged(frame_ptr, port.fax_comm.sub_address, 20);
						// 3 header bytes plus a 20-character identifier field gives 23.
						frame_length=23;
					}
				}
				break;
				case T30_FRAME_ID.DCS:
				case T30_FRAME_ID.DIS:
				{
					if (!string.IsNullOrEmpty(port.fax_comm.local_csid))
					{
						dotfax_porta_fax.porta_fax.copy_string_to_backwards_frame_id_unmanaged(frame_ptr, port.fax_comm.local_csid, 20);
						frame_length=23;
					}
				}
				break;
			}

			return frame_length;
		}

		/// <summary>
		/// Splits a SIP header value into user and host. Text inside &lt;&gt; is taken if present,
		/// then a sip: prefix is stripped. For example, "Name &lt;sip:100@hostA&gt;" gives user
		/// "100" and host "hostA".
		/// </summary>
		private void parse_display_name_user_and_host(string display_name, out string user, out string host)
		{
			int at		   = display_name.IndexOf('<');

			if (at >= 0)
			{
				int closing_at = display_name.IndexOf('>', at, display_name.Length - at);

				if (closing_at > 0)
					display_name = display_name.Substring(at + 1, closing_at - at - 1);
			}

			display_name = display_name.Trim();

			// if it start with a "sip:" prefix, then strip it out...
			if (display_name.StartsWith("sip:", true, null))
			{
				display_name = display_name.Substring("sip:".Length);
			}

			// if it start with a "tel:" prefix, then strip it out and it 'tel' so no need
			// to parse for a host (user could be something like "+15556667777" or "5556667777"
			// consult with RFC 3966).
			else if (display_name.StartsWith("tel:", true, null))
			{
				host = string.Empty;
				user = display_name.Substring("tel:".Length);

				return;
			}

			at = display_name.IndexOf('@');

			// With no '@', or an '@' in the first position, the user is empty and the whole text
			// becomes the host.
			if (at > 0)
			{
				user = display_name.Substring(0, at);
				host = display_name.Substring(at + 1);
			}
			else
			{
				user = string.Empty;
				host = display_name;
			}
		}

		/// <summary>
		/// Fills device, SIP and number details from the engine's session parameters. A caller ID
		/// or dial number that is already set is kept. Regex filters rewrite the parsed values, and
		/// the unfiltered values are kept in the pre_filtered fields.
		/// </summary>
		internal void init_from_porta_fax_session(bool sending, PORTA_FAX_SESSION_PARAMS session_params)
		{
			port.device.fax_device.fax_device_name = session_params.device_name_str;

			port.fax_status.sip_call_id_str_ptr = session_params.sip_call_id_value_str;
			port.fax_status.referred_by_str_ptr = session_params.sip_referred_by_str;

			if (string.IsNullOrEmpty(port.fax_comm.caller_id) && !string.IsNullOrEmpty(session_params.sip_from_uri_str))
			{
				string dummy;

				parse_display_name_user_and_host(session_params.sip_from_uri_str, out port.fax_comm.caller_id, out dummy);
				if (dotfax_porta_fax.receive_caller_id_regex_filter != null)
					port.fax_comm.caller_id = dotfax_porta_fax.receive_caller_id_regex_filter.run(port.fax_comm.caller_id, out this.pre_filtered_received_caller_id);
			}

			if (!sending)
			{
				// For a receive, the dialed number is taken from the first source that applies:
				// Diversion if enabled and present, then To if enabled and present, then the
				// Request-URI.
				if (string.IsNullOrEmpty(port.fax_comm.dial_number)) 
				{
					if (dotfax_porta_fax.use_diversion_as_dnis && !string.IsNullOrEmpty(session_params.sip_diversion_str)) 
					{
						string dummy;

						parse_display_name_user_and_host(session_params.sip_diversion_str, out port.fax_comm.dial_number, out dummy);
 		            }
					else if (dotfax_porta_fax.use_to_as_dnis && !string.IsNullOrEmpty(session_params.sip_to_uri_str)) 
					{
						string dummy;

						parse_display_name_user_and_host(session_params.sip_to_uri_str, out port.fax_comm.dial_number, out dummy);
					}
					else if (!string.IsNullOrEmpty(session_params.sip_request_uri_str)) 
					{
						string dummy;

						parse_display_name_user_and_host(session_params.sip_request_uri_str, out port.fax_comm.dial_number, out dummy);
					}

					if (!string.IsNullOrEmpty(port.fax_comm.dial_number)) 
					{
						port.fax_comm.received_dial_number_type = FAX_RECEIVED_DIAL_NUMBER_TYPE.SIP_URI;
						if (dotfax_porta_fax.receive_phone_number_regex_filter != null)
							port.fax_comm.dial_number = dotfax_porta_fax.receive_phone_number_regex_filter.run(port.fax_comm.dial_number, out this.pre_filtered_did_received_dial_number);
					}
				}
			}

			// Page numbering starts at 1. Allowed types, for both directions, come from the
			// negotiated session parameters and replace the defaults set in the constructor.
			port.fax_status.transfer_page_number=1;
			port.fax_comm.allowed_receive_transfer_types=port.fax_comm.allowed_send_transfer_types=dotfax_porta_fax.porta_fax_to_fax_comm_transfer_types(session_params.allowed_transfer_types);
			port.fax_comm.allowed_receive_image_types=port.fax_comm.allowed_send_image_types=dotfax_porta_fax.porta_fax_to_fax_comm_image_types(session_params.allowed_image_types);
			
			port.fax_status.status_delta_bits |= FAX_STATUS_DELTA_BITS.FAX_COMM | FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER;
		}

		/// <summary>
		/// Records a reject decision for the holdup, then polls the engine every 10 ms, calling
		/// update_status directly rather than waiting on the event, until DONE marks the session
		/// terminated.
		/// </summary>
		public void reject_holdup_and_wait_all_done()
		{
			holdup_mode = HOLDUP_MODE.REJECT; mode |= DOTFAX_PORTA_FAX_SESSION_MODE.HOLDUP_MODE_VALID_MASK;
			check_and_release_holdup();
			do
			{
				update_status(); Thread.Sleep(10);
			} while ((port.fax_status.mode & FAX_STATUS_MODE.TERMINATED)==0);
		}
	}
}
