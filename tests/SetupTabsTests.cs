/*
 * Drives the setup dialog end to end in tests. Each test has the fixture hand over licence
 * parameters and open the dialog, then selects a tab by its caption, sets controls and calls
 * private handlers by reflection, and finally presses OK. Modal dialogs opened by a handler are
 * answered from the fixture's answers table, which is keyed by form type and emptied one entry per
 * use, so an answer must be registered before the click that opens its dialog. The results are
 * read back from the engine configuration through a new SetupFaxHardware, or from the XML files
 * that the program's configuration or Global.xml names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The setup program's tabs behind the licence (006): the engine stand-in refuses every key,
	/// so the test hands its licence parameters to SetupFaxHardware and calls SetupDialog's own
	/// UpdateValidState with a valid licence, as the Licensing tab does with a good key. Each tab
	/// is then entered, driven through its controls and handlers, and saved by OK.
	/// </summary>
	public class SetupTabsTests : SetupTabsFixture
	{
		/// <summary>
		/// The prefix names the temporary folder the fixture creates for each test instance, so
		/// every test gets its own folder, its own configuration copy and its own engine data
		/// directory.
		/// </summary>
		public SetupTabsTests() : base("setuptabs_")
		{
		}

		/// <summary>
		/// After the click the message loop is pumped so that the OK handler and any closing finish
		/// before the test reads DialogResult or Visible.
		/// </summary>
		static void ok(SetupDialog dlg)
		{
			control<Button>(dlg, "BUTTON_OK").PerformClick();
			Application.DoEvents();
		}

		static string value(XmlDocument cfg, string key_path, string name)
		{
			XmlNode node = cfg.DocumentElement;
			foreach (string key in key_path.Split('/'))
				node = node.SelectSingleNode("KEY[@name='" + key + "']");
			XmlNode v = node.SelectSingleNode("VALUE[@name='" + name + "']");
			return v == null ? null : v.InnerText;
		}

		[Fact]
		public void Defaults_and_More_Settings_are_saved_by_OK_to_the_engine_and_its_drivers()
		{
			// Two IP fax ports and no hardware ports.
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				select(dlg, "Defaults");
				SetupDefaultsControl page = control<SetupDefaultsControl>(dlg, "setupDefaultsControl");
				// More Settings lists the IcanFax values and writes back what is changed there.
				string[] listed = null;
				// Registered before the click, because the fixture's timer looks the answer up
				// only when the dialog is already showing modally.
				answers[typeof(MoreFaxSettingsDialog)] = form =>
				{
					DataGridView settings = control<DataGridView>(form, "grid");
					listed = settings.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
					// The assert below shows that this change reaches the IcanFax driver in memory
					// as soon as the settings dialog's own OK is pressed, before the main OK.
					settings.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "dial_prefix").Cells[1].Value = "7";
					form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
				};
				Assert.True(control<Button>(page, "MoreSettingsButton").Visible);
				click(page, "MoreSettingsButton_Click");
				Assert.Equal(new[] { "csid", "dial_prefix" }, listed);
				Assert.Equal("7", dlg.SFH.GetRegistryStrValue(dlg.SFH.GetDriverNode("IcanFax"), "dial_prefix"));
				// These boxes are set after More Settings, so on the main OK the dial prefix "9"
				// set here replaces the "7" set there.
				control<TextBox>(page, "DEFAULT_CSID").Text = "+1 555 0100";
				control<TextBox>(page, "DIAL_PREFIX").Text = "9";
				control<NumericUpDown>(page, "PAUSE").Value = 4;
				control<NumericUpDown>(page, "RETRIES").Value = 5;
				// With this box cleared, the test expects send_all_pages_on_retry to be saved as
				// "True".
				control<CheckBox>(page, "INTELLIGENT_RETRY").Checked = false;
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// The dialog is disposed by now, so a fresh SetupFaxHardware shows what OK wrote and
			// not the dialog's in-memory state.
			XmlDocument cfg = engine_config();
			Assert.Equal("+1 555 0100", value(cfg, "IcanFax", "csid"));
			Assert.Equal("9", value(cfg, "IcanFax", "dial_prefix"));
			Assert.Equal("4", value(cfg, "IcanFax", "pause_before_send"));
			Assert.Equal("5", value(cfg, "IcanFax", "failed_send_retry_attempts"));
			Assert.Equal("True", value(cfg, "IcanFax", "send_all_pages_on_retry"));
			// The default CSID is written under the IP_FAX driver as well as under IcanFax.
			Assert.Equal("+1 555 0100", value(cfg, "IP_FAX", "csid"));
		}

		/// <summary>
		/// Two more IP fax ports, added the way the T.38 Gateway tab adds them.
		/// </summary>
		static void add_ip_fax_ports(SetupFaxHardware sfh, params string[] names)
		{
			// Each port is added under the IP_FAX driver node, with the IcanFax node also passed,
			// so the port shows in the Ports grid and in the IcanFax order.
			foreach (string name in names)
				sfh.AddFaxPort(sfh.GetDriverNode("IP_FAX"), sfh.GetDriverNode("IcanFax"), "IP_FAX", name);
		}

		/// <summary>
		/// Convert.ToString turns a null cell into an empty string, which is why unset CSIDs and
		/// prefixes compare as "".
		/// </summary>
		static string[] grid_column(DataGridView grid, int column)
		{
			return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
		}

		/// <summary>
		/// Clears any earlier selection, makes column 1 of the first listed row the current cell,
		/// marks each listed row selected, and pumps messages so the page's selection handlers
		/// refresh its boxes. At least one row index is required, because rows[0] throws on an
		/// empty array.
		/// </summary>
		static void select_rows(DataGridView grid, params int[] rows)
		{
			grid.ClearSelection();
			grid.CurrentCell = grid.Rows[rows[0]].Cells[1];
			foreach (int r in rows)
				grid.Rows[r].Selected = true;
			Application.DoEvents();
		}

		[Fact]
		public void Ports_are_set_per_port_reordered_removed_and_saved_by_OK()
		{
			// The configuration starts with one IP fax port, and the two added here make three
			// grid rows.
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=4"))
			{
				add_ip_fax_ports(dlg.SFH, "IPF_PORT_0002", "IPF_PORT_0003");
				select(dlg, "Ports");
				SetupPortsControl page = control<SetupPortsControl>(dlg, "setupPortsControl");
				DataGridView grid = control<DataGridView>(page, "PORT_GRID");
				// Column 2 holds the port name, column 3 the mode, column 4 the CSID and column 5
				// the dial prefix.
				Assert.Equal(new[] { "IPF_PORT_0001", "IPF_PORT_0002", "IPF_PORT_0003" }, grid_column(grid, 2));
				Assert.Equal(new[] { "Send,Receive", "Send,Receive", "Send,Receive" }, grid_column(grid, 3));

				// Port 2 sends only, with its own CSID and prefix.
				select_rows(grid, 1);
				control<CheckBox>(page, "ALLOW_RECEIVE").Checked = false;
				control<TextBox>(page, "CSID").Text = "+1 555 0102";
				// Setting Text does not raise Leave, so the Leave handler is called directly to
				// copy the box into the selected port.
				click(page, "CSID_Leave");
				control<TextBox>(page, "PREFIX").Text = "8";
				click(page, "PREFIX_Leave");
				Assert.Equal(new[] { "Send,Receive", "Send", "Send,Receive" }, grid_column(grid, 3));
				Assert.Equal(new[] { "", "+1 555 0102", "" }, grid_column(grid, 4));
				// With all three ports selected their CSIDs and prefixes differ: leaving the boxes
				// unedited keeps each port's own.
				select_rows(grid, 0, 1, 2);
				// With three ports whose values differ, leaving the boxes unedited changes none of
				// them.
				click(page, "CSID_Leave");
				click(page, "PREFIX_Leave");
				Assert.Equal(new[] { "", "+1 555 0102", "" }, grid_column(grid, 4));
				Assert.Equal(new[] { "", "8", "" }, grid_column(grid, 5));
				// Port 3 debugs, port 1 is disabled, then port 3 moves up and port 1 is removed.
				select_rows(grid, 2);
				// Debug on the third port is checked at the end as debug_show_output FILE under
				// IP_FAX/IPF_PORT_0003.
				click(page, "MENUITEM_DEBUG_Click");
				select_rows(grid, 0);
				click(page, "MENUITEM_DISABLE_Click");
				Assert.Equal("Disabled", grid_column(grid, 3)[0]);
				select_rows(grid, 2);
				// Up on the third row swaps it with the second, so 0001, 0002, 0003 becomes 0001,
				// 0003, 0002.
				click(page, "MENUITEM_UP_Click");
				Assert.Equal(new[] { "IPF_PORT_0001", "IPF_PORT_0003", "IPF_PORT_0002" }, grid_column(grid, 2));
				// Removal asks for confirmation, and listing its text here makes the timer answer
				// Yes. Any other message box is closed, which counts as No.
				yes_to.Add("Are you sure you want to remove 1 port(s) ?");
				select_rows(grid, 0);
				click(page, "MENUITEM_REMOVE_Click");
				Assert.Equal(new[] { "IPF_PORT_0003", "IPF_PORT_0002" }, grid_column(grid, 2));
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			XmlDocument cfg = engine_config();
			// The order follows the grid, and the removed port is gone from the whole
			// configuration, not only from the order.
			Assert.Equal("IPF_PORT_0003,IPF_PORT_0002", value(cfg, "IcanFax", "order"));
			Assert.Null(cfg.SelectSingleNode("//KEY[@name='IPF_PORT_0001']"));
			// Clearing Allow Receive earlier is saved as mode fax_out under IcanFax, while the
			// CSID and prefix are saved under IP_FAX.
			Assert.Equal("fax_out", value(cfg, "IcanFax/IPF_PORT_0002", "mode"));
			Assert.Equal("+1 555 0102", value(cfg, "IP_FAX/IPF_PORT_0002", "csid"));
			Assert.Equal("8", value(cfg, "IP_FAX/IPF_PORT_0002", "dial_prefix"));
			Assert.Equal("FILE", value(cfg, "IP_FAX/IPF_PORT_0003", "debug_show_output"));
		}

		[Fact]
		public void Advanced_edits_a_copy_of_the_configuration_in_the_engine_editor_and_OK_saves_it()
		{
			string description = null;
			// Registered before the dialog opens. Inside, it selects the IP_FAX node under the
			// root and the csid item, then pumps messages so the description and value boxes
			// follow the selection before the value is edited and OK is pressed.
			answers[typeof(FaxHardwareAdvanced)] = form =>
			{
				CASFaxSetup editor = ((FaxHardwareAdvanced)form).casFaxSetup;
				TreeView tree = control<TreeView>(editor, "TREEVIEW_CONFIG");
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "IP_FAX");
				control<ListView>(editor, "LISTVIEW_CONFIG").Items.Cast<ListViewItem>().Single(i => i.Text == "csid").Selected = true;
				Application.DoEvents();
				description = control<RichTextBox>(editor, "DESCRIPTION").Text;
				control<TextBox>(editor, "VALUE").Text = "+1 555 0199";
				form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
			};
			using (SetupDialog dlg = open("IPFaxPorts=4,FaxPorts=4"))
			{
				select(dlg, "Ports");
				SetupPortsControl page = control<SetupPortsControl>(dlg, "setupPortsControl");
				Assert.True(control<Button>(page, "BUTTON_ADVANCED").Visible);
				click(page, "BUTTON_ADVANCED_Click");
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// The description comes from the editor's definitions file shipped with 012.
			Assert.StartsWith("The station identifier", description);
			// The editor's value reaches the engine only through the main OK at the end of the
			// using block.
			Assert.Equal("+1 555 0199", value(engine_config(), "IP_FAX", "csid"));
		}

		/// <summary>
		/// The file is written into the test's temporary folder, which the fixture deletes when it
		/// is disposed.
		/// </summary>
		string write_file(string name, string xml)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, xml);
			return path;
		}

		static XmlDocument load(string path)
		{
			XmlDocument xd = new XmlDocument();
			xd.Load(path);
			return xd;
		}

		[Fact]
		public void Updates_registration_is_saved_by_OK_to_the_program_config()
		{
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				select(dlg, "Updates");
				SetupUpdatesControl page = control<SetupUpdatesControl>(dlg, "setupUpdatesControl");
				control<TextBox>(page, "COMPANY").Text = "Acme Fax";
				control<TextBox>(page, "CONTACT").Text = "R. Runner";
				control<TextBox>(page, "EMAIL").Text = "rr@acme.example";
				control<TextBox>(page, "COUNTRY").Text = "US";
				control<TextBox>(page, "PHONE").Text = "+1 555 0100";
				// The updates button is only checked to be enabled once the fields are filled; it
				// is never clicked.
				Assert.True(control<Button>(page, "BUTTON_UPDATES").Enabled);
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// This is the copy the fixture made in the test folder, so the file shipped beside the
			// program is left unchanged.
			XmlDocument cfg = load(Program.main_xml_cfg_name);
			Assert.Equal("Acme Fax", cfg.DocumentElement["Company"].InnerText);
			Assert.Equal("rr@acme.example", cfg.DocumentElement["Email"].InnerText);
			Assert.Equal("+1 555 0100", cfg.DocumentElement["Phone"].InnerText);
		}

		[Fact]
		public void Network_client_settings_are_saved_by_OK_to_the_client_config()
		{
			// Global.xml is rewritten to list only this file, so the Network Client tab loads its
			// login URL from it. The fixture restores the earlier Global.xml when it is disposed.
			string client = write_file("client.xml", "<Configuration><IPFS><Client><LoginUrl>http://127.0.0.1:8090/ipfs/</LoginUrl></Client></IPFS></Configuration>");
			use_global_xml(client);
			// setup_mode is static and is reset by the fixture. In this mode the expected tabs
			// include Network Client, with no Hardware, T.38 Gateway or Ports tab.
			Program.setup_mode = SETUP_MODE.NetworkSDK;
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				Assert.Equal(new[] { "Licensing", "Network Client", "Defaults", "Updates", "Diagnostics" }, tab_texts(dlg));
				select(dlg, "Network Client");
				SetupPortClientControl page = control<SetupPortClientControl>(dlg, "setupPortClientControl");
				Assert.Equal("http://127.0.0.1:8090/ipfs/", control<TextBox>(page, "LOGIN_URL").Text);
				control<TextBox>(page, "LOGIN_URL").Text = "https://fax.example/ipfs/";
				control<TextBox>(page, "ACCOUNT").Text = "acme";
				control<TextBox>(page, "PASSWORD").Text = "s3cret";
				control<CheckBox>(page, "INTRANET_LOGIN").Checked = true;
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			XmlNode saved = load(client).SelectSingleNode("/Configuration/IPFS/Client");
			Assert.Equal("https://fax.example/ipfs/", saved["LoginUrl"].InnerText);
			Assert.Equal("acme", saved["Account"].InnerText);
			// The password is stored encoded in PW2, and pw2 with false turns it back into the
			// typed text, the reverse of pw2 with true in port_server_files.
			Assert.Equal("s3cret", Program.pw2(saved["PW2"].InnerText, false));
			Assert.Equal("True", saved["IntranetLogin"].InnerText);
		}

		/// <summary>
		/// port_server_files needs a SQL server reachable with these settings, or its asserts fail
		/// before any dialog opens.
		/// </summary>
		const string sql_server = "127.0.0.1", sql_user = "talrivia", sql_password = "talrivia", servers_db = "talrivia_servers";

		/// <summary>
		/// The five configuration files of a Port Server installation (connection, port, queue and
		/// database server, HTTP proxy), the servers list in MariaDB.
		/// </summary>
		string[] port_server_files()
		{
			// Each call starts from an empty servers database: it drops the database if it exists,
			// creates it again and closes the connection.
			MySQL_UTIL db = new MySQL_UTIL(false);
			Assert.NotNull(db.init_server(sql_server, sql_user, sql_password));
			Assert.True(db.open_connection(null), db.last_error_str);
			if (db.find_database(servers_db))
				db.delete_database(servers_db);
			Assert.True(db.create_database(servers_db, null, 0), db.last_error_str);
			db.close_connection();

			// {0} is each server's own HTTP port, from 8081 for the connection server to 8084 for
			// the database server.
			string web = "<HttpService><server_port>{0}</server_port><web_site><physical_path>WwwRoot</physical_path></web_site></HttpService>";
			// The ServersDb element is placed only in the connection server's file, with the
			// password encoded by pw2.
			string servers = "<ServersDb><DbType>MySQL</DbType><SqlServer>" + sql_server + "</SqlServer><UserName>" + sql_user + "</UserName><PW2>"
				+ Program.pw2(sql_password, true) + "</PW2><Database>" + servers_db + "</Database><Table>SERVERS_TABLE</Table></ServersDb>";
			// Tests depend on this order: files[1] is the port server, files[2] the queue server,
			// files[4] the HTTP proxy, and Take(4) gives the four servers.
			return new[]
			{
				write_file("NSPSConnectionServer.xml", "<Configuration>" + string.Format(web, 8081) + "<IPFS><Server><LoadConnectionServer>1</LoadConnectionServer>" + servers
					+ "</Server><ConnectionServer><ConnectionServerName>CS1</ConnectionServerName><ConnectionServerUrl>http://127.0.0.1:8081/nsps/</ConnectionServerUrl></ConnectionServer></IPFS></Configuration>"),
				write_file("NSPSPortServer.xml", "<Configuration>" + string.Format(web, 8082) + "<IPFS><Server/><PortServer><PortServerName>PS1</PortServerName><PortServerUrl>http://127.0.0.1:8082/nsps/</PortServerUrl></PortServer></IPFS></Configuration>"),
				write_file("NSPSQueueServer.xml", "<Configuration>" + string.Format(web, 8083) + "<IPFS><Server><LoadQueueServer>1</LoadQueueServer></Server><QueueServer><QueueServerName>QS1</QueueServerName><QueueServerUrl>http://127.0.0.1:8083/nsps/</QueueServerUrl></QueueServer></IPFS></Configuration>"),
				write_file("NSPSDatabaseServer.xml", "<Configuration>" + string.Format(web, 8084) + "<IPFS><Server/><DatabaseServer><DatabaseServerName>DS1</DatabaseServerName><DatabaseServerUrl>http://127.0.0.1:8084/nsps/</DatabaseServerUrl></DatabaseServer></IPFS></Configuration>"),
				write_file("HttpProxy.xml", "<Configuration><HttpProxyServer/></Configuration>"),
			};
		}

		[Fact]
		public void Port_Server_settings_databases_and_proxy_are_saved_by_OK_to_its_files()
		{
			string[] files = port_server_files();
			// A billing store served by a provider DLL of its own.
			File.WriteAllText(files[1], File.ReadAllText(files[1]).Replace("<Server/>", "<Server><BillingDb><DbProvider>Custom.dll</DbProvider></BillingDb></Server>"));
			// Global.xml lists all five files in the order returned.
			use_global_xml(files);
			Program.setup_mode = SETUP_MODE.PortServer;
			// Sets the table to SERVERS and picks the first table action. Each answer is used once
			// and then removed.
			answers[typeof(DatabaseProperties)] = form =>
			{
				control<TextBox>(form, "TableTextBox").Text = "SERVERS";
				control<ComboBox>(form, "TableActionsComboBox").SelectedIndex = 0;
				click(form, "MyOKButton_Click");
			};
			answers[typeof(HttpProxyDialog)] = form =>
			{
				control<TextBox>(form, "ProxyUrlTextBox").Text = "http://127.0.0.1:8085/nsps/nsps.aspx";
				click(form, "MyOKButton_Click");
			};
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				Assert.Equal(new[] { "Licensing", "T.38 Gateway", "Ports", "Port Server", "Updates", "Diagnostics" }, tab_texts(dlg));
				select(dlg, "Port Server");
				SetupPortServerControl page = control<SetupPortServerControl>(dlg, "setupPortServerControl");
				// NAME, URL, PROXY_URL and HTTP_PORT are arrays with one entry per server, and
				// index 1 is the port server, whose name starts as PS1.
				Assert.Equal("PS1", ((TextBox[])field(page, "NAME"))[1].Text);
				((TextBox[])field(page, "NAME"))[1].Text = "PS-East";
				((TextBox[])field(page, "URL"))[1].Text = "http://127.0.0.1:8090/nsps/";
				((TextBox[])field(page, "PROXY_URL"))[1].Text = "http://127.0.0.1:8085/nsps/nsps.aspx?target=2";
				((NumericUpDown[])field(page, "HTTP_PORT"))[1].Value = 8090;
				ListView databases = control<ListView>(page, "DB_LIST");
				// ServersDb is selected so that the databases button opens its properties dialog.
				databases.Items.Cast<ListViewItem>().Single(i => i.Text == "ServersDb").Selected = true;
				click(page, "BUTTON_DATABASES_Click");
				// The first proxy dialog is answered by the handler registered above, which sets
				// the URL and presses OK.
				click(page, "BUTTON_HTTP_PROXY_Click");
				// Change Location to this computer closes the proxy dialog and moves the proxy back here.
				answers[typeof(HttpProxyDialog)] = form => form.BeginInvoke((Action)(() => call(form, "ChangeIISLinkLabel_LinkClicked", null, null)));
				// The second proxy answer posts the link click through BeginInvoke, so it runs
				// from the dialog's own message loop after the answer returns. That click opens
				// the location dialog, which this answer sets to this computer.
				answers[typeof(HttpProxyIISLocationDialog)] = form => { ((HttpProxyIISLocationDialog)form).OnThisComputerRadioButton.Checked = true; press(form, "OK"); };
				click(page, "BUTTON_HTTP_PROXY_Click");
				ok(dlg);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			XmlDocument ps = load(files[1]);
			Assert.Equal("PS-East", ps.SelectSingleNode("//PortServer/PortServerName").InnerText);
			Assert.Equal("http://127.0.0.1:8090/nsps/", ps.SelectSingleNode("//PortServer/PortServerUrl").InnerText);
			Assert.Equal("http://127.0.0.1:8085/nsps/nsps.aspx?target=2", ps.SelectSingleNode("//PortServer/PortServerProxyUrl").InnerText);
			Assert.Equal("8090", ps.SelectSingleNode("/Configuration/HttpService/server_port").InnerText);
			// The servers database, set in the database dialog, is written to every server.
			foreach (string f in files.Take(4))
				Assert.Equal("SERVERS", load(f).SelectSingleNode("//IPFS/Server/ServersDb/Table").InnerText);
			// The billing store keeps its provider.
			Assert.Equal("Custom.dll", load(files[1]).SelectSingleNode("//IPFS/Server/BillingDb/DbProvider")?.InnerText);
			// The Url comes from the first proxy dialog, and Local is 1 from choosing this
			// computer.
			Assert.Equal("http://127.0.0.1:8085/nsps/nsps.aspx", load(files[4]).SelectSingleNode("//HttpProxyServer/Setup/@Url").Value);
			Assert.Equal("1", load(files[4]).SelectSingleNode("//HttpProxyServer/Setup/@Local").Value);
			// messages holds the text of every message box the timer saw, so this checks that none
			// of them reported an error.
			Assert.DoesNotContain(messages, m => m.Contains("error"));
		}

		[Fact]
		public void Port_Server_names_must_be_unique_and_OK_then_saves_nothing()
		{
			string[] files = port_server_files();
			use_global_xml(files);
			Program.setup_mode = SETUP_MODE.PortServer;
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				select(dlg, "Port Server");
				SetupPortServerControl page = control<SetupPortServerControl>(dlg, "setupPortServerControl");
				((TextBox[])field(page, "NAME"))[2].Text = "CS1";
				// OK with a name already used by the connection server keeps the dialog open and
				// its result not OK.
				ok(dlg);
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
				Assert.True(dlg.Visible);
			}
			// The timer closed this box as No, since it is not in yes_to.
			Assert.Contains("Another server is using the name 'CS1'.\r\n\r\nA unique name is required", messages);
			// The queue server's file still holds its old name, so the refused OK wrote nothing.
			Assert.Equal("QS1", load(files[2]).SelectSingleNode("//QueueServer/QueueServerName").InnerText);
		}

		[Fact]
		public void A_blank_default_CSID_is_refused_by_OK()
		{
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=0"))
			{
				select(dlg, "Defaults");
				control<TextBox>(control<SetupDefaultsControl>(dlg, "setupDefaultsControl"), "DEFAULT_CSID").Text = "";
				ok(dlg);
				Assert.True(dlg.Visible);
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
			}
			// The refusal is the only message box shown.
			Assert.Equal(new[] { "CSID can not be blank" }, messages.ToArray());
			// The engine's config.xml sits under the data folder the fixture set, and it is never
			// created because OK was refused.
			Assert.False(File.Exists(Path.Combine(dir, "engine", "config.xml")));
		}

		/// <summary>
		/// With a valid licence the tabs follow its parameters: Hardware for hardware ports, T.38
		/// Gateway for IP fax ports with the IP fax driver; an invalid one leaves Licensing and
		/// Diagnostics. The tab set changes only while Licensing, Hardware or Diagnostics is shown.
		/// </summary>
		[Fact]
		public void Tabs_shown_follow_the_licence_parameters_in_their_order()
		{
			using (SetupDialog dlg = open("IPFaxPorts=2,FaxPorts=4"))
			{
				// Two IP fax ports and four hardware ports show both Hardware and T.38 Gateway.
				Assert.Equal(new[] { "Licensing", "Hardware", "T.38 Gateway", "Defaults", "Ports", "Updates", "Diagnostics" }, tab_texts(dlg));
				// An invalid licence while Licensing is shown leaves only Licensing and
				// Diagnostics.
				call(dlg, "UpdateValidState", false);
				Assert.Equal(new[] { "Licensing", "Diagnostics" }, tab_texts(dlg));
				// A valid licence with no ports of either kind brings back Defaults, Ports and
				// Updates, without Hardware or T.38 Gateway.
				SetupFaxHardware.parse_license_params = (key, sb) => { sb.Append("IPFaxPorts=0,FaxPorts=0"); return true; };
				call(dlg, "UpdateValidState", true);
				Assert.Equal(new[] { "Licensing", "Defaults", "Ports", "Updates", "Diagnostics" }, tab_texts(dlg));
				select(dlg, "Defaults");
				// While Defaults is shown, a change to invalid leaves the tab set as it was.
				call(dlg, "UpdateValidState", false);
				Assert.Equal(new[] { "Licensing", "Defaults", "Ports", "Updates", "Diagnostics" }, tab_texts(dlg));
			}
		}

		/// <summary>
		/// The licensed port counts are read from the licence parameters; without licensed
		/// hardware ports the Ports tab neither reorders nor removes ports.
		/// </summary>
		[Fact]
		public void Licence_parameters_give_the_port_counts_and_without_hardware_ports_none_are_reordered_or_removed()
		{
			// The parameters are given in the reverse order, and the counts are still read by
			// name.
			using (SetupDialog dlg = open("FaxPorts=0,IPFaxPorts=3"))
			{
				Assert.Equal(3, dlg.SFH.LicensedIPFaxPortCount);
				Assert.Equal(0, dlg.SFH.LicensedHardwarePortCount);
				add_ip_fax_ports(dlg.SFH, "IPF_PORT_0002");
				select(dlg, "Ports");
				SetupPortsControl page = control<SetupPortsControl>(dlg, "setupPortsControl");
				// The context menu has only Debug and Disable, with no Up or Remove.
				Assert.Equal(new[] { "&Debug Port", "Di&sable Port(s)" }, control<ContextMenuStrip>(page, "PORT_LIST_CONTEXT_MENU").Items.Cast<ToolStripItem>().Select(i => i.Text));
				DataGridView grid = control<DataGridView>(page, "PORT_GRID");
				select_rows(grid, 1);
				// The handlers are called directly anyway; the order stays the same and no
				// confirmation box is shown, as the empty messages list confirms.
				click(page, "MENUITEM_UP_Click");
				click(page, "MENUITEM_REMOVE_Click");
				Assert.Equal(new[] { "IPF_PORT_0001", "IPF_PORT_0002" }, grid_column(grid, 2));
			}
			Assert.Empty(messages);
		}
	}
}
