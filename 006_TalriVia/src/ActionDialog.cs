using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Runs an ActionDialog_Interface: asks it for one action after another, showing each message,
	/// until it returns null or an empty string or sets abort.
	/// </summary>
	internal class ActionDialog : Form
	{
		public bool abort = false;
		ActionDialog_Interface action;
		Label ACTION_LABEL;

		public ActionDialog(ActionDialog_Interface action)
		{
			this.action = action;

			ACTION_LABEL = new Label();
			ACTION_LABEL.Dock = DockStyle.Fill;
			ACTION_LABEL.TextAlign = ContentAlignment.MiddleCenter;
			ACTION_LABEL.Font = new Font("Arial", 9F);
			Controls.Add(ACTION_LABEL);

			ClientSize = new Size(360, 70);
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Program.get_product_name();
			Shown += new EventHandler(ActionDialog_Shown);
		}

		private void ActionDialog_Shown(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			string message;
			while (!abort && !String.IsNullOrEmpty(message = action.GetNextActionMessage(ref abort)))
			{
				ACTION_LABEL.Text = message;
				Refresh();
				Application.DoEvents();
			}
			Cursor = Cursors.Default;
			Close();
		}
	}
}
