using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Port Server page: which of the four servers run on this computer, with their names and URLs.
	/// </summary>
	public class SetupPortServerControl : SETUP_USER_CONTROL
	{
		SetupFaxHardware SFH;
		CheckBox[] INSTALLED = new CheckBox[4];
		TextBox[] NAME = new TextBox[4];
		TextBox[] URL = new TextBox[4];
		static readonly string[] server_titles = { "Connection Server", "Port Server", "Queue Server", "Database Server" };

		public SetupPortServerControl()
		{
			for (int i = 0; i < 4; i++)
			{
				int y = 20 + i * 100;
				INSTALLED[i] = new CheckBox();
				INSTALLED[i].Text = server_titles[i] + " runs on this computer";
				INSTALLED[i].SetBounds(34, y, 400, 23);
				Label ln = new Label(), lu = new Label();
				ln.Text = "Name";
				ln.SetBounds(54, y + 28, 80, 23);
				lu.Text = "URL";
				lu.SetBounds(54, y + 56, 80, 23);
				NAME[i] = new TextBox();
				NAME[i].SetBounds(140, y + 28, 450, 23);
				URL[i] = new TextBox();
				URL[i].SetBounds(140, y + 56, 450, 23);
				Controls.AddRange(new Control[] { INSTALLED[i], ln, lu, NAME[i], URL[i] });
			}
		}

		DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV[] servers()
		{
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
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
			string[] names = { ps_xml.cs == null ? null : ps_xml.cs.ConnectionServerName, ps_xml.ps == null ? null : ps_xml.ps.PortServerName, ps_xml.qs == null ? null : ps_xml.qs.QueueServerName, ps_xml.ds == null ? null : ps_xml.ds.DatabaseServerName };
			string[] urls = { ps_xml.cs == null ? null : ps_xml.cs.ConnectionServerUrl, ps_xml.ps == null ? null : ps_xml.ps.PortServerUrl, ps_xml.qs == null ? null : ps_xml.qs.QueueServerUrl, ps_xml.ds == null ? null : ps_xml.ds.DatabaseServerUrl };
			for (int i = 0; i < 4; i++)
			{
				INSTALLED[i].Enabled = NAME[i].Enabled = URL[i].Enabled = (srv[i] != null);
				INSTALLED[i].Checked = srv[i] != null && srv[i].installed;
				NAME[i].Text = names[i];
				URL[i].Text = urls[i];
			}
		}

		public override bool is_page_ok_to_leave()
		{
			for (int i = 0; i < 4; i++)
			{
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
					srv[i].installed = INSTALLED[i].Checked;
			if (ps_xml.cs != null) { ps_xml.cs.ConnectionServerName = NAME[0].Text; ps_xml.cs.ConnectionServerUrl = URL[0].Text; }
			if (ps_xml.ps != null) { ps_xml.ps.PortServerName = NAME[1].Text; ps_xml.ps.PortServerUrl = URL[1].Text; }
			if (ps_xml.qs != null) { ps_xml.qs.QueueServerName = NAME[2].Text; ps_xml.qs.QueueServerUrl = URL[2].Text; }
			if (ps_xml.ds != null) { ps_xml.ds.DatabaseServerName = NAME[3].Text; ps_xml.ds.DatabaseServerUrl = URL[3].Text; }
		}
	}
}
