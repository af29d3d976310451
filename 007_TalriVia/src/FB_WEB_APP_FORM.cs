/*
 * A dialog for configuring a web application, with a Web App tab holding FB_WEB_APP_CTRL and a
 * Virtual Dir tab holding FB_VIRTUAL_FOLDER_CTRL. The constructor loads an existing app into both
 * tabs when one is given. OK builds a new FB_WEB_APP from both tabs into output_web_app and sets
 * DialogResult.OK, while Cancel leaves output_web_app unset.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalriVia
{
	public class FB_WEB_APP_FORM : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cancel_button;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage2;
		private FB_WEB_APP_CTRL web_app_ctrl;
		private System.Windows.Forms.TabPage tabPage3;
		private FB_VIRTUAL_FOLDER_CTRL virtual_folder_ctrl;
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Panel panel1;

        public FB_WEB_APP output_web_app;
        
		public FB_WEB_APP_FORM(FB_WEB_APP input_web_app)
		{
			InitializeComponent();
            if (input_web_app != null)
            {
                web_app_ctrl.set_ui(input_web_app);
                virtual_folder_ctrl.set_ui(input_web_app);
            }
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
            this.cancel_button = new System.Windows.Forms.Button();
            this.ok_button = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.web_app_ctrl = new TalriVia.FB_WEB_APP_CTRL();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.virtual_folder_ctrl = new TalriVia.FB_VIRTUAL_FOLDER_CTRL();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancel_button
            // 
            this.cancel_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point(320, 8);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.TabIndex = 5;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);
            // 
            // ok_button
            // 
            this.ok_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.ok_button.Location = new System.Drawing.Point(200, 8);
            this.ok_button.Name = "ok_button";
            this.ok_button.TabIndex = 4;
            this.ok_button.Text = "OK";
            this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(632, 509);
            this.tabControl1.TabIndex = 11;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.web_app_ctrl);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(624, 331);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Web App";
            this.tabPage2.Visible = false;
            // 
            // web_app_ctrl
            // 
            this.web_app_ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.web_app_ctrl.Location = new System.Drawing.Point(0, 0);
            this.web_app_ctrl.Name = "web_app_ctrl";
            this.web_app_ctrl.Size = new System.Drawing.Size(624, 331);
            this.web_app_ctrl.TabIndex = 0;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.virtual_folder_ctrl);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(624, 483);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Virtual Dir";
            this.tabPage3.Visible = false;
            // 
            // virtual_folder_ctrl
            // 
            this.virtual_folder_ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.virtual_folder_ctrl.Location = new System.Drawing.Point(0, 0);
            this.virtual_folder_ctrl.Name = "virtual_folder_ctrl";
            this.virtual_folder_ctrl.Size = new System.Drawing.Size(624, 483);
            this.virtual_folder_ctrl.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ok_button);
            this.panel1.Controls.Add(this.cancel_button);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 509);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(632, 40);
            this.panel1.TabIndex = 1;
            // 
            // FB_WEB_APP_FORM
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(632, 549);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.Name = "FB_WEB_APP_FORM";
            this.Text = "Web Application Config";
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		private void ok_button_Click(object sender, System.EventArgs e)
		{
            // A fresh app is built from the two controls rather than writing into the input app;
            // callers should read output_web_app only after OK.
            output_web_app = new FB_WEB_APP();
            web_app_ctrl.get_ui(output_web_app);
            virtual_folder_ctrl.get_ui(output_web_app);
            this.DialogResult = DialogResult.OK;
		}

		private void cancel_button_Click(object sender, System.EventArgs e)
		{
            this.DialogResult = DialogResult.Cancel;
		}
	}
}
