using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Asks for the account a service logs on with, to run the SQL test under it.
	/// </summary>
	internal class TestServiceLogonDialog : Form
	{
		public TextBox UserTextBox;
		public TextBox PasswordTextBox;

		public TestServiceLogonDialog()
		{
			DIALOG_LAYOUT.init(this, "Service Logon", 2);
			UserTextBox = DIALOG_LAYOUT.add_row(this, 0, "User:", new TextBox());
			PasswordTextBox = DIALOG_LAYOUT.add_row(this, 1, "Password:", new TextBox());
			PasswordTextBox.UseSystemPasswordChar = true;
			DIALOG_LAYOUT.add_ok_cancel(this).Click += delegate { DialogResult = DialogResult.OK; };
		}
	}
}
