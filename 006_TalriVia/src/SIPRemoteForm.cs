/*
 * One form serves both adding and editing. The short constructor chains to the full one with a
 * fresh remote and retitles the form. Both load the remote's fields into the controls, and OK
 * builds a new remote from them, leaving the one passed in untouched.
 */
using System;
using System.Windows.Forms;
using porta_fax_dotnet;

namespace TalriVia
{
	/// <summary>
	/// Adds or edits a SIP remote: gateway address, how many calls it takes (up to the licensed
	/// IP fax ports), and its login. OK gives the result in Remote.
	/// </summary>
	internal class SIPRemoteForm : Form
	{
		public PORTA_FAX_SIP_REMOTE Remote;
		TextBox GatewayTextBox, UserTextBox, PasswordTextBox;
		NumericUpDown CapacityNumericUpDown;

		public SIPRemoteForm(SetupFaxHardware SFH)
			: this(SFH, new PORTA_FAX_SIP_REMOTE())
		{
			Text = "Add SIP Remote";
		}

		public SIPRemoteForm(SetupFaxHardware SFH, PORTA_FAX_SIP_REMOTE remote)
		{
			DIALOG_LAYOUT.init(this, "Edit SIP Remote", 4);
			GatewayTextBox = DIALOG_LAYOUT.add_row(this, 0, "Gateway address:", new TextBox());
			CapacityNumericUpDown = DIALOG_LAYOUT.add_row(this, 1, "Capacity:", new NumericUpDown());
			UserTextBox = DIALOG_LAYOUT.add_row(this, 2, "User name:", new TextBox());
			PasswordTextBox = DIALOG_LAYOUT.add_row(this, 3, "Password:", new TextBox());
			PasswordTextBox.UseSystemPasswordChar = true;
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);

			// Maximum is set before Value because a Value above Maximum throws. Taking the larger
			// of the licence and the current capacity lets a remote saved with, say, 10 calls
			// still open when only 4 ports are licensed.
			CapacityNumericUpDown.Maximum = Math.Max(SFH.LicensedIPFaxPortCount, (int)remote.capacity);
			GatewayTextBox.Text = remote.gateway_address_str;
			CapacityNumericUpDown.Value = remote.capacity;
			UserTextBox.Text = remote.user_name_str;
			PasswordTextBox.Text = remote.password_str;
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			if (GatewayTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Enter the gateway address.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				DialogResult = DialogResult.None;
				return;
			}
			Remote = new PORTA_FAX_SIP_REMOTE();
			Remote.gateway_address_str = GatewayTextBox.Text.Trim();
			// The up-down keeps its default minimum of zero, so the value cast to uint is never
			// negative.
			Remote.capacity = (uint)CapacityNumericUpDown.Value;
			Remote.user_name_str = UserTextBox.Text;
			Remote.password_str = PasswordTextBox.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
