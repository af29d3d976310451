/*
 * A WinForms user control that edits one FB_WEB_APP's name, enabled flag, idle milliseconds and
 * list of additional virtual folders. set_ui copies an app's values into the controls and get_ui
 * writes them back, so a caller fills the control with set_ui before showing it and reads it with
 * get_ui on confirmation. Folders sit in the list box as VIRTUAL_FOLDER_LIST_BOX_ITEM wrappers.
 * Add, Edit and a double-click open FB_VIRTUAL_FOLDER_FORM to create or replace an entry, and
 * Delete removes the selected one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalriVia
{
	public class FB_WEB_APP_CTRL : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox name_text_box;
		private System.Windows.Forms.TextBox idle_msecs_text_box;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListBox additional_virtual_folders_list_box;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button add_button;
		private System.Windows.Forms.Button delete_button;
		private System.Windows.Forms.Button edit_button;
		private System.Windows.Forms.CheckBox enabled_check_box;
		/// <summary>
		/// InitializeComponent never assigns this, so it stays null and Dispose passes straight to
		/// the base.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FB_WEB_APP_CTRL()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.name_text_box = new System.Windows.Forms.TextBox();
            this.idle_msecs_text_box = new System.Windows.Forms.TextBox();
            this.enabled_check_box = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.additional_virtual_folders_list_box = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.add_button = new System.Windows.Forms.Button();
            this.delete_button = new System.Windows.Forms.Button();
            this.edit_button = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 23);
            this.label1.TabIndex = 11;
            this.label1.Text = "Name:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 72);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(96, 23);
            this.label5.TabIndex = 14;
            this.label5.Text = "Idle msecs:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // name_text_box
            // 
            this.name_text_box.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.name_text_box.Location = new System.Drawing.Point(104, 16);
            this.name_text_box.Name = "name_text_box";
            this.name_text_box.Size = new System.Drawing.Size(280, 20);
            this.name_text_box.TabIndex = 0;
            this.name_text_box.Text = "";
            // 
            // idle_msecs_text_box
            // 
            this.idle_msecs_text_box.Location = new System.Drawing.Point(104, 72);
            this.idle_msecs_text_box.Name = "idle_msecs_text_box";
            this.idle_msecs_text_box.Size = new System.Drawing.Size(56, 20);
            this.idle_msecs_text_box.TabIndex = 2;
            this.idle_msecs_text_box.Text = "-1";
            // 
            // enabled_check_box
            // 
            this.enabled_check_box.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.enabled_check_box.Checked = true;
            this.enabled_check_box.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enabled_check_box.Location = new System.Drawing.Point(32, 40);
            this.enabled_check_box.Name = "enabled_check_box";
            this.enabled_check_box.Size = new System.Drawing.Size(88, 24);
            this.enabled_check_box.TabIndex = 1;
            this.enabled_check_box.Text = "Enabled:";
            this.enabled_check_box.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.name_text_box);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.enabled_check_box);
            this.panel3.Controls.Add(this.idle_msecs_text_box);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(400, 104);
            this.panel3.TabIndex = 20;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 104);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 248);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Additional Virtual Folders";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.additional_virtual_folders_list_box);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 16);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(394, 197);
            this.panel2.TabIndex = 12;
            // 
            // additional_virtual_folders_list_box
            // 
            this.additional_virtual_folders_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
            this.additional_virtual_folders_list_box.IntegralHeight = false;
            this.additional_virtual_folders_list_box.Location = new System.Drawing.Point(0, 0);
            this.additional_virtual_folders_list_box.Name = "additional_virtual_folders_list_box";
            this.additional_virtual_folders_list_box.Size = new System.Drawing.Size(394, 197);
            this.additional_virtual_folders_list_box.TabIndex = 0;
            this.additional_virtual_folders_list_box.DoubleClick += new System.EventHandler(this.edit_button_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.add_button);
            this.panel1.Controls.Add(this.delete_button);
            this.panel1.Controls.Add(this.edit_button);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(3, 213);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(394, 32);
            this.panel1.TabIndex = 11;
            // 
            // add_button
            // 
            this.add_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.add_button.Location = new System.Drawing.Point(64, 8);
            this.add_button.Name = "add_button";
            this.add_button.TabIndex = 0;
            this.add_button.Text = "Add";
            this.add_button.Click += new System.EventHandler(this.add_button_Click);
            // 
            // delete_button
            // 
            this.delete_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.delete_button.Location = new System.Drawing.Point(148, 8);
            this.delete_button.Name = "delete_button";
            this.delete_button.TabIndex = 1;
            this.delete_button.Text = "Delete";
            this.delete_button.Click += new System.EventHandler(this.delete_button_Click);
            // 
            // edit_button
            // 
            this.edit_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.edit_button.Location = new System.Drawing.Point(232, 8);
            this.edit_button.Name = "edit_button";
            this.edit_button.TabIndex = 2;
            this.edit_button.Text = "Edit";
            this.edit_button.Click += new System.EventHandler(this.edit_button_Click);
            // 
            // FB_WEB_APP_CTRL
            // 
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel3);
            this.Name = "FB_WEB_APP_CTRL";
            this.Size = new System.Drawing.Size(400, 352);
            this.DoubleClick += new System.EventHandler(this.edit_button_Click);
            this.panel3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Clears the list first so that repeated calls don't pile up entries; a null folder array
        /// leaves the list empty.
        /// </summary>
        public void set_ui(FB_WEB_APP web_app)
        {
            this.name_text_box.Text = web_app.name;
            this.enabled_check_box.Checked = web_app.enabled;
            this.idle_msecs_text_box.Text = web_app.idle_msecs.ToString();

            additional_virtual_folders_list_box.Items.Clear();
            if (web_app.additional_virtual_folders != null)
            {
                foreach (FB_VIRTUAL_FOLDER virtual_folder in web_app.additional_virtual_folders)
                {
                    // Each item holds the folder object itself, so get_ui hands back the same
                    // instances for entries that were not edited.
                    VIRTUAL_FOLDER_LIST_BOX_ITEM item = 
                        new VIRTUAL_FOLDER_LIST_BOX_ITEM();
                    item.virtual_folder = virtual_folder;
                    additional_virtual_folders_list_box.Items.Add(item);
                }
            }
        }
        
        public void get_ui(FB_WEB_APP web_app)
        {
            web_app.name = this.name_text_box.Text;
            web_app.enabled = this.enabled_check_box.Checked;
            // int.Parse throws FormatException for text such as "abc" or an empty box, and
            // OverflowException beyond the Int32 range, after name and enabled have already been
            // written.
            web_app.idle_msecs = int.Parse(this.idle_msecs_text_box.Text);
            
            // With an empty list the array is not assigned, so an app the caller has just created
            // keeps null rather than an empty array.
            if (additional_virtual_folders_list_box.Items.Count > 0)
            {
                web_app.additional_virtual_folders = new FB_VIRTUAL_FOLDER[additional_virtual_folders_list_box.Items.Count];
                for (int i = 0; i < additional_virtual_folders_list_box.Items.Count; i++)
                {
                    web_app.additional_virtual_folders[i] =
                        ((VIRTUAL_FOLDER_LIST_BOX_ITEM)(additional_virtual_folders_list_box.Items[i])).virtual_folder;
                }
            }
        }
        
        private void add_button_Click(object sender, System.EventArgs e)
        {
            // The dialog starts from a new blank folder; if it is not closed with OK, nothing is
            // added.
            FB_VIRTUAL_FOLDER_FORM form = new FB_VIRTUAL_FOLDER_FORM(new FB_VIRTUAL_FOLDER());
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                VIRTUAL_FOLDER_LIST_BOX_ITEM item = new VIRTUAL_FOLDER_LIST_BOX_ITEM();
                item.virtual_folder = form.output_virtual_folder;
                additional_virtual_folders_list_box.Items.Add(item);
            }
        }

        private void delete_button_Click(object sender, System.EventArgs e)
        {
            if (additional_virtual_folders_list_box.SelectedItem != null)
            {
                additional_virtual_folders_list_box.Items.Remove(
                    additional_virtual_folders_list_box.SelectedItem);
            }
        }

        private void edit_button_Click(object sender, System.EventArgs e)
        {
            // Also wired to double-clicks on the list and on the control itself; with nothing
            // selected (-1) it does nothing.
            int index = additional_virtual_folders_list_box.SelectedIndex;
            if (index != -1)
            {
                VIRTUAL_FOLDER_LIST_BOX_ITEM list_box_item = 
                    (VIRTUAL_FOLDER_LIST_BOX_ITEM)additional_virtual_folders_list_box.Items[index];
                FB_VIRTUAL_FOLDER_FORM form = new FB_VIRTUAL_FOLDER_FORM(list_box_item.virtual_folder);
                form.ShowDialog();
                if (form.DialogResult == DialogResult.OK)
                {
                    // A fresh item goes in at the same index, so the list shows the edited text in
                    // place; e.g. editing the entry at index 2 leaves the new version at index 2.
                    additional_virtual_folders_list_box.Items.RemoveAt(index);
                    VIRTUAL_FOLDER_LIST_BOX_ITEM item = new VIRTUAL_FOLDER_LIST_BOX_ITEM();
                    item.virtual_folder = form.output_virtual_folder;
                    additional_virtual_folders_list_box.Items.Insert(index, item);
                }
            }
        }
    }
    
    class VIRTUAL_FOLDER_LIST_BOX_ITEM
    {
        public FB_VIRTUAL_FOLDER virtual_folder;
        
        /// <summary>
        /// The text shown is the virtual path and physical path joined by " - ", e.g. "/app -
        /// C:\web\app".
        /// </summary>
        public override string ToString()
        {
            return virtual_folder.virtual_path
                + " - "
                + virtual_folder.physical_path;
        }
    }
}
