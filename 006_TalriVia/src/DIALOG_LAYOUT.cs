/*
 * Static helpers that size a form, place labelled rows at a fixed pitch, and add OK and Cancel
 * buttons. Callers run init first, since add_ok_cancel positions the buttons from the client size
 * that init sets.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Lays out the small dialogs of this program: labelled fields one under the other, OK and
	/// Cancel at the bottom right.
	/// </summary>
	internal static class DIALOG_LAYOUT
	{
		public const int label_width = 150, field_width = 260, row_height = 30, margin = 12;

		public static void init(Form form, string title, int rows)
		{
			form.Text = title;
			form.Font = new Font("Arial", 9F);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			// One extra row is reserved for the buttons. For 6 rows, the width is 36 + 150 + 260 =
			// 446 and the height is 24 + 30 × 7 + 6 = 240.
			form.ClientSize = new Size(margin * 3 + label_width + field_width, margin * 2 + row_height * (rows + 1) + 6);
		}

		public static T add_row<T>(Form form, int row, string label, T field) where T : Control
		{
			int y = margin + row * row_height;
			// Without a label, the field starts at the margin and is widened so that its right
			// edge, 434, lines up with that of labelled fields.
			if (label != null)
			{
				Label l = new Label();
				l.Text = label;
				l.AutoSize = false;
				l.TextAlign = ContentAlignment.MiddleLeft;
				l.SetBounds(margin, y, label_width, 23);
				form.Controls.Add(l);
				field.SetBounds(margin * 2 + label_width, y, field_width, 23);
			}
			else
				field.SetBounds(margin, y, margin + label_width + field_width, 23);
			form.Controls.Add(field);
			return field;
		}

		public static Button add_ok_cancel(Form form)
		{
			Button ok = new Button(), cancel = new Button();
			ok.Text = "OK";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			int y = form.ClientSize.Height - margin - 26;
			cancel.SetBounds(form.ClientSize.Width - margin - 90, y, 90, 26);
			// OK gets no DialogResult, so the caller's Click handler decides whether the dialog
			// closes.
			ok.SetBounds(cancel.Left - 8 - 90, y, 90, 26);
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			return ok;
		}
	}
}
