/*
 * A user control with one labelled text box per text setting of FB_VIRTUAL_FOLDER, a browsing
 * check box, and an FB_IP_FILTER_CTRL below them. set_ui copies a folder's values in, and get_ui
 * writes the contents back to a folder. The text goes back raw; FB_VIRTUAL_FOLDER.init later
 * lowercases it, completes the paths and splits the lists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Edits a virtual folder: paths, default documents, extensions, sign-in packages, browsing and
	/// its address filter.
	/// </summary>
	public class FB_VIRTUAL_FOLDER_CTRL : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// In set_ui and get_ui, each box maps to the folder field with the same stem.
		/// </summary>
		private TextBox virtual_path_text_box = new TextBox();
		private TextBox physical_path_text_box = new TextBox();
		private TextBox default_documents_text_box = new TextBox();
		private TextBox asp_net_extensions_text_box = new TextBox();
		private TextBox allow_extensions_text_box = new TextBox();
		private TextBox deny_extensions_text_box = new TextBox();
		private TextBox security_packages_text_box = new TextBox();
		private CheckBox allow_browsing_check_box = new CheckBox();
		private FB_IP_FILTER_CTRL ip_filter_ctrl = new FB_IP_FILTER_CTRL();
		// no box for the cross-origin entries: they are kept as they were read
		private FB_VIRTUAL_FOLDER.CORS[] cors;

		public FB_VIRTUAL_FOLDER_CTRL()
		{
			// the size comes first: anchored children keep their distances to the edges it sets
			this.Size = new Size(400, 440);
			// Rows start 8 px from the top and are 28 px apart, so the seven rows end at y 204,
			// where the check box goes.
			int y = 8;
			add_row("Virtual path", virtual_path_text_box, ref y);
			add_row("Physical path", physical_path_text_box, ref y);
			add_row("Default documents", default_documents_text_box, ref y);
			add_row("ASP.NET extensions", asp_net_extensions_text_box, ref y);
			add_row("Allow extensions", allow_extensions_text_box, ref y);
			add_row("Deny extensions", deny_extensions_text_box, ref y);
			add_row("Security packages", security_packages_text_box, ref y);
			allow_browsing_check_box.Text = "Allow browsing";
			allow_browsing_check_box.Location = new Point(128, y);
			allow_browsing_check_box.Width = 200;
			this.Controls.Add(allow_browsing_check_box);
			y += 28;
			// After the check box, y is 232. The 200 px filter control ends at 432, 8 px above the
			// 440 px bottom, and stretches with the control on all four sides.
			ip_filter_ctrl.Location = new Point(8, y);
			ip_filter_ctrl.Size = new Size(384, 200);
			ip_filter_ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			this.Controls.Add(ip_filter_ctrl);
			this.Name = "FB_VIRTUAL_FOLDER_CTRL";
		}

		private void add_row(string text, TextBox text_box, ref int y)
		{
			Label label = new Label();
			label.Text = text;
			// The label sits 3 px lower so its text lines up with the text in the box.
			label.Location = new Point(8, y + 3);
			label.Width = 116;
			text_box.Location = new Point(128, y);
			text_box.Width = 260;
			// Anchored left and right, the box widens with the control, while the labels keep a
			// fixed 116 px column.
			text_box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(label);
			this.Controls.Add(text_box);
			y += 28;
		}

		public void set_ui(FB_VIRTUAL_FOLDER virtual_folder)
		{
			virtual_path_text_box.Text = virtual_folder.virtual_path;
			physical_path_text_box.Text = virtual_folder.physical_path;
			default_documents_text_box.Text = virtual_folder.default_documents;
			asp_net_extensions_text_box.Text = virtual_folder.asp_net_extensions;
			allow_extensions_text_box.Text = virtual_folder.allow_extensions;
			deny_extensions_text_box.Text = virtual_folder.deny_extensions;
			security_packages_text_box.Text = virtual_folder.security_packages;
			allow_browsing_check_box.Checked = virtual_folder.allow_browsing;
			cors = virtual_folder.cors;
			// The filter control reads its own settings from the same folder object.
			ip_filter_ctrl.set_ui(virtual_folder);
		}

		public void get_ui(FB_VIRTUAL_FOLDER virtual_folder)
		{
			virtual_folder.virtual_path = virtual_path_text_box.Text;
			virtual_folder.physical_path = physical_path_text_box.Text;
			virtual_folder.default_documents = default_documents_text_box.Text;
			virtual_folder.asp_net_extensions = asp_net_extensions_text_box.Text;
			virtual_folder.allow_extensions = allow_extensions_text_box.Text;
			virtual_folder.deny_extensions = deny_extensions_text_box.Text;
			virtual_folder.security_packages = security_packages_text_box.Text;
			virtual_folder.allow_browsing = allow_browsing_check_box.Checked;
			// Writes back the same array reference that set_ui took, or null if set_ui was never
			// called.
			virtual_folder.cors = cors;
			ip_filter_ctrl.get_ui(virtual_folder);
		}
	}
}
