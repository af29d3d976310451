/*
 * A settings form with no logic of its own. The controls are public so the caller fills them
 * before showing the form and reads their selections afterwards; OK only closes the dialog.
 */
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// RADIUS accounting options: when called numbers are reported, and the session UUID.
	/// </summary>
	internal class RADIUSAdvancedDialog : Form
	{
		public ComboBox CalledNumbersSupportComboBox;
		public ComboBox UUIDFormatComboBox;
		public CheckBox UUIDCheckBox;

		public RADIUSAdvancedDialog()
		{
			DIALOG_LAYOUT.init(this, "RADIUS Advanced Settings", 3);
			CalledNumbersSupportComboBox = DIALOG_LAYOUT.add_row(this, 0, "Called numbers:", new ComboBox());
			// DropDownList allows only the listed entries, so the caller can work with the
			// selected index alone.
			CalledNumbersSupportComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			CalledNumbersSupportComboBox.Items.AddRange(new object[] { "In-stream session start and end", "High-level session start, in-stream end" });
			UUIDCheckBox = DIALOG_LAYOUT.add_row(this, 1, null, new CheckBox());
			UUIDCheckBox.Text = "Send the session UUID";
			UUIDFormatComboBox = DIALOG_LAYOUT.add_row(this, 2, "UUID format:", new ComboBox());
			UUIDFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			UUIDFormatComboBox.Items.AddRange(new object[] { "0 (RFC 2396)", "1", "2", "3" });
			DIALOG_LAYOUT.add_ok_cancel(this).Click += delegate { DialogResult = DialogResult.OK; };
		}
	}
}
