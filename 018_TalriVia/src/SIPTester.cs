/*
 * Checks whether a host answers a SIP OPTIONS request over UDP, either from a small window or from
 * the command line. The window and the command line both call run_test. run_test reads key=value
 * arguments, opens an appending log and an output file, and runs SIP_COM.get_options. It then
 * writes the outcome through OUTPUT_STREAM, which copies each line into the log. The window passes
 * a temporary XML output file and reads back the Status, request and response elements to show
 * them.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace TalriVia
{
	public class SIPTester : System.Windows.Forms.Form
	{
		#region SIPTester form generated code

		private System.Windows.Forms.Panel TopPanel;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox AddressTextBox;
		private System.Windows.Forms.TextBox ResultTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button TestButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SIPTester()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TopPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.AddressTextBox = new System.Windows.Forms.TextBox();
			this.TestButton = new System.Windows.Forms.Button();
			this.ResultTextBox = new System.Windows.Forms.TextBox();
			this.TopPanel.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// TopPanel
			// 
			this.TopPanel.Controls.Add(this.label2);
			this.TopPanel.Controls.Add(this.flowLayoutPanel1);
			this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopPanel.Location = new System.Drawing.Point(8, 8);
			this.TopPanel.Name = "TopPanel";
			this.TopPanel.Size = new System.Drawing.Size(676, 52);
			this.TopPanel.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 32);
			this.label2.Margin = new System.Windows.Forms.Padding(3);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(79, 17);
			this.label2.TabIndex = 1;
			this.label2.Text = "Test result:";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.label1);
			this.flowLayoutPanel1.Controls.Add(this.AddressTextBox);
			this.flowLayoutPanel1.Controls.Add(this.TestButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(676, 29);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Margin = new System.Windows.Forms.Padding(3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(225, 17);
			this.label1.TabIndex = 0;
			this.label1.Text = "Gateway host name or IP address:";
			// 
			// AddressTextBox
			// 
			this.AddressTextBox.Location = new System.Drawing.Point(231, 1);
			this.AddressTextBox.Margin = new System.Windows.Forms.Padding(0, 1, 3, 3);
			this.AddressTextBox.Name = "AddressTextBox";
			this.AddressTextBox.Size = new System.Drawing.Size(229, 22);
			this.AddressTextBox.TabIndex = 1;
			// 
			// TestButton
			// 
			this.TestButton.Location = new System.Drawing.Point(473, 1);
			this.TestButton.Margin = new System.Windows.Forms.Padding(10, 1, 3, 3);
			this.TestButton.Name = "TestButton";
			this.TestButton.Size = new System.Drawing.Size(75, 23);
			this.TestButton.TabIndex = 2;
			this.TestButton.Text = "Test";
			this.TestButton.UseCompatibleTextRendering = true;
			this.TestButton.UseVisualStyleBackColor = true;
			this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
			// 
			// ResultTextBox
			// 
			this.ResultTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ResultTextBox.Location = new System.Drawing.Point(8, 60);
			this.ResultTextBox.Multiline = true;
			this.ResultTextBox.Name = "ResultTextBox";
			this.ResultTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ResultTextBox.Size = new System.Drawing.Size(676, 400);
			this.ResultTextBox.TabIndex = 1;
			// 
			// SIPTester
			// 
			this.AcceptButton = this.TestButton;
			this.ClientSize = new System.Drawing.Size(692, 468);
			this.Controls.Add(this.ResultTextBox);
			this.Controls.Add(this.TopPanel);
			this.Name = "SIPTester";
			this.Padding = new System.Windows.Forms.Padding(8);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SIPTester";
			this.TopPanel.ResumeLayout(false);
			this.TopPanel.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion SIPTester form generated code

		[STAThread]
		static void Main(string[] arg_list)
		{
			// With no arguments the window opens. Any argument runs one test without the window,
			// though errors are still shown in a message box.
			if (arg_list.Length == 0)
			{
				Application.EnableVisualStyles();
				Application.Run(new SIPTester());
			}
			else
				run_test(arg_list);
		}

		#region SIP tester command line support

		/// <summary>
		/// Keys are matched without regard to case, but values keep their case. An argument with no
		/// known key is taken as the output file, and if there are several the last one wins. OUT=
		/// overrides it. XML defaults to true, and only a '1' right after "XML=" keeps it.
		/// </summary>
		internal static void run_test(string[] arg_list)
		{
			string exception_message = null;
			try
			{
				bool _in_xml = true;
				string _out = string.Empty;
				string out_file = string.Empty;
				string _sip_host = string.Empty;
				string _log_path = string.Empty;
				string _log_name = string.Empty;
				foreach (string arg in arg_list)
				{
					string arg2 = arg.ToUpper();
					if (arg2.StartsWith("SIPHOST="))
						_sip_host = arg.Substring(8);
					else if (arg2.StartsWith("XML="))
						_in_xml = (arg[4] == '1');
					else if (arg2.StartsWith("OUT="))
						out_file = arg.Substring(4);
					else if (arg2.StartsWith("LOGPATH="))
						_log_path = arg.Substring(8);
					else if (arg2.StartsWith("LOGNAME="))
						_log_name = arg.Substring(8);
					else
						_out = arg;
				}

				// LOGPATH is used only when LOGNAME is not given. In that case the log goes to
				// SIPTester.log in that folder, or in a Logs folder under the startup path, and
				// the folder is created if it does not exist.
				if (_log_name == string.Empty)
				{
					if (_log_path == string.Empty)
						_log_path = Path.Combine(Application.StartupPath, "Logs");

					if (!Directory.Exists(_log_path))
						Directory.CreateDirectory(_log_path);

					_log_name = Path.Combine(_log_path, "SIPTester.log");
				}

				// The log is opened in text mode with no mirror, so it gets name:value lines for
				// every field written to the output file.
				using (FileStream log_stream = new FileStream(_log_name, FileMode.Append))
				using (OUTPUT_STREAM log_out = new OUTPUT_STREAM(log_stream))
				{
					byte[] log_header = Encoding.ASCII.GetBytes("-------- " + DateTime.Now.ToString() + " --------\r\n");
					log_stream.Write(log_header, 0, log_header.Length);

					try
					{
						// The output file is created before the test runs. If it can't be opened,
						// no file exists afterwards, and TestButton_Click relies on that.
						using (FileStream out_stream = new FileStream((out_file != string.Empty) ? out_file : _out, FileMode.Create))
						using (OUTPUT_STREAM o = new OUTPUT_STREAM(out_stream, log_out, _in_xml))
						{
							SIP_COM sc = new SIP_COM();
							sc.get_options(_sip_host);
							o.write("Status", sc.status_str);
							o.write("SIPStatus", (sc.sip_status_str != null) ? sc.sip_status_str : "Unknown error");
							o.write("SIPHostInput", sc.sip_host);

							if (sc.remote_endpoint != null)
							{
								// if the port is 5060 we can suppress the IP :Port 
								// and just return the IP of the device - occasionally useful to have
								string ip_address = (sc.remote_endpoint.Port != 5060) ? sc.sip_host : sc.sip_host.Split(':')[0].Trim();
								o.write("SIPIPAddress", ip_address);
							}

							o.write("SIPUserAgent", sc.sip_user_agent);
							o.write("SIPServer", sc.sip_server);
							// The request is written only if at least one datagram was sent. The
							// response is written only if a status line was parsed.
							if (sc.udp_send_count > 0)
								o.write("SIPOptionsRequest", sc.sip_request.ToString());
							if (sc.sip_status_str != null)
								o.write("SIPOptionsResponse", sc.sip_response.ToString());
						}
					}
					catch (Exception exc)
					{
						// Failures here are written into the log as well as shown. The outer catch
						// handles failures in opening the log, which can't be logged.
						exception_message = exc.Message + "\r\n\r\n" + exc.ToString();

						byte[] log_error = Encoding.ASCII.GetBytes(exception_message);
						log_stream.Write(log_error, 0, log_error.Length);
					}
				}
			}
			catch (Exception exc)
			{
				exception_message = exc.Message + "\r\n\r\n" + exc.ToString();
			}

			if (exception_message != null)
				MessageBox.Show(exception_message, "SIPTester", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion SIP tester command line support

		#region SIPTester GUI support

		private void TestButton_Click(object sender, EventArgs e)
		{
			// The test runs on the UI thread, so the window stays blocked until get_options
			// returns. Each timed-out receive can take about ten seconds.
			TestButton.Enabled = false;

			string th = AddressTextBox.Text.Trim();
			if (th.Length == 0)
				MessageBox.Show("Invalid host name");
			else
			{
				string temp = Path.Combine(Path.GetTempPath(), (Guid.NewGuid()).ToString() + ".temp.xml");

				string[] _args = new string[] { "SIPHOST=" + th, "OUT=" + temp };
				run_test(_args);

				// No output file means run_test has already reported the error.
				if (!File.Exists(temp))
				{
					TestButton.Enabled = true;
					return;
				}

				XmlDocument doc = new XmlDocument();
				// With no resolver, the load never fetches external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(temp);

				StringBuilder sb = new StringBuilder();
				sb.AppendLine(string.Format("{0} {1} {0}", new string('-', 10), DateTime.Now.ToString()));

				string status = XmlDoc.GetElementText(doc.DocumentElement, "Status");
				sb.AppendLine("[Status]");
				sb.AppendLine(status);
				sb.AppendLine();

				// Request and response text is shown only for a successful test. Any other status
				// shows only the message.
				if (status == "OK")
				{
					sb.AppendLine("[Request]");
					sb.Append(XmlDoc.GetElementText(doc.DocumentElement, "SIPOptionsRequest"));

					sb.AppendLine("[Response]");
					sb.Append(XmlDoc.GetElementText(doc.DocumentElement, "SIPOptionsResponse"));
				}

				ResultTextBox.AppendText(sb.ToString());

				File.Delete(temp);
			}

			TestButton.Enabled = true;
			AddressTextBox.Focus();
		}

		#endregion SIPTester GUI support
	}

	/// <summary>
	/// Sends one OPTIONS request to host[:port] and records the reply. The reply sets the status
	/// and header fields, and an SDP body can be checked for T.38. get_options must be called once
	/// per instance because sip_request and sip_response keep accumulating text.
	/// </summary>
	class SIP_COM
	{
		/// <summary>
		/// SIP needs CRLF line endings, so the request writer sets them explicitly. The response
		/// writer is used only for display.
		/// </summary>
		public StringWriter sip_request = new StringWriter() { NewLine = "\r\n" };
		public StringWriter sip_response = new StringWriter();
		public StringWriter sdp = null;
		private Socket sock = null;
		/// <summary>
		/// Set by the timer thread and read in the catch block of get_options to tell a resend
		/// timeout apart from other failures.
		/// </summary>
		private bool timeout = false;
		/// <summary>
		/// Each list holds the long header name and any compact form, matched without regard to
		/// case in get_header_field.
		/// </summary>
		private string[] content_length_field = new string[] { "Content-Length", "l" };
		private string[] content_type_field = new string[] { "Content-Type", "c" };
		private string[] user_agent_field = new string[] { "User-Agent" };
		private string[] server_field = new string[] { "Server" };

		public int udp_send_count = 0;
		public string sip_user_agent = string.Empty;
		public string sip_server = string.Empty;
		public IPEndPoint remote_endpoint = null;

		public string status_str;
		public string sip_status_str;
		public string sip_host;

		public void get_options(string sip_host)
		{
			try
			{
				IPAddress local_addr;

				this.sip_host = sip_host;
				// An empty host makes Dns.GetHostEntry resolve the local machine. Its first IPv4
				// address is what Via and Contact advertise.
				if ((local_addr = GetHostEntryIPv4(string.Empty)) == null)
					throw (new Exception("Local IPv4 required"));

				string[] ha = this.parse_addr_and_port(sip_host);
				IPAddress remote_addr;
				if (IPAddress.TryParse(ha[0], out remote_addr))
				{
					if (remote_addr.AddressFamily == AddressFamily.InterNetworkV6)
						throw (new Exception("Remote IPv4 required"));
				}
				else if ((remote_addr = GetHostEntryIPv4(ha[0])) == null)
					throw (new Exception("Remote IPv4 required"));

				// A port that isn't a number makes int.Parse throw. That message becomes
				// status_str through the general catch.
				this.remote_endpoint = new IPEndPoint(remote_addr, (ha.Length > 1) ? int.Parse(ha[1]) : 5060);

				using (sock = new System.Net.Sockets.Socket(local_addr.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
				{
					// Binding to port 0 lets the OS pick a free port, which is then advertised so
					// the reply comes back to this socket.
					this.sock.Bind(new IPEndPoint(IPAddress.Any, 0));

					string local_holder = local_addr.ToString() + ":" + ((IPEndPoint)sock.LocalEndPoint).Port;

					sip_request.WriteLine("OPTIONS sip:" + remote_addr.ToString() + " SIP/2.0");
					// The branch starts with the prefix SIP requires, and a fresh GUID makes each
					// run a new transaction.
					sip_request.WriteLine("Via: SIP/2.0/UDP " + local_holder + ";branch=z9hG4bK-" + Guid.NewGuid().ToString());
					sip_request.WriteLine("From: Anonymous <sip:no_from_info@anonymous.invalid>;tag=1928301774");
					sip_request.WriteLine("To: <sip:" + remote_addr.ToString() + ">");
					sip_request.WriteLine("Call-ID: " + Guid.NewGuid().ToString());
					sip_request.WriteLine("CSeq: 1 OPTIONS");
					sip_request.WriteLine("Contact: <sip:" + local_holder + ">");
					sip_request.WriteLine("Max-Forwards: 70");
					sip_request.WriteLine("Accept: application/sdp");
					sip_request.WriteLine("Content-Length: 0");
					sip_request.WriteLine();
					this.sock.SendTo(Encoding.ASCII.GetBytes(this.sip_request.ToString()), this.remote_endpoint);

					++this.udp_send_count;

					bool resend_loop;
					do
					{
						resend_loop = false;

						// The timer first fires after 2 s and then every 2 s. After the first send
						// the count is 1. The ticks at 2, 4, 6 and 8 s resend, raising it to 5.
						// The tick at 10 s closes the socket, which makes Receive throw.
						using (System.Threading.Timer timer = new System.Threading.Timer(timer_callback_func, null, 2000, 2000))
						{
							byte[] recvbuf = new byte[8192];
							// Each Receive takes one datagram, of at most 8192 bytes.
							int rcount = this.sock.Receive(recvbuf);

							// Disposing the timer once a datagram arrives stops any more resends
							// or closing the socket.
							timer.Dispose();

							MemoryStream mem_stream = new MemoryStream(recvbuf, 0, rcount);
							StreamReader sr = new StreamReader(mem_stream, Encoding.ASCII);

							bool first_resp = true;
							int content_length = 0;
							bool is_sdp = false;
							string line;
							while ((line = sr.ReadLine()) != null)
							{
								if (line != string.Empty)
								{
									sip_response.WriteLine(line);

									if (first_resp)
									{
										first_resp = false;

										int ndx = line.IndexOf(' ');
										if (ndx != -1)
										{
											// The status is taken after the first space. For
											// example, "SIP/2.0 200 OK" gives "200 OK", which is
											// stored as "OK". A "100 …" provisional reply makes
											// the loop wait for another datagram, and that reply
											// is added to sip_response.
											this.sip_status_str = line.Substring(ndx + 1);
											if (this.sip_status_str.StartsWith("200 "))
												this.sip_status_str = "OK";
											else if (this.sip_status_str.StartsWith("100 "))
												resend_loop = true;
										}
									}
									else
									{
										string sfield;
										// Content-Length must come before the blank line to be
										// used. A value that isn't a number throws and ends the
										// test with that message.
										if ((sfield = this.get_header_field(line, this.content_length_field)) != string.Empty)
											content_length = int.Parse(sfield);
										else if ((sfield = this.get_header_field(line, this.user_agent_field)) != string.Empty)
										{
											sip_user_agent = sfield;
											// A 405 reply from a gateway whose User-Agent contains
											// a specific vendor string is also treated as OK.
											if (this.sip_status_str.StartsWith("405 ") && sfield.Contains("Patton"))
												this.sip_status_str = "OK";
										}
										else if ((sfield = this.get_header_field(line, this.content_type_field)) != string.Empty)
											is_sdp = (string.Compare(sfield, "application/sdp", true) == 0);
										else if ((sfield = this.get_header_field(line, this.server_field)) != string.Empty)
											sip_server = sfield;
									}
								}
								else
								{
									sip_response.WriteLine();

									// The body is captured for the T.38 check only when it is SDP
									// and the Server header names one specific vendor.
									if (is_sdp && sip_server.ToUpper().IndexOf("CISCO") != -1)
										this.sdp = new StringWriter();

									char[] cbuf = new char[8192];

									while (content_length > 0)
									{
										// Reads at most the declared length from the rest of the
										// datagram, and stops early if the datagram runs out.
										int rlen = sr.Read(cbuf, 0, (content_length <= cbuf.Length) ? content_length : cbuf.Length);
										if (rlen <= 0)
											break;
										this.sip_response.Write(cbuf, 0, rlen);
										if (this.sdp != null)
											this.sdp.Write(cbuf, 0, rlen);
										content_length -= rlen;
									}

									// The blank line ends the headers. After the body, the rest of
									// the datagram is ignored.
									break;
								}
							}
						}

					} while (resend_loop);

					sock.Shutdown(SocketShutdown.Both);
					sock.Close();

					this.status_str = "OK";

					// The text is uppercased so the check ignores case. It needs an "m=image "
					// media line followed later by "T38", and otherwise replaces the OK status
					// with a warning.
					if ((sip_status_str == "OK") && (this.sdp != null))
					{
						string sdp_content = this.sdp.ToString().ToUpper();
						int ndx = sdp_content.IndexOf("M=IMAGE ");
						if ((ndx < 0) || (sdp_content.IndexOf("T38", ndx) < 0))
							this.sip_status_str = "The specified router/gateway does not appear to have T.38 fax support enabled.";
					}
				}
			}
			catch (WebException webExc)
			{
				this.status_str = webExc.Message;
			}
			catch (Exception exc)
			{
				// If nothing was sent, the failure happened before the network step, such as in
				// name resolution, so the raw message is kept. After a send, the timer flag or
				// socket error code 10060 anywhere in the inner-exception chain is reported as a
				// timeout.
				this.status_str = exc.Message;
				if (this.udp_send_count > 0)
				{
					if (this.timeout)
						this.status_str = "Timeout waiting for response";
					else
					{
						Exception inner_exc = exc;
						do
						{
							if (inner_exc is SocketException)
							{
								var socket_exc = (SocketException)inner_exc;
								if (socket_exc.ErrorCode == 10060)
								{
									this.status_str = "Timeout waiting for response";
									break;
								}
							}

							inner_exc = inner_exc.InnerException;
						} while (inner_exc != null);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first IPv4 address in the DNS answer, or null if there are only IPv6
		/// addresses.
		/// </summary>
		private IPAddress GetHostEntryIPv4(string host)
		{
			IPHostEntry entry = Dns.GetHostEntry(host);
			foreach (IPAddress addr in entry.AddressList)
				if (addr.AddressFamily == AddressFamily.InterNetwork)
					return addr;
			return null;
		}

		private string[] parse_addr_and_port(string ip_address_and_port)
		{
			// Splits at the last colon, so "name:5070" gives two parts. A name with no colon, or
			// one that starts with a colon, comes back as a single part and the caller uses port
			// 5060.
			int ndx = ip_address_and_port.LastIndexOf(':');
			if (ndx > 0)
				return new string[] { ip_address_and_port.Substring(0, ndx), ip_address_and_port.Substring(ndx + 1) };
			return new string[] { ip_address_and_port };
		}

		/// <summary>
		/// Returns the trimmed value when the part before the first colon matches any listed name.
		/// A header with an empty value looks the same as no match.
		/// </summary>
		private string get_header_field(string line, string[] field_names)
		{
			int ndx = line.IndexOf(':');
			if (ndx > 0)
			{
				string field_name = line.Substring(0, ndx).Trim();
				foreach (string field in field_names)
					if (string.Compare(field, field_name, true) == 0)
						return line.Substring(ndx + 1).Trim();
			}
			return string.Empty;
		}

		/// <summary>
		/// Runs on a thread-pool thread, where an exception would have nothing to catch it, so
		/// every exception is swallowed.
		/// </summary>
		private void timer_callback_func(Object obj)
		{
			try
			{
				this.timeout = true;
				if (sock != null)
				{
					if (this.udp_send_count < 5)
					{
						sock.SendTo(Encoding.ASCII.GetBytes(this.sip_request.ToString()), this.remote_endpoint);
						++this.udp_send_count;
					}
					else
						sock.Close();
				}
			}
			catch { }
		}
	}

	/// <summary>
	/// Writes name/value pairs either as child elements of a SIPTester root element or as
	/// "name:value[EoL]" lines. Each pair is also forwarded to a second OUTPUT_STREAM if one is
	/// given.
	/// </summary>
	class OUTPUT_STREAM : IDisposable
	{
		private XmlTextWriter xml = null;
		private StreamWriter stream_writer = null;
		private OUTPUT_STREAM output_here_too = null;

		public OUTPUT_STREAM(Stream stream) : this(stream, null, false) { }

		public OUTPUT_STREAM(Stream stream, OUTPUT_STREAM output_here_too, bool in_xml)
		{
			this.output_here_too = output_here_too;

			if (in_xml)
			{
				xml = new XmlTextWriter(stream, Encoding.ASCII);
				xml.WriteStartElement("SIPTester");
			}
			else
				stream_writer = new StreamWriter(stream, Encoding.ASCII);
		}

		public void write(string name, string data)
		{
			if (xml != null)
				xml.WriteElementString(name, data);
			else
				stream_writer.Write(name + ":" + data + "[EoL]\r\n");

			if (output_here_too != null)
				output_here_too.write(name, data);
		}

		public void close()
		{
			// Closing the XML writer ends the root element. In either mode the writer is set to
			// null, so calling close again does nothing.
			if (xml != null)
			{
				xml.WriteEndElement();
				xml.Close();
				xml = null;
			}

			if (stream_writer != null)
			{
				stream_writer.Close();
				stream_writer = null;
			}
		}

		public void Dispose()
		{
			close();
		}
	}
}
