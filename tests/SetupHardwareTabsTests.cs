/*
 * Drives the setup dialog's Hardware, VoIP Fax and T.38 Gateway tabs, using the base fixture's
 * helpers to open the dialog with a licence string, select tabs, reach private controls, invoke
 * handlers and answer modal forms through the answers map keyed by form type. Each test changes a
 * tab through its controls and then checks either the engine configuration from engine_config or a
 * Port Server file written by write_port_server_config. The VoIP Fax tests point Global.xml at
 * that file and restore it once the tab is selected. SIP checks run against loopback UDP threads
 * from answer_sip_options, which answer OPTIONS requests and record them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using porta_fax_dotnet;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The setup program's Hardware, VoIP Fax and T.38 Gateway tabs (006), behind the licence: the
	/// engine stand-in refuses every key, so the test hands its licence parameters to
	/// SetupFaxHardware and calls SetupDialog's own UpdateValidState as a valid licence does. Each
	/// tab is driven through its controls and handlers and saved its own way (OK, or Apply).
	/// </summary>
	public class SetupHardwareTabsTests : SetupTabsFixture
	{
		public SetupHardwareTabsTests() : base("setuphw_")
		{
		}

		/// <summary>
		/// Names of the KEY children under the driver's KEY, in document order; empty when that
		/// driver key is missing.
		/// </summary>
		static string[] keys(XmlDocument cfg, string driver)
		{
			return cfg.DocumentElement.SelectNodes("KEY[@name='" + driver + "']/KEY/@name").Cast<XmlNode>().Select(n => n.Value).ToArray();
		}

		/// <summary>
		/// Returns null when the VALUE element is missing, so an absent value differs from an empty
		/// one.
		/// </summary>
		static string value(XmlDocument cfg, string driver, string name)
		{
			XmlNode v = cfg.DocumentElement.SelectSingleNode("KEY[@name='" + driver + "']/VALUE[@name='" + name + "']");
			return v == null ? null : v.InnerText;
		}

		[Fact]
		public void Hardware_scans_find_no_board_or_modem_here_and_a_chosen_type_is_saved_by_OK()
		{
			// Old scan logs are removed so the later log checks see only this run's output.
			foreach (string type in new[] { "Mainpine", "Brooktrout" })
				File.Delete(Path.Combine(Application.StartupPath, "Scan-" + type + ".log"));

			// Licence of four IP fax ports and two hardware fax ports.
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=2"))
			{
				select(dlg, "Hardware");
				SetupHardwareControl page = control<SetupHardwareControl>(dlg, "setupHardwareControl");
				// IP fax has its port, so its box is checked and can't be unchecked here.
				Assert.True(control<CheckBox>(page, "DETECT_T38").Checked);
				Assert.False(control<CheckBox>(page, "DETECT_T38").Enabled);
				Assert.False(control<CheckBox>(page, "DETECT_DOTFAX_NET_SERVER").Visible);

				// Ticking starts a scan. Nothing is found, so the box ends unticked and the scan
				// log records type Serial with an error mentioning ser_xml.
				control<CheckBox>(page, "DETECT_MAINPINE").Checked = true;
				Assert.False(control<CheckBox>(page, "DETECT_MAINPINE").Checked);
				XmlDocument log = new XmlDocument();
				log.Load(Path.Combine(Application.StartupPath, "Scan-Mainpine.log"));
				Assert.Equal("Serial", log.DocumentElement.GetAttribute("Type"));
				Assert.Contains("ser_xml", log.DocumentElement.SelectSingleNode("Error").InnerText);

				string brooktrout_says = null;
				// Runs while the scan dialog is up. It pumps messages until the dialog hides or
				// its title becomes ERROR; if neither happens, this loop does not end.
				answers[typeof(DetectFaxHardware)] = form =>
				{
					// Read while the scan dialog is up: the Brooktrout scan reports what it found.
					DetectFaxHardware scan = (DetectFaxHardware)form;
					while (scan.Visible && scan.ACTION_TITLE.Text != "ERROR")
						Application.DoEvents();
					brooktrout_says = scan.ACTION_TITLE.Text + ": " + scan.ACTION.Text;
				};
				control<CheckBox>(page, "DETECT_BROOKTROUT").Checked = true;
				Assert.Equal("ERROR: No Brooktrout channels were detected.", brooktrout_says);
				Assert.False(control<CheckBox>(page, "DETECT_BROOKTROUT").Checked);
				Assert.True(File.Exists(Path.Combine(Application.StartupPath, "Scan-Brooktrout.log")));
				// The failed scan adds no BOS_MAN driver node.
				Assert.Null(dlg.SFH.GetDriverNode("BOS_MAN"));

				control<CheckBox>(page, "DETECT_EICON").Checked = true;
				// DoEvents after the click lets the dialog finish closing before DialogResult is
				// read.
				control<Button>(dlg, "BUTTON_OK").PerformClick();
				Application.DoEvents();
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			XmlDocument cfg = engine_config();
			// The saved engine configuration has a Class1 key and no BOS_MAN key.
			Assert.NotNull(cfg.DocumentElement.SelectSingleNode("KEY[@name='Class1']"));
			Assert.Null(cfg.DocumentElement.SelectSingleNode("KEY[@name='BOS_MAN']"));
		}

		/// <summary>
		/// The Port Server configuration the VoIP Fax tab edits: a loader configuration (this
		/// tree's loader, so its service is the loader's) with the Port Server section and a
		/// DOTFAX_NET_SERVER section of these port counts, listed alone in Global.xml.
		/// </summary>
		string write_port_server_config(uint receive, uint send_and_receive, uint send)
		{
			// Written to ps/017_TalriVia.xml under the fixture's directory.
			string ps_file = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "ps")).FullName, "017_TalriVia.xml");
			XmlDocument ps = new XmlDocument();
			// Minimal Port Server section: a name and a URL.
			ps.LoadXml("<Configuration><IPFS><Server/><PortServer><PortServerName>PS1</PortServerName>"
				+ "<PortServerUrl>http://127.0.0.1:8091/</PortServerUrl></PortServer></IPFS></Configuration>");
			DOTFAX_COMMUNICATOR_SETTINGS settings = new DOTFAX_COMMUNICATOR_SETTINGS();
			settings.use_porta_fax = true;
			settings.porta_fax_config.config_unmanaged.receive_device_count = receive;
			settings.porta_fax_config.config_unmanaged.send_and_receive_device_count = send_and_receive;
			settings.porta_fax_config.config_unmanaged.send_device_count = send;
			// Starts with G.711 A-law and mu-law allowed, so the codec changes in the tests are
			// checkable.
			settings.porta_fax_config.config_unmanaged.allowed_audio_types = AUDIO_TYPES.AUDIO_TYPE_G711_ALAW | AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW;
			// The DOTFAX_NET_SERVER section is produced by the program's own serializer and
			// imported into this document.
			ps.DocumentElement.AppendChild(ps.ImportNode(Program.serialize_DOTFAX_NET_SERVER_CONFIG(settings).DocumentElement, true));
			ps.Save(ps_file);

			// Global.xml is pointed at this file only.
			use_global_xml(ps_file);
			return ps_file;
		}

		/// <summary>
		/// Adds a SIP remote through the tab's Add button and its dialog.
		/// </summary>
		void add_remote(SetupDotFaxNetServerControl page, string gateway, int capacity)
		{
			// Replaces any earlier answer for SIPRemoteForm, so each call adds exactly one remote.
			answers[typeof(SIPRemoteForm)] = form =>
			{
				control<TextBox>(form, "GatewayTextBox").Text = gateway;
				control<NumericUpDown>(form, "CapacityNumericUpDown").Value = capacity;
				press(form, "OK");
			};
			click(page, "AddSipRemoteButton_Click");
		}

		[Fact]
		public void VoIP_Fax_server_chosen_on_Hardware_is_set_up_on_its_tab_and_Apply_writes_the_Port_Server_file()
		{
			// Stored counts: receive 0, send-and-receive 2, send 0.
			string ps_file = write_port_server_config(0, 2, 0);
			Program.setup_mode = SETUP_MODE.PortServer;
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=2"))
			{
				select(dlg, "Hardware");
				SetupHardwareControl hw = control<SetupHardwareControl>(dlg, "setupHardwareControl");
				// Ticking the VoIP Fax server adds the DOTFAX_NET_SERVER driver, unticks T.38 and
				// brings up the VoIP Fax tab.
				control<CheckBox>(hw, "DETECT_DOTFAX_NET_SERVER").Checked = true;
				Assert.NotNull(dlg.SFH.GetDriverNode("DOTFAX_NET_SERVER"));
				Assert.False(control<CheckBox>(hw, "DETECT_T38").Checked);
				Assert.Contains("VoIP Fax", tab_texts(dlg));

				select(dlg, "VoIP Fax");
				restore_global_xml();
				SetupDotFaxNetServerControl page = control<SetupDotFaxNetServerControl>(dlg, "setupDotFaxNetServerControl");
				NumericUpDown receive = control<NumericUpDown>(page, "ReceivePortCountNumericUpDown");
				NumericUpDown send = control<NumericUpDown>(page, "SendPortCountNumericUpDown");
				NumericUpDown both = control<NumericUpDown>(page, "SendAndReceivePortCountNnumericUpDown");
				// Send-and-receive is capped at the licence of 4 and loaded as 2 from the file.
				Assert.Equal(4, both.Maximum);
				Assert.Equal(2, both.Value);
				// Within the licence of 4 the counts add up; past it, a send port is taken from
				// send-and-receive, and send-and-receive itself can't grow.
				receive.Value = 1;
				// Trace: 0/2/0 becomes 1/2/0 (total 3, allowed); send 2 would make 5, so
				// send-and-receive drops to 1, giving 1/1/2 = 4.
				send.Value = 2;
				Assert.Equal(new decimal[] { 1, 1, 2 }, new[] { receive.Value, both.Value, send.Value });
				// With 1 + 3 + 2 = 6 past 4, send-and-receive stays at 1.
				both.Value = 3;
				Assert.Equal(1, both.Value);

				// A remote without its gateway address is refused and the dialog stays open; the
				// address then given is taken.
				// (Pressed after the timer tick, so the tick can answer the message box.)
				bool stayed_open = false;
				// BeginInvoke runs the first OK after the form is shown, so its empty-gateway
				// message box is answered by the timer. The nested call then checks the form is
				// still visible, types the address and presses OK again.
				answers[typeof(SIPRemoteForm)] = form => form.BeginInvoke((Action)(() =>
				{
					press(form, "OK");
					form.BeginInvoke((Action)(() =>
					{
						stayed_open = form.Visible;
						control<TextBox>(form, "GatewayTextBox").Text = "127.0.0.5";
						press(form, "OK");
					}));
				}));
				click(page, "AddSipRemoteButton_Click");
				Assert.Contains("Enter the gateway address.", messages);
				Assert.True(stayed_open);
				add_remote(page, "127.0.0.6", 1);
				DataGridView grid = control<DataGridView>(page, "SIPRemoteGridView");
				Assert.Equal(2, grid.RowCount);
				answers[typeof(SIPRemoteForm)] = form => { control<TextBox>(form, "UserTextBox").Text = "fax"; press(form, "OK"); };
				grid.CurrentCell = grid.Rows[0].Cells[0];
				click(page, "EditSipRemoteButton_Click");
				typeof(SetupDotFaxNetServerControl).GetField("RowHit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, 1);
				click(page, "moveUpToolStripMenuItem_Click");
				Assert.Equal(new[] { "127.0.0.6", "127.0.0.5" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));

				// Turns on SIP registration with a registrar and user, drops A-law, adds G.729 and
				// turns on T.38.
				control<CheckBox>(page, "EnableSIPRegistrationCheckBox").Checked = true;
				control<TextBox>(page, "RegistrarServerNameTextBox").Text = "sip.example.net";
				control<TextBox>(page, "RegistrarServerUserNameTextBox").Text = "ps1";
				control<CheckBox>(page, "G711ALawCheckBox").Checked = false;
				control<CheckBox>(page, "G729CheckBox").Checked = true;
				control<CheckBox>(page, "EnableT38ModeCheckbox").Checked = true;

				// Advanced shows every setting of the server; one only the net server's settings
				// have is changed there.
				answers[typeof(DOTFAX_SERVER_SETUP_FORM)] = form =>
				{
					TextBox xml = control<TextBox>(form, "XmlTextBox");
					Assert.Contains("<use_to_as_dnis>False</use_to_as_dnis>", xml.Text);
					xml.Text = xml.Text.Replace("<use_to_as_dnis>False</use_to_as_dnis>", "<use_to_as_dnis>True</use_to_as_dnis>");
					press(form, "OK");
				};
				click(page, "AdvancedButton_Click");

				// Apply is visible in PortServer mode; it writes the file and posts a confirmation
				// box.
				Assert.True(control<Button>(page, "ApplyButton").Visible);
				click(page, "ApplyButton_Click");
				Assert.Contains(messages, m => m.StartsWith("Fax settings has been saved."));
				dlg.Close();
			}

			XmlDocument saved = new XmlDocument();
			saved.Load(ps_file);
			DOTFAX_COMMUNICATOR_SETTINGS read = new DOTFAX_COMMUNICATOR_SETTINGS();
			// The saved DOTFAX_NET_SERVER section is read back with the program's deserializer.
			FB_XML_DESERIALIZER.deserialize_from_xml(read, new XmlNodeReader(saved.DocumentElement.SelectSingleNode("DOTFAX_NET_SERVER")));
			PORTA_FAX_CONFIG_UNMANAGED cfg = read.porta_fax_config.config_unmanaged;
			Assert.True(read.use_porta_fax);
			Assert.True(read.use_to_as_dnis);
			// Counts as traced above, remotes in their moved order, and the user name on the
			// second remote.
			Assert.Equal(new uint[] { 1, 1, 2 }, new[] { cfg.receive_device_count, cfg.send_and_receive_device_count, cfg.send_device_count });
			Assert.Equal(new[] { "127.0.0.6", "127.0.0.5" }, read.porta_fax_config.sip_remotes_array.Select(r => r.gateway_address_str));
			Assert.Equal("fax", read.porta_fax_config.sip_remotes_array[1].user_name_str);
			Assert.Equal("sip.example.net", cfg.sip_registrar_str);
			// Registration plus T.38 invite-receive mode; mu-law and G.729, with A-law gone.
			Assert.Equal(PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION | PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE, cfg.mode);
			Assert.Equal(AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW | AUDIO_TYPES.AUDIO_TYPE_G729, cfg.allowed_audio_types);
		}

		[Fact]
		public void VoIP_Fax_remotes_all_removed_are_removed_from_the_Port_Server_file_by_Apply()
		{
			string ps_file = write_port_server_config(0, 2, 0);
			Program.setup_mode = SETUP_MODE.PortServer;
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=0"))
			{
				// With FaxPorts=0 there is no Hardware tab, so the driver is added and
				// UpdateValidState is called directly.
				dlg.SFH.AddDriverConfig(FaxHardwareTypes.DotFaxNetServer);
				call(dlg, "UpdateValidState", true);
				select(dlg, "VoIP Fax");
				restore_global_xml();
				SetupDotFaxNetServerControl page = control<SetupDotFaxNetServerControl>(dlg, "setupDotFaxNetServerControl");
				add_remote(page, "127.0.0.5", 1);
				// Applied once with one remote, then again after removing it. Both saves must
				// report, and the second leaves no remotes.
				click(page, "ApplyButton_Click");
				DataGridView grid = control<DataGridView>(page, "SIPRemoteGridView");
				grid.CurrentCell = grid.Rows[0].Cells[0];
				click(page, "RemoveSipRemoteButton_Click");
				Assert.Equal(0, grid.RowCount);
				click(page, "ApplyButton_Click");
				dlg.Close();
			}

			Assert.Equal(2, messages.Count(m => m.StartsWith("Fax settings has been saved.")));
			XmlDocument saved = new XmlDocument();
			saved.Load(ps_file);
			DOTFAX_COMMUNICATOR_SETTINGS read = new DOTFAX_COMMUNICATOR_SETTINGS();
			FB_XML_DESERIALIZER.deserialize_from_xml(read, new XmlNodeReader(saved.DocumentElement.SelectSingleNode("DOTFAX_NET_SERVER")));
			// A missing remotes array counts as empty.
			Assert.Empty(read.porta_fax_config.sip_remotes_array ?? new PORTA_FAX_SIP_REMOTE[0]);
		}

		[Fact]
		public void VoIP_Fax_ports_stored_past_the_licence_all_become_send_and_receive_ports_of_the_licence()
		{
			// Stored ports 2 + 2 + 2 = 6, past the licence of 4.
			write_port_server_config(2, 2, 2);
			Program.setup_mode = SETUP_MODE.PortServer;
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=0"))
			{
				// Without licensed hardware ports there is no Hardware tab: the VoIP Fax tab shows
				// for the DOTFAX_NET_SERVER driver the configuration already has.
				dlg.SFH.AddDriverConfig(FaxHardwareTypes.DotFaxNetServer);
				call(dlg, "UpdateValidState", true);
				Assert.DoesNotContain("Hardware", tab_texts(dlg));
				select(dlg, "VoIP Fax");
				restore_global_xml();
				SetupDotFaxNetServerControl page = control<SetupDotFaxNetServerControl>(dlg, "setupDotFaxNetServerControl");
				// The tab shows 0/4/0: all licensed ports become send-and-receive.
				Assert.Equal(new decimal[] { 0, 4, 0 }, new[] {
					control<NumericUpDown>(page, "ReceivePortCountNumericUpDown").Value,
					control<NumericUpDown>(page, "SendAndReceivePortCountNnumericUpDown").Value,
					control<NumericUpDown>(page, "SendPortCountNumericUpDown").Value });
				dlg.Close();
			}
		}

		/// <summary>
		/// A SIP endpoint that answers each OPTIONS request with 200 OK and keeps the requests.
		/// </summary>
		static Thread answer_sip_options(UdpClient udp, List<string> requests)
		{
			// Each datagram gets a 200 OK that copies the request's Via, From, To, Call-ID and
			// CSeq lines, adds Server: test-gateway, and goes back to the sender. Receive blocks;
			// disposing the socket throws SocketException or ObjectDisposedException, which ends
			// the thread.
			Thread t = new Thread(() =>
			{
				try
				{
					while (true)
					{
						IPEndPoint from = null;
						string request = Encoding.ASCII.GetString(udp.Receive(ref from));
						lock (requests)
							requests.Add(request);
						StringBuilder sb = new StringBuilder("SIP/2.0 200 OK\r\n");
						// Split on newline with the carriage return trimmed, so CRLF lines are
						// copied intact.
						foreach (string line in request.Split('\n'))
							if (line.StartsWith("Via:") || line.StartsWith("From:") || line.StartsWith("To:") || line.StartsWith("Call-ID:") || line.StartsWith("CSeq:"))
								sb.Append(line.TrimEnd('\r')).Append("\r\n");
						sb.Append("Server: test-gateway\r\nContent-Length: 0\r\n\r\n");
						byte[] reply = Encoding.ASCII.GetBytes(sb.ToString());
						udp.Send(reply, reply.Length, from);
					}
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			});
			// A background thread, so a blocked Receive does not keep the process alive.
			t.IsBackground = true;
			t.Start();
			return t;
		}

		[Fact]
		public void T38_Gateway_adds_IP_fax_ports_tests_its_SIP_host_with_SIPTester_and_OK_saves_them()
		{
			// Two loopback UDP endpoints on OS-chosen ports: sip is the host tested on OK, and
			// gateway is the address Browse queries.
			List<string> requests = new List<string>();
			List<string> browse_requests = new List<string>();
			string host;
			using (UdpClient sip = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (UdpClient gateway = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				answer_sip_options(sip, requests);
				// Browse asks the address the program's config names: here a gateway on loopback.
				answer_sip_options(gateway, browse_requests);
				XmlDocument program_cfg = new XmlDocument();
				program_cfg.Load(Program.main_xml_cfg_name);
				// The program's main configuration file is rewritten so SIPBrowseAddress names the
				// gateway socket's port.
				program_cfg.DocumentElement["SIPBrowseAddress"].InnerText = "127.0.0.1:" + ((IPEndPoint)gateway.Client.LocalEndPoint).Port;
				program_cfg.Save(Program.main_xml_cfg_name);
				host = "127.0.0.1:" + ((IPEndPoint)sip.Client.LocalEndPoint).Port;

				using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=0"))
				{
					select(dlg, "T.38 Gateway");
					SetupGatewayControl page = control<SetupGatewayControl>(dlg, "setupGatewayControl");
					NumericUpDown ports = control<NumericUpDown>(page, "PORT_COUNT");
					// One port by default, at most 4; setting 3 creates IPF_PORT_0001 to
					// IPF_PORT_0003 under IP_FAX.
					Assert.Equal(1, ports.Value);
					Assert.Equal(4, ports.Maximum);
					ports.Value = 3;
					Assert.Equal(new[] { "IPF_PORT_0001", "IPF_PORT_0002", "IPF_PORT_0003" },
						dlg.SFH.GetPortList(dlg.SFH.GetDriverNode("IP_FAX")).Cast<XmlNode>().Select(n => dlg.SFH.GetPortName(n)));

					// A SIP proxy without its host is refused.
					control<RadioButton>(page, "ProxyRadioButton").Checked = true;
					// Proxy mode without a host blocks leaving the page and posts the host-name
					// message; switching back to gateway mode clears this.
					Assert.False(page.is_page_ok_to_leave());
					Assert.Contains("Invalid proxy host name or IP address", messages);
					control<RadioButton>(page, "GatewayRadioButton").Checked = true;

					// Browse lists the gateways that answer.
					string browsed = null;
					answers[typeof(BrowseT38Gateway)] = form =>
					{
						ListBox list = control<ListBox>(form, "GatewayListBox");
						// Waits up to 10 seconds for an answering gateway to be listed, then picks
						// the first one.
						for (DateTime end = DateTime.Now.AddSeconds(10); list.Items.Count == 0 && DateTime.Now < end; )
							Application.DoEvents();
						list.SelectedIndex = 0;
						browsed = list.SelectedItem.ToString();
						press(form, "OK");
					};
					click(page, "BUTTON_BROWSE_Click");
					Assert.Contains("test-gateway", browsed);
					// The listed entry shows the Server header; its first space-separated token
					// goes into GATEWAY_URL.
					Assert.Equal(browsed.Split(' ')[0], control<TextBox>(page, "GATEWAY_URL").Text);

					// Points the gateway at the sip socket; OK then sends it an OPTIONS request,
					// which is recorded in requests.
					control<TextBox>(page, "GATEWAY_URL").Text = host;
					control<Button>(dlg, "BUTTON_OK").PerformClick();
					Application.DoEvents();
					Assert.Equal(DialogResult.OK, dlg.DialogResult);
				}
				// OK ran SIPTester against the host, which answered.
				Assert.Contains(requests, r => r.StartsWith("OPTIONS sip:"));
			}
			XmlDocument cfg = engine_config();
			Assert.Equal(new[] { "IPF_PORT_0001", "IPF_PORT_0002", "IPF_PORT_0003" }, keys(cfg, "IP_FAX"));
			// The IcanFax order value lists the three ports comma-joined, the remote address is
			// the sip host, and sip_proxy is saved as an empty string.
			Assert.Equal("IPF_PORT_0001,IPF_PORT_0002,IPF_PORT_0003", cfg.DocumentElement.SelectSingleNode("KEY[@name='IcanFax']/VALUE[@name='order']").InnerText);
			Assert.Equal(host, value(cfg, "IP_FAX", "sip_remote_ip_address"));
			Assert.Equal(string.Empty, value(cfg, "IP_FAX", "sip_proxy"));
		}
	}
}
