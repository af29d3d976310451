/*
 * A dialog with one resizable, monospaced text box that keeps Enter and Tab as text; OK and Cancel
 * close it through DialogResult, Escape cancelling.
 */
using System;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Asks for the text of a typed fax page; the caller writes TEXT to a .txt part.
	/// </summary>
	public class AddText : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox TEXT;
		private System.Windows.Forms.Button BUTTON_OK;
		private System.Windows.Forms.Button BUTTON_CANCEL;

		public AddText()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.TEXT = new System.Windows.Forms.TextBox();
			this.BUTTON_OK = new System.Windows.Forms.Button();
			this.BUTTON_CANCEL = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TEXT
			// 
			this.TEXT.AcceptsReturn = true;
			this.TEXT.AcceptsTab = true;
			this.TEXT.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
			this.TEXT.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.TEXT.Location = new System.Drawing.Point(12, 12);
			this.TEXT.Multiline = true;
			this.TEXT.Name = "TEXT";
			this.TEXT.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.TEXT.Size = new System.Drawing.Size(480, 300);
			this.TEXT.TabIndex = 0;
			// 
			// BUTTON_OK
			// 
			this.BUTTON_OK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.BUTTON_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BUTTON_OK.Location = new System.Drawing.Point(336, 322);
			this.BUTTON_OK.Name = "BUTTON_OK";
			this.BUTTON_OK.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_OK.TabIndex = 1;
			this.BUTTON_OK.Text = "OK";
			this.BUTTON_OK.UseVisualStyleBackColor = true;
			// 
			// BUTTON_CANCEL
			// 
			this.BUTTON_CANCEL.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BUTTON_CANCEL.Location = new System.Drawing.Point(417, 322);
			this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
			this.BUTTON_CANCEL.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_CANCEL.TabIndex = 2;
			this.BUTTON_CANCEL.Text = "Cancel";
			this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
			// 
			// AddText
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.BUTTON_CANCEL;
			this.ClientSize = new System.Drawing.Size(504, 357);
			this.Controls.Add(this.BUTTON_CANCEL);
			this.Controls.Add(this.BUTTON_OK);
			this.Controls.Add(this.TEXT);
			this.MinimizeBox = false;
			this.Name = "AddText";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Text";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
