/*
 * Edits the site's list of additional web apps through a list box of wrapper items. set_ui loads
 * the list from an FB_WEB_SITE and get_ui writes it back, so the site changes only when get_ui is
 * called. Add and Edit open FB_WEB_APP_FORM modally and accept its output_web_app only on OK,
 * while Delete drops the selected entry. Double-clicking an entry runs the same handler as the
 * Edit button.
 */
using System;
using System.Windows.Forms;

namespace TalriVia
{
	/////////////////////////////////////////////////////////////////////////////

	internal class FB_WEB_APP_LIST_BOX_ITEM
	{
		/// <summary>
		/// Holds the app this entry stands for; get_ui reads it back from here.
		/// </summary>
		public FB_WEB_APP web_app;

		/// <summary>
		/// The list box calls this to draw each entry, so web_app must be set before the item is
		/// added.
		/// </summary>
		public override string ToString()
		{
			return web_app.name;
		}
	}

	/////////////////////////////////////////////////////////////////////////////

	public class FB_WEB_SITE_CTRL : UserControl
	{
		#region Control Variables
		/// <summary>
		/// The group box fills the control; panel1 docks the three buttons at the bottom and panel2
		/// fills the rest with the list.
		/// </summary>
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListBox additional_web_apps_list_box;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button add_button;
		private System.Windows.Forms.Button delete_button;
		private System.Windows.Forms.Button edit_button;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion /* Control Variables */

		/////////////////////////////////////////////////////////////////////////////

		public FB_WEB_SITE_CTRL()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit Dispose releases the designer components; on the finalizer path
			// disposing is false and they are skipped.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/////////////////////////////////////////////////////////////////////////////

		#region Auto - Generated Microsoft Code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.additional_web_apps_list_box = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.add_button = new System.Windows.Forms.Button();
			this.delete_button = new System.Windows.Forms.Button();
			this.edit_button = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 272);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Additional Web Apps";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.additional_web_apps_list_box);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(3, 16);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(330, 213);
			this.panel2.TabIndex = 12;
			// 
			// additional_web_apps_list_box
			// 
			this.additional_web_apps_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.additional_web_apps_list_box.IntegralHeight = false;
			this.additional_web_apps_list_box.Location = new System.Drawing.Point(0, 0);
			this.additional_web_apps_list_box.Name = "additional_web_apps_list_box";
			this.additional_web_apps_list_box.Size = new System.Drawing.Size(330, 213);
			this.additional_web_apps_list_box.TabIndex = 0;
			this.additional_web_apps_list_box.DoubleClick += new System.EventHandler(this.edit_button_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.add_button);
			this.panel1.Controls.Add(this.delete_button);
			this.panel1.Controls.Add(this.edit_button);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(3, 229);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(330, 40);
			this.panel1.TabIndex = 11;
			// 
			// add_button
			// 
			this.add_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.add_button.Location = new System.Drawing.Point(29, 8);
			this.add_button.Name = "add_button";
			this.add_button.TabIndex = 0;
			this.add_button.Text = "Add";
			this.add_button.Click += new System.EventHandler(this.add_button_Click);
			// 
			// delete_button
			// 
			this.delete_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.delete_button.Location = new System.Drawing.Point(113, 8);
			this.delete_button.Name = "delete_button";
			this.delete_button.TabIndex = 1;
			this.delete_button.Text = "Delete";
			this.delete_button.Click += new System.EventHandler(this.delete_button_Click);
			// 
			// edit_button
			// 
			this.edit_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.edit_button.Location = new System.Drawing.Point(197, 8);
			this.edit_button.Name = "edit_button";
			this.edit_button.TabIndex = 2;
			this.edit_button.Text = "Edit";
			this.edit_button.Click += new System.EventHandler(this.edit_button_Click);
			// 
			// FB_WEB_SITE_CTRL
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "FB_WEB_SITE_CTRL";
			this.Size = new System.Drawing.Size(336, 272);
			this.groupBox1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion /* Microsoft Code */

		/////////////////////////////////////////////////////////////////////////////

