/*
 * Shows an exception and its inner-exception chain in a modal dialog, and on request posts that
 * text as a base64 payload inside an XML message. The static Show method is the entry point: it
 * builds the form, whose constructor fills the text box, then runs it modally. Two static flags
 * shared with the button handlers keep dialogs from stacking and stop all further dialogs once the
 * user picks Ignore.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using System.IO;

namespace TalriVia
{
	public class ExceptionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button IGNORE_BUTTON;
		private System.Windows.Forms.Button CANCEL_BUTTON;
		private System.Windows.Forms.Label ERROR_LABEL;
		public System.Windows.Forms.TextBox ERROR;
		private System.Windows.Forms.Button SUBMIT_BUTTON;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by the Ignore button and never cleared here, so after one Ignore every later Show
		/// call displays nothing.
		/// </summary>
		static bool Ignore = false;
		/// <summary>
		/// True while a dialog is open, so a Show call made during that time returns without
		/// opening a second dialog.
		/// </summary>
		static bool Reenter = false;

		public static void Show(Exception err)
		{
			try 
			{
				if (!Reenter) 
				{
					Reenter = true;
					if (!Ignore) 
					{
						ExceptionDialog xd = new ExceptionDialog(err);
						// Puts the caret at the start of the report text.
						xd.ERROR.SelectionStart = 0;
						xd.ShowDialog();
					}
					Reenter = false;
				}
			}
			catch (Exception xception) 
			{
				// If building or showing the dialog fails, this message box reports that failure,
				// not the original exception.
				MessageBox.Show(xception.Message);
			}
		}

		public ExceptionDialog(Exception err)
		{
			InitializeComponent();

			StringBuilder text = new StringBuilder();
			// Walks from the outer exception inward, adding one block per exception and skipping
			// null properties; an exception with one inner exception yields two blocks, each
			// ending in a line break.
			for (Exception ex=err; ex!=null; ex=ex.InnerException) 
			{
				if (ex.Source != null) text.Append("\r\nSource:     " + ex.Source);
				if (ex.Message != null) text.Append("\r\nMessage:    " + ex.Message);
				if (ex.TargetSite != null) text.Append("\r\nTargetSite: " + ex.TargetSite);
				if (ex.StackTrace != null) text.Append("\r\nStackTrace: " + ex.StackTrace);
				text.Append("\r\n");
			}

			ERROR.Text = text.ToString();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExceptionDialog));
			this.ERROR_LABEL = new System.Windows.Forms.Label();
			this.ERROR = new System.Windows.Forms.TextBox();
			this.IGNORE_BUTTON = new System.Windows.Forms.Button();
			this.SUBMIT_BUTTON = new System.Windows.Forms.Button();
			this.CANCEL_BUTTON = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ERROR_LABEL
			// 
			this.ERROR_LABEL.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ERROR_LABEL.Location = new System.Drawing.Point(16, 16);
			this.ERROR_LABEL.Name = "ERROR_LABEL";
			this.ERROR_LABEL.Size = new System.Drawing.Size(472, 48);
			this.ERROR_LABEL.TabIndex = 1;
			this.ERROR_LABEL.Text = "An unexpected error has occurred, to help improve the quality of this product, pl" +
				"ease hit the submit button below to send the following exception report to " +
				"TalriVia for examination.";
			// 
			// ERROR
			// 
			this.ERROR.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ERROR.Font = new System.Drawing.Font("Courier New", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ERROR.Location = new System.Drawing.Point(16, 72);
			this.ERROR.Multiline = true;
			this.ERROR.Name = "ERROR";
			this.ERROR.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ERROR.Size = new System.Drawing.Size(472, 168);
			this.ERROR.TabIndex = 4;
			this.ERROR.Text = "";
			this.ERROR.WordWrap = false;
			// 
			// IGNORE_BUTTON
			// 
			this.IGNORE_BUTTON.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.IGNORE_BUTTON.Font = new System.Drawing.Font("Tahoma", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.IGNORE_BUTTON.Location = new System.Drawing.Point(16, 248);
			this.IGNORE_BUTTON.Name = "IGNORE_BUTTON";
			this.IGNORE_BUTTON.Size = new System.Drawing.Size(60, 20);
			this.IGNORE_BUTTON.TabIndex = 6;
			this.IGNORE_BUTTON.Text = "Ignore";
			this.IGNORE_BUTTON.Click += new System.EventHandler(this.IGNORE_BUTTON_Click);
			// 
			// SUBMIT_BUTTON
			// 
			this.SUBMIT_BUTTON.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.SUBMIT_BUTTON.Font = new System.Drawing.Font("Tahoma", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SUBMIT_BUTTON.Location = new System.Drawing.Point(360, 248);
			this.SUBMIT_BUTTON.Name = "SUBMIT_BUTTON";
			this.SUBMIT_BUTTON.Size = new System.Drawing.Size(60, 20);
			this.SUBMIT_BUTTON.TabIndex = 7;
			this.SUBMIT_BUTTON.Text = "Submit";
			this.SUBMIT_BUTTON.Click += new System.EventHandler(this.SUBMIT_BUTTON_Click);
			// 
			// CANCEL_BUTTON
			// 
			this.CANCEL_BUTTON.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CANCEL_BUTTON.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CANCEL_BUTTON.Font = new System.Drawing.Font("Tahoma", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CANCEL_BUTTON.Location = new System.Drawing.Point(432, 248);
			this.CANCEL_BUTTON.Name = "CANCEL_BUTTON";
			this.CANCEL_BUTTON.Size = new System.Drawing.Size(60, 20);
			this.CANCEL_BUTTON.TabIndex = 8;
			this.CANCEL_BUTTON.Text = "Cancel";
			this.CANCEL_BUTTON.Click += new System.EventHandler(this.CANCEL_BUTTON_Click);
			// 
			// ExceptionDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.CANCEL_BUTTON;
			this.ClientSize = new System.Drawing.Size(504, 274);
			this.Controls.Add(this.CANCEL_BUTTON);
			this.Controls.Add(this.SUBMIT_BUTTON);
			this.Controls.Add(this.IGNORE_BUTTON);
			this.Controls.Add(this.ERROR);
			this.Controls.Add(this.ERROR_LABEL);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(400, 250);
			this.Name = "ExceptionDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = " Exception";
			this.ResumeLayout(false);

		}
		#endregion

		private void IGNORE_BUTTON_Click(object sender, System.EventArgs e)
		{
			// Setting the static flag before closing makes it take effect for every later call to
			// Show.
			Ignore = true;
			Close();
		}

		private void CANCEL_BUTTON_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        private void SUBMIT_BUTTON_Click(object sender, System.EventArgs e)
        {
            XMLHTTP Connection = new XMLHTTP("http://reports.example/cgi-bin/casxml.asp");

            // The report is sent as the box's current text, UTF-8 encoded and then base64 encoded
            // for CONTENT_DATA.
            byte[] Report = Encoding.UTF8.GetBytes(this.ERROR.Text);

            StringBuilder sb = new StringBuilder();
            XmlTextWriter Writer = new XmlTextWriter(new StringWriter(sb));

            // Nesting is CAS, then TAGLIST, then three BEGIN_SECTION elements, and each
            // WriteStartElement needs its matching WriteEndElement.
            Writer.WriteStartElement("CAS");

            Writer.WriteElementString("DOMAIN_NAME", @"\\REPORTHOST\NETSATISFAXTION");
            Writer.WriteElementString("REMOTE_LOGON_NAME", @"NETSATISFAXTION");
            Writer.WriteElementString("PROTOCOL", "2");

            Writer.WriteStartElement("TAGLIST");

            Writer.WriteElementString("SEND_MESSAGE", String.Empty);
            Writer.WriteElementString("REGISTERED_NAME", "ReportUser");
            Writer.WriteElementString("REGISTERED_PASSWORD", String.Empty);
            Writer.WriteElementString("TRANSFER_TYPE", "1");

            Writer.WriteStartElement("BEGIN_SECTION");

            Writer.WriteElementString("RECEIVER_ADDRESS", "SMTPPOST!bugreport@reports.example");
            Writer.WriteElementString("RECEIVER_NAME", "Bug Report");

            Writer.WriteEndElement();

            Writer.WriteStartElement("BEGIN_SECTION");

            Writer.WriteElementString("CUSTOM_SECTION", String.Empty);
            Writer.WriteElementString("SUBJECT", "Exception Report");
            Writer.WriteElementString("SENDER_NAME", "Exception Handler");
            Writer.WriteElementString("EMAIL_SENDER_ADDRESS", "noreply@noreply.com");

            Writer.WriteEndElement();

            Writer.WriteStartElement("BEGIN_SECTION");

            Writer.WriteElementString("CONTENT_PART", "2");
            Writer.WriteElementString("CONTENT_TYPE", "1");
            Writer.WriteElementString("CONTENT_DATA", Convert.ToBase64String(Report, 0, Report.Length));

            Writer.WriteEndElement();

            // These two calls close TAGLIST and then CAS.
            Writer.WriteEndElement();

            Writer.WriteEndElement();

            Connection.SendSync(sb.ToString());

            Close();
        }
	}
}
