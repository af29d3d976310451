// Stand-in for the remote DotFax net server (the "FaxCOM" port server the net client of DOTFAX_NET_COMMUNICATOR talks IPFS to): it listens on 127.0.0.1 for the client's XmlBin posts, runs the same IPFS sessions, and plays the far end of every fax: a send session's pages are taken in, and each fax taken is then offered, as a receive session, to a client that can receive, and its pages delivered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	public class DOTFAX_NET_SERVER : IDisposable
	{
		public class FAX
		{
			public string dial_number, caller_id, csid;
			public FAX_IMAGE_TYPES image_type;
			public FAX_TRANSFER_TYPES transfer_type;
			public List<byte[]> pages = new List<byte[]>();
		}

		class CLIENT
		{
			public Dictionary<string, SERVER_SESSION> sessions = new Dictionary<string, SERVER_SESSION>();
			public List<string> answers = new List<string>();
			public int max_receive_sessions, uses_receive_sessions;
			public IPFS_RECEIVE_STATE receive_state;
			public AutoResetEvent wake = new AutoResetEvent(false);
		}

		class SERVER_SESSION : IPFS_SESSION
		{
			public CLIENT client;
			public bool is_receive, close_pending;
			// An SRA goes with the session's data until the client has sent something on it.
			public bool send_request_ack;

			public SERVER_SESSION(CLIENT client, IPFS_BUF_CFG buf_size_cfg)
				: base(buf_size_cfg)
			{
				this.client = client;
			}

			internal override void io_notification(IPFS_SESSION_IO io)
			{
				client.wake.Set();
			}

			public override bool flush(int wait_ms, bool wait_for_remote_receive)
			{
				return do_flush(wait_ms, wait_for_remote_receive);
			}

			public override void close_session(int flush_ms)
			{
				if (flush_ms != 0)
					flush(flush_ms, false);
				lock (this)
				{
					if (_session_state != IPFS_SESSION_STATE.Closed)
						close_pending = true;
				}
				client.wake.Set();
			}
		}

		public readonly string url;
		public readonly List<FAX> taken_faxes = new List<FAX>();
		Queue<FAX> faxes_to_deliver = new Queue<FAX>();
		Dictionary<string, CLIENT> clients = new Dictionary<string, CLIENT>();
		HttpListener listener = new HttpListener();
		IPFS_ACTIVITY_LOG log = new IPFS_CLIENT_LOG("Brief");
		IPFS_BUF_CFG buf_cfg = new IPFS_BUF_CFG(new XmlDocument().CreateElement("IPFS"), false, 32768, 65536);
		volatile bool disposing;
		const string driver_name = "DOTFAX_NET_SERVER";

		public DOTFAX_NET_SERVER(int port)
		{
			if (port == 0)
			{
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			url = "http://127.0.0.1:" + port + "/ipfs/";
			listener.Prefixes.Add(url);
			listener.Start();
			Thread listen_thread = new Thread(listen_thread_proc);
			listen_thread.IsBackground = true;
			listen_thread.Start();
		}

		public static void Main(string[] args)
		{
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(args.Length > 0 ? int.Parse(args[0]) : 8090))
			{
				Console.WriteLine("DotFax net server stand-in at " + server.url + " - Enter stops it");
				Console.ReadLine();
			}
		}

		public void Dispose()
		{
			disposing = true;
			lock (clients)
			{
				foreach (CLIENT client in clients.Values)
					client.wake.Set();
			}
			try { listener.Close(); }
			catch { }
		}

		/// <summary>
		/// The far end hangs up every call in progress.
		/// </summary>
		public void hang_up()
		{
			foreach (SERVER_SESSION session in all_sessions())
				session.close_session(0);
		}

		/// <summary>
		/// A fax comes in: it is offered to the next client that can receive it.
		/// </summary>
		public void deliver(FAX fax)
		{
			lock (faxes_to_deliver)
				faxes_to_deliver.Enqueue(fax);
			lock (clients)
			{
				foreach (CLIENT client in clients.Values)
					client.wake.Set();
			}
		}

		List<SERVER_SESSION> all_sessions()
		{
			List<SERVER_SESSION> list = new List<SERVER_SESSION>();
			lock (clients)
			{
				foreach (CLIENT client in clients.Values)
					lock (client)
						list.AddRange(client.sessions.Values);
			}
			return list;
		}

		void listen_thread_proc()
		{
			while (!disposing)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch
				{
					break;
				}
				Thread thread = new Thread(delegate () { handle_request(context); });
				thread.IsBackground = true;
				thread.Start();
			}
		}

		void handle_request(HttpListenerContext context)
		{
			try
			{
				XMLBIN_RECEIVE request = IPFS_CLIENT.EXCHANGE_WRITER.read_xmlbin(context.Request.Headers[XMLBIN.x_xmlbin_header], context.Request.InputStream);
				string client_id = IPFS_CORE.xml_attr_str(request.DocumentElement.Attributes, IPFS_CORE.ClientInstance_str);
				CLIENT client;
				lock (clients)
				{
					if (!clients.TryGetValue(client_id, out client))
						clients.Add(client_id, client = new CLIENT());
				}
				int park_ms = 0;
				foreach (XmlNode node in request.DocumentElement.ChildNodes)
				{
					XmlAttributeCollection attrs = node.Attributes;
					string sid = IPFS_CORE.xml_attr_str(attrs, IPFS_CORE.SessionId_str);
					SERVER_SESSION session;
					lock (client)
						client.sessions.TryGetValue(sid, out session);
					switch (node.Name)
					{
						case IPFS_CORE.ClientPresence_str:
							lock (client)
							{
								client.max_receive_sessions = IPFS_CORE.xml_attr_int(attrs, IPFS_CORE.MaxRcvSessionCount_str);
								client.uses_receive_sessions = IPFS_CORE.xml_attr_int(attrs, IPFS_CORE.UsesRcvSession_str);
								client.receive_state = (IPFS_RECEIVE_STATE)IPFS_CORE.xml_attr_int(attrs, IPFS_CORE.ClientRcvState_str);
							}
							break;
						case IPFS_CORE.ClientRead_str:
							park_ms = IPFS_CORE.xml_attr_int(attrs, IPFS_CORE.ParkSeconds_str) * 1000;
							break;
						case IPFS_CORE.SendRequest_str:
							if (session == null)
								start_send_session(client, node, sid);
							break;
						case IPFS_CORE.ReceiveRequestAck_str:
						case IPFS_CORE.ReceiveRequestNak_str:
							if (session != null)
							{
								lock (session)
								{
									if (node.Name == IPFS_CORE.ReceiveRequestAck_str)
									{
										session.set_remote_receive_space_in_buffer(IPFS_CORE.xml_attr_int(attrs, IPFS_CORE.MaxCliRcv_str));
										session._session_state = IPFS_SESSION_STATE.Connected;
										session.send_first_write_ack_to_remote = true;
									}
									else
										session._session_state = IPFS_SESSION_STATE.Closed;
								}
								session.set_action_event();
							}
							break;
						default:
							if (session != null)
							{
								session.send_request_ack = false;
								IPFS_CLIENT.import_session_command(session, request, node);
							}
							break;
					}
				}

				IPFS_TIMEOUT parked = new IPFS_TIMEOUT(park_ms);
				IPFS_CLIENT.EXCHANGE_WRITER ew;
				while (true)
				{
					offer_fax(client);
					ew = new IPFS_CLIENT.EXCHANGE_WRITER(null, null);
					if (write_response(client, ew) || disposing || parked.timeout())
						break;
					client.wake.WaitOne(Math.Max(park_ms - parked.get_elapsed_ticks(), 1), false);
				}
				byte[] xml, bin;
				ew.finish(out xml, out bin);
				context.Response.Headers[XMLBIN.x_xmlbin_header] = XMLBIN.make_x_xmlbin_header_value(xml.Length, bin.Length);
				context.Response.ContentLength64 = xml.Length + bin.Length;
				context.Response.OutputStream.Write(xml, 0, xml.Length);
				if (bin.Length > 0)
					context.Response.OutputStream.Write(bin, 0, bin.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				log.write("DOTFAX_NET_SERVER", e);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch { }
			}
		}

		/// <summary>
		/// The answers, then every session's data and closes. Returns true if there was any.
		/// </summary>
		bool write_response(CLIENT client, IPFS_CLIENT.EXCHANGE_WRITER ew)
		{
			bool any = false;
			List<SERVER_SESSION> sessions;
			lock (client)
			{
				foreach (string answer in client.answers)
					ew.tw.WriteRaw(answer);
				any = client.answers.Count > 0;
				client.answers.Clear();
				sessions = new List<SERVER_SESSION>(client.sessions.Values);
			}
			foreach (SERVER_SESSION session in sessions)
			{
				IPFS_SESSION_IO after_lock_flags_ntf = 0;
				lock (session)
				{
					if (session.send_request_ack && session.out_buf.bytes_in_buffer > 0)
						write_send_request_ack(ew.tw, session);
					if (session.export_xml_data_and_receive_freed(ew.tw, ew.xmlbs, ref after_lock_flags_ntf) > 0)
						any = true;
					if (session.close_pending)
					{
						session.close_pending = false;
						session.emit_CloseSession_xml(new XML_TEXT_TAGLIST(ew.tw));
						any = true;
					}
				}
				if ((after_lock_flags_ntf & IPFS_SESSION_IO.ACTION_EVENT) != 0)
					session.set_action_event();
			}
			return any;
		}

		static void write_send_request_ack(XmlTextWriter tw, SERVER_SESSION session)
		{
			tw.WriteStartElement(IPFS_CORE.SendRequestAck_str);
			tw.WriteAttributeString(IPFS_CORE.SessionId_str, session.session_id_str);
			tw.WriteAttributeString(IPFS_CORE.MaxSrvRcv_str, session.in_buf.space_in_buffer.ToString());
			tw.WriteEndElement();
		}

		void start_send_session(CLIENT client, XmlNode node, string sid)
		{
			SERVER_SESSION session = new SERVER_SESSION(client, buf_cfg);
			session.init_remote_started(
				IPFS_CORE.xml_node_xml(node, IPFS_CORE.ConServPreOpenXml_str),
				IPFS_CORE.xml_node_xml(node, IPFS_CORE.EndPointPreOpenXml_str),
				sid,
				IPFS_SESSION_STATE.Connected,
				IPFS_CORE.xml_attr_int(node.Attributes, IPFS_CORE.MaxCliRcv_str),
				false,
				log,
				IPFS_SESSION.TRACE_MODE.None);
			session.send_request_ack = true;
			XmlTextWriter tw;
			StringWriter sw = new StringWriter();
			write_send_request_ack(tw = new XmlTextWriter(sw), session);
			tw.Flush();
			lock (client)
			{
				client.sessions.Add(sid, session);
				client.answers.Add(sw.ToString());
			}
			start_fax_thread(delegate () { take_fax(session); }, session);
		}

		/// <summary>
		/// Offers the next fax to this client if it receives and has a receive session free.
		/// </summary>
		void offer_fax(CLIENT client)
		{
			FAX fax;
			SERVER_SESSION session;
			lock (faxes_to_deliver)
			{
				lock (client)
				{
					int free = client.max_receive_sessions - client.uses_receive_sessions;
					foreach (SERVER_SESSION s in client.sessions.Values)
						if (s.is_receive)
							--free;
					if (faxes_to_deliver.Count == 0 || client.receive_state != IPFS_RECEIVE_STATE.EnableReceive || free <= 0)
						return;
					fax = faxes_to_deliver.Dequeue();

					// the call comes in: who calls, and the number called
					DOTFAX_PORT port = new DOTFAX_PORT(driver_name, new FAX_DEVICE());
					port.fax_comm = new FAX_COMM();
					port.fax_comm.caller_id = fax.caller_id;
					port.fax_comm.remote_csid = fax.csid;
					port.fax_comm.dial_number = fax.dial_number;
					port.fax_status = new FAX_STATUS();
					port.fax_status.mode = FAX_STATUS_MODE.RINGING;
					session = new SERVER_SESSION(client, buf_cfg);
					session.init_local_started(String.Empty, DOTFAX_XML_SERIALIZER.write_object_to_xml_str(port), false,
						IPFS_SESSION_STATE.WaitOutboundConnect, log, IPFS_SESSION.TRACE_MODE.None);
					session.is_receive = true;
					client.sessions.Add(session.session_id_str, session);

					StringWriter sw = new StringWriter();
					XmlTextWriter tw = new XmlTextWriter(sw);
					tw.WriteStartElement(IPFS_CORE.ReceiveRequest_str);
					tw.WriteAttributeString(IPFS_CORE.SessionId_str, session.session_id_str);
					tw.WriteAttributeString(IPFS_CORE.MaxSrvRcv_str, session.in_buf.space_in_buffer.ToString());
					tw.WriteElementString(IPFS_CORE.ConServPreOpenXml_str, String.Empty);
					tw.WriteStartElement(IPFS_CORE.EndPointPreOpenXml_str);
					tw.WriteRaw(session.endpoint_pre_open_xml);
					tw.WriteEndElement();
					tw.WriteEndElement();
					tw.Flush();
					client.answers.Add(sw.ToString());
				}
			}
			start_fax_thread(delegate () { deliver_fax(session, fax); }, session);
		}

		void start_fax_thread(ThreadStart fax_proc, SERVER_SESSION session)
		{
			Thread thread = new Thread(delegate ()
			{
				try
				{
					fax_proc();
				}
				catch (Exception e)
				{
					log.write("DOTFAX_NET_SERVER fax", e);
				}
				finally
				{
					lock (session.client)
						session.client.sessions.Remove(session.session_id_str);
					session.Dispose();
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The far end of a send: answers the call with the image type asked for and takes the
		/// pages until the last one.
		/// </summary>
		void take_fax(SERVER_SESSION session)
		{
			DOTFAX_NET_SESSION net_session = new DOTFAX_NET_SESSION(session, log);
			DOTFAX_START_SEND_PORT start_send_port = (DOTFAX_START_SEND_PORT)new DOTFAX_XML_DESERIALIZER(session.endpoint_pre_open_xml).read_object(typeof(DOTFAX_START_SEND_PORT));
			if (start_send_port == null)
			{
				net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(new FB_ERROR(DOTFAX_MSG_CLASS.XML_DESERIALIZE_ERROR)));
				wait_closed(net_session);
				return;
			}
			FAX fax = new FAX();
			fax.dial_number = start_send_port.dial_number;
			fax.caller_id = start_send_port.caller_id;
			fax.csid = start_send_port.local_csid;
			fax.image_type = start_send_port.allowed_image_types;
			fax.transfer_type = start_send_port.allowed_transfer_types;

			DOTFAX_PORT port = new DOTFAX_PORT(driver_name, new FAX_DEVICE());
			port.fax_comm = new FAX_COMM();
			port.fax_comm.dial_number = fax.dial_number;
			port.fax_comm.local_csid = fax.csid;
			port.fax_comm.caller_id = fax.caller_id;
			port.fax_comm.sub_address = start_send_port.sub_address;
			port.fax_status = new FAX_STATUS();
			port.fax_status.mode = FAX_STATUS_MODE.SEND;
			port.fax_status.protocol_state = FAX_PROTOCOL_STATE.DIAL;
			net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(port));

			FAX_STATUS status = new FAX_STATUS();
			status.status_delta_bits = FAX_STATUS_DELTA_BITS.PROTOCOL_BIT | FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE_BIT | FAX_STATUS_DELTA_BITS.TRANSFER_STATE_BIT;
			status.protocol_state = FAX_PROTOCOL_STATE.FPS_SENDING_PAGE;
			status.current_image_type = fax.image_type;
			status.current_transfer_type = fax.transfer_type;
			net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(status));

			MemoryStream page = new MemoryStream();
			while (true)
			{
				IPFS_DATA_TYPE type;
				byte[] data = net_session.ipfs_read(out type, 180 * 1000);
				if (data == null)
					return;
				if ((type & IPFS_DATA_TYPE.HAS_NON_BLOCKING_DATA) == 0)
				{
					page.Write(data, 0, data.Length);
					continue;
				}
				DOTFAX_END_SEND_PAGE end_send_page = new DOTFAX_XML_DESERIALIZER(data).read_object(typeof(DOTFAX_END_SEND_PAGE)) as DOTFAX_END_SEND_PAGE;
				if (end_send_page == null)
					continue;
				fax.pages.Add(page.ToArray());
				page.SetLength(0);
				status = new FAX_STATUS();
				status.status_delta_bits = FAX_STATUS_DELTA_BITS.PAGE_COUNT_BIT;
				status.page_count = (ushort)fax.pages.Count;
				if (!end_send_page.more_pages_to_follow)
				{
					status.status_delta_bits |= FAX_STATUS_DELTA_BITS.MODE_BIT | FAX_STATUS_DELTA_BITS.PROTOCOL_BIT;
					status.mode = FAX_STATUS_MODE.SEND | FAX_STATUS_MODE.DONE;
					status.protocol_state = FAX_PROTOCOL_STATE.NONE;
				}
				net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(status));
				if (!end_send_page.more_pages_to_follow)
					break;
			}
			lock (faxes_to_deliver)
				taken_faxes.Add(fax);
			deliver(fax);
			wait_closed(net_session);
		}

		/// <summary>
		/// The far end of a receive: once the client accepts the call, sends the pages, each
		/// after the client took the one before.
		/// </summary>
		void deliver_fax(SERVER_SESSION session, FAX fax)
		{
			DOTFAX_NET_SESSION net_session = new DOTFAX_NET_SESSION(session, log);
			IPFS_DATA_TYPE type;
			byte[] data = net_session.ipfs_read(out type, 180 * 1000);
			DOTFAX_ACCEPT_RECEIVE accept_receive = data == null ? null :
				new DOTFAX_XML_DESERIALIZER(data).read_object(typeof(DOTFAX_ACCEPT_RECEIVE)) as DOTFAX_ACCEPT_RECEIVE;
			if (accept_receive == null)
			{
				session.close_session(0);
				return;
			}
			FAX_STATUS status = new FAX_STATUS();
			status.status_delta_bits = FAX_STATUS_DELTA_BITS.PROTOCOL_BIT | FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE_BIT | FAX_STATUS_DELTA_BITS.TRANSFER_STATE_BIT;
			status.protocol_state = FAX_PROTOCOL_STATE.RECEIVING_PROTOCOL_STATE;
			status.current_image_type = fax.image_type;
			status.current_transfer_type = fax.transfer_type;
			net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(status));

			for (int i = 0; i < fax.pages.Count; i++)
			{
				byte[] page = fax.pages[i];
				int offset = 0;
				while (offset < page.Length)
				{
					offset += session.write(page, offset, page.Length - offset, IPFS_DATA_TYPE.PAYLOAD);
					if (offset < page.Length)
					{
						if (session.session_state != IPFS_SESSION_STATE.Connected)
							return;
						session.action_event.WaitOne(1000, false);
					}
				}
				bool last_page = i == fax.pages.Count - 1;
				status = new FAX_STATUS();
				status.status_delta_bits = FAX_STATUS_DELTA_BITS.MODE_BIT | FAX_STATUS_DELTA_BITS.PAGE_COUNT_BIT | FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER_BIT;
				status.mode = FAX_STATUS_MODE.READY_FOR_MORE_PAGES;
				status.page_count = (ushort)(i + 1);
				status.transfer_page_number = (ushort)i;
				if (last_page)
				{
					status.status_delta_bits |= FAX_STATUS_DELTA_BITS.PROTOCOL_BIT;
					status.protocol_state = FAX_PROTOCOL_STATE.NONE;
				}
				net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(status));
				if (last_page)
					break;
				// the receiver takes the page before the next one comes
				do
				{
					if ((data = net_session.ipfs_read(out type, 180 * 1000)) == null)
						return;
				}
				while (!(new DOTFAX_XML_DESERIALIZER(data).read_object(typeof(DOTFAX_NEXT_RECEIVE_PAGE)) is DOTFAX_NEXT_RECEIVE_PAGE));
				status = new FAX_STATUS();
				status.status_delta_bits = FAX_STATUS_DELTA_BITS.MODE_BIT;
				net_session.ipfs_write_xml(DOTFAX_XML_SERIALIZER.write_object_to_xml_str(status));
			}
			wait_closed(net_session);
		}

		/// <summary>
		/// Waits for the client to close the session; true if it did.
		/// </summary>
		static bool wait_closed(DOTFAX_NET_SESSION net_session)
		{
			IPFS_DATA_TYPE type;
			while (net_session.ipfs_read(out type, 180 * 1000) != null)
			{
			}
			return net_session.ipfs_session.session_state == IPFS_SESSION_STATE.Closed;
		}
	}
}