		#region Interface Methods (FB_SITE_SERVER_INTF)

		public void set_ui(FB_WEB_SITE web_site)
		{
			// Cleared first so that repeated calls do not duplicate entries. A null
			// additional_web_apps leaves the list empty.
			additional_web_apps_list_box.Items.Clear();
			if(web_site.additional_web_apps != null)
			{
				foreach(FB_WEB_APP web_app in web_site.additional_web_apps)
				{
					// The item holds the site's own app object, not a copy.
					FB_WEB_APP_LIST_BOX_ITEM item = new FB_WEB_APP_LIST_BOX_ITEM();
					item.web_app = web_app;
					// Entries are added in the site's array order, which get_ui later reproduces.
					additional_web_apps_list_box.Items.Add(item);
				}
			}
		}

		/////////////////////////////////////////////////////////////////////////////

		public void get_ui(FB_WEB_SITE web_site)
		{
			// store the current contents of the UI in an FB_WEB_SITE structure
			if(additional_web_apps_list_box.Items.Count > 0)
			{
				// A new array is built in the list box's display order.
				web_site.additional_web_apps = new FB_WEB_APP[additional_web_apps_list_box.Items.Count];
				// Each item is cast back to the wrapper type, so any other object put in the list
				// box would throw here.
				for(int i = 0; i < additional_web_apps_list_box.Items.Count; i++)
					web_site.additional_web_apps[i] = ((FB_WEB_APP_LIST_BOX_ITEM)additional_web_apps_list_box.Items[i]).web_app;
			}
			else
				web_site.additional_web_apps = null;
		}
		#endregion /*  Interface Methods (FB_SITE_SERVER_INTF) */

		/////////////////////////////////////////////////////////////////////////////

		private void add_button_Click(object sender, EventArgs e)
		{
			// The dialog starts from a fresh FB_WEB_APP. Only output_web_app is kept, and only
			// when the dialog returns OK.
			FB_WEB_APP_FORM form = new FB_WEB_APP_FORM(new FB_WEB_APP());
			// ShowDialog blocks until the form closes, so DialogResult is read only after the user
			// finishes.
			form.ShowDialog();
			if(form.DialogResult == DialogResult.OK)
			{
				FB_WEB_APP_LIST_BOX_ITEM item = new FB_WEB_APP_LIST_BOX_ITEM();
				item.web_app = form.output_web_app;
				additional_web_apps_list_box.Items.Add(item);
			}
		}

		/////////////////////////////////////////////////////////////////////////////

		private void delete_button_Click(object sender, EventArgs e)
		{
			// With nothing selected the button does nothing.
			if(additional_web_apps_list_box.SelectedItem != null)
				additional_web_apps_list_box.Items.Remove(additional_web_apps_list_box.SelectedItem);
		}

		/////////////////////////////////////////////////////////////////////////////

		private void edit_button_Click(object sender, EventArgs e)
		{
			// This handler also runs on list box double-click. -1 means no selection, so nothing
			// is edited.
			int index = additional_web_apps_list_box.SelectedIndex;
			if(index != -1)
			{
				// The stored app is handed to the form; for any result other than OK the list item
				// is not replaced.
				FB_WEB_APP_FORM form = new FB_WEB_APP_FORM(((FB_WEB_APP_LIST_BOX_ITEM)additional_web_apps_list_box.Items[index]).web_app);
				form.ShowDialog();
				if(form.DialogResult == DialogResult.OK)
				{
					// The old item is removed and the new one inserted at the same index. This
					// keeps the list order and redraws the entry with the edited name.
					additional_web_apps_list_box.Items.RemoveAt(index);
					FB_WEB_APP_LIST_BOX_ITEM item = new FB_WEB_APP_LIST_BOX_ITEM();
					item.web_app = form.output_web_app;
					// Inserting at the saved index restores the position: editing index 2 of four
					// entries, RemoveAt moves index 3 up to 2, and Insert at 2 pushes it back to
					// 3.
					additional_web_apps_list_box.Items.Insert(index, item);
				}
			}
		}
	}
}
