/*
 * A user control that edits a virtual folder's IP filter as four lists: accept ranges, deny
 * ranges, accept addresses and deny addresses. set_ui loads the lists from an FB_VIRTUAL_FOLDER.
 * The Add, Edit and Delete handlers change only the list boxes, through modal dialogs. get_ui
 * writes the lists back to the folder, so the list boxes are the only state held between those two
 * calls. A resize handler lays the four group boxes out as a two-by-two grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Summary description for FB_IP_FILTER_CTRL.
	/// </summary>
	public class FB_IP_FILTER_CTRL : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Both range lists hold only FB_IP_RANGE_LIST_BOX_ITEM objects, because get_ui and the
		/// edit handlers cast every item to that type.
		/// </summary>
		private System.Windows.Forms.ListBox accept_ranges_list_box;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ListBox deny_ranges_list_box;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel5;
		/// <summary>
		/// Both address lists hold plain strings, which get_ui and the edit handlers cast back with
		/// (string).
		/// </summary>
		private System.Windows.Forms.ListBox accept_addresses_list_box;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.ListBox deny_addresses_list_box;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.Button delete_accept_range_button;
		private System.Windows.Forms.Button edit_accept_range_button;
		private System.Windows.Forms.Button add_accept_range_button;
		private System.Windows.Forms.Button delete_deny_range_button;
		private System.Windows.Forms.Button edit_deny_range_button;
		private System.Windows.Forms.Button add_deny_range_button;
		private System.Windows.Forms.Button delete_accept_address_button;
		private System.Windows.Forms.Button edit_accept_address_button;
		private System.Windows.Forms.Button add_accept_address_button;
		private System.Windows.Forms.Button delete_deny_address_button;
		private System.Windows.Forms.Button edit_deny_address_button;
		private System.Windows.Forms.Button add_deny_address_button;
		private System.Windows.Forms.GroupBox accept_ranges_group_box;
		private System.Windows.Forms.GroupBox deny_ranges_group_box;
		private System.Windows.Forms.GroupBox accept_addresses_group_box;
		private System.Windows.Forms.GroupBox deny_addresses_group_box;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FB_IP_FILTER_CTRL()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless the designer adds non-visual components, so the check
			// keeps Dispose from failing in that case.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Each group box has a Fill-docked panel holding the list box and a Bottom-docked panel
		/// holding Add, Delete and Edit. Double-clicking a list box runs the same handler as its
		/// Edit button. The designer locations and sizes here are replaced by the Resize handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.accept_ranges_group_box = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.accept_ranges_list_box = new System.Windows.Forms.ListBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.delete_accept_range_button = new System.Windows.Forms.Button();
			this.edit_accept_range_button = new System.Windows.Forms.Button();
			this.add_accept_range_button = new System.Windows.Forms.Button();
			this.deny_ranges_group_box = new System.Windows.Forms.GroupBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.deny_ranges_list_box = new System.Windows.Forms.ListBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.delete_deny_range_button = new System.Windows.Forms.Button();
			this.edit_deny_range_button = new System.Windows.Forms.Button();
			this.add_deny_range_button = new System.Windows.Forms.Button();
			this.accept_addresses_group_box = new System.Windows.Forms.GroupBox();
			this.panel5 = new System.Windows.Forms.Panel();
			this.accept_addresses_list_box = new System.Windows.Forms.ListBox();
			this.panel6 = new System.Windows.Forms.Panel();
			this.delete_accept_address_button = new System.Windows.Forms.Button();
			this.edit_accept_address_button = new System.Windows.Forms.Button();
			this.add_accept_address_button = new System.Windows.Forms.Button();
			this.deny_addresses_group_box = new System.Windows.Forms.GroupBox();
			this.panel7 = new System.Windows.Forms.Panel();
			this.deny_addresses_list_box = new System.Windows.Forms.ListBox();
			this.panel8 = new System.Windows.Forms.Panel();
			this.delete_deny_address_button = new System.Windows.Forms.Button();
			this.edit_deny_address_button = new System.Windows.Forms.Button();
			this.add_deny_address_button = new System.Windows.Forms.Button();
			this.accept_ranges_group_box.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.deny_ranges_group_box.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			this.accept_addresses_group_box.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel6.SuspendLayout();
			this.deny_addresses_group_box.SuspendLayout();
			this.panel7.SuspendLayout();
			this.panel8.SuspendLayout();
			this.SuspendLayout();
			// 
			// accept_ranges_group_box
			// 
			this.accept_ranges_group_box.Controls.Add(this.panel1);
			this.accept_ranges_group_box.Controls.Add(this.panel2);
			this.accept_ranges_group_box.Location = new System.Drawing.Point(8, 8);
			this.accept_ranges_group_box.Name = "accept_ranges_group_box";
			this.accept_ranges_group_box.Size = new System.Drawing.Size(160, 88);
			this.accept_ranges_group_box.TabIndex = 1;
			this.accept_ranges_group_box.TabStop = false;
			this.accept_ranges_group_box.Text = "Accept Ranges";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.accept_ranges_list_box);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(154, 29);
			this.panel1.TabIndex = 2;
			// 
			// accept_ranges_list_box
			// 
			this.accept_ranges_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.accept_ranges_list_box.IntegralHeight = false;
			this.accept_ranges_list_box.Location = new System.Drawing.Point(0, 0);
			this.accept_ranges_list_box.Name = "accept_ranges_list_box";
			this.accept_ranges_list_box.Size = new System.Drawing.Size(154, 29);
			this.accept_ranges_list_box.TabIndex = 0;
			this.accept_ranges_list_box.DoubleClick += new System.EventHandler(this.edit_accept_range_button_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.delete_accept_range_button);
			this.panel2.Controls.Add(this.edit_accept_range_button);
			this.panel2.Controls.Add(this.add_accept_range_button);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(3, 45);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(154, 40);
			this.panel2.TabIndex = 1;
			// 
			// delete_accept_range_button
			// 
			this.delete_accept_range_button.Location = new System.Drawing.Point(56, 8);
			this.delete_accept_range_button.Name = "delete_accept_range_button";
			this.delete_accept_range_button.Size = new System.Drawing.Size(48, 23);
			this.delete_accept_range_button.TabIndex = 1;
			this.delete_accept_range_button.Text = "Delete";
			this.delete_accept_range_button.Click += new System.EventHandler(this.delete_accept_range_button_Click);
			// 
			// edit_accept_range_button
			// 
			this.edit_accept_range_button.Location = new System.Drawing.Point(112, 8);
			this.edit_accept_range_button.Name = "edit_accept_range_button";
			this.edit_accept_range_button.Size = new System.Drawing.Size(36, 23);
			this.edit_accept_range_button.TabIndex = 2;
			this.edit_accept_range_button.Text = "Edit";
			this.edit_accept_range_button.Click += new System.EventHandler(this.edit_accept_range_button_Click);
			// 
			// add_accept_range_button
			// 
			this.add_accept_range_button.Location = new System.Drawing.Point(8, 8);
			this.add_accept_range_button.Name = "add_accept_range_button";
			this.add_accept_range_button.Size = new System.Drawing.Size(40, 23);
			this.add_accept_range_button.TabIndex = 0;
			this.add_accept_range_button.Text = "Add";
			this.add_accept_range_button.Click += new System.EventHandler(this.add_accept_range_button_Click);
			// 
			// deny_ranges_group_box
			// 
			this.deny_ranges_group_box.Controls.Add(this.panel3);
			this.deny_ranges_group_box.Controls.Add(this.panel4);
			this.deny_ranges_group_box.Location = new System.Drawing.Point(172, 8);
			this.deny_ranges_group_box.Name = "deny_ranges_group_box";
			this.deny_ranges_group_box.Size = new System.Drawing.Size(160, 88);
			this.deny_ranges_group_box.TabIndex = 2;
			this.deny_ranges_group_box.TabStop = false;
			this.deny_ranges_group_box.Text = "Deny Ranges";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.deny_ranges_list_box);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(3, 16);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(154, 29);
			this.panel3.TabIndex = 2;
			// 
			// deny_ranges_list_box
			// 
			this.deny_ranges_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deny_ranges_list_box.IntegralHeight = false;
			this.deny_ranges_list_box.Location = new System.Drawing.Point(0, 0);
			this.deny_ranges_list_box.Name = "deny_ranges_list_box";
			this.deny_ranges_list_box.Size = new System.Drawing.Size(154, 29);
			this.deny_ranges_list_box.TabIndex = 0;
			this.deny_ranges_list_box.DoubleClick += new System.EventHandler(this.edit_deny_range_button_Click);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.delete_deny_range_button);
			this.panel4.Controls.Add(this.edit_deny_range_button);
			this.panel4.Controls.Add(this.add_deny_range_button);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel4.Location = new System.Drawing.Point(3, 45);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(154, 40);
			this.panel4.TabIndex = 1;
			// 
			// delete_deny_range_button
			// 
			this.delete_deny_range_button.Location = new System.Drawing.Point(56, 8);
			this.delete_deny_range_button.Name = "delete_deny_range_button";
			this.delete_deny_range_button.Size = new System.Drawing.Size(48, 23);
			this.delete_deny_range_button.TabIndex = 1;
			this.delete_deny_range_button.Text = "Delete";
			this.delete_deny_range_button.Click += new System.EventHandler(this.delete_deny_range_button_Click);
			// 
			// edit_deny_range_button
			// 
			this.edit_deny_range_button.Location = new System.Drawing.Point(112, 8);
			this.edit_deny_range_button.Name = "edit_deny_range_button";
			this.edit_deny_range_button.Size = new System.Drawing.Size(36, 23);
			this.edit_deny_range_button.TabIndex = 2;
			this.edit_deny_range_button.Text = "Edit";
			this.edit_deny_range_button.Click += new System.EventHandler(this.edit_deny_range_button_Click);
			// 
			// add_deny_range_button
			// 
			this.add_deny_range_button.Location = new System.Drawing.Point(8, 8);
			this.add_deny_range_button.Name = "add_deny_range_button";
			this.add_deny_range_button.Size = new System.Drawing.Size(40, 23);
			this.add_deny_range_button.TabIndex = 0;
			this.add_deny_range_button.Text = "Add";
			this.add_deny_range_button.Click += new System.EventHandler(this.add_deny_range_button_Click);
			// 
			// accept_addresses_group_box
			// 
			this.accept_addresses_group_box.Controls.Add(this.panel5);
			this.accept_addresses_group_box.Controls.Add(this.panel6);
			this.accept_addresses_group_box.Location = new System.Drawing.Point(8, 96);
			this.accept_addresses_group_box.Name = "accept_addresses_group_box";
			this.accept_addresses_group_box.Size = new System.Drawing.Size(160, 88);
			this.accept_addresses_group_box.TabIndex = 3;
			this.accept_addresses_group_box.TabStop = false;
			this.accept_addresses_group_box.Text = "Accept Addresses";
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.accept_addresses_list_box);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(3, 16);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(154, 29);
			this.panel5.TabIndex = 2;
			// 
			// accept_addresses_list_box
			// 
			this.accept_addresses_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.accept_addresses_list_box.IntegralHeight = false;
			this.accept_addresses_list_box.Location = new System.Drawing.Point(0, 0);
			this.accept_addresses_list_box.Name = "accept_addresses_list_box";
			this.accept_addresses_list_box.Size = new System.Drawing.Size(154, 29);
			this.accept_addresses_list_box.TabIndex = 0;
			this.accept_addresses_list_box.DoubleClick += new System.EventHandler(this.edit_accept_address_button_Click);
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.delete_accept_address_button);
			this.panel6.Controls.Add(this.edit_accept_address_button);
			this.panel6.Controls.Add(this.add_accept_address_button);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel6.Location = new System.Drawing.Point(3, 45);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(154, 40);
			this.panel6.TabIndex = 1;
			// 
			// delete_accept_address_button
			// 
			this.delete_accept_address_button.Location = new System.Drawing.Point(56, 8);
			this.delete_accept_address_button.Name = "delete_accept_address_button";
			this.delete_accept_address_button.Size = new System.Drawing.Size(48, 23);
			this.delete_accept_address_button.TabIndex = 1;
			this.delete_accept_address_button.Text = "Delete";
			this.delete_accept_address_button.Click += new System.EventHandler(this.delete_accept_address_button_Click);
			// 
			// edit_accept_address_button
			// 
			this.edit_accept_address_button.Location = new System.Drawing.Point(112, 8);
			this.edit_accept_address_button.Name = "edit_accept_address_button";
			this.edit_accept_address_button.Size = new System.Drawing.Size(36, 23);
			this.edit_accept_address_button.TabIndex = 2;
			this.edit_accept_address_button.Text = "Edit";
			this.edit_accept_address_button.Click += new System.EventHandler(this.edit_accept_address_button_Click);
			// 
			// add_accept_address_button
			// 
			this.add_accept_address_button.Location = new System.Drawing.Point(8, 8);
			this.add_accept_address_button.Name = "add_accept_address_button";
			this.add_accept_address_button.Size = new System.Drawing.Size(40, 23);
			this.add_accept_address_button.TabIndex = 0;
			this.add_accept_address_button.Text = "Add";
			this.add_accept_address_button.Click += new System.EventHandler(this.add_accept_address_button_Click);
			// 
			// deny_addresses_group_box
			// 
			this.deny_addresses_group_box.Controls.Add(this.panel7);
			this.deny_addresses_group_box.Controls.Add(this.panel8);
			this.deny_addresses_group_box.Location = new System.Drawing.Point(172, 96);
			this.deny_addresses_group_box.Name = "deny_addresses_group_box";
			this.deny_addresses_group_box.Size = new System.Drawing.Size(160, 88);
			this.deny_addresses_group_box.TabIndex = 4;
			this.deny_addresses_group_box.TabStop = false;
			this.deny_addresses_group_box.Text = "Deny Addresses";
			// 
			// panel7
			// 
			this.panel7.Controls.Add(this.deny_addresses_list_box);
			this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel7.Location = new System.Drawing.Point(3, 16);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(154, 29);
			this.panel7.TabIndex = 2;
			// 
			// deny_addresses_list_box
			// 
			this.deny_addresses_list_box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deny_addresses_list_box.IntegralHeight = false;
			this.deny_addresses_list_box.Location = new System.Drawing.Point(0, 0);
			this.deny_addresses_list_box.Name = "deny_addresses_list_box";
			this.deny_addresses_list_box.Size = new System.Drawing.Size(154, 29);
			this.deny_addresses_list_box.TabIndex = 0;
			this.deny_addresses_list_box.DoubleClick += new System.EventHandler(this.edit_deny_address_button_Click);
			// 
			// panel8
			// 
			this.panel8.Controls.Add(this.delete_deny_address_button);
			this.panel8.Controls.Add(this.edit_deny_address_button);
			this.panel8.Controls.Add(this.add_deny_address_button);
			this.panel8.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel8.Location = new System.Drawing.Point(3, 45);
			this.panel8.Name = "panel8";
			this.panel8.Size = new System.Drawing.Size(154, 40);
			this.panel8.TabIndex = 1;
			// 
			// delete_deny_address_button
			// 
			this.delete_deny_address_button.Location = new System.Drawing.Point(56, 8);
			this.delete_deny_address_button.Name = "delete_deny_address_button";
			this.delete_deny_address_button.Size = new System.Drawing.Size(48, 23);
			this.delete_deny_address_button.TabIndex = 1;
			this.delete_deny_address_button.Text = "Delete";
			this.delete_deny_address_button.Click += new System.EventHandler(this.delete_deny_address_button_Click);
			// 
			// edit_deny_address_button
			// 
			this.edit_deny_address_button.Location = new System.Drawing.Point(112, 8);
			this.edit_deny_address_button.Name = "edit_deny_address_button";
			this.edit_deny_address_button.Size = new System.Drawing.Size(36, 23);
			this.edit_deny_address_button.TabIndex = 2;
			this.edit_deny_address_button.Text = "Edit";
			this.edit_deny_address_button.Click += new System.EventHandler(this.edit_deny_address_button_Click);
			// 
			// add_deny_address_button
			// 
			this.add_deny_address_button.Location = new System.Drawing.Point(8, 8);
			this.add_deny_address_button.Name = "add_deny_address_button";
			this.add_deny_address_button.Size = new System.Drawing.Size(40, 23);
			this.add_deny_address_button.TabIndex = 0;
			this.add_deny_address_button.Text = "Add";
			this.add_deny_address_button.Click += new System.EventHandler(this.add_deny_address_button_Click);
			// 
			// FB_IP_FILTER_CTRL
			// 
			this.Controls.Add(this.deny_addresses_group_box);
			this.Controls.Add(this.accept_addresses_group_box);
			this.Controls.Add(this.deny_ranges_group_box);
			this.Controls.Add(this.accept_ranges_group_box);
			this.Name = "FB_IP_FILTER_CTRL";
			this.Size = new System.Drawing.Size(344, 200);
			this.Resize += new System.EventHandler(this.FB_IP_FILTER_CTRL_Resize);
			this.accept_ranges_group_box.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.deny_ranges_group_box.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.accept_addresses_group_box.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.deny_addresses_group_box.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.panel8.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Clears all four lists before any check, so a null folder or a null filter shows empty
		/// lists rather than a previously loaded folder's entries.
		/// </summary>
		public void set_ui (FB_VIRTUAL_FOLDER virtual_folder)
		{
			accept_ranges_list_box.Items.Clear();
			deny_ranges_list_box.Items.Clear();
			accept_addresses_list_box.Items.Clear();
			deny_addresses_list_box.Items.Clear();

			if(virtual_folder == null || virtual_folder.ip_filter == null)
			{
					return;
			}
			
			// Each of the four arrays may be null on its own; a null array leaves only its own
			// list empty.
			if(virtual_folder.ip_filter.accept_ranges != null)
			{
				foreach (FB_IP_RANGE range in virtual_folder.ip_filter.accept_ranges)
				{
					// Only the start and stop strings are copied into a new list item, so later
					// edits in the list do not touch the folder's ranges until get_ui runs.
					FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (range.start_address, range.stop_address);
					accept_ranges_list_box.Items.Add (item);
				}
			}

			if(virtual_folder.ip_filter.deny_ranges != null)
			{
				foreach (FB_IP_RANGE range in virtual_folder.ip_filter.deny_ranges)
				{
					FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (range.start_address, range.stop_address);
					deny_ranges_list_box.Items.Add (item);
				}
			}

			if(virtual_folder.ip_filter.accept_addresses != null)
			{
				foreach (string text in virtual_folder.ip_filter.accept_addresses)
				{
					accept_addresses_list_box.Items.Add (text);
				}
			}

			if(virtual_folder.ip_filter.deny_addresses != null)
			{
				foreach (string text in virtual_folder.ip_filter.deny_addresses)
				{
					deny_addresses_list_box.Items.Add (text);
				}
			}
		}

		/// <summary>
		/// Replaces virtual_folder.ip_filter with a new FB_IP_FILTER built from the lists, or sets
		/// it to null when all four lists are empty. virtual_folder must not be null. An empty list
		/// leaves its array unassigned on the new filter. For example, one deny address and three
		/// empty lists gives a filter whose deny_addresses has length 1, with the other three
		/// arrays never set here.
		/// </summary>
		public void get_ui (FB_VIRTUAL_FOLDER virtual_folder)
		{
			if(accept_ranges_list_box.Items.Count > 0 ||
				deny_ranges_list_box.Items.Count > 0 ||
				accept_addresses_list_box.Items.Count > 0 ||
				deny_addresses_list_box.Items.Count > 0)
			{
				virtual_folder.ip_filter = new FB_IP_FILTER();

				if(accept_ranges_list_box.Items.Count > 0)
				{
					virtual_folder.ip_filter.accept_ranges = new FB_IP_RANGE[accept_ranges_list_box.Items.Count];

					for (int i=0; i< accept_ranges_list_box.Items.Count; i++)
					{
						// A fresh FB_IP_RANGE is built per item, so the folder does not keep
						// references to the list items.
						FB_IP_RANGE range = new FB_IP_RANGE();
						range.start_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (accept_ranges_list_box.Items[i])).start_address;
						range.stop_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (accept_ranges_list_box.Items[i])).stop_address;
						virtual_folder.ip_filter.accept_ranges[i] = range;
					}
				}

				if(deny_ranges_list_box.Items.Count > 0)
				{
					virtual_folder.ip_filter.deny_ranges = new FB_IP_RANGE[deny_ranges_list_box.Items.Count];

					for (int i=0; i< deny_ranges_list_box.Items.Count; i++)
					{
						FB_IP_RANGE range = new FB_IP_RANGE();
						range.start_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (deny_ranges_list_box.Items[i])).start_address;
						range.stop_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (deny_ranges_list_box.Items[i])).stop_address;
						virtual_folder.ip_filter.deny_ranges[i] = range;
					}
				}

				if(accept_addresses_list_box.Items.Count > 0)
				{
					virtual_folder.ip_filter.accept_addresses = new string[accept_addresses_list_box.Items.Count];

					for (int i=0; i<accept_addresses_list_box.Items.Count; i++)
					{
						virtual_folder.ip_filter.accept_addresses[i] =(string) (accept_addresses_list_box.Items[i]);
					}
				}

				if(deny_addresses_list_box.Items.Count > 0)
				{
					virtual_folder.ip_filter.deny_addresses = new string[deny_addresses_list_box.Items.Count];

					for (int i=0; i<deny_addresses_list_box.Items.Count; i++)
					{
						virtual_folder.ip_filter.deny_addresses[i] = (string) (deny_addresses_list_box.Items[i]);
					}
				}
			} 
			else
			{
				virtual_folder.ip_filter = null;
			}
		}

		private void add_accept_range_button_Click(object sender, System.EventArgs e)
		{
			// Passing a null range opens the dialog for a new entry. The entry is read from the
			// dialog's two text boxes only when the dialog closes with OK; any other result adds
			// nothing.
			FB_IP_RANGE_FORM dialog = new FB_IP_RANGE_FORM("Add Accept IP Range", null);
			dialog.ShowDialog();
			if(dialog.DialogResult == DialogResult.OK)
			{
				FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (dialog.start_address_text_box.Text, dialog.stop_address_text_box.Text);
				accept_ranges_list_box.Items.Add(item);
			}
		}

		private void delete_accept_range_button_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, so clicking Delete with no selection
			// does nothing.
			if(accept_ranges_list_box.SelectedIndex != -1)
			{
				accept_ranges_list_box.Items.RemoveAt(accept_ranges_list_box.SelectedIndex);
			}
		}

		private void edit_accept_range_button_Click(object sender, System.EventArgs e)
		{
			int index;

			// The selected item is copied into an FB_IP_RANGE to seed the dialog. With no
			// selection, neither the Edit button nor a double-click does anything.
			if((index = accept_ranges_list_box.SelectedIndex) != -1)
			{
				FB_IP_RANGE range = new FB_IP_RANGE();
				range.start_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (accept_ranges_list_box.Items[index])).start_address;
				range.stop_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (accept_ranges_list_box.Items[index])).stop_address;
				FB_IP_RANGE_FORM dialog = new FB_IP_RANGE_FORM(("Edit Accept IP Range"), range);
				dialog.ShowDialog();
				if(dialog.DialogResult == DialogResult.OK)
				{
					// Removing and then inserting at the same index keeps the entry in its place
					// and refreshes its displayed text. If the dialog is cancelled, the list is
					// left unchanged.
					accept_ranges_list_box.Items.RemoveAt(index);
					FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (dialog.start_address_text_box.Text, dialog.stop_address_text_box.Text);
					accept_ranges_list_box.Items.Insert(index,item);
				}
			}
		}

		private void add_deny_range_button_Click(object sender, System.EventArgs e)
		{
			// Mirrors the accept-range Add, but the result goes to the deny ranges list.
			FB_IP_RANGE_FORM dialog = new FB_IP_RANGE_FORM(("Add Deny IP Range"), null);
			dialog.ShowDialog();
			if(dialog.DialogResult == DialogResult.OK)
			{
				FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (dialog.start_address_text_box.Text, dialog.stop_address_text_box.Text);
				deny_ranges_list_box.Items.Add(item);
			}
		}

		private void delete_deny_range_button_Click(object sender, System.EventArgs e)
		{
			if(deny_ranges_list_box.SelectedIndex != -1)
			{
				deny_ranges_list_box.Items.RemoveAt(deny_ranges_list_box.SelectedIndex);
			}
		}

		private void edit_deny_range_button_Click(object sender, System.EventArgs e)
		{
			int index;

			// Same flow as the accept-range edit, applied to the deny ranges list.
			if((index = deny_ranges_list_box.SelectedIndex) != -1)
			{
				FB_IP_RANGE range = new FB_IP_RANGE();
				range.start_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (deny_ranges_list_box.Items[index])).start_address;
				range.stop_address = ((FB_IP_RANGE_LIST_BOX_ITEM) (deny_ranges_list_box.Items[index])).stop_address;
				FB_IP_RANGE_FORM dialog = new FB_IP_RANGE_FORM(("Edit Deny IP Range"), range);
				dialog.ShowDialog();
				if(dialog.DialogResult == DialogResult.OK)
				{
					deny_ranges_list_box.Items.RemoveAt(index);
					FB_IP_RANGE_LIST_BOX_ITEM item = new FB_IP_RANGE_LIST_BOX_ITEM (dialog.start_address_text_box.Text, dialog.stop_address_text_box.Text);
					deny_ranges_list_box.Items.Insert(index,item);
				}
			}
		}

		private void add_accept_address_button_Click(object sender, System.EventArgs e)
		{
			// An empty string seeds the dialog for a new address. Whatever text is in the dialog's
			// text box when it closes with OK is added, without any check in this control.
			IP_ADDRESS_FORM dialog = new IP_ADDRESS_FORM(("Add Accept IP Address"), string.Empty);
			dialog.ShowDialog();
			if(dialog.DialogResult == DialogResult.OK)
			{
				accept_addresses_list_box.Items.Add(dialog.address_text_box.Text);
			}
		}

		private void delete_accept_address_button_Click(object sender, System.EventArgs e)
		{
			if(accept_addresses_list_box.SelectedIndex != -1)
			{
				accept_addresses_list_box.Items.RemoveAt(accept_addresses_list_box.SelectedIndex);
			}
		}

		private void edit_accept_address_button_Click(object sender, System.EventArgs e)
		{
			int index;

			if((index = accept_addresses_list_box.SelectedIndex) != -1)
			{
				// The selected string is passed to the dialog as its starting value.
				IP_ADDRESS_FORM dialog = new IP_ADDRESS_FORM(("Edit Accept IP Address"), (string) (accept_addresses_list_box.Items[index]));
				dialog.ShowDialog();
				if(dialog.DialogResult == DialogResult.OK)
				{
					accept_addresses_list_box.Items.RemoveAt(index);
					// The edited text replaces the old entry at the same index, so the list order
					// is kept.
					accept_addresses_list_box.Items.Insert(index,dialog.address_text_box.Text);
				}
			}
		}

		private void add_deny_address_button_Click(object sender, System.EventArgs e)
		{
			IP_ADDRESS_FORM dialog = new IP_ADDRESS_FORM(("Add Deny IP Address"), string.Empty);
			dialog.ShowDialog();
			if(dialog.DialogResult == DialogResult.OK)
			{
				deny_addresses_list_box.Items.Add(dialog.address_text_box.Text);
			}
		}

		private void delete_deny_address_button_Click(object sender, System.EventArgs e)
		{
			if(deny_addresses_list_box.SelectedIndex != -1)
			{
				deny_addresses_list_box.Items.RemoveAt(deny_addresses_list_box.SelectedIndex);
			}
		}

		private void edit_deny_address_button_Click(object sender, System.EventArgs e)
		{
			int index;

			if((index = deny_addresses_list_box.SelectedIndex) != -1)
			{
				// Same flow as the accept-address edit, applied to the deny addresses list.
				IP_ADDRESS_FORM dialog = new IP_ADDRESS_FORM(("Edit Deny IP Address"), (string) (deny_addresses_list_box.Items[index]));
				dialog.ShowDialog();
				if(dialog.DialogResult == DialogResult.OK)
				{
					deny_addresses_list_box.Items.RemoveAt(index);
					deny_addresses_list_box.Items.Insert(index,dialog.address_text_box.Text);
				}
			}
		}

		/// <summary>
		/// Each box gets half the control's width and height minus 9, using integer division. For
		/// the designer size of 344 by 200, that is 163 by 91. Each position is then built from the
		/// box placed before it, so the order of these assignments matters.
		/// </summary>
		private void FB_IP_FILTER_CTRL_Resize(object sender, System.EventArgs e)
		{
			accept_ranges_group_box.Width = accept_addresses_group_box.Width = deny_ranges_group_box.Width = deny_addresses_group_box.Width = 
				this.Size.Width /2 - 9;
			accept_ranges_group_box.Height = accept_addresses_group_box.Height = deny_ranges_group_box.Height = deny_addresses_group_box.Height =
				this.Size.Height/2 - 9;
			
			accept_ranges_group_box.Top = 3;
			accept_ranges_group_box.Left = 3;
			accept_addresses_group_box.Left = 3;
			// The second row starts 3 pixels below the first box: 3 + 91 + 3 = 97 at the designer
			// size.
			accept_addresses_group_box.Top = accept_ranges_group_box.Bottom + 3;

			deny_ranges_group_box.Top = 3 ;
			// The right column starts 3 pixels past the left box's right edge: 3 + 163 + 3 = 169
			// at the designer size.
			deny_ranges_group_box.Left = deny_addresses_group_box.Left = accept_ranges_group_box.Right + 3;
			deny_addresses_group_box.Top = deny_ranges_group_box.Bottom + 3;
		}
	}

	/// <summary>
	/// A range entry for the list boxes. Its two public fields are read back by get_ui and by the
	/// range edit handlers.
	/// </summary>
	internal class FB_IP_RANGE_LIST_BOX_ITEM
	{
		public string start_address;
		public string stop_address;

		public FB_IP_RANGE_LIST_BOX_ITEM (string start_address, string stop_address)
		{
			this.start_address = start_address;
			this.stop_address = stop_address;
		}

		public override string ToString ()
		{
			// The ListBox shows this text, for example the start address, then " - ", then the
			// stop address. Changing the format does not affect the saved values, because those
			// are read from the fields.
			return (start_address + " - " + stop_address);
		}
	}
}
