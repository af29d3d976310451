namespace TalriVia
{
  partial class SetupHardwareControl
  {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.CheckBox DETECT_SERIAL;
    private System.Windows.Forms.Label LABEL_UNCERTIFIED;
    private System.Windows.Forms.CheckBox DETECT_T38;
    private System.Windows.Forms.CheckBox DETECT_MAINPINE;
    private System.Windows.Forms.CheckBox DETECT_EICON;
    private System.Windows.Forms.CheckBox DETECT_BROOKTROUT;
    private System.Windows.Forms.Label LABEL_TALRIVIA_CERTIFIED;
    private System.Windows.Forms.Label LABEL_HARDWARE_DESC;
    private System.Windows.Forms.CheckBox DETECT_DOTFAX_NET_SERVER;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.DETECT_SERIAL = new System.Windows.Forms.CheckBox();
      this.LABEL_UNCERTIFIED = new System.Windows.Forms.Label();
      this.DETECT_T38 = new System.Windows.Forms.CheckBox();
      this.DETECT_MAINPINE = new System.Windows.Forms.CheckBox();
      this.DETECT_EICON = new System.Windows.Forms.CheckBox();
      this.DETECT_BROOKTROUT = new System.Windows.Forms.CheckBox();
      this.LABEL_TALRIVIA_CERTIFIED = new System.Windows.Forms.Label();
      this.LABEL_HARDWARE_DESC = new System.Windows.Forms.Label();
      this.DETECT_DOTFAX_NET_SERVER = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // DETECT_SERIAL
      // 
      this.DETECT_SERIAL.AutoSize = true;
      this.DETECT_SERIAL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_SERIAL.Location = new System.Drawing.Point(88, 240);
      this.DETECT_SERIAL.Name = "DETECT_SERIAL";
      this.DETECT_SERIAL.Size = new System.Drawing.Size(229, 21);
      this.DETECT_SERIAL.TabIndex = 17;
      this.DETECT_SERIAL.Text = "Fax Modems (Class 1/Class 2)";
      this.DETECT_SERIAL.UseVisualStyleBackColor = true;
      this.DETECT_SERIAL.CheckedChanged += new System.EventHandler(this.DETECT_SERIAL_CheckedChanged);
      // 
      // LABEL_UNCERTIFIED
      // 
      this.LABEL_UNCERTIFIED.AutoSize = true;
      this.LABEL_UNCERTIFIED.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.LABEL_UNCERTIFIED.Location = new System.Drawing.Point(60, 213);
      this.LABEL_UNCERTIFIED.Name = "LABEL_UNCERTIFIED";
      this.LABEL_UNCERTIFIED.Size = new System.Drawing.Size(150, 17);
      this.LABEL_UNCERTIFIED.TabIndex = 16;
      this.LABEL_UNCERTIFIED.Text = "Alternate Fax Devices";
      // 
      // DETECT_T38
      // 
      this.DETECT_T38.AutoSize = true;
      this.DETECT_T38.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_T38.Location = new System.Drawing.Point(88, 107);
      this.DETECT_T38.Name = "DETECT_T38";
      this.DETECT_T38.Size = new System.Drawing.Size(309, 21);
      this.DETECT_T38.TabIndex = 12;
      this.DETECT_T38.Text = "IP Fax (SIP T.38) Gateway [Legacy Drivers]";
      this.DETECT_T38.UseVisualStyleBackColor = true;
      this.DETECT_T38.CheckedChanged += new System.EventHandler(this.DETECT_T38_CheckedChanged);
      // 
      // DETECT_MAINPINE
      // 
      this.DETECT_MAINPINE.AutoSize = true;
      this.DETECT_MAINPINE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_MAINPINE.Location = new System.Drawing.Point(88, 132);
      this.DETECT_MAINPINE.Name = "DETECT_MAINPINE";
      this.DETECT_MAINPINE.Size = new System.Drawing.Size(156, 21);
      this.DETECT_MAINPINE.TabIndex = 13;
      this.DETECT_MAINPINE.Text = "Mainpine Fax Cards";
      this.DETECT_MAINPINE.UseVisualStyleBackColor = true;
      this.DETECT_MAINPINE.CheckedChanged += new System.EventHandler(this.DETECT_MAINPINE_CheckedChanged);
      // 
      // DETECT_EICON
      // 
      this.DETECT_EICON.AutoSize = true;
      this.DETECT_EICON.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_EICON.Location = new System.Drawing.Point(88, 157);
      this.DETECT_EICON.Name = "DETECT_EICON";
      this.DETECT_EICON.Size = new System.Drawing.Size(136, 21);
      this.DETECT_EICON.TabIndex = 14;
      this.DETECT_EICON.Text = "Eicon Fax Cards";
      this.DETECT_EICON.UseVisualStyleBackColor = true;
      this.DETECT_EICON.CheckedChanged += new System.EventHandler(this.DETECT_EICON_CheckedChanged);
      // 
      // DETECT_BROOKTROUT
      // 
      this.DETECT_BROOKTROUT.AutoSize = true;
      this.DETECT_BROOKTROUT.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_BROOKTROUT.Location = new System.Drawing.Point(88, 182);
      this.DETECT_BROOKTROUT.Name = "DETECT_BROOKTROUT";
      this.DETECT_BROOKTROUT.Size = new System.Drawing.Size(166, 21);
      this.DETECT_BROOKTROUT.TabIndex = 15;
      this.DETECT_BROOKTROUT.Text = "Brooktrout Fax Cards";
      this.DETECT_BROOKTROUT.UseVisualStyleBackColor = true;
      this.DETECT_BROOKTROUT.CheckedChanged += new System.EventHandler(this.DETECT_BROOKTROUT_CheckedChanged);
      // 
      // LABEL_TALRIVIA_CERTIFIED
      // 
      this.LABEL_TALRIVIA_CERTIFIED.AutoSize = true;
      this.LABEL_TALRIVIA_CERTIFIED.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.LABEL_TALRIVIA_CERTIFIED.Location = new System.Drawing.Point(60, 57);
      this.LABEL_TALRIVIA_CERTIFIED.Name = "LABEL_TALRIVIA_CERTIFIED";
      this.LABEL_TALRIVIA_CERTIFIED.Size = new System.Drawing.Size(119, 17);
      this.LABEL_TALRIVIA_CERTIFIED.TabIndex = 11;
      this.LABEL_TALRIVIA_CERTIFIED.Text = "Certified Devices";
      // 
      // LABEL_HARDWARE_DESC
      // 
      this.LABEL_HARDWARE_DESC.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.LABEL_HARDWARE_DESC.Location = new System.Drawing.Point(19, 21);
      this.LABEL_HARDWARE_DESC.Name = "LABEL_HARDWARE_DESC";
      this.LABEL_HARDWARE_DESC.Size = new System.Drawing.Size(482, 36);
      this.LABEL_HARDWARE_DESC.TabIndex = 10;
      this.LABEL_HARDWARE_DESC.Text = "Select the fax devices you would like to detect and configure.";
      // 
      // DETECT_DOTFAX_NET_SERVER
      // 
      this.DETECT_DOTFAX_NET_SERVER.AutoSize = true;
      this.DETECT_DOTFAX_NET_SERVER.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DETECT_DOTFAX_NET_SERVER.Location = new System.Drawing.Point(88, 82);
      this.DETECT_DOTFAX_NET_SERVER.Name = "DETECT_DOTFAX_NET_SERVER";
      this.DETECT_DOTFAX_NET_SERVER.Size = new System.Drawing.Size(199, 21);
      this.DETECT_DOTFAX_NET_SERVER.TabIndex = 18;
      this.DETECT_DOTFAX_NET_SERVER.Text = "IP Fax (SIP T.38) Gateway";
      this.DETECT_DOTFAX_NET_SERVER.UseVisualStyleBackColor = true;
      this.DETECT_DOTFAX_NET_SERVER.CheckedChanged += new System.EventHandler(this.DETECT_DOTFAX_NET_SERVER_CheckedChanged);
      // 
      // SetupHardwareControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.DETECT_DOTFAX_NET_SERVER);
      this.Controls.Add(this.DETECT_SERIAL);
      this.Controls.Add(this.LABEL_UNCERTIFIED);
      this.Controls.Add(this.DETECT_T38);
      this.Controls.Add(this.DETECT_MAINPINE);
      this.Controls.Add(this.DETECT_EICON);
      this.Controls.Add(this.DETECT_BROOKTROUT);
      this.Controls.Add(this.LABEL_TALRIVIA_CERTIFIED);
      this.Controls.Add(this.LABEL_HARDWARE_DESC);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "SetupHardwareControl";
      this.Size = new System.Drawing.Size(600, 380);
      this.Leave += new System.EventHandler(this.control_leave);
      this.Enter += new System.EventHandler(this.control_enter);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
