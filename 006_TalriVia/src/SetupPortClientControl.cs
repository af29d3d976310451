/*
 * Wizard page for the network fax client's Port Server login. On entering it shows the stored URL,
 * account and intranet flag, with a placeholder in place of the password. Leaving checks the URL
 * and writes the fields back to pc_xml, rewriting the password only when the placeholder was
 * changed. The page is disabled when there is no client configuration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Network Client page: the Port Server this computer's network fax ports log in to.
	/// </summary>
	public class SetupPortClientControl : SETUP_USER_CONTROL
	{
		SetupFaxHardware SFH;
		TextBox LOGIN_URL, ACCOUNT, PASSWORD;
		CheckBox INTRANET_LOGIN;
		/// <summary>
		/// Placeholder shown in the password box so the stored password is never put into the form;
		/// any edit makes the text differ from it.
		/// </summary>
		const string PW_NO_CHANGE = "\u0001\u0001\u0001\u0001\u0001\u0001\u0001\u0001";

		public SetupPortClientControl()
		{
			LOGIN_URL = add_row(0, "Port Server URL", new TextBox());
			ACCOUNT = add_row(1, "Account", new TextBox());
			PASSWORD = add_row(2, "Password", new TextBox());
			PASSWORD.UseSystemPasswordChar = true;
			INTRANET_LOGIN = add_row(3, null, new CheckBox());
			INTRANET_LOGIN.Text = "Log in with the Windows account (intranet)";
		}

		T add_row<T>(int row, string label, T field) where T : Control
		{
			if (label != null)
			{
				Label l = new Label();
				l.Text = label;
				// Rows are 34 pixels apart starting at y 28, so row 3 sits at 130; a null label
				// leaves the left column empty.
				l.SetBounds(34, 28 + row * 34, 150, 23);
				Controls.Add(l);
			}
			field.SetBounds(190, 28 + row * 34, 400, 23);
			Controls.Add(field);
			return field;
		}

		/// <summary>
		/// The ports of this computer's network fax driver (DOTFAX_PLUGIN).
		/// </summary>
		internal static int get_total_dotfax_port_count(SetupFaxHardware SFH)
		{
			return SFH.GetPortCount(FaxHardwareTypes.DotFaxPlugin);
		}

		public override void control_enter(object sender, EventArgs e)
		{
			SFH = (SetupFaxHardware)Tag;
			DRIVERS_CONFIG.PORT_CLIENT_XML pc = SFH.DriversConfig.pc_xml;
			Enabled = (pc != null);
			if (pc != null)
			{
				LOGIN_URL.Text = pc.login_url;
				ACCOUNT.Text = pc.account;
				PASSWORD.Text = PW_NO_CHANGE;
				INTRANET_LOGIN.Checked = pc.intranet_login;
			}
		}

		public override bool is_page_ok_to_leave()
		{
			// An empty URL is accepted; only a non-empty one must pass the http or https check.
			if (SFH != null && SFH.DriversConfig.pc_xml != null && LOGIN_URL.Text.Length > 0 && !Program.is_valid_url(LOGIN_URL.Text))
			{
				MessageBox.Show(this, "The Port Server URL is not a valid http or https URL.", Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		public override void control_leave(object sender, EventArgs e)
		{
			if (SFH == null || SFH.DriversConfig.pc_xml == null)
				return;
			DRIVERS_CONFIG.PORT_CLIENT_XML pc = SFH.DriversConfig.pc_xml;
			pc.login_url = LOGIN_URL.Text;
			pc.account = ACCOUNT.Text;
			pc.intranet_login = INTRANET_LOGIN.Checked;
			if (PASSWORD.Text != PW_NO_CHANGE)
				pc.password2 = Program.pw2(PASSWORD.Text, true);
		}
	}
}
