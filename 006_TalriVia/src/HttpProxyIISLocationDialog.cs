using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Asks where the web server hosting the HTTP proxy runs: on this computer or another one.
	/// </summary>
	internal class HttpProxyIISLocationDialog : Form
	{
		public RadioButton OnThisComputerRadioButton;
		public RadioButton OnOtherComputerRadioButton;

		public HttpProxyIISLocationDialog()
		{
			DIALOG_LAYOUT.init(this, "HTTP Proxy Location", 2);
			OnThisComputerRadioButton = DIALOG_LAYOUT.add_row(this, 0, null, new RadioButton());
			OnThisComputerRadioButton.Text = "The HTTP proxy runs on this computer";
			OnOtherComputerRadioButton = DIALOG_LAYOUT.add_row(this, 1, null, new RadioButton());
			OnOtherComputerRadioButton.Text = "The HTTP proxy runs on another computer";
			DIALOG_LAYOUT.add_ok_cancel(this).Click += delegate { DialogResult = DialogResult.OK; };
		}
	}
}
