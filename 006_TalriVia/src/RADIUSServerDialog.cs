/*
 * Edits a RADIUS server entry in place. The host string is split into host and port for display,
 * and OK joins them back and stores the shared secret.
 */
using System;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Edits one RADIUS server: host, port and shared secret. OK writes them back to the server.
	/// </summary>
	internal class RADIUSServerDialog : Form
	{
		DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server;
		TextBox HostTextBox, PortTextBox, SecretTextBox;

		public RADIUSServerDialog(DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server)
		{
			this.server = server;
			DIALOG_LAYOUT.init(this, "RADIUS Server", 3);
			HostTextBox = DIALOG_LAYOUT.add_row(this, 0, "Host:", new TextBox());
			PortTextBox = DIALOG_LAYOUT.add_row(this, 1, "Port:", new TextBox());
			SecretTextBox = DIALOG_LAYOUT.add_row(this, 2, "Shared secret:", new TextBox());
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);
			HostTextBox.Text = server.get_host_only();
			PortTextBox.Text = server.get_port_only();
			SecretTextBox.Text = server.shared_secret;
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			int port;
			// The port may be left empty, but if given it must parse as an int; the host is
			// required.
			if (HostTextBox.Text.Trim().Length == 0 || (PortTextBox.Text.Length > 0 && !int.TryParse(PortTextBox.Text, out port)))
			{
				MessageBox.Show(this, "Enter a host and a numeric port.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				DialogResult = DialogResult.None;
				return;
			}
			// For example, host " radius1 " and port "1812" give "radius1:1812", while an empty
			// port gives just "radius1".
			server.host = HostTextBox.Text.Trim() + (PortTextBox.Text.Length > 0 ? ":" + PortTextBox.Text : string.Empty);
			// The secret is stored exactly as typed, spaces included.
			server.shared_secret = SecretTextBox.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
