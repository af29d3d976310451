/*
 * Tests the network path of DOTFAX_COMMUNICATOR and the IPFS session layer under it. Most tests
 * start a DOTFAX_NET_SERVER with port 0 and point the communicator's IPFS client at its url
 * through ipfs_cfg, then check pages going out, coming in, making the round trip, a far-end
 * hang-up and a read timeout. The last two tests connect two IPFS_CLIENT_SESSION objects directly.
 * export turns one session's pending commands into an XMLBIN_RECEIVE and import applies them to
 * the other, so flow control and ordering are checked without a socket.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The DotFax net path: DOTFAX_COMMUNICATOR's net ports and the IPFS client, against the DotFax
	/// net server stand-in (stubs/DotFaxNetServer) on 127.0.0.1. In the DotFax collection, as the
	/// communicator is static.
	/// </summary>
	[Collection("DotFax")]
	public class NetClientTests
	{
		/// <summary>
		/// Used by both the sender's offer and the receiver's accept, so the two match.
		/// </summary>
		const FAX_IMAGE_TYPES IMAGE_TYPES = FAX_IMAGE_TYPES.FIT_2D | FAX_IMAGE_TYPES.FIT_200;

		static byte[] one_page()
		{
			// Seed 13 makes every call return the same 20000 bytes.
			byte[] page = new byte[20000];
			new Random(13).NextBytes(page);
			return page;
		}

		static XmlNode ipfs_cfg(DOTFAX_NET_SERVER server)
		{
			XmlDocument doc = new XmlDocument();
			// The client gets only a LoginUrl, which is the server's url.
			doc.LoadXml("<IPFS><Client><LoginUrl>" + server.url + "</LoginUrl></Client></IPFS>");
			return doc.DocumentElement;
		}

		/// <summary>
		/// The application's part: sends page_to_send from a net port, takes what comes in on another.
		/// </summary>
		class NET_FAX_APP
		{
			public byte[] page_to_send = one_page();
			/// <summary>
			/// Called once, before the first chunk is copied. One test uses it to hang up the far
			/// end mid-send.
			/// </summary>
			public Action on_first_read;
			public ManualResetEvent send_done = new ManualResetEvent(false), receive_done = new ManualResetEvent(false);
			public FB_ERROR send_error, receive_error;
			public string received_caller_id, received_dial_number;
			public MemoryStream received = new MemoryStream();
			int send_offset, pages_started;

			public NET_FAX_APP(DOTFAX_NET_SERVER server, bool receive)
			{
				DOTFAX_COMMUNICATOR_SETTINGS settings = new DOTFAX_COMMUNICATOR_SETTINGS();
				settings.use_net_client = true;
				settings.net_settings = new DOTFAX_COMMUNICATOR_NET_SETTINGS();
				settings.net_settings.send_port_count = 1;
				settings.net_settings.receive_port_count = 1;
				ManualResetEvent init_done = new ManualResetEvent(false);
				FB_ERROR init_error = null;
				// The IPFS config is passed as the last init argument.
				DOTFAX_COMMUNICATOR.init(str => { }, fb_error => { init_error = fb_error; init_done.Set(); }, settings, null, null, ipfs_cfg(server));
				Assert.True(init_done.WaitOne(10000));
				Assert.Null(init_error);
				// With receive false no start_receive is registered. The cast gives the
				// conditional a delegate type, since a method group and null have none.
				DOTFAX_COMMUNICATOR.set_send_receive_ready(receive ? start_receive : (DOTFAX_COMMUNICATOR_START_RECEIVE_CALLBACK)null, null);
			}

			public void uninit()
			{
				ManualResetEvent uninit_done = new ManualResetEvent(false);
				DOTFAX_COMMUNICATOR.uninit(str => { }, fb_error => uninit_done.Set());
				Assert.True(uninit_done.WaitOne(20000));
			}

			public void send()
			{
				DOTFAX_COMMUNICATOR_PORT port;
				// Dial number 5550100 and caller id 5550199 are what the server records in
				// taken_faxes, and what comes back in the round trip.
				DOTFAX_COMMUNICATOR.start_send(this, new DOTFAX_START_SEND_PORT("5550100", FAX_TRANSFER_TYPES.T30, IMAGE_TYPES, "SENDER", "", "5550199", false, null, null),
					(p, status_delta_bits) => { }, p => { send_error = p.fb_error; send_done.Set(); }, (p, str) => { },
					start_send_page, (p, buffer) => 0u, read_send_page, out port);
			}

			bool start_send_page(DOTFAX_COMMUNICATOR_PORT port, out FAX_IMAGE_TYPES header_image_types, out FAX_IMAGE_TYPES page_image_types)
			{
				header_image_types = 0;
				page_image_types = IMAGE_TYPES;
				return pages_started++ == 0;
			}

			uint read_send_page(DOTFAX_COMMUNICATOR_PORT port, byte[] buffer)
			{
				// send_offset is 0 only before the first copy, so on_first_read runs once per
				// send.
				if (send_offset == 0 && on_first_read != null)
					on_first_read();
				int count = Math.Min(buffer.Length, page_to_send.Length - send_offset);
				Array.Copy(page_to_send, send_offset, buffer, 0, count);
				send_offset += count;
				return (uint)count;
			}

			bool start_receive(DOTFAX_COMMUNICATOR_PORT port, out object app_object, out DOTFAX_ACCEPT_RECEIVE accept_receive,
				out DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback, out DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback,
				out DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback, out DOTFAX_COMMUNICATOR_START_RECEIVE_PAGE_CALLBACK start_receive_page_callback,
				out DOTFAX_COMMUNICATOR_WRITE_RECEIVE_PAGE_IMAGE_CALLBACK write_receive_page_image_callback)
			{
				app_object = this;
				accept_receive = new DOTFAX_ACCEPT_RECEIVE("RECEIVER", FAX_TRANSFER_TYPES.T30, IMAGE_TYPES);
				status_changed_callback = (p, status_delta_bits) => { };
				debug_callback = (p, str) => { };
				start_receive_page_callback = (p, image_types) => { };
				write_receive_page_image_callback = (p, buffer, count, scan_line_count, bad_scan_line_count) =>
				{
					// Only page bytes are kept; the scan line count that comes with a null buffer
					// is ignored here.
					if (buffer != null)
						received.Write(buffer, 0, (int)count);
				};
				fax_done_callback = p =>
				{
					received_caller_id = p.dotfax_port.fax_comm.caller_id;
					received_dial_number = p.dotfax_port.fax_comm.dial_number;
					receive_error = p.fb_error;
					receive_done.Set();
				};
				return true;
			}
		}

		[Fact]
		public void Net_send_gives_the_page_to_the_far_end()
		{
			// The server is disposed when the using ends, which is after uninit has run in the
			// finally.
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(0))
			{
				NET_FAX_APP app = new NET_FAX_APP(server, false);
				try
				{
					app.send();
					Assert.True(app.send_done.WaitOne(30000));
					Assert.Null(app.send_error);
					// The server must hold exactly one fax, with one page equal to the bytes sent.
					Assert.Single(server.taken_faxes);
					DOTFAX_NET_SERVER.FAX fax = server.taken_faxes[0];
					Assert.Equal("5550100", fax.dial_number);
					Assert.Equal("5550199", fax.caller_id);
					Assert.Single(fax.pages);
					Assert.Equal(app.page_to_send, fax.pages[0]);
				}
				finally
				{
					app.uninit();
				}
			}
		}

		[Fact]
		public void Net_receive_takes_the_page_the_far_end_sends()
		{
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(0))
			{
				NET_FAX_APP app = new NET_FAX_APP(server, true);
				try
				{
					DOTFAX_NET_SERVER.FAX fax = new DOTFAX_NET_SERVER.FAX();
					fax.dial_number = "5550123";
					fax.caller_id = "5550177";
					fax.csid = "FAR END";
					fax.image_type = IMAGE_TYPES;
					fax.transfer_type = FAX_TRANSFER_TYPES.T30;
					fax.pages.Add(one_page());
					// deliver offers the fax to the client, and start_receive takes it on the net
					// receive port.
					server.deliver(fax);
					Assert.True(app.receive_done.WaitOne(30000));
					Assert.Null(app.receive_error);
					Assert.Equal(fax.pages[0], app.received.ToArray());
					Assert.Equal("5550177", app.received_caller_id);
					Assert.Equal("5550123", app.received_dial_number);
				}
				finally
				{
					app.uninit();
				}
			}
		}

		[Fact]
		public void Net_send_and_receive_back_through_the_server_keep_the_page_bytes()
		{
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(0))
			{
				NET_FAX_APP app = new NET_FAX_APP(server, true);
				try
				{
					// With receive registered, the page sent goes through the server and back to
					// this app's receive port, carrying caller id 5550199.
					app.send();
					Assert.True(app.send_done.WaitOne(30000));
					Assert.True(app.receive_done.WaitOne(30000));
					Assert.Null(app.send_error);
					Assert.Null(app.receive_error);
					Assert.Equal(app.page_to_send, app.received.ToArray());
					Assert.Equal("5550199", app.received_caller_id);
				}
				finally
				{
					app.uninit();
				}
			}
		}

		[Fact]
		public void A_session_the_far_end_closes_ends_the_send_with_an_error()
		{
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(0))
			{
				NET_FAX_APP app = new NET_FAX_APP(server, false);
				// The server hangs up at the first read, so the send must fail with INVALID_STATE
				// and the server takes no fax.
				app.on_first_read = server.hang_up;
				try
				{
					app.send();
					Assert.True(app.send_done.WaitOne(30000));
					Assert.NotNull(app.send_error);
					Assert.Equal((uint)DOTFAX_MSG_CLASS.INVALID_STATE, app.send_error.error_number);
					Assert.Empty(server.taken_faxes);
				}
				finally
				{
					app.uninit();
				}
			}
		}

		[Fact]
		public void A_read_with_nothing_sent_times_out()
		{
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(0))
			{
				IPFS_CLIENT_SESSION accepted = null;
				ManualResetEvent offered = new ManualResetEvent(false);
				// The callback records the offered session and accepts it by returning true.
				IPFS_CLIENT client = new IPFS_CLIENT(session => { accepted = session; offered.Set(); return true; });
				try
				{
					Assert.Null(client.set_config(ipfs_cfg(server)));
					client.run(IPFS_RECEIVE_STATE.INBOUND_SESSIONS, 1, false);
					DOTFAX_NET_SERVER.FAX fax = new DOTFAX_NET_SERVER.FAX();
					fax.pages.Add(one_page());
					server.deliver(fax);
					Assert.True(offered.WaitOne(10000));
					Assert.Contains("<DOTFAX_PORT>", accepted.endpoint_pre_open_xml);

					// open, but the far end waits for the accept before it sends anything
					DOTFAX_NET_SESSION net_session = new DOTFAX_NET_SESSION(accepted, client.log);
					// Waits on action_event until the session reports OPEN, with each wait limited
					// to 10 s.
					while (accepted.session_state != IPFS_SESSION_STATE.OPEN)
						Assert.True(accepted.action_event.WaitOne(10000));
					IPFS_DATA_TYPE type;
					DateTime started = DateTime.UtcNow;
					// A 500 ms read with no data must return null with type NONE, and take at
					// least 450 ms, which allows 50 ms of slack.
					Assert.Null(net_session.ipfs_read(out type, 500));
					Assert.Equal(IPFS_DATA_TYPE.NONE, type);
					Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(450));
				}
				finally
				{
					client.Dispose();
				}
			}
		}

		// Session data between two client sessions, as an exchange carries it.
		static XMLBIN_RECEIVE export(IPFS_SESSION from)
		{
			// Writes the session's pending data and freed-space notice through an exchange writer.
			// The XML part is then parsed back into an XMLBIN_RECEIVE with the binary part
			// attached.
			IPFS_CLIENT.EXCHANGE_WRITER ew = new IPFS_CLIENT.EXCHANGE_WRITER(null, null);
			IPFS_SESSION_IO after_lock_flags_ntf = 0;
			from.export_xml_data_and_receive_freed(ew.tw, ew.xmlbs, ref after_lock_flags_ntf);
			byte[] xml, bin;
			ew.finish(out xml, out bin);
			XMLBIN_RECEIVE xml_bin = new XMLBIN_RECEIVE();
			xml_bin.Load(new MemoryStream(xml));
			xml_bin.bin_data = bin;
			return xml_bin;
		}

		static void import(IPFS_SESSION to, XMLBIN_RECEIVE xml_bin)
		{
			// Each child node is one session command, and the commands are applied in document
			// order.
			foreach (XmlNode node in xml_bin.DocumentElement.ChildNodes)
				IPFS_CLIENT.import_session_command(to, xml_bin, node);
		}

		static void connect(out IPFS_CLIENT_SESSION a, out IPFS_CLIENT_SESSION b, int in_size)
		{
			// Both sessions share one buffer config. in_size bounds how much b can hold unread, as
			// the 4096 test shows.
			IPFS_BUF_CFG buf_cfg = new IPFS_BUF_CFG(new XmlDocument().CreateElement("IPFS"), true, 32768, in_size);
			IPFS_ACTIVITY_LOG log = new IPFS_CLIENT_LOG("Brief");
			a = new IPFS_CLIENT_SESSION(null, buf_cfg);
			b = new IPFS_CLIENT_SESSION(null, buf_cfg);
			// a starts locally and b remotely, with a's id and a's read space. a then learns b's
			// space, so each side knows how much it may send.
			a.init_local_started("", "", false, IPFS_SESSION_STATE.Connected, log, IPFS_SESSION.TRACE_MODE.None);
			b.init_remote_started("", "", a.session_id_str, IPFS_SESSION_STATE.Connected, a.read_space_in_buffer, false, log, IPFS_SESSION.TRACE_MODE.None);
			a.set_remote_receive_space_in_buffer(b.read_space_in_buffer);
		}

		[Fact]
		public void Session_export_sends_no_more_than_the_remote_has_freed()
		{
			IPFS_CLIENT_SESSION a, b;
			connect(out a, out b, 4096);
			byte[] data = one_page();
			// write accepts all 6000 bytes even though b has room for only 4096.
			Assert.Equal(6000, a.write(data, 0, 6000, IPFS_DATA_TYPE.PAYLOAD));

			import(b, export(a));
			// Only 4096 bytes arrive, because export sends no more than b's free space.
			Assert.Equal(4096, b.read_bytes_in_buffer);
			// no room left at b: nothing more goes out
			Assert.Empty(export(a).DocumentElement.ChildNodes);

			byte[] read = new byte[6000];
			IPFS_DATA_TYPE type;
			// Reading frees b's buffer, but a learns of the freed space only through b's next
			// export, whose first command is SU.
			Assert.Equal(4096, b.read(read, 0, 6000, out type));
			Assert.Equal(IPFS_DATA_TYPE.PAYLOAD, type);
			// b reports the freed bytes, then the rest comes
			XMLBIN_RECEIVE freed = export(b);
			Assert.Equal("SU", freed.DocumentElement.FirstChild.Name);
			import(a, freed);
			import(b, export(a));
			// The remaining 6000 − 4096 = 1904 bytes land after the first 4096 in read, so all
			// 6000 bytes match data.
			Assert.Equal(6000 - 4096, b.read(read, 4096, 6000, out type));
			Assert.Equal(new ArraySegment<byte>(data, 0, 6000), new ArraySegment<byte>(read, 0, 6000));
		}

		[Fact]
		public void Session_import_holds_data_that_comes_early_until_the_gap_is_filled()
		{
			IPFS_CLIENT_SESSION a, b;
			connect(out a, out b, 65536);
			byte[] data = one_page();
			// Two writes, each exported on its own, give two exchanges covering bytes 0–999 and
			// 1000–1999.
			a.write(data, 0, 1000, IPFS_DATA_TYPE.PAYLOAD);
			XMLBIN_RECEIVE first = export(a);
			a.write(data, 1000, 1000, IPFS_DATA_TYPE.PAYLOAD);
			XMLBIN_RECEIVE second = export(a);

			import(b, second);
			// Bytes that arrive ahead of a gap stay unreadable. Once the first range is imported,
			// all 2000 bytes read back in order.
			Assert.Equal(0, b.read_bytes_in_buffer);
			import(b, first);
			byte[] read = new byte[2000];
			IPFS_DATA_TYPE type;
			Assert.Equal(2000, b.read(read, 0, 2000, out type));
			Assert.Equal(new ArraySegment<byte>(data, 0, 2000), new ArraySegment<byte>(read));
		}
	}
}
