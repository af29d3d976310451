/*
 * A modal dialog that puts FB_VIRTUAL_FOLDER_CTRL above an OK/Cancel strip. OK builds a new folder
 * from the control, so the folder passed in is only read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Dialog editing a virtual folder. The result appears in output_virtual_folder only after OK.
	/// </summary>
	public class FB_VIRTUAL_FOLDER_FORM : System.Windows.Forms.Form
	{
		private FB_VIRTUAL_FOLDER_CTRL virtual_folder_ctrl = new FB_VIRTUAL_FOLDER_CTRL();
		private Button ok_button = new Button();
		private Button cancel_button = new Button();

		/// <summary>
		/// Stays null on Cancel or when the dialog is closed any other way.
		/// </summary>
		public FB_VIRTUAL_FOLDER output_virtual_folder;

		public FB_VIRTUAL_FOLDER_FORM(FB_VIRTUAL_FOLDER input_virtual_folder)
		{
			Panel panel = new Panel();
			panel.Dock = DockStyle.Bottom;
			panel.Height = 40;
			ok_button.Text = "OK";
			ok_button.Location = new Point(8, 8);
			ok_button.Click += new EventHandler(ok_button_Click);
			cancel_button.Text = "Cancel";
			cancel_button.Location = new Point(96, 8);
			// Cancel closes the dialog through its DialogResult alone. OK has no DialogResult, so
			// its click handler fills the output first and then sets the form's result.
			cancel_button.DialogResult = DialogResult.Cancel;
			panel.Controls.Add(ok_button);
			panel.Controls.Add(cancel_button);
			// sized before the docked control is added, which would take the form's default size
			this.ClientSize = new Size(virtual_folder_ctrl.Width, virtual_folder_ctrl.Height + panel.Height);
			virtual_folder_ctrl.Dock = DockStyle.Fill;
			this.Controls.Add(virtual_folder_ctrl);
			this.Controls.Add(panel);
			this.AcceptButton = ok_button;
			this.CancelButton = cancel_button;
			this.Name = "FB_VIRTUAL_FOLDER_FORM";
			this.Text = "Virtual Folder Config";
			// With null input, the text boxes start empty.
			if (input_virtual_folder != null)
				virtual_folder_ctrl.set_ui(input_virtual_folder);
		}

		private void ok_button_Click(object sender, System.EventArgs e)
		{
			// A new object is built on every OK, so no earlier output is reused.
			output_virtual_folder = new FB_VIRTUAL_FOLDER();
			virtual_folder_ctrl.get_ui(output_virtual_folder);
			this.DialogResult = DialogResult.OK;
		}
	}
}
