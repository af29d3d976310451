using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using TalriVia;

namespace TalriVia
{
	public class DOTFAX_COMMUNICATOR_PORT
	{
		// Reference to an application object can be stored here
		public object app_object;

		public DOTFAX_COMMUNICATOR_PORT_MODE mode;      // Mmode of port -- fax in, fax out, sending, receiving, closed...
		public string driver_name;                      // Driver name of this port
		public string port_name;                        // Name of port i.e. COM1, IPFSBoard1Port2 or PortaFax5
		public DOTFAX_PORT dotfax_port;                 // Port object
		public bool is_net_port;                        // Is this a NetFax board?
		public FB_ERROR fb_error;                       // Receiving port - Set on a fatal receive error
		public FB_SEND_ERROR_TYPE send_error_type;      // Sending port - Set on a fatal send error
		public uint audio_read_buffer_count;            // How many audio buffers are ready
		public uint page_percent_complete;				// On FAX_IN ports, the percentage of the current transfer page that has been transmitted

		// The original caller ID string and DID/dial number as reported by the inbound-fax driver 
		public string pre_filtered_received_caller_id;
		public string pre_filtered_did_received_dial_number;

		internal DOTFAX_DIRECT_PORT direct_port;        // Used internally by DOTFAX_COMMUNICATOR
		internal DOTFAX_PORTA_FAX dotfax_porta_fax;     // Used internally by DOTFAX_COMMUNICATOR
		internal DOTFAX_ACCEPT_RECEIVE accept_receive;  // Pass all call data, including all analog signal data i.e. fax CONNECT tone as sent to fax machine being called
		internal DOTFAX_SESSION session;                // A session using this port

		internal DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback;
		internal DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback;
		internal DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback;
		internal DOTFAX_COMMUNICATOR_START_SEND_PAGE_CALLBACK start_send_page_callback;
		internal DOTFAX_COMMUNICATOR_READ_SEND_HEADER_IMAGE_CALLBACK read_send_header_image_callback;
		internal DOTFAX_COMMUNICATOR_READ_SEND_PAGE_IMAGE_CALLBACK read_send_page_image_callback;
		internal DOTFAX_COMMUNICATOR_START_RECEIVE_PAGE_CALLBACK start_receive_page_callback;
		internal DOTFAX_COMMUNICATOR_WRITE_RECEIVE_PAGE_IMAGE_CALLBACK write_receive_page_image_callback;

		private Thread process_thread;                  // This thread will process our blocking receive ports
		internal AutoResetEvent process_thread_event;  // Used by process_thread to suspend itself

		// Used internally by DOTFAX_COMMUNICATOR
		public SHOW show = new SHOW();
		internal LinkedList<DOTFAX_COMMUNICATOR_PORT> capable_free_list;
		internal LinkedListNode<DOTFAX_COMMUNICATOR_PORT> capable_free_list_node;
		internal int channel_number;

		// Used internally when sanitizing received data by recompressing to match the standard FB 
		// APIs read_page() function used when writing FB .FAX file formats
		private byte[] receive_data;                    // Page data from last call to session.read(), length=0 on done
		private int receive_data_index;                 // Current index into receive_data being read

		// Used internal when sending fax to compare FB provided image counts to transfer page
		private List<uint> buffered_page_sizes = new List<uint>();
		private bool more_send_pages = true;
		private DOTFAX_START_SEND_PORT start_send_port; // Store a temporary reference to this to get at it from communicator threads
		private ushort first_buffered_page;             // buffered_page_sizes[0] maps to this page

		private bool fax_all_done;                      // Set when the current fax is done, cleared when a new one starts

		private void create_exception_error(Exception e)
		{
			// A throwing application callback must never stop error recording or the port thread.
			try
			{
				debug_callback(this, e.ToString());
			}
			catch {}

			// Only the first error is kept; later exceptions from a failing fax must not overwrite
			// the cause already recorded.
			if (fb_error == null)
			{
				fb_error = DOTFAX.get_fb_error_from_exception(e);
				send_error_type = FB_MSG.get_send_error_type(fb_error.error_number);
			}
		}

