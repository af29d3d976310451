/*
 * Drives the static DOTFAX_COMMUNICATOR end to end with xUnit. Each test builds a FAX_APP, whose
 * constructor runs init, waits for its done callback and then registers start_receive, so incoming
 * calls are answered by the same object. A send hands the communicator a set of callbacks: it
 * pulls page bytes through start_send_page and read_send_page, and the receiving port pushes them
 * into write_receive_page_image_callback. Results cross threads through fields that are set before
 * send_done or receive_done is signalled, and tests read them only after waiting. Each test calls
 * uninit in a finally block, so the next test can init again.
 */
using System;
using System.IO;
using System.Threading;
using porta_fax_dotnet;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// DOTFAX_COMMUNICATOR is static: these tests run one at a time, each between an init and
	/// an uninit. The direct back end runs on the back-to-back fax pair stand-in (B2BFAX_1 sends,
	/// B2BFAX_2 receives), the porta back end on the porta engine stand-in, which answers its own
	/// calls on another port.
	/// </summary>
	[Collection("DotFax")]
	public class DotFaxTests
	{
		/// <summary>
		/// Used on both sides (in start_send, in start_send_page and in the receive accept), so the
		/// sender's offer and the receiver's accept name the same image types.
		/// </summary>
		const FAX_IMAGE_TYPES IMAGE_TYPES = FAX_IMAGE_TYPES.T4_1D | FAX_IMAGE_TYPES.FIT_R8 | FAX_IMAGE_TYPES.FIT_200 | FAX_IMAGE_TYPES.FIT_FINE;
		const FAX_TRANSFER_TYPES TRANSFER_TYPES = FAX_TRANSFER_TYPES.T30 | FAX_TRANSFER_TYPES.T38_IP;

		/// <summary>
		/// A one-page T.4 fax: 200 scan lines, each an EOL code and 148 bytes of line data.
		/// </summary>
		static byte[] one_page()
		{
			// The page is 200 × (2 + 148) = 30000 bytes. The receiver must hand back exactly these
			// bytes and report 200 scan lines, so changing either count also means changing the
			// asserts in assert_page_sent_and_received.
			MemoryStream page = new MemoryStream();

			for (int line = 0; line < 200; line++)
			{
				page.WriteByte(0x00);
				page.WriteByte(0x08);
				for (int i = 0; i < 148; i++)
					page.WriteByte((byte)(0xA5 ^ (line & 0x42)));
			}
			return page.ToArray();
		}

		/// <summary>
		/// Each call builds a fresh object, because tests change driver_names_to_load or add porta
		/// settings on the result.
		/// </summary>
		static DOTFAX_COMMUNICATOR_SETTINGS direct_settings()
		{
			DOTFAX_COMMUNICATOR_SETTINGS settings = new DOTFAX_COMMUNICATOR_SETTINGS();

			settings.load_and_use_direct_drivers = true;
			settings.driver_names_to_load = new string[] { "B2BFAX" };
			return settings;
		}

		/// <summary>
		/// With 0 the porta config gets one send-only port, no send-and-receive port and one
		/// receive port. With 1 it gets no send-only port, one send-and-receive port and one
		/// receive port.
		/// </summary>
		static DOTFAX_COMMUNICATOR_SETTINGS porta_settings(uint send_and_receive_device_count)
		{
			DOTFAX_COMMUNICATOR_SETTINGS settings = new DOTFAX_COMMUNICATOR_SETTINGS();

			settings.use_porta_fax = true;
			settings.porta_fax_config = new PORTA_FAX_CONFIG();
			// For example, porta_settings(1) yields send 0, send-and-receive 1 and receive 1.
			// a_send_only_port_is_taken_before_a_send_and_receive_port relies on this.
			settings.porta_fax_config.config_unmanaged.send_device_count = send_and_receive_device_count == 0 ? 1u : 0u;
			settings.porta_fax_config.config_unmanaged.send_and_receive_device_count = send_and_receive_device_count;
			settings.porta_fax_config.config_unmanaged.receive_device_count = 1;
			return settings;
		}

		/// <summary>
		/// The application's part: it sends page_to_send from one port and takes what arrives on
		/// another.
		/// </summary>
		class FAX_APP
		{
			/// <summary>
			/// read_send_page walks this array with send_offset, and the bytes received are
			/// compared with it.
			/// </summary>
			public byte[] page_to_send = one_page();
			/// <summary>
			/// Returned by start_receive. False makes the receiving side refuse the call.
			/// </summary>
			public bool accept_calls = true;
			/// <summary>
			/// When set, the first read aborts the port before copying, so the send ends as a user
			/// abort.
			/// </summary>
			public bool abort_on_first_read = false;

			/// <summary>
			/// These events are set from the communicator's callbacks. The test thread waits on
			/// them before reading the result fields below.
			/// </summary>
			public ManualResetEvent send_done = new ManualResetEvent(false);
			public ManualResetEvent receive_done = new ManualResetEvent(false);
			public FB_ERROR send_error, receive_error;
			public FB_SEND_ERROR_TYPE send_error_type;
			public ushort pages_sent;
			public bool send_end_reported;
			/// <summary>
			/// Copied in fax_done_callback. The pre_filtered values are the numbers before the
			/// receive filters and the others are after them, as the filter test shows.
			/// </summary>
			public string receive_port_name, received_dial_number, received_caller_id, pre_filtered_dial_number, pre_filtered_caller_id;
			public MemoryStream received = new MemoryStream();
			/// <summary>
			/// Set only by the write callback's call with a null buffer, which carries the page's
			/// scan line count.
			/// </summary>
			public uint received_scan_line_count;
			/// <summary>
			/// Counts the page bytes already handed to the communicator.
			/// </summary>
			int send_offset;
			/// <summary>
			/// Lets start_send_page report a page only on its first call.
			/// </summary>
			int pages_started;

			public FAX_APP(DOTFAX_COMMUNICATOR_SETTINGS settings)
			{
				// Init reports through its done callback. The 10 s limit turns a hang into a
				// failed assert rather than a stuck test.
				ManualResetEvent init_done = new ManualResetEvent(false);
				FB_ERROR init_error = null;

				// Only the porta back end gets PORTA_FAX_INIT_PARAMS; the direct back end gets
				// null.
				DOTFAX_COMMUNICATOR.init(str => { }, fb_error => { init_error = fb_error; init_done.Set(); },
					settings, settings.use_porta_fax ? new PORTA_FAX_INIT_PARAMS() : null, null, null);
				Assert.True(init_done.WaitOne(10000));
				Assert.Null(init_error);
				// Registered only after init succeeds, so incoming calls are offered to
				// start_receive of this object.
				DOTFAX_COMMUNICATOR.set_send_receive_ready(start_receive, null);
			}

			public void uninit()
			{
				ManualResetEvent uninit_done = new ManualResetEvent(false);

				// The callback's error is ignored. Uninit only has to finish within 10 s so that
				// the next test in the collection can init.
				DOTFAX_COMMUNICATOR.uninit(str => { }, fb_error => uninit_done.Set());
				Assert.True(uninit_done.WaitOne(10000));
			}

			public DOTFAX_COMMUNICATOR_PORT send(string dial_number, string caller_id)
			{
				DOTFAX_COMMUNICATOR_PORT port;

				// The communicator picks the port and returns it through out. The debug lambda
				// drops its text, and the callback between start_send_page and read_send_page
				// returns 0 on every call.
				DOTFAX_COMMUNICATOR.start_send(this, new DOTFAX_START_SEND_PORT(dial_number, TRANSFER_TYPES, IMAGE_TYPES, "SENDER", "", caller_id, false, null, null),
					send_status_changed, send_fax_done, (p, str) => { }, start_send_page, (p, buffer) => 0u, read_send_page, out port);
				return port;
			}

			public void wait_both_done()
			{
				// Send and receive finish on their own in either order, and each gets up to 20 s.
				Assert.True(send_done.WaitOne(20000));
				Assert.True(receive_done.WaitOne(20000));
			}

			bool start_send_page(DOTFAX_COMMUNICATOR_PORT port, out FAX_IMAGE_TYPES header_image_types, out FAX_IMAGE_TYPES page_image_types)
			{
				header_image_types = 0;
				page_image_types = IMAGE_TYPES;
				// This returns true on the first call only (pages_started goes from 0 to 1), so
				// exactly one page is sent and pages_sent is later expected to be 1.
				return pages_started++ == 0;
			}

			uint read_send_page(DOTFAX_COMMUNICATOR_PORT port, byte[] buffer)
			{
				// Copies up to buffer.Length bytes from where the last read stopped. For example,
				// a 30000-byte page read with an 8192-byte buffer yields 8192, 8192, 8192 and
				// 5424, then 0 once send_offset reaches the end.
				int count = Math.Min(buffer.Length, page_to_send.Length - send_offset);

				// The abort is requested from inside the read callback, and this chunk is still
				// copied and returned.
				if (abort_on_first_read)
					port.abort();
				Array.Copy(page_to_send, send_offset, buffer, 0, count);
				send_offset += count;
				return (uint)count;
			}

			void send_status_changed(DOTFAX_COMMUNICATOR_PORT port, FAX_STATUS_DELTA_BITS status_delta_bits)
			{
				// page_count is read only when the delta bits say it changed.
				if ((status_delta_bits & FAX_STATUS_DELTA_BITS.PAGE_COUNT) != 0)
					pages_sent = port.dotfax_port.fax_status.page_count;
				// DONE is tested on every status change regardless of the delta bits, so
				// send_end_reported turns true once the port's mode reaches DONE.
				if ((port.dotfax_port.fax_status.mode & FAX_STATUS_MODE.DONE) != 0)
					send_end_reported = true;
			}

			void send_fax_done(DOTFAX_COMMUNICATOR_PORT port)
			{
				// Copied before send_done is set, so a test that has waited sees these values.
				send_error = port.fb_error;
				send_error_type = port.send_error_type;
				send_done.Set();
			}

			bool start_receive(DOTFAX_COMMUNICATOR_PORT port, out object app_object, out DOTFAX_ACCEPT_RECEIVE accept_receive,
				out DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback, out DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback,
				out DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback, out DOTFAX_COMMUNICATOR_START_RECEIVE_PAGE_CALLBACK start_receive_page_callback,
				out DOTFAX_COMMUNICATOR_WRITE_RECEIVE_PAGE_IMAGE_CALLBACK write_receive_page_image_callback)
			{
				// Every out value is assigned before returning, as C# requires, even when the call
				// is then refused.
				app_object = this;
				accept_receive = new DOTFAX_ACCEPT_RECEIVE("RECEIVER", TRANSFER_TYPES, IMAGE_TYPES);
				status_changed_callback = (p, status_delta_bits) => { };
				debug_callback = (p, str) => { };
				start_receive_page_callback = (p, image_types) => { };
				// A non-null buffer appends count bytes of page data. A null buffer carries the
				// scan line count, which the test expects to be 200.
				write_receive_page_image_callback = (p, buffer, count, scan_line_count, bad_scan_line_count) =>
				{
					if (buffer != null)
						received.Write(buffer, 0, (int)count);
					else
						received_scan_line_count = scan_line_count;
				};
				// Reads the names and numbers from the port at the end of the receive, and sets
				// receive_done last so all fields are set first.
				fax_done_callback = p =>
				{
					receive_port_name = p.port_name;
					received_dial_number = p.dotfax_port.fax_comm.dial_number;
					received_caller_id = p.dotfax_port.fax_comm.caller_id;
					pre_filtered_dial_number = p.pre_filtered_did_received_dial_number;
					pre_filtered_caller_id = p.pre_filtered_received_caller_id;
					receive_error = p.fb_error;
					receive_done.Set();
				};
				// With false the call is refused after the out values are set, and the sender then
				// ends with a no-answer error.
				return accept_calls;
			}
		}

		/// <summary>
		/// Shared by the tests that expect a clean run. It waits first, so the fields are read only
		/// after both done callbacks have run.
		/// </summary>
		static void assert_page_sent_and_received(FAX_APP app)
		{
			app.wait_both_done();
			Assert.Null(app.send_error);
			Assert.Null(app.receive_error);
			Assert.Equal(app.page_to_send, app.received.ToArray());
			Assert.Equal(200u, app.received_scan_line_count);
			Assert.Equal((ushort)1, app.pages_sent);
			Assert.True(app.send_end_reported);
		}

		[Fact]
		public void sends_and_receives_a_page_on_the_direct_driver()
		{
			FAX_APP app = new FAX_APP(direct_settings());
			try
			{
				DOTFAX_COMMUNICATOR_PORT port = app.send("5551234", "5550100");

				Assert.Equal("B2BFAX_1", port.port_name);
				assert_page_sent_and_received(app);
				Assert.Equal("B2BFAX_2", app.receive_port_name);
				// No filters are set, so the dial number reaches the receiver unchanged.
				Assert.Equal("5551234", app.received_dial_number);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void a_direct_load_that_fails_part_way_reports_the_error_and_frees_what_it_opened()
		{
			// NOSUCH fails after B2BFAX is loaded; the second B2BFAX fails to link after the first opened its ports
			foreach (string[] driver_names in new string[][] { new string[] { "B2BFAX", "NOSUCH" }, new string[] { "B2BFAX", "B2BFAX" } })
			{
				// Each attempt uses a fresh settings object with a bad driver list. Init must
				// still call its done callback, with an error.
				DOTFAX_COMMUNICATOR_SETTINGS settings = direct_settings();
				ManualResetEvent init_done = new ManualResetEvent(false);
				FB_ERROR init_error = null;

				settings.driver_names_to_load = driver_names;
				DOTFAX_COMMUNICATOR.init(str => { }, fb_error => { init_error = fb_error; init_done.Set(); }, settings, null, null, null);
				Assert.True(init_done.WaitOne(10000));
				Assert.NotNull(init_error);
			}

			// A normal init after the failed ones must succeed and carry a page. This shows that
			// the failed loads left B2BFAX and its ports free to open again.
			FAX_APP app = new FAX_APP(direct_settings());
			try
			{
				app.send("5551234", "5550100");
				assert_page_sent_and_received(app);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void sends_and_receives_a_page_through_porta_fax()
		{
			FAX_APP app = new FAX_APP(porta_settings(0));
			try
			{
				DOTFAX_COMMUNICATOR_PORT port = app.send("sip:5551234@gateway", "sip:5550100@talrivia");

				// Here the porta send-only port is PF_0001 and its receive port is PF_0002.
				Assert.Equal("PF_0001", port.port_name);
				assert_page_sent_and_received(app);
				Assert.Equal("PF_0002", app.receive_port_name);
				Assert.Equal("5551234", app.received_dial_number);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void an_aborted_send_is_a_user_abort_and_drops_the_line()
		{
			FAX_APP app = new FAX_APP(direct_settings());
			try
			{
				// Set before send, so the very first read aborts.
				app.abort_on_first_read = true;
				app.send("5551234", "5550100");
				app.wait_both_done();
				Assert.Equal(311u, app.send_error.error_number);
				Assert.Equal(FB_SEND_ERROR_TYPE.SET_USER_ABORT, app.send_error_type);
				// Only the sender's error is checked exactly; the receiver just has to end with
				// some error.
				Assert.NotNull(app.receive_error);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void a_send_only_port_is_taken_before_a_send_and_receive_port()
		{
			// porta_settings(1) gives porta a send-and-receive port and no send-only port, and the
			// direct driver is loaded too, so both back ends run at once.
			DOTFAX_COMMUNICATOR_SETTINGS settings = porta_settings(1);

			settings.load_and_use_direct_drivers = true;
			settings.driver_names_to_load = new string[] { "B2BFAX" };
			FAX_APP app = new FAX_APP(settings);
			try
			{
				// porta fax ports are offered first, but its send-and-receive port comes after the
				// direct driver's send-only port
				Assert.Equal("B2BFAX_1", app.send("5551234", "5550100").port_name);
				assert_page_sent_and_received(app);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void porta_fax_filters_the_numbers_sent_and_received()
		{
			DOTFAX_COMMUNICATOR_SETTINGS settings = porta_settings(0);

			// Filters take the form /pattern/replacement/. Sending 95551234 matches ^9(\d+)$ and
			// becomes sip:5551234@gateway, and caller id +15550100 becomes sip:+15550100@talrivia.
			settings.send_phone_number_filter_str = "/^9(\\d+)$/sip:$1@gateway/";
			settings.send_caller_id_filter_str = "/^(.+)$/sip:$1@talrivia/";
			// On receive, dial number 5551234 loses its leading 555 and becomes 1234, and caller
			// id +15550100 loses +1 and becomes 5550100. The port also keeps both values as they
			// were before filtering.
			settings.receive_phone_number_filter_str = "/^555//";
			settings.receive_caller_id_filter_str = "/^\\+1//";
			FAX_APP app = new FAX_APP(settings);
			try
			{
				app.send("95551234", "+15550100");
				assert_page_sent_and_received(app);
				Assert.Equal("1234", app.received_dial_number);
				Assert.Equal("5551234", app.pre_filtered_dial_number);
				Assert.Equal("5550100", app.received_caller_id);
				Assert.Equal("+15550100", app.pre_filtered_caller_id);
			}
			finally
			{
				app.uninit();
			}
		}

		[Fact]
		public void a_refused_call_is_a_no_answer_send_error()
		{
			FAX_APP app = new FAX_APP(direct_settings());
			try
			{
				app.accept_calls = false;
				app.send("5551234", "5550100");
				Assert.True(app.send_done.WaitOne(20000));
				// Only send_done is awaited here. The error number must map to NO_ANSWER through
				// FB_MSG, and the port's own send_error_type must agree with it.
				Assert.Equal(FB_SEND_ERROR_TYPE.NO_ANSWER, FB_MSG.get_send_error_type(app.send_error.error_number));
				Assert.Equal(FB_SEND_ERROR_TYPE.NO_ANSWER, app.send_error_type);
			}
			finally
			{
				app.uninit();
			}
		}
	}
}
