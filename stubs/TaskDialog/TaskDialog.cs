// Stand-in for the rest of Microsoft's managed "TaskDialog" sample (comctl32 TaskDialogIndirect, which Mono lacks): a WinForms dialog with the same members the setup program (006) uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Samples
{
	public struct TaskDialogButton
	{
		public int ButtonId;
		public string ButtonText;

		public TaskDialogButton(int id, string text)
		{
			ButtonId = id;
			ButtonText = text;
		}
	}

	public enum TaskDialogNotification
	{
		Created = 0,
		ButtonClicked = 2,
		VerificationClicked = 8,
	}

	public class TaskDialogNotificationArgs
	{
		public TaskDialogNotification Notification;
		public int ButtonId;
		public bool VerificationFlagChecked;
	}

	/// <summary>
	/// The dialog while it is shown, as the callback sees it.
	/// </summary>
	public class ActiveTaskDialog
	{
		internal Form form;

		public void EnableButton(int buttonId, bool enable)
		{
			foreach (Control c in form.Controls)
				if (c is Button && c.Tag is int && (int)c.Tag == buttonId)
					c.Enabled = enable;
		}
	}

	public class TaskDialog
	{
		public TaskDialogButton[] Buttons = new TaskDialogButton[0];
		public int DefaultButton;
		public string Content;
		/// <summary>
		/// Setting this field has no visible effect here: this stub never draws the icon, unlike
		/// the TaskDialogIndirect dialog, which shows the chosen main icon.
		/// </summary>
		public TaskDialogIcon MainIcon;
		public string MainInstruction;
		public string VerificationText;
		public string WindowTitle;
		public TaskDialogCallback Callback;
		public object CallbackData;

		/// <summary>
		/// Shows the dialog and returns the id of the button that closed it (the default button's
		/// id when it is closed otherwise).
		/// </summary>
		public int Show(IWin32Window owner)
		{
			int result = DefaultButton;
			using (Form form = new Form())
			{
				ActiveTaskDialog active = new ActiveTaskDialog();
				active.form = form;
				form.Text = WindowTitle;
				form.Font = new Font("Arial", 9F);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(480, 100);

				int y = 12;
				Label instruction = new Label();
				instruction.Text = MainInstruction;
				instruction.Font = new Font("Arial", 11F, FontStyle.Bold);
				instruction.SetBounds(12, y, 456, 24);
				form.Controls.Add(instruction);
				y += 30;

				Label content = new Label();
				content.Text = Content;
				content.SetBounds(12, y, 456, 10);
				content.Height = TextRenderer.MeasureText(Content ?? string.Empty, content.Font, new Size(456, 0), TextFormatFlags.WordBreak).Height + 4;
				form.Controls.Add(content);
				y += content.Height + 8;

				CheckBox verification = null;
				if (!String.IsNullOrEmpty(VerificationText))
				{
					verification = new CheckBox();
					verification.Text = VerificationText;
					verification.SetBounds(12, y, 456, 24);
					verification.CheckedChanged += delegate
					{
						notify(active, TaskDialogNotification.VerificationClicked, 0, verification.Checked);
					};
					form.Controls.Add(verification);
					y += 30;
				}

				int x = 468;
				for (int i = Buttons.Length - 1; i >= 0; i--)
				{
					TaskDialogButton tdb = Buttons[i];
					Button b = new Button();
					b.Text = tdb.ButtonText;
					b.Tag = tdb.ButtonId;
					b.SetBounds(x - 90, y, 90, 26);
					x -= 98;
					b.Click += delegate
					{
						if (!notify(active, TaskDialogNotification.ButtonClicked, tdb.ButtonId, verification != null && verification.Checked))
						{
							result = tdb.ButtonId;
							form.Close();
						}
					};
					form.Controls.Add(b);
					if (tdb.ButtonId == DefaultButton)
						form.AcceptButton = b;
				}
				form.ClientSize = new Size(480, y + 38);
				form.Shown += delegate { notify(active, TaskDialogNotification.Created, 0, false); };
				form.ShowDialog(owner);
			}
			return result;
		}

		bool notify(ActiveTaskDialog active, TaskDialogNotification notification, int button_id, bool verification_checked)
		{
			if (Callback == null)
				return false;
			TaskDialogNotificationArgs args = new TaskDialogNotificationArgs();
			args.Notification = notification;
			args.ButtonId = button_id;
			args.VerificationFlagChecked = verification_checked;
			return Callback(active, args, CallbackData);
		}
	}
}