		// This function is called by session if is there is a port status change to report
		private void status_changed_callback_func(DOTFAX_SESSION session)
		{
			// After fax_done() the session is closed and fields are reset, so late status events
			// from the driver are ignored.
			if (fax_all_done)
			{
				return;
			}

			dotfax_port = session.port;

			if (session.port.fax_status.error_code != 0 && fb_error == null)
			{
				fb_error = DOTFAX.create_fb_error(session.port.fax_status.error_code, session.port.fax_status.extended_error_code);
				send_error_type = FB_MSG.get_send_error_type(session.port.fax_status.error_code);
			}

			FAX_STATUS_DELTA_BITS status_delta_bits = session.port.fax_status.status_delta_bits;
			// Deltas are cleared before the application callback so each change is reported only
			// once.
			session.port.fax_status.status_delta_bits = 0;	// Clear icts clients deltas

			audio_read_buffer_count = session.audio_read_buffer_count;
			if ((session.port.fax_status.mode & IPFSCORE_DEFINES.FST_SNDRCV) != 0)
			{
				if ((status_delta_bits & FAX_STATUS_DELTA_BITS.FSDB_PAGE_NUMBER) != 0)
				{
					// When no more pages follow and the remote has confirmed the last page, report
					// the page as complete instead of resetting to zero.
					if (!more_send_pages && session.port.fax_status.page_count > 0 && session.port.fax_status.page_count + 1 >= session.port.fax_status.transfer_page_number)
					{
						page_percent_complete = 100;
					}
					else
					{
						page_percent_complete = 0;
						// Drop buffered sizes of pages the remote has already counted, so
						// buffered_page_sizes[0] always matches the page now being transmitted.
						while (first_buffered_page < session.port.fax_status.page_count)
						{
							if (buffered_page_sizes.Count > 0)
							{
								buffered_page_sizes.RemoveAt(0);
							}
							first_buffered_page++;
						}
					}
				}
				if ((status_delta_bits & FAX_STATUS_DELTA_BITS.FSDB_MODULATION_PAGE_BYTES_SENT) != 0)
				{
					if (session.port.fax_status.protocol_state == FAX_PROTOCOL_STATE.FPS_SENDING_PAGE)
					{
						if (buffered_page_sizes.Count > 0 && buffered_page_sizes[0] > 0)
						{
							// Percent of the current page sent, from bytes the modem reports
							// against bytes buffered for that page, e.g. 5000 sent of 20000
							// buffered gives 25. Values over 100 are clamped and progress never
							// moves backwards within a page.
							uint p = session.port.fax_status.modulation_page_bytes_sent * 100 / buffered_page_sizes[0];
							if (p > 100)
							{
								page_percent_complete = 100;
							}
							else if (p > page_percent_complete)
							{
								page_percent_complete = p;
							}
						}
					}
				}
			}

			try
			{
				status_changed_callback(this, status_delta_bits);
			}
			catch {}
		}

		private void debug_callback_func(DOTFAX_SESSION session, string debug_str)
		{
			if (fax_all_done)
			{
				return;
			}

			try
			{
				debug_callback(this, debug_str);
			}
			catch {}
		}

		// Called by communicator stop_xxx(), wait_for_capable_ports() and user application to see if sending port
		// is sending a fax or receiving port is receiving a fax
		internal bool still_active()
		{
			if (fax_all_done)
			{
				return false;
			}

			lock (this)
			{
				// User called DOTFAX_COMMUNICATOR.abort()
				if ((mode & DOTFAX_COMMUNICATOR_PORT_MODE.RESET) != 0)
				{
					if (fb_error == null)
					{
						// Error 311 marks a user abort; it is only set if no earlier error already
						// explains the failure.
						fb_error = DOTFAX.create_fb_error(311, 0);
						send_error_type = FB_SEND_ERROR_TYPE.SET_USER_ABORT;
					}
					return false;
				}

				// Has fax been completed i.e. good or bad?
				if ((session.port.fax_status.mode & IPFSCORE_DEFINES.FST_IDLE) != 0)
				{
					if (session.port.fax_status.error_code != 0 && fb_error == null)
					{
						fb_error = DOTFAX.create_fb_error(session.port.fax_status.error_code, session.port.fax_status.extended_error_code);
						send_error_type = FB_MSG.get_send_error_type(session.port.fax_status.error_code);
					}

					return false;
				}
			}

			return true;
		}


		// Insert this port into the list of of capable ports
		internal void insert_in_capable_list()
		{
			// Ports able to both send and receive on a direct board are kept ordered by channel
			// number; all others go to the end of the free list.
			if ((mode & (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT)) == (DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN | DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT) && direct_port != null)
			{
				foreach (DOTFAX_COMMUNICATOR_PORT xport in capable_free_list)
				{
					if (channel_number < xport.channel_number)
					{
						// Inserts before the first port with a higher channel, so the list stays
						// sorted by ascending channel.
						capable_free_list.AddBefore(xport.capable_free_list_node, capable_free_list_node);
						return;
					}
				}
			}
			capable_free_list.AddLast(capable_free_list_node);
		}

