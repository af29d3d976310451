// Stand-in for the porta SIP/T.38 fax engine (porta_fax_dotnet, a C++/CLI assembly Mono can't load): one side of a call. The sending side's image data goes to the receiving side page by page; each change is told to the host through its SIGNAL_ACTION_NEEDED_CALLBACK.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalriVia
{
	public class PORTA_HOST_SESSION
	{
		public object app_object;

		internal PORTA_FAX porta_fax;
		internal PORTA_HOST_SESSION peer;
		internal PORTA_FAX_SESSION_PARAMS session_params;

		PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback;
		PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback;
		PORTA_FAX_STATUS status = new PORTA_FAX_STATUS();
		Queue<string> debug_data = new Queue<string>();
		Queue<byte[]> received_t30_frames = new Queue<byte[]>();
		IntPtr received_t30_frame_ptr = IntPtr.Zero;
		// Image data for this side to read: byte arrays of page data, and null for a page end.
		Queue<byte[]> receive_image_data = new Queue<byte[]>();
		bool connected = false;
		bool last_page_sent = false;
		bool call_complete = false;
		bool ended = false;
		readonly object params_lock = new object();

		public PORTA_HOST_SESSION(PORTA_FAX porta_fax)
		{
			this.porta_fax = porta_fax;
		}

		internal void start(PORTA_FAX.GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback, PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback)
		{
			this.get_optional_send_t30_frame_callback = get_optional_send_t30_frame_callback;
			this.signal_action_needed_callback = signal_action_needed_callback;
			lock (porta_fax.engine_lock)
				porta_fax.sessions.Add(this);
		}

		void signal(ACTIONS actions)
		{
			PORTA_FAX.SIGNAL_ACTION_NEEDED_CALLBACK callback = signal_action_needed_callback;

			if (callback != null && actions != 0)
				callback(actions);
		}

		/// <summary>
		/// Changes the status under the engine lock and tells the host, with any other actions.
		/// </summary>
		internal void set_status(PORTA_FAX_STATUS_DELTA_BITS delta_bits, Action<PORTA_FAX_STATUS> change, ACTIONS actions)
		{
			lock (porta_fax.engine_lock)
			{
				change(status);
				status.status_delta_bits |= delta_bits;
			}
			signal(actions | (delta_bits != 0 ? ACTIONS.STATUS_NEEDED : 0));
		}

		internal void debug_write(string str)
		{
			lock (debug_data)
				debug_data.Enqueue(str);
			signal(ACTIONS.DEBUG_DATA_NEEDED);
		}

		/// <summary>
		/// Ends this side of the call with error_code (0: ended well). The host is asked to end
		/// its session, and is done once it has.
		/// </summary>
		internal void hang_up(uint error_code)
		{
			lock (porta_fax.engine_lock)
			{
				if (ended)
					return;
				ended = true;
				connected = false;
			}
			debug_write(error_code == 0 ? "BYE" : "call ended, error " + error_code);
			set_status(PORTA_FAX_STATUS_DELTA_BITS.MODE | PORTA_FAX_STATUS_DELTA_BITS.PROTOCOL_STATE | (error_code != 0 ? PORTA_FAX_STATUS_DELTA_BITS.ERROR_CODE : 0), status =>
			{
				status.mode = (status.mode & ~PortaFax.SESSION_STATUS_MODE_BITS.IN_CALLED_STATE) | PortaFax.SESSION_STATUS_MODE_BITS.IN_HANGUP_STATE;
				status.protocol_state = PROTOCOL_STATE.NONE;
				if (error_code != 0)
					status.error_code = error_code;
			}, ACTIONS.DONE);
		}

		/// <summary>
		/// The host ends its session: this side hangs up, and the other side sees the line drop
		/// unless the fax was already complete.
		/// </summary>
		public void start_end_session(UInt32 end_code)
		{
			PORTA_HOST_SESSION far_session;
			bool complete;

			lock (porta_fax.engine_lock)
			{
				far_session = peer;
				complete = call_complete;
			}
			hang_up(0);
			if (far_session != null)
			{
				if (end_code != 0 || !complete)
					far_session.hang_up(PORTA_FAX.ERROR_LINE_DROPPED);
				else
					far_session.signal(ACTIONS.START_END_SESSION);
			}
		}

		/// <summary>
		/// The called side takes (NEED_RECEIVER_ACCEPT) or refuses (REJECT) the call. Taking it
		/// agrees the best image type and transfer type both sides allow, exchanges the identity
		/// frames and starts the page transfer.
		/// </summary>
		public void release_holdup(UInt32 release_code, HOLDUP_MODE holdup_mode, object reserved)
		{
			PORTA_HOST_SESSION sender = peer;

			if (sender == null)
				return;
			if (holdup_mode == HOLDUP_MODE.REJECT)
			{
				sender.hang_up(PORTA_FAX.ERROR_NO_ANSWER);
				hang_up(0);
				return;
			}

			IMAGE_TYPES image_types = sender.session_params.allowed_image_types & session_params.allowed_image_types;
			TRANSFER_TYPES transfer_types = sender.session_params.allowed_transfer_types & session_params.allowed_transfer_types;
			IMAGE_TYPES image_type = 0;
			TRANSFER_TYPES transfer_type = (transfer_types & TRANSFER_TYPES.T38) != 0 ? TRANSFER_TYPES.T38 : transfer_types & TRANSFER_TYPES.T30;

			// the highest resolution and widest page both sides take
			for (uint bit = (uint)IMAGE_TYPES.F300_RES_B4_WIDTH; bit != 0 && image_type == 0; bit >>= 1)
				image_type = image_types & (IMAGE_TYPES)bit;
			if (image_type == 0 || transfer_type == 0)
			{
				sender.hang_up(PORTA_FAX.ERROR_NOT_COMPATIBLE);
				hang_up(PORTA_FAX.ERROR_NOT_COMPATIBLE);
				return;
			}

			exchange_t30_frame(sender, T30_FRAME_ID.DCS, this);
			exchange_t30_frame(sender, T30_FRAME_ID.SUB, this);
			exchange_t30_frame(this, T30_FRAME_ID.DIS, sender);
			exchange_t30_frame(this, T30_FRAME_ID.NSF, sender);
			lock (porta_fax.engine_lock)
				sender.connected = connected = true;
			foreach (PORTA_HOST_SESSION side in new PORTA_HOST_SESSION[] { this, sender })
			{
				side.set_status(PORTA_FAX_STATUS_DELTA_BITS.MODE | PORTA_FAX_STATUS_DELTA_BITS.PROTOCOL_STATE | PORTA_FAX_STATUS_DELTA_BITS.PAGE_NUMBER |
					PORTA_FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE | PORTA_FAX_STATUS_DELTA_BITS.CURRENT_TRANSFER_TYPE, status =>
				{
					status.mode &= ~PortaFax.SESSION_STATUS_MODE_BITS.IN_CALLED_STATE;
					status.protocol_state = PROTOCOL_STATE.TRANSFERRING_IMAGE_DATA;
					status.page_number = 1;
					status.current_image_type = image_type;
					status.current_transfer_type = transfer_type;
				}, ACTIONS.HAVE_RECEIVED_T30_FRAME | (side == sender ? ACTIONS.NEED_SEND_IMAGE_DATA : 0));
			}
		}

		static void exchange_t30_frame(PORTA_HOST_SESSION from, T30_FRAME_ID frame_id, PORTA_HOST_SESSION to)
		{
			IntPtr frame_ptr = Marshal.AllocHGlobal(256);

			try
			{
				int frame_length = from.get_optional_send_t30_frame_callback != null ? from.get_optional_send_t30_frame_callback(frame_id, frame_ptr) : 0;

				if (frame_length <= 3)
					return;
				Marshal.WriteByte(frame_ptr, 0, 0xFF);
				Marshal.WriteByte(frame_ptr, 1, 0x03);
				Marshal.WriteByte(frame_ptr, 2, (byte)frame_id);
				byte[] frame = new byte[frame_length];
				Marshal.Copy(frame_ptr, frame, 0, frame_length);
				lock (to.received_t30_frames)
					to.received_t30_frames.Enqueue(frame);
			}
			finally
			{
				Marshal.FreeHGlobal(frame_ptr);
			}
		}

		/// <summary>
		/// Takes the next T.30 frame received from the other side; frame_ptr stays valid until
		/// the next call. Returns its length, or 0 when there is none.
		/// </summary>
		public int read_received_t30_frame(out IntPtr frame_ptr)
		{
			byte[] frame;

			frame_ptr = IntPtr.Zero;
			lock (received_t30_frames)
			{
				if (received_t30_frames.Count == 0)
					return 0;
				frame = received_t30_frames.Dequeue();
			}
			if (received_t30_frame_ptr != IntPtr.Zero)
				Marshal.FreeHGlobal(received_t30_frame_ptr);
			received_t30_frame_ptr = Marshal.AllocHGlobal(frame.Length);
			Marshal.Copy(frame, 0, received_t30_frame_ptr, frame.Length);
			frame_ptr = received_t30_frame_ptr;
			return frame.Length;
		}

		/// <summary>
		/// The sending side writes page data (count bytes), or with count -1 ends a page with
		/// more to follow and with -2 the last page. Returns how many bytes were taken.
		/// </summary>
		public int write_image_data(byte[] data, int offset, int count)
		{
			PORTA_HOST_SESSION receiver;

			lock (porta_fax.engine_lock)
			{
				if (!connected || last_page_sent || (receiver = peer) == null)
					return 0;
				if (count < 0)
				{
					last_page_sent = count == -2;
					receiver.receive_image_data.Enqueue(null);
				}
				else
				{
					byte[] page_data = new byte[count];

					Array.Copy(data, offset, page_data, 0, count);
					receiver.receive_image_data.Enqueue(page_data);
				}
			}
			receiver.signal(ACTIONS.HAVE_RECEIVE_IMAGE_DATA);
			return count < 0 ? 0 : count;
		}

		/// <summary>
		/// The receiving side reads page data: returns its length, -1 at the end of a page (with
		/// the page's scan line counts) or 0 when nothing has come yet. Each page taken is
		/// confirmed to the sender; after the last one both sides are asked to end the session.
		/// </summary>
		public int read_image_data(out byte[] image_data, out UInt32 end_of_page_scan_line_count, out UInt32 end_of_page_bad_scan_line_count)
		{
			PORTA_HOST_SESSION sender;
			bool last_page, more_data;

			image_data = null;
			end_of_page_scan_line_count = end_of_page_bad_scan_line_count = 0;
			lock (porta_fax.engine_lock)
			{
				if (receive_image_data.Count == 0 || (sender = peer) == null)
					return 0;
				image_data = receive_image_data.Dequeue();
				if (image_data != null)
				{
					page_line_count += count_eols(image_data);
					sender.status.image_page_bytes_sent += (uint)image_data.Length;
					sender.status.status_delta_bits |= PORTA_FAX_STATUS_DELTA_BITS.IMAGE_PAGE_BYTES_SENT;
				}
				else
				{
					end_of_page_scan_line_count = page_line_count;
					page_line_count = 0;
					eol_zero_bits = 0;
					last_page = sender.last_page_sent && receive_image_data.Count == 0;
					call_complete = sender.call_complete = last_page;
					foreach (PORTA_HOST_SESSION side in new PORTA_HOST_SESSION[] { this, sender })
					{
						side.status.page_number++;
						side.status.status_delta_bits |= PORTA_FAX_STATUS_DELTA_BITS.PAGE_NUMBER;
					}
					sender.status.image_page_bytes_sent = 0;
				}
			}
			if (image_data != null)
			{
				sender.signal(ACTIONS.STATUS_NEEDED | ACTIONS.NEED_SEND_IMAGE_DATA);
				lock (porta_fax.engine_lock)
					more_data = receive_image_data.Count > 0;
				if (more_data)
					signal(ACTIONS.HAVE_RECEIVE_IMAGE_DATA);
				return image_data.Length;
			}
			sender.signal(ACTIONS.STATUS_NEEDED | (call_complete ? ACTIONS.START_END_SESSION : ACTIONS.NEED_SEND_IMAGE_DATA));
			signal(ACTIONS.STATUS_NEEDED | (call_complete ? ACTIONS.START_END_SESSION : 0));
			return -1;
		}

		uint page_line_count;
		uint eol_zero_bits;

		/// <summary>
		/// Counts the T.4 EOL codes (eleven zero bits and a one) in page data: the scan lines.
		/// </summary>
		uint count_eols(byte[] data)
		{
			uint eols = 0;

			foreach (byte b in data)
				for (int bit = 0; bit < 8; bit++)
					if (((b >> bit) & 1) != 0)
					{
						if (eol_zero_bits >= 11)
							eols++;
						eol_zero_bits = 0;
					}
					else
						eol_zero_bits++;
			return eols;
		}

		public PORTA_FAX_STATUS read_session_status()
		{
			lock (porta_fax.engine_lock)
			{
				PORTA_FAX_STATUS copy = status.clone();

				status.status_delta_bits = 0;
				return copy;
			}
		}

		public string read_debug_data()
		{
			lock (debug_data)
				return debug_data.Count > 0 ? debug_data.Dequeue() : null;
		}

		/// <summary>
		/// A fax line carries no audio to monitor.
		/// </summary>
		public byte[] read_audio_data()
		{
			return new byte[0];
		}

		/// <summary>
		/// The session parameters, locked for the host to change until
		/// write_and_unlock_session_params gives them back (on the same thread).
		/// </summary>
		public PORTA_FAX_SESSION_PARAMS and_lock_session_params
		{
			get
			{
				Monitor.Enter(params_lock);
				return session_params;
			}
		}

		public void write_and_unlock_session_params(PORTA_FAX_SESSION_PARAMS session_params)
		{
			this.session_params = session_params;
			Monitor.Exit(params_lock);
		}

		public void close()
		{
			lock (porta_fax.engine_lock)
			{
				porta_fax.sessions.Remove(this);
				if (peer != null && peer.peer == this)
					peer.peer = null;
				peer = null;
			}
			signal_action_needed_callback = null;
			get_optional_send_t30_frame_callback = null;
			if (received_t30_frame_ptr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(received_t30_frame_ptr);
				received_t30_frame_ptr = IntPtr.Zero;
			}
		}
	}
}
