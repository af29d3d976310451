/*
 * A dialog that edits the ConfigFile element of the XML config beside the executable, the file the
 * tester form reads on load to find its sample menu. Load fills the text box from
 * /FaxAdmin/ConfigFile, or with the config's own path when that element is missing; Browse picks a
 * file, and Accept writes the path into the document and saves it. Accept depends on Load having
 * created Config.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
using System.IO;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Summary description for FaxAPITestConfigure.
	/// </summary>
	public class FaxAPITestConfigure : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created on Load; stays an empty document when no config file exists yet.
		/// </summary>
		private System.Xml.XmlDocument Config;
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LABEL_MENU_XML_FILE;
		private System.Windows.Forms.Button BUTTON_ACCEPT;
		private System.Windows.Forms.TextBox MENU_XML_FILE;
		private System.Windows.Forms.Button BUTTON_BROWSE;
		private System.Windows.Forms.Button BUTTON_CANCEL;
		private System.Windows.Forms.OpenFileDialog OPEN_FILE_DIALOG;

		public FaxAPITestConfigure()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void BUTTON_CANCEL_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void BUTTON_ACCEPT_Click(object sender, System.EventArgs e)
		{
			string ConfigName = Path.ChangeExtension(Application.ExecutablePath, ".xml");
			// No file was loaded, so a new FaxAdmin root is built around the path.
			if (Config.DocumentElement == null)
			{	// Document is empty, so create an element.
				Config.LoadXml( "<FaxAdmin><ConfigFile></ConfigFile></FaxAdmin>");
				Config.DocumentElement.SelectSingleNode("ConfigFile").InnerText = MENU_XML_FILE.Text;
			}
			else
			{	// Document has some elements, set or create the
				//  appropriate one for this configuration.
				XmlNode N = Config.DocumentElement.SelectSingleNode("ConfigFile");
				// The lookup is relative to the current root, whatever its name, and the other
				// elements are kept.
				if (N != null)
				{
					Config.DocumentElement.SelectSingleNode("ConfigFile").InnerText =  MENU_XML_FILE.Text;
				}
				else
				{
					N = Config.CreateElement("ConfigFile");
					N.InnerText = MENU_XML_FILE.Text;
					Config.DocumentElement.AppendChild(N);
				}
			}
			// Overwrites the config file; a failure here is not caught.
			Config.Save(ConfigName);
			Close();
		}

		private void FaxAPITestConfigure_Load(object sender, System.EventArgs e)
		{
			try
			{
				string ConfigName = Path.ChangeExtension(Application.ExecutablePath, ".xml");
				Config = new XmlDocument();
				Config.XmlResolver = null;
				if (File.Exists(ConfigName))
				{
					Config.Load(ConfigName);
					XmlNode N = Config.SelectSingleNode("/FaxAdmin/ConfigFile");
					if (N != null)
					{
						MENU_XML_FILE.Text = Config.SelectSingleNode("/FaxAdmin/ConfigFile").InnerText;
					}
					else
					{
						// No redirect exists, so the config file itself is shown as the menu file.
						MENU_XML_FILE.Text = ConfigName;
					}
				}
			}
			catch(Exception x)
			{
				// The handler name is the caption; the text box keeps whatever it held.
				MessageBox.Show( x.ToString(), "FaxAPITestConfigure_Load");
			}
		}

		private void BUTTON_BROWSE_Click(object sender, System.EventArgs e)
		{
			if (MENU_XML_FILE.Text.Trim() != "")
			{
				// A relative entry is resolved against the current directory.
				OPEN_FILE_DIALOG.InitialDirectory = Path.GetFullPath(MENU_XML_FILE.Text);
			}
			if (OPEN_FILE_DIALOG.ShowDialog(this) == DialogResult.OK)
			{
				// The choice is only written to disk when Accept is pressed.
				MENU_XML_FILE.Text = OPEN_FILE_DIALOG.FileName;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.LABEL_MENU_XML_FILE = new System.Windows.Forms.Label();
			this.BUTTON_ACCEPT = new System.Windows.Forms.Button();
			this.MENU_XML_FILE = new System.Windows.Forms.TextBox();
			this.BUTTON_BROWSE = new System.Windows.Forms.Button();
			this.BUTTON_CANCEL = new System.Windows.Forms.Button();
			this.OPEN_FILE_DIALOG = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// LABEL_MENU_XML_FILE
			// 
			this.LABEL_MENU_XML_FILE.AutoSize = true;
			this.LABEL_MENU_XML_FILE.Location = new System.Drawing.Point(22, 53);
			this.LABEL_MENU_XML_FILE.Name = "LABEL_MENU_XML_FILE";
			this.LABEL_MENU_XML_FILE.Size = new System.Drawing.Size(81, 13);
			this.LABEL_MENU_XML_FILE.TabIndex = 0;
			this.LABEL_MENU_XML_FILE.Text = "Menu XML File:";
			// 
			// BUTTON_ACCEPT
			// 
			this.BUTTON_ACCEPT.Location = new System.Drawing.Point(479, 95);
			this.BUTTON_ACCEPT.Name = "BUTTON_ACCEPT";
			this.BUTTON_ACCEPT.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_ACCEPT.TabIndex = 1;
			this.BUTTON_ACCEPT.Text = "Accept";
			this.BUTTON_ACCEPT.UseVisualStyleBackColor = true;
			this.BUTTON_ACCEPT.Click += new System.EventHandler(this.BUTTON_ACCEPT_Click);
			// 
			// MENU_XML_FILE
			// 
			this.MENU_XML_FILE.Location = new System.Drawing.Point(109, 50);
			this.MENU_XML_FILE.Name = "MENU_XML_FILE";
			this.MENU_XML_FILE.Size = new System.Drawing.Size(368, 20);
			this.MENU_XML_FILE.TabIndex = 2;
			// 
			// BUTTON_BROWSE
			// 
			this.BUTTON_BROWSE.Location = new System.Drawing.Point(479, 47);
			this.BUTTON_BROWSE.Name = "BUTTON_BROWSE";
			this.BUTTON_BROWSE.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_BROWSE.TabIndex = 3;
			this.BUTTON_BROWSE.Text = "Browse...";
			this.BUTTON_BROWSE.UseVisualStyleBackColor = true;
			this.BUTTON_BROWSE.Click += new System.EventHandler(this.BUTTON_BROWSE_Click);
			// 
			// BUTTON_CANCEL
			// 
			this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BUTTON_CANCEL.Location = new System.Drawing.Point(398, 95);
			this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
			this.BUTTON_CANCEL.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_CANCEL.TabIndex = 4;
			this.BUTTON_CANCEL.Text = "Cancel";
			this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
			this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
			// 
			// OPEN_FILE_DIALOG
			// 
			this.OPEN_FILE_DIALOG.Filter = "Config Files (*.xml)|*.xml";
			// 
			// FaxAPITestConfigure
			// 
			this.AcceptButton = this.BUTTON_ACCEPT;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.BUTTON_CANCEL;
			this.ClientSize = new System.Drawing.Size(566, 138);
			this.Controls.Add(this.BUTTON_CANCEL);
			this.Controls.Add(this.BUTTON_BROWSE);
			this.Controls.Add(this.MENU_XML_FILE);
			this.Controls.Add(this.BUTTON_ACCEPT);
			this.Controls.Add(this.LABEL_MENU_XML_FILE);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FaxAPITestConfigure";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "API Tester Configuration";
			this.Load += new System.EventHandler(this.FaxAPITestConfigure_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