		// Called by our port_thread when a fax is done, even a bad one, but the flag only closes if caller closed ports
		private void fax_done()
		{
			bool enable_timer = false;

			if (session is DOTFAX_PORTA_FAX_SESSION)
			{
				pre_filtered_received_caller_id = ((DOTFAX_PORTA_FAX_SESSION)session).pre_filtered_received_caller_id;
				pre_filtered_did_received_dial_number = ((DOTFAX_PORTA_FAX_SESSION)session).pre_filtered_did_received_dial_number;
			}

			// Any partly consumed received data is discarded so it cannot leak into the next fax.
			receive_data = null;

			// Set before the done callback so still_active() returns false and session callbacks
			// stop during teardown.
			fax_all_done = true;

			try
			{
				fax_done_callback(this);
			}
			catch {}

			if (session != null)
			{
				session.close();
				session = null;
			}
			dotfax_port = null;
			// Cleared after the done callback so the application can still read the error inside
			// it.
			fb_error = null;

			// The communicator-wide lock is held while the port returns to the free list and the
			// send port count changes, keeping both consistent with other threads.
			lock (typeof(DOTFAX_COMMUNICATOR))
			{
				lock (this)
				{
					// Mode will be checked by DOTFAX_COMMUNICATOR_PORT_SCANNER_SERVICE and can be cleared by
					// DOTFAX_COMMUNICATOR - > start_send()
					mode &= ~(DOTFAX_COMMUNICATOR_PORT_MODE.SENDING | DOTFAX_COMMUNICATOR_PORT_MODE.RECEIVING | DOTFAX_COMMUNICATOR_PORT_MODE.RESET);
				}

				// Make port available if it has not been closed or sending already
				if (capable_free_list_node.List == null && (mode & DOTFAX_COMMUNICATOR_PORT_MODE.CLOSE) == 0)
				{
					insert_in_capable_list();

					if ((mode & DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT) != 0)
					{
						DOTFAX_COMMUNICATOR.available_send_port_count++;
						enable_timer = true;
					}
				}
			}

			// The callback runs outside the lock so the application may call back into the
			// communicator.
			if (enable_timer && DOTFAX_COMMUNICATOR.available_send_ports_callback != null)
			{
				DOTFAX_COMMUNICATOR.available_send_ports_callback();
			}
		}


		// Called by send_fax() to wait for the current image type response after session connect
		private bool wait_current_image_type()
		{
			// Returns true once the remote has agreed an image type; false if the fax ended or was
			// aborted first.
			while (still_active())
			{
				if (session.port.fax_status.current_image_type != 0)
				{
					return true;
				}
				session.wait_and_update_status();
			}
			return false;
		}

		private void send_page()
		{
			// Pages are streamed in 4096 byte chunks; each chunk is written as soon as it is read.
			byte[] buffer = new byte[4096];
			for (;;)
			{
				// A count of zero from the application ends the page.
				uint buffer_count = read_send_page_image_callback(this, buffer);
				if (buffer_count == 0)
				{
					return;
				}
				if (!still_active())
				{
					return;
				}
				// Counts bytes written for this page so status_changed_callback_func can compute
				// percent complete.
				if (buffered_page_sizes.Count > 0)
				{
					buffered_page_sizes[buffered_page_sizes.Count - 1] += buffer_count;
				}
				DOTFAX_WRITE dotfax_write = new DOTFAX_WRITE(buffer, 0, (int)buffer_count);
				session.write(dotfax_write);
			}
		}

