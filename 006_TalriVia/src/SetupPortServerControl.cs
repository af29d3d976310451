/*
 * Wizard page for the four Port Server roles, handled by index in the order connection, port,
 * queue, database across the control arrays, server_titles, servers() and the types list. Entering
 * loads each present server's installed flag, name, URLs and web settings, plus the database list.
 * Leaving validates the URLs and writes the fields back, touching web settings only when they
 * differ from what was loaded. The database and HTTP proxy buttons open their own dialogs, whose
 * results go into ps_xml. A missing server disables its row, and a missing ps_xml disables the
 * whole page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Port Server page: which of the four servers run on this computer, with their names, URLs,
	/// proxy URLs and web settings; the databases and the HTTP proxy in their own dialogs.
	/// </summary>
	public class SetupPortServerControl : SETUP_USER_CONTROL
	{
		SetupFaxHardware SFH;
		CheckBox[] INSTALLED = new CheckBox[4];
		TextBox[] NAME = new TextBox[4];
		TextBox[] URL = new TextBox[4];
		TextBox[] PROXY_URL = new TextBox[4];
		NumericUpDown[] HTTP_PORT = new NumericUpDown[4];
		TextBox[] WWW_PATH = new TextBox[4];
		/// <summary>
		/// Per server index, these hold the web settings as last loaded or written, so leaving can
		/// tell whether the user changed them.
		/// </summary>
		string[] shown_port = new string[4], shown_path = new string[4];
		ListView DB_LIST;
		/// <summary>
		/// The store list as read from ps_xml on entry; its indices match the rows of DB_LIST.
		/// </summary>
		List<DRIVERS_CONFIG.PORT_SERVER_DB> db_cfg;
		Button BUTTON_DATABASES, BUTTON_HTTP_PROXY;
		static readonly string[] server_titles = { "Connection Server", "Port Server", "Queue Server", "Database Server" };

		public SetupPortServerControl()
		{
			for (int i = 0; i < 4; i++)
			{
				// Each server block is 76 pixels high, with lines at y, y+24 and y+48. The last
				// block starts at 232, which leaves the database list at 308 clear.
				int y = 4 + i * 76;
				INSTALLED[i] = new CheckBox();
				INSTALLED[i].Text = server_titles[i] + " runs on this computer";
				INSTALLED[i].SetBounds(20, y, 400, 23);
				HTTP_PORT[i] = add_field(520, y, "HTTP port", new NumericUpDown(), 80);
				HTTP_PORT[i].Minimum = 1;
				HTTP_PORT[i].Maximum = 65535;
				NAME[i] = add_field(40, y + 24, "Name", new TextBox(), 200);
				URL[i] = add_field(320, y + 24, "URL", new TextBox(), 330);
				PROXY_URL[i] = add_field(40, y + 48, "Proxy URL", new TextBox(), 200);
				WWW_PATH[i] = add_field(320, y + 48, "Web folder", new TextBox(), 330);
				Controls.Add(INSTALLED[i]);
			}
			DB_LIST = new ListView();
			DB_LIST.View = View.Details;
			DB_LIST.FullRowSelect = true;
			DB_LIST.HideSelection = false;
			DB_LIST.Columns.Add("Database", 130);
			DB_LIST.Columns.Add("Interface", 80);
			DB_LIST.Columns.Add("Server", 150);
			DB_LIST.Columns.Add("Name", 150);
			DB_LIST.Columns.Add("Table", 150);
			DB_LIST.SetBounds(20, 308, 706, 104);
			DB_LIST.DoubleClick += new EventHandler(BUTTON_DATABASES_Click);
			Controls.Add(DB_LIST);
			BUTTON_DATABASES = new Button();
			BUTTON_DATABASES.Text = "Databases...";
			BUTTON_DATABASES.SetBounds(20, 418, 120, 26);
			BUTTON_DATABASES.Click += new EventHandler(BUTTON_DATABASES_Click);
			BUTTON_HTTP_PROXY = new Button();
			BUTTON_HTTP_PROXY.Text = "HTTP Proxy...";
			BUTTON_HTTP_PROXY.SetBounds(150, 418, 120, 26);
			BUTTON_HTTP_PROXY.Click += new EventHandler(BUTTON_HTTP_PROXY_Click);
			Controls.Add(BUTTON_DATABASES);
			Controls.Add(BUTTON_HTTP_PROXY);
		}

		T add_field<T>(int x, int y, string label, T field, int width) where T : Control
		{
			Label l = new Label();
			l.Text = label;
			l.SetBounds(x, y + 3, 74, 20);
			// Labels are 74 pixels wide, and the field starts 76 pixels to the right of x.
			field.SetBounds(x + 76, y, width, 23);
			Controls.Add(l);
			Controls.Add(field);
			return field;
		}

		DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV[] servers()
		{
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
			// Returned in the fixed index order; an entry is null for a server absent from this
			// computer's configuration.
			return new DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV[] { ps_xml.cs, ps_xml.ps, ps_xml.qs, ps_xml.ds };
		}

		public override void control_enter(object sender, EventArgs e)
		{
			SFH = (SetupFaxHardware)Tag;
			Enabled = (SFH.DriversConfig.ps_xml != null);
			if (!Enabled)
				return;
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
			DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV[] srv = servers();
			// Names and URLs come from role-specific properties on each server, so they are read
			// one by one, with null for a missing server.
			string[] names = { ps_xml.cs == null ? null : ps_xml.cs.ConnectionServerName, ps_xml.ps == null ? null : ps_xml.ps.PortServerName, ps_xml.qs == null ? null : ps_xml.qs.QueueServerName, ps_xml.ds == null ? null : ps_xml.ds.DatabaseServerName };
			string[] urls = { ps_xml.cs == null ? null : ps_xml.cs.ConnectionServerUrl, ps_xml.ps == null ? null : ps_xml.ps.PortServerUrl, ps_xml.qs == null ? null : ps_xml.qs.QueueServerUrl, ps_xml.ds == null ? null : ps_xml.ds.DatabaseServerUrl };
			string[] proxy_urls = { ps_xml.cs == null ? null : ps_xml.cs.ConnectionServerProxyUrl, ps_xml.ps == null ? null : ps_xml.ps.PortServerProxyUrl, ps_xml.qs == null ? null : ps_xml.qs.QueueServerProxyUrl, ps_xml.ds == null ? null : ps_xml.ds.DatabaseServerProxyUrl };
			for (int i = 0; i < 4; i++)
			{
				INSTALLED[i].Enabled = NAME[i].Enabled = URL[i].Enabled = PROXY_URL[i].Enabled = HTTP_PORT[i].Enabled = WWW_PATH[i].Enabled = (srv[i] != null);
				INSTALLED[i].Checked = srv[i] != null && srv[i].installed;
				NAME[i].Text = names[i];
				URL[i].Text = urls[i];
				PROXY_URL[i].Text = proxy_urls[i];
				// The web settings are written back only when changed, since their HttpService
				// section is looked up, never created.
				shown_port[i] = srv[i] == null ? null : srv[i].http_port_number;
				shown_path[i] = srv[i] == null ? null : srv[i].www_physical_path;
				int port;
				// A port that does not parse or lies outside 1 to 65535 is shown as 80, since
				// setting Value out of range throws.
				HTTP_PORT[i].Value = int.TryParse(shown_port[i], out port) && port >= 1 && port <= 65535 ? port : 80;
				WWW_PATH[i].Text = shown_path[i];
			}
			// The proxy button's handler dereferences new_http_proxy, so the button is only
			// enabled when it exists.
			BUTTON_HTTP_PROXY.Enabled = (ps_xml.new_http_proxy != null);
			db_cfg = ps_xml.get_db_cfg();
			show_db_list();
		}

		void show_db_list()
		{
			DB_LIST.Items.Clear();
			foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in db_cfg)
				DB_LIST.Items.Add(new ListViewItem(new string[] { db.type.ToString(), db.db_interface_type.ToString(), db.sql_server, db.database, db.table }));
		}

		public override bool is_page_ok_to_leave()
		{
			for (int i = 0; i < 4; i++)
			{
				// Only rows of present servers are checked, and empty URLs pass.
				if (URL[i].Enabled && URL[i].Text.Length > 0 && !Program.is_valid_url(URL[i].Text))
				{
					MessageBox.Show(this, "The " + server_titles[i] + " URL is not a valid http or https URL.", Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		public override void control_leave(object sender, EventArgs e)
		{
			if (SFH == null || SFH.DriversConfig.ps_xml == null)
				return;
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
			DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV[] srv = servers();
			for (int i = 0; i < 4; i++)
				if (srv[i] != null)
				{
					srv[i].installed = INSTALLED[i].Checked;
					// The comparison is against the loaded text. For example, a stored "8080" with
					// the box still at 8080 writes nothing, while a stored "abc" shown as 80 is
					// written as "80". Updating shown_port as well keeps a second leave from
					// writing again.
					if (HTTP_PORT[i].Value.ToString() != shown_port[i])
						srv[i].http_port_number = shown_port[i] = HTTP_PORT[i].Value.ToString();
					if (WWW_PATH[i].Text != shown_path[i])
						srv[i].www_physical_path = shown_path[i] = WWW_PATH[i].Text;
				}
			// These run after the loop but test the same null conditions, so a missing server's
			// fields are never written.
			if (ps_xml.cs != null) { ps_xml.cs.ConnectionServerName = NAME[0].Text; ps_xml.cs.ConnectionServerUrl = URL[0].Text; ps_xml.cs.ConnectionServerProxyUrl = PROXY_URL[0].Text; }
			if (ps_xml.ps != null) { ps_xml.ps.PortServerName = NAME[1].Text; ps_xml.ps.PortServerUrl = URL[1].Text; ps_xml.ps.PortServerProxyUrl = PROXY_URL[1].Text; }
			if (ps_xml.qs != null) { ps_xml.qs.QueueServerName = NAME[2].Text; ps_xml.qs.QueueServerUrl = URL[2].Text; ps_xml.qs.QueueServerProxyUrl = PROXY_URL[2].Text; }
			if (ps_xml.ds != null) { ps_xml.ds.DatabaseServerName = NAME[3].Text; ps_xml.ds.DatabaseServerUrl = URL[3].Text; ps_xml.ds.DatabaseServerProxyUrl = PROXY_URL[3].Text; }
		}

		/// <summary>
		/// The selected databases in one dialog; on its OK they are written to the server files.
		/// </summary>
		private void BUTTON_DATABASES_Click(object sender, EventArgs e)
		{
			// With no selection, both the button click and a double-click on the list do nothing.
			if (DB_LIST.SelectedIndices.Count == 0)
				return;
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
			List<DRIVERS_CONFIG.PORT_SERVER_TYPE> enabled_servers = new List<DRIVERS_CONFIG.PORT_SERVER_TYPE>();
			DRIVERS_CONFIG.PORT_SERVER_TYPE[] types = { DRIVERS_CONFIG.PORT_SERVER_TYPE.CS, DRIVERS_CONFIG.PORT_SERVER_TYPE.PS, DRIVERS_CONFIG.PORT_SERVER_TYPE.QS, DRIVERS_CONFIG.PORT_SERVER_TYPE.DS };
			// The servers passed on are those present and checked on the page now, even before
			// control_leave has written that state back.
			for (int i = 0; i < 4; i++)
				if (INSTALLED[i].Enabled && INSTALLED[i].Checked)
					enabled_servers.Add(types[i]);

			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB>();
			foreach (int index in DB_LIST.SelectedIndices)
				db_list.Add(db_cfg[index]);
			using (DatabaseProperties dp = new DatabaseProperties(SFH, db_list, enabled_servers, false))
			{
				// The dialog hands back the edited stores in the list it was given, in order.
				if (dp.ShowDialog(this) == DialogResult.OK)
				{
					int i = 0;
					// Both loops walk SelectedIndices in the same order, so the i-th edited store
					// returns to the row it came from.
					foreach (int index in DB_LIST.SelectedIndices)
						db_cfg[index] = db_list[i++];
					// The whole list is written back, not only the edited entries, and the list
					// view is then rebuilt from it.
					ps_xml.set_db_cfg(db_cfg);
					show_db_list();
				}
			}
		}

		private void BUTTON_HTTP_PROXY_Click(object sender, EventArgs e)
		{
			using (HttpProxyDialog hpd = new HttpProxyDialog(SFH.DriversConfig.ps_xml.new_http_proxy, null))
			{
				hpd.ShowDialog(this);
				// change_location is read however the dialog was closed; when it is set, the proxy
				// is marked as running on the local IIS.
				if (hpd.change_location)
					SFH.DriversConfig.ps_xml.new_http_proxy.psi.proxy_on_local_iis = true;
			}
		}
	}
}
