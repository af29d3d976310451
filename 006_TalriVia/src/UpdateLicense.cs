/*
 * Modal dialog that takes a new license key and enables OK only while
 * SetupFaxHardware.ValidateLicenseKey accepts the typed text. On OK it stores the key in
 * SFH.LicenseKey and closes with DialogResult.OK; Cancel closes without touching SFH.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
    class UpdateLicense : Form
    {
        public SetupFaxHardware SFH;

        private IContainer components;

        private Label LABEL_LICENSE_KEY;

        private Button BUTTON_CANCEL;

        private Button BUTTON_OK;

        public MaskedTextBox LICENSE_KEY;

        public UpdateLicense(SetupFaxHardware SFH)
        {
            this.SFH = SFH;

            this.InitializeComponent();
            // Runs after InitializeComponent, so the width set by the shared helper replaces the
            // designer's size for LICENSE_KEY.
            SetupLicenseControl.set_license_key_tb_width(LICENSE_KEY);
        }

        private void BUTTON_OK_Click(object sender, System.EventArgs e)
        {
            SFH.LicenseKey = LICENSE_KEY.Text;
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void BUTTON_CANCEL_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void LICENSE_KEY_TextChanged(object sender, System.EventArgs e)
        {
            // Revalidates on every text change; OK starts disabled in the designer, so it stays
            // off until the first valid key.
            if (SFH.ValidateLicenseKey(LICENSE_KEY.Text))
            {
                BUTTON_OK.Enabled = true;
            }
            else
            {
                BUTTON_OK.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.LABEL_LICENSE_KEY = new System.Windows.Forms.Label();
            this.BUTTON_CANCEL = new System.Windows.Forms.Button();
            this.BUTTON_OK = new System.Windows.Forms.Button();
            this.LICENSE_KEY = new System.Windows.Forms.MaskedTextBox();
            this.SuspendLayout();
            // 
            // LABEL_LICENSE_KEY
            // 
            this.LABEL_LICENSE_KEY.AutoSize = true;
            this.LABEL_LICENSE_KEY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_LICENSE_KEY.Location = new System.Drawing.Point(34, 28);
            this.LABEL_LICENSE_KEY.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LABEL_LICENSE_KEY.Name = "LABEL_LICENSE_KEY";
            this.LABEL_LICENSE_KEY.Size = new System.Drawing.Size(150, 17);
            this.LABEL_LICENSE_KEY.TabIndex = 3;
            this.LABEL_LICENSE_KEY.Text = "Enter new license key";
            // 
            // BUTTON_CANCEL
            // 
            this.BUTTON_CANCEL.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BUTTON_CANCEL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_CANCEL.Location = new System.Drawing.Point(178, 96);
            this.BUTTON_CANCEL.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
            this.BUTTON_CANCEL.Size = new System.Drawing.Size(100, 26);
            this.BUTTON_CANCEL.TabIndex = 2;
            this.BUTTON_CANCEL.Text = "Cancel";
            this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
            this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
            // 
            // BUTTON_OK
            // 
            this.BUTTON_OK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.BUTTON_OK.Enabled = false;
            this.BUTTON_OK.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_OK.Location = new System.Drawing.Point(58, 96);
            this.BUTTON_OK.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_OK.Name = "BUTTON_OK";
            this.BUTTON_OK.Size = new System.Drawing.Size(100, 26);
            this.BUTTON_OK.TabIndex = 1;
            this.BUTTON_OK.Text = "OK";
            this.BUTTON_OK.UseVisualStyleBackColor = true;
            this.BUTTON_OK.Click += new System.EventHandler(this.BUTTON_OK_Click);
            // 
            // LICENSE_KEY
            // 
            this.LICENSE_KEY.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LICENSE_KEY.Location = new System.Drawing.Point(37, 49);
            this.LICENSE_KEY.Margin = new System.Windows.Forms.Padding(4);
            this.LICENSE_KEY.Mask = ">AAAAAA-AAAAAA->&&&&&&-&&&&&&";
            this.LICENSE_KEY.Name = "LICENSE_KEY";
            this.LICENSE_KEY.Size = new System.Drawing.Size(266, 24);
            this.LICENSE_KEY.TabIndex = 0;
            this.LICENSE_KEY.TextChanged += new System.EventHandler(this.LICENSE_KEY_TextChanged);
            // 
            // UpdateLicense
            // 
            this.AcceptButton = this.BUTTON_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BUTTON_CANCEL;
            this.ClientSize = new System.Drawing.Size(336, 140);
            this.Controls.Add(this.LICENSE_KEY);
            this.Controls.Add(this.BUTTON_OK);
            this.Controls.Add(this.BUTTON_CANCEL);
            this.Controls.Add(this.LABEL_LICENSE_KEY);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateLicense";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update License Key";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