		private int recompress_read_header_image(IntPtr buffer_ptr, int buffer_size)
		{
			if (!still_active())
			{
				return 0;
			}
			try
			{
				int buffer_count;
				byte[] buffer = new byte[buffer_size];
				buffer_count = (int)read_send_header_image_callback(this, buffer);
				// The native converter pulls image data through this callback; returning 0 tells
				// it the input is finished, including after an abort or error.
				Marshal.Copy(buffer, 0, buffer_ptr, buffer_count);
				return buffer_count;
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			return 0;
		}

		private int recompress_read_page_image(IntPtr buffer_ptr, int buffer_size)
		{
			if (!still_active())
			{
				return 0;
			}
			try
			{
				int buffer_count;
				byte[] buffer = new byte[buffer_size];
				buffer_count = (int)read_send_page_image_callback(this, buffer);
				Marshal.Copy(buffer, 0, buffer_ptr, buffer_count);
				return buffer_count;
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			return 0;
		}

		/// <summary>
		/// Output from the native converter goes straight to the session; returning 0 stops the
		/// conversion.
		/// </summary>
		private int recompress_write_image(IntPtr buffer_ptr, int buffer_count)
		{
			if (!still_active())
			{
				return 0;
			}
			if (buffer_count <= 0)
			{
				return 0;
			}
			try
			{
				byte[] buffer = new byte[buffer_count];
				Marshal.Copy(buffer_ptr, buffer, 0, buffer_count);
				if (buffered_page_sizes.Count > 0)
				{
					buffered_page_sizes[buffered_page_sizes.Count - 1] += (uint)buffer_count;
				}
				DOTFAX_WRITE dotfax_write = new DOTFAX_WRITE(buffer, 0, buffer_count);
				session.write(dotfax_write);
				return buffer_count;
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			return 0;
		}

		private void recompress_send_page(FAX_IMAGE_TYPES page_image_types, bool duplicate_lines, uint strip_line_count, FAX_IMAGE_TYPES header_image_types, bool header_duplicate_lines, uint header_strip_line_count)
		{
			uint rv;
			IntPtr cvt_progress_ptr = IntPtr.Zero;
			IntPtr page_convert_input_ptr = IntPtr.Zero;
			IntPtr header_convert_input_ptr = IntPtr.Zero;
			try
			{
				READ_IMAGE_DELEGATE page_read_image_callback;
				READ_IMAGE_DELEGATE header_read_image_callback = null;
				WRITE_IMAGE_DELEGATE write_image_callback = recompress_write_image;

				if (header_image_types != 0)
				{
					header_read_image_callback = recompress_read_header_image;
					INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref header_convert_input_ptr, new CVT_CONVERT_INPUT(header_image_types, header_read_image_callback, header_duplicate_lines, header_strip_line_count));
				}

				page_read_image_callback = recompress_read_page_image;
				INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref page_convert_input_ptr, new CVT_CONVERT_INPUT(page_image_types, page_read_image_callback, duplicate_lines, strip_line_count));
				INTEROP_UTIL.alloc_unmanaged_data(ref cvt_progress_ptr, Marshal.SizeOf(typeof(CVT_CONVERT_PROGRESS)));

				uint width;
				// Line width in pixels follows the page resolution: 3456 for R16, 2592 for R12,
				// otherwise 1728.
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_R16) != 0)
				{
					width = 3456;
				}
				else if ((page_image_types & FAX_IMAGE_TYPES.FIT_R12) != 0)
				{
					width = 2592;
				}
				else
				{
					width = 1728;
				}

				// Converts the application's page, with an optional header strip on top, to the
				// image type agreed with the remote.
				rv = DOTFAX_W32.convert(cvt_progress_ptr, width, session.port.fax_status.current_image_type, write_image_callback, header_convert_input_ptr, page_convert_input_ptr);
				CVT_CONVERT_PROGRESS cvt_progress = (CVT_CONVERT_PROGRESS)Marshal.PtrToStructure(cvt_progress_ptr, typeof(CVT_CONVERT_PROGRESS));
				if (rv != 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX.create_fb_error(cvt_progress.status, cvt_progress.extended_error));
				}
				// Keeps the delegates alive until convert returns; otherwise the GC could collect
				// them while native code still calls them.
				GC.KeepAlive(page_read_image_callback);
				if (header_read_image_callback != null)
				{
					GC.KeepAlive(header_read_image_callback);
				}
			}
			finally
			{
				INTEROP_UTIL.free_unmanaged_data(ref cvt_progress_ptr);
				INTEROP_UTIL.free_unmanaged_data_structure(ref page_convert_input_ptr, typeof(CVT_CONVERT_INPUT));
				INTEROP_UTIL.free_unmanaged_data_structure(ref header_convert_input_ptr, typeof(CVT_CONVERT_INPUT));
			}
		}

		private void check_and_send_page(FAX_IMAGE_TYPES header_image_types, FAX_IMAGE_TYPES page_image_types)
		{
			bool need_16_line_interleave = false;
			uint strip_line_count = 0;

			if (!still_active())
			{
				return;
			}

			// Set buffered page size for this page so we can be notified when to start sending next page
			buffered_page_sizes.Add(0);

			// The page must have at least the agreed vertical resolution; lower resolutions can be
			// matched by dropping or interleaving lines, higher ones only by exact match.
			if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_R16) != 0)
			{
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_R16) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
				}
			}
			else if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_R12) != 0)
			{
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_R12) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
				}
			}
			else if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_R8) != 0)
			{
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_R8) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
				}
			}
			else if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_200) != 0)
			{
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_200D) != 0)
				{
					// Need to do 2 lines interleave
					need_16_line_interleave = true;
				}
				else if ((page_image_types & FAX_IMAGE_TYPES.FIT_R8) != 0)
				{
					// Redundant lines can be dropped
					strip_line_count = 1;
				}
				else if ((page_image_types & FAX_IMAGE_TYPES.FIT_200) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
				}
			}
			else
			{
				if ((page_image_types & FAX_IMAGE_TYPES.FIT_200) != 0)
				{
					// Redundant lines can be dropped
					strip_line_count = 1;
				}
				else if ((page_image_types & FAX_IMAGE_TYPES.FIT_R8) != 0)
				{
					// Redundant lines can be dropped
					strip_line_count = 3;
				}
				else if ((page_image_types & FAX_IMAGE_TYPES.FIT_200D) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
				}
			}

			// A 2D coded page can only be passed through unchanged; it cannot be resized or merged
			// with a header here.
			if ((page_image_types & FAX_IMAGE_TYPES.FIT_2D) != 0)
			{
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_2D) == 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE2DERROR);
					return;
				}
				if (need_16_line_interleave || strip_line_count != 0)
				{
					// This should never happen
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE);
					return;
				}
				send_page();
				return;
			}

			// A 1D page cannot be sent when the remote agreed to 2D coding.
			if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_2D) != 0)
			{
				FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITE2DERROR);
				return;
			}

			// A header or any change of line count needs a full conversion rather than a
			// pass-through.
			if (header_image_types != 0 || need_16_line_interleave || strip_line_count != 0)
			{
				// We have to convert to uncompressed image type before sending
				bool header_need_16_line_interleave = false;
				uint header_strip_line_count = 0;

				if (header_image_types != 0)
				{
					if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_200) != 0)
					{
						// Make sure tagline image type is supported
						if ((header_image_types & FAX_IMAGE_TYPES.FIT_200D) != 0)
						{
							// Need to do 2 lines interleave
							header_need_16_line_interleave = true;
						}
						else if ((header_image_types & FAX_IMAGE_TYPES.FIT_R8) != 0)
						{
							// Redundant lines can be dropped
							header_strip_line_count = 1;
						}
					}
					else if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_200D) != 0)
					{
						// Make sure tagline image type is supported
						if ((header_image_types & FAX_IMAGE_TYPES.FIT_200) != 0)
						{
							// Redundant lines can be dropped
							header_strip_line_count = 1;
						}
						else if ((header_image_types & FAX_IMAGE_TYPES.FIT_R8) != 0)
						{
							// Redundant lines can be dropped
							header_strip_line_count = 3;
						}
					}
				}
				recompress_send_page(page_image_types, need_16_line_interleave, strip_line_count, header_image_types, header_need_16_line_interleave, header_strip_line_count);
				return;
			}

			if ((page_image_types & FAX_IMAGE_TYPES.FIT_CLEAR) != 0)
			{
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_CLEAR) != 0)
				{
					send_page();
					return;
				}
				recompress_send_page(page_image_types, false, 0, 0, false, 0);
				return;
			}

			if ((page_image_types & FAX_IMAGE_TYPES.FIT_FINE) != 0)
			{
				// Fine images are passed through only on portable devices; other drivers always
				// get them converted.
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_FINE) != 0 && session.port.device.driver_name == "PORTA_FAX")
				{
					send_page();
					return;
				}
				recompress_send_page(page_image_types, false, 0, 0, false, 0);
				return;
			}

			if ((page_image_types & FAX_IMAGE_TYPES.FIT_SUPERFINE) != 0)
			{
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_SUPERFINE) != 0)
				{
					send_page();
					return;
				}
				recompress_send_page(page_image_types, false, 0, 0, false, 0);
				return;
			}

			if ((page_image_types & FAX_IMAGE_TYPES.FIT_ASN1) != 0)
			{
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_ASN1) != 0)
				{
					send_page();
					return;
				}
				recompress_send_page(page_image_types, false, 0, 0, false, 0);
				return;
			}

			// This should never happen
			FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.DOTFAX_MSG_IDX_WRITENOMATCH);
		}

		private void send_fax(DOTFAX_SESSION passed_in_session)
		{
			try
			{
				// This is a sending process
				if (is_net_port)
				{
					// Network ports open their session here on the process thread; direct and
					// portable ports hand in a session already opened.
					session = DOTFAX_COMMUNICATOR.net_client.start_send_port(start_send_port, (mode & DOTFAX_COMMUNICATOR_PORT_MODE.FAX_IN) != 0, status_changed_callback_func, debug_callback_func, show);
				}
				else
				{
					session = passed_in_session;
				}

				session.debug_image_base_name = String.Format("{0}_{1:yyMMddHHmmss}", port_name, DateTime.Now);

				status_changed_callback_func(session);

				//
				// Wait for connection with remote fax before creating more pages
				//
				if (!start_send_port.sniffer_mode && wait_current_image_type())
				{
					//
					// Create first page here
					FAX_IMAGE_TYPES header_image_types, page_image_types;
					if (start_send_page_callback(this, out header_image_types, out page_image_types))
					{
						while (still_active())
						{
							check_and_send_page(header_image_types, page_image_types);

							//
							// Setup next page here
							//
							if (still_active())
							{
								// The next page is asked for before ending the current one, so the
								// remote is told whether more pages follow.
								more_send_pages = start_send_page_callback(this, out header_image_types, out page_image_types);
								session.end_send_page(new DOTFAX_END_SEND_PAGE(more_send_pages, 0));

								if (!more_send_pages)
								{
									break;
								}
							}
						}
					}
				}
				// Waits for the remote to finish the call, for example to confirm the last page,
				// before fax_done() releases the port.
				while (still_active())
				{
					session.wait_and_update_status();
				}
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			finally
			{
				// Always runs, so the port returns to the free list even after an exception.
				fax_done();
			}
		}


		/// <summary>
		/// Feeds received data to the native converter in buffer_size pieces, reading more from the
		/// session when the held data is used up. Returns 0 when the session ends or the fax is no
		/// longer active.
		/// </summary>
		private int sanitize_receive_page_read_image(IntPtr buffer_ptr, int buffer_size)
		{
			try
			{
				int buffer_index = 0;
				for (;;)
				{
					if (!still_active())
					{
						return 0;
					}
					int count;
					if (receive_data != null)
					{
						count = receive_data.Length - receive_data_index;
						if (count > buffer_size)
						{
							count = buffer_size;
						}
						// buffer_index advances the destination so one call can fill the buffer
						// from several session reads.
						Marshal.Copy(receive_data, receive_data_index, (IntPtr)(buffer_ptr.ToInt64() + buffer_index), count);
						if ((receive_data_index += count) >= receive_data.Length)
						{
							receive_data = null;
						}
						
						buffer_index += count;
						if ((buffer_size -= count) > 0)
						{
							continue;
						}
						break;
					}

					receive_data = session.read();
					
					// A null read is end of page; whatever has been copied so far is returned.
					if (receive_data == null)
					{
						break;
					}
					
					receive_data_index = 0;
					session.wait_and_update_status();
				}
				return buffer_index;
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			return 0;
		}

		private int sanitize_receive_page_write_image(IntPtr buffer_ptr, int buffer_count)
		{
			try
			{
				byte[] buffer = new byte[buffer_count];
				Marshal.Copy(buffer_ptr, buffer, 0, buffer_count);
				write_receive_page_image_callback(this, buffer, (uint)buffer_count, 0, 0);
				return buffer_count;
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			return 0;
		}

		private void sanitize_receive_page()
		{
			IntPtr cvt_progress_ptr = IntPtr.Zero;
			IntPtr page_convert_input_ptr = IntPtr.Zero;
			try
			{
				READ_IMAGE_DELEGATE read_image_callback = sanitize_receive_page_read_image;
				WRITE_IMAGE_DELEGATE write_image_callback = sanitize_receive_page_write_image;
				INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref page_convert_input_ptr, new CVT_CONVERT_INPUT(session.port.fax_status.current_image_type, read_image_callback, false, 0));
				INTEROP_UTIL.alloc_unmanaged_data(ref cvt_progress_ptr, Marshal.SizeOf(typeof(CVT_CONVERT_PROGRESS)));
				uint width;
				if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_R16) != 0)
				{
					width = 3456;
				}
				else if ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_R12) != 0)
				{
					width = 2592;
				}
				else
				{
					width = 1728;
				}

				// CLEAR data is written as FINE, the same mapping reported in
				// start_receive_page_callback, so the application gets the type it was told.
				DOTFAX_W32.convert(cvt_progress_ptr, width, ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_CLEAR) != 0) ? ((session.port.fax_status.current_image_type & ~FAX_IMAGE_TYPES.FIT_CLEAR) | FAX_IMAGE_TYPES.FIT_FINE) : session.port.fax_status.current_image_type, write_image_callback, IntPtr.Zero, page_convert_input_ptr);
				CVT_CONVERT_PROGRESS cvt_progress = (CVT_CONVERT_PROGRESS)Marshal.PtrToStructure(cvt_progress_ptr, typeof(CVT_CONVERT_PROGRESS));
				// Scan line and error counts from the conversion are stored so the end of page
				// callback reports them.
				session.port.fax_status.end_of_page_scan_line_count = cvt_progress.output_line_count;
				session.port.fax_status.end_of_page_bad_scan_line_count = cvt_progress.error_count;
				if (cvt_progress.status != 0)
				{
					FB_EXCEPTION.throw_fb_exception(DOTFAX.create_fb_error(cvt_progress.status, cvt_progress.extended_error));
				}
				GC.KeepAlive(read_image_callback);
			}
			finally
			{
				INTEROP_UTIL.free_unmanaged_data(ref cvt_progress_ptr);
				INTEROP_UTIL.free_unmanaged_data_structure(ref page_convert_input_ptr, typeof(CVT_CONVERT_INPUT));
			}
		}

		private void receive_page()
		{
			while (still_active())
			{
				// receive_page expects receive_data to hold the first block, already read by
				// receive_fax.
				write_receive_page_image_callback(this, receive_data, (uint)receive_data.Length, 0, 0);
				if ((receive_data = session.read()) == null)
				{
					break;
				}
				session.wait_and_update_status();
			}
		}

		private void receive_fax(DOTFAX_SESSION passed_in_session)
		{
			try
			{
				//
				// This is a receiving process
				//
				status_changed_callback_func(session);

				session.accept_receive(accept_receive);
				session.debug_image_base_name = String.Format("{0}_{1:yyMMddHHmmss}", port_name, DateTime.Now);
				while (still_active())
				{
					if ((receive_data = session.read()) != null)
					{
						receive_data_index = 0;

						// The application is told the page type before any data is written.
						start_receive_page_callback(this, ((session.port.fax_status.current_image_type & FAX_IMAGE_TYPES.FIT_CLEAR) != 0) ? ((session.port.fax_status.current_image_type & ~FAX_IMAGE_TYPES.FIT_CLEAR) | FAX_IMAGE_TYPES.FIT_FINE) : session.port.fax_status.current_image_type);
						try
						{
							// Have we received data to save?
							if ((session.port.fax_status.current_image_type & (FAX_IMAGE_TYPES.FIT_CLEAR | FAX_IMAGE_TYPES.FIT_FINE | FAX_IMAGE_TYPES.FIT_SUPERFINE | FAX_IMAGE_TYPES.FIT_ASN1)) != 0)
							{
								// If the data was already converted locally, pass it through as is, else sanitize it
								if ((session.port.fax_status.mode & IPFSCORE_DEFINES.FST_LOCALCVT) != 0)
								{
									receive_page();
								}
								else
								{
									sanitize_receive_page();
								}
							}
							else
							{
								receive_page();
							}
						}
						finally
						{
							// A null buffer with line counts marks end of page and is always sent,
							// even when reading fails.
							write_receive_page_image_callback(this, null, 0, session.port.fax_status.end_of_page_scan_line_count, session.port.fax_status.end_of_page_bad_scan_line_count);
						}
					}

					//
					// This will be ignored if we are setup for one page only
					//
					if ((session.port.fax_status.mode & IPFSCORE_DEFINES.FST_LOCALMLT) != 0)
					{
						//
						// Flush last page and start another page
						//
						session.next_receive_page(new DOTFAX_NEXT_RECEIVE_PAGE());
					}

					//
					// Wait for user manually terminate call, another fax protocol failure or additional data to save
					//
					session.wait_and_update_status();
				}
			}
			catch (Exception e)
			{
				create_exception_error(e);
			}
			finally
			{
				fax_done();
			}
		}

		//
		// Thread handler to process received ports
		//
		private void process_thread_func()
		{
			show.line_write("process_thread_func Enter");
			for (;;)
			{
				DOTFAX_COMMUNICATOR_PORT_MODE mode_save;
				lock (this)
				{
					// The mode is copied under the lock; RESET is cleared so an abort applies only
					// to the fax running now.
					mode_save = mode;
					if ((mode & DOTFAX_COMMUNICATOR_PORT_MODE.RESET) != 0)
					{
						mode &= ~DOTFAX_COMMUNICATOR_PORT_MODE.RESET;
					}
				}
				if ((mode_save & DOTFAX_COMMUNICATOR_PORT_MODE.CLOSE) != 0)
				{
					break;
				}
				if ((mode_save & DOTFAX_COMMUNICATOR_PORT_MODE.SENDING) != 0)
				{
					send_fax(null);
				}
				else if ((mode_save & DOTFAX_COMMUNICATOR_PORT_MODE.RECEIVING) != 0)
				{
					receive_fax(null);
				}
				else
				{
					// Idle until start_send, start_receive, abort or close sets the event.
					process_thread_event.WaitOne();
				}
			}
			show.line_write("process_thread_func Exit");
		}


		//
		// Functions used internally by DOTFAX_COMMUNICATOR
		//
		// Called by scanner_service when adding a direct or porta_fax port
		internal void open(DOTFAX_COMMUNICATOR_PORT_MODE mode, DOTFAX_DIRECT_PORT direct_port, DOTFAX_PORTA_FAX dotfax_porta_fax, string driver_name, string port_name, SHOW show)
		{
			this.mode = mode;
			this.direct_port = direct_port;
			this.dotfax_porta_fax = dotfax_porta_fax;
			this.driver_name = driver_name;
			this.port_name = port_name;
			if (show != null)
			{
				this.show = show;
			}

			if ((mode & DOTFAX_COMMUNICATOR_PORT_MODE.FAX_OUT) != 0)
			{
				// Every port that can send counts as available when opened.
				DOTFAX_COMMUNICATOR.available_send_port_count++;
			}

			if (direct_port == null && dotfax_porta_fax == null)
			{
				// NetFAX port - to receive fax, we have to open a network TCP/IP socket
				is_net_port = true;
				process_thread_event = new AutoResetEvent(false);
				// Network ports get their own thread, with a 128 KB stack, to run blocking send
				// and receive.
				process_thread = new Thread(process_thread_func, 128 * 1024);
				process_thread.Start();
			}
		}

		// Called to close port
		internal void close()
		{
			lock (this)
			{
				// RESET makes still_active() end a running fax; CLOSE makes the process thread
				// exit afterwards.
				mode |= DOTFAX_COMMUNICATOR_PORT_MODE.CLOSE | DOTFAX_COMMUNICATOR_PORT_MODE.RESET;

				if (session != null)
				{
					session.aborting = true;
				}
			}
			if (process_thread != null)
			{
				process_thread_event.Set();
				// Waits until the process thread has finished any fax in progress before the event
				// is closed.
				process_thread.Join();
				process_thread = null;
			}
			if (process_thread_event != null)
			{
				process_thread_event.Close();
				process_thread_event = null;
			}			
		}

		// Called by DOTFAX_COMMUNICATOR.start_send() to dial a number, wait until there is a result
		// i.e. good or bad, and then either terminate or repeat the process according to retry_limit
		internal void start_send(DOTFAX_START_SEND_PORT start_send_port, DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback, DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback, DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback, DOTFAX_COMMUNICATOR_START_SEND_PAGE_CALLBACK start_send_page_callback, DOTFAX_COMMUNICATOR_READ_SEND_HEADER_IMAGE_CALLBACK read_send_header_image_callback, DOTFAX_COMMUNICATOR_READ_SEND_PAGE_IMAGE_CALLBACK read_send_page_image_callback)
		{
			this.start_send_port = start_send_port;
			this.status_changed_callback = status_changed_callback;
			this.fax_done_callback = fax_done_callback;
			this.debug_callback = debug_callback;
			this.start_send_page_callback = start_send_page_callback;
			this.read_send_header_image_callback = read_send_header_image_callback;
			this.read_send_page_image_callback = read_send_page_image_callback;
			try
			{
				// Cleared before the driver starts, so status callbacks from the new fax are not
				// ignored.
				more_send_pages = true;
				buffered_page_sizes.Clear();
				first_buffered_page = 0;
				fax_all_done = false;
				if (direct_port != null)
				{
					DOTFAX_COMMUNICATOR.direct.start_send_port(direct_port, start_send_port, status_changed_callback_func, send_fax);
				}
				else if (dotfax_porta_fax != null)
				{
					dotfax_porta_fax.start_send_port(start_send_port, status_changed_callback_func, send_fax, debug_callback_func);
				}
				else
				{
					process_thread_event.Set();
				}
			}
			catch (Exception e)
			{
				// If the start fails, the error is recorded and the port is released at once,
				// since send_fax will not run.
				create_exception_error(e);
				fax_done();
			}
		}

		// Called by scanner_service() Communicator start_receive()
		internal void start_receive(DOTFAX_SESSION session, out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback, out DOTFAX_PROCESS_CALLBACK process_callback, out DOTFAX_DEBUG_CALLBACK debug_callback)
		{
			fax_all_done = false;
			status_changed_callback = status_changed_callback_func;
			process_callback = receive_fax;
			debug_callback = debug_callback_func;
			// Only network ports have a process thread; for other ports the driver calls
			// receive_fax itself.
			if (process_thread_event != null)
			{
				session.show = show;
				process_thread_event.Set();
			}
		}

		// Called by user application to abort sending or receiving fax
		public void abort()
		{
			lock (this)
			{
				// The abort is seen by still_active() on the working thread; session.aborting also
				// stops the session.
				mode |= DOTFAX_COMMUNICATOR_PORT_MODE.RESET;

				if (session != null)
				{
					session.aborting = true;
				}
			}

			if (process_thread_event != null)
			{
				process_thread_event.Set();
			}
		}

		// Called by user application to get audio data
		public byte[] read_audio_data()
		{
			// Returns null when no audio buffer is ready.
			if (session.audio_read_buffer_count > 0)
			{
				return session.read_audio_data();
			}
			return null;
		}
	}

	public delegate void DOTFAX_COMMUNICATOR_AVAILABLE_SEND_PORTS_CALLBACK();
	public delegate void DOTFAX_COMMUNICATOR_DEBUG_CALLBACK(DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, string debug_str);
}
