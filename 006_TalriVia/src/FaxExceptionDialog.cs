using System;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Shows an exception to the user and cancels the automatic wizard.
	/// </summary>
	public class FaxExceptionDialog
	{
		static public void ShowDialog(Exception err)
		{
			// Text is the message, then the full exception text; the caption names the throwing
			// method.
			ShowDialog(err.Message + "\r\n\r\n" + err.ToString(), err.TargetSite.Name);
		}

		static public void ShowDialog(string error_str, string caption_str)
		{
			// The wizard is cancelled before the modal box appears.
			if (Program.auto_wizard_form != null)
				Program.auto_wizard_form.cancel_autowiz();
			MessageBox.Show(error_str, 
				"EXCEPTION: " + caption_str,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);

		}
	}
}
