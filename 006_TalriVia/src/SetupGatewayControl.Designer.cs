namespace TalriVia
{
  partial class SetupGatewayControl
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.BUTTON_BROWSE = new System.Windows.Forms.Button();
      this.PORT_COUNT = new System.Windows.Forms.NumericUpDown();
      this.LABEL_PORT_COUNT = new System.Windows.Forms.Label();
      this.GATEWAY_URL = new System.Windows.Forms.TextBox();
      this.LABEL_GATEWAY = new System.Windows.Forms.Label();
      this.AdvancedPanel = new System.Windows.Forms.Panel();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.GatewayRadioButton = new System.Windows.Forms.RadioButton();
      this.ProxyRadioButton = new System.Windows.Forms.RadioButton();
      this.GatewayPanel = new System.Windows.Forms.Panel();
      this.ProxyPanel = new System.Windows.Forms.Panel();
      this.RegistrarPanel = new System.Windows.Forms.Panel();
      this.RegistrarBackPanel = new System.Windows.Forms.Panel();
      this.RegistrarFillPanel = new System.Windows.Forms.Panel();
      this.REGISTRAR_AOR = new System.Windows.Forms.TextBox();
      this.RegistrarAORLabel = new System.Windows.Forms.Label();
      this.RegistrarTopPanel = new System.Windows.Forms.Panel();
      this.REGISTRAR_URL = new System.Windows.Forms.TextBox();
      this.REGISTRAR_PASSWORD = new System.Windows.Forms.TextBox();
      this.label13 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.REGISTRAR_USER = new System.Windows.Forms.TextBox();
      this.label10 = new System.Windows.Forms.Label();
      this.SameLogonAsProxyCheckBox = new System.Windows.Forms.CheckBox();
      this.PROXY_PASSWORD = new System.Windows.Forms.TextBox();
      this.PROXY_URL = new System.Windows.Forms.TextBox();
      this.LABEL_PROXY_PASSWORD = new System.Windows.Forms.Label();
      this.LABEL_PROXY_URL = new System.Windows.Forms.Label();
      this.PROXY_USER = new System.Windows.Forms.TextBox();
      this.LABEL_PROXY_USER = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.BasicPanel = new System.Windows.Forms.Panel();
      this.ShowAdvancedLinkLabel = new System.Windows.Forms.LinkLabel();
      this.BasicGatewayComboBox = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.UpdateBasicGatewayListTimer = new System.Windows.Forms.Timer(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.PORT_COUNT)).BeginInit();
      this.AdvancedPanel.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.GatewayPanel.SuspendLayout();
      this.ProxyPanel.SuspendLayout();
      this.RegistrarPanel.SuspendLayout();
      this.RegistrarBackPanel.SuspendLayout();
      this.RegistrarFillPanel.SuspendLayout();
      this.RegistrarTopPanel.SuspendLayout();
      this.flowLayoutPanel1.SuspendLayout();
      this.BasicPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // BUTTON_BROWSE
      // 
      this.BUTTON_BROWSE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.BUTTON_BROWSE.Location = new System.Drawing.Point(454, 2);
      this.BUTTON_BROWSE.Name = "BUTTON_BROWSE";
      this.BUTTON_BROWSE.Size = new System.Drawing.Size(97, 26);
      this.BUTTON_BROWSE.TabIndex = 2;
      this.BUTTON_BROWSE.Text = "Browse...";
      this.BUTTON_BROWSE.UseVisualStyleBackColor = true;
      this.BUTTON_BROWSE.Click += new System.EventHandler(this.BUTTON_BROWSE_Click);
      // 
      // PORT_COUNT
      // 
      this.PORT_COUNT.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.PORT_COUNT.Location = new System.Drawing.Point(85, 1);
      this.PORT_COUNT.Margin = new System.Windows.Forms.Padding(0, 1, 3, 3);
      this.PORT_COUNT.Maximum = new decimal(new int[] {
            1344,
            0,
            0,
            0});
      this.PORT_COUNT.Name = "PORT_COUNT";
      this.PORT_COUNT.Size = new System.Drawing.Size(54, 25);
      this.PORT_COUNT.TabIndex = 2;
      this.PORT_COUNT.ValueChanged += new System.EventHandler(this.PORT_COUNT_ValueChanged);
      // 
      // LABEL_PORT_COUNT
      // 
      this.LABEL_PORT_COUNT.AutoSize = true;
      this.LABEL_PORT_COUNT.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.LABEL_PORT_COUNT.Location = new System.Drawing.Point(3, 4);
      this.LABEL_PORT_COUNT.Margin = new System.Windows.Forms.Padding(3, 4, 0, 0);
      this.LABEL_PORT_COUNT.Name = "LABEL_PORT_COUNT";
      this.LABEL_PORT_COUNT.Size = new System.Drawing.Size(82, 17);
      this.LABEL_PORT_COUNT.TabIndex = 1;
      this.LABEL_PORT_COUNT.Text = "Port Count:";
      this.LABEL_PORT_COUNT.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // GATEWAY_URL
      // 
      this.GATEWAY_URL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.GATEWAY_URL.Location = new System.Drawing.Point(116, 3);
      this.GATEWAY_URL.Name = "GATEWAY_URL";
      this.GATEWAY_URL.Size = new System.Drawing.Size(328, 25);
      this.GATEWAY_URL.TabIndex = 1;
      // 
      // LABEL_GATEWAY
      // 
      this.LABEL_GATEWAY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.LABEL_GATEWAY.Location = new System.Drawing.Point(22, 6);
      this.LABEL_GATEWAY.Name = "LABEL_GATEWAY";
      this.LABEL_GATEWAY.Size = new System.Drawing.Size(88, 17);
      this.LABEL_GATEWAY.TabIndex = 0;
      this.LABEL_GATEWAY.Text = "Gateway:";
      this.LABEL_GATEWAY.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // AdvancedPanel
      // 
      this.AdvancedPanel.Controls.Add(this.groupBox1);
      this.AdvancedPanel.Controls.Add(this.label3);
      this.AdvancedPanel.Controls.Add(this.flowLayoutPanel1);
      this.AdvancedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.AdvancedPanel.Location = new System.Drawing.Point(0, 0);
      this.AdvancedPanel.Name = "AdvancedPanel";
      this.AdvancedPanel.Size = new System.Drawing.Size(679, 422);
      this.AdvancedPanel.TabIndex = 0;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.GatewayRadioButton);
      this.groupBox1.Controls.Add(this.ProxyRadioButton);
      this.groupBox1.Controls.Add(this.GatewayPanel);
      this.groupBox1.Controls.Add(this.ProxyPanel);
      this.groupBox1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.groupBox1.Location = new System.Drawing.Point(60, 44);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(595, 371);
      this.groupBox1.TabIndex = 6;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Specify how you will use a VoIP gateway for faxing from this computer";
      // 
      // GatewayRadioButton
      // 
      this.GatewayRadioButton.AutoSize = true;
      this.GatewayRadioButton.Checked = true;
      this.GatewayRadioButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.GatewayRadioButton.Location = new System.Drawing.Point(23, 28);
      this.GatewayRadioButton.Name = "GatewayRadioButton";
      this.GatewayRadioButton.Size = new System.Drawing.Size(411, 21);
      this.GatewayRadioButton.TabIndex = 0;
      this.GatewayRadioButton.TabStop = true;
      this.GatewayRadioButton.Text = "Direct to this VoIP gateway (enter IP address or host name)";
      this.GatewayRadioButton.UseVisualStyleBackColor = true;
      this.GatewayRadioButton.CheckedChanged += new System.EventHandler(this.common_RadioButton_CheckedChanged);
      // 
      // ProxyRadioButton
      // 
      this.ProxyRadioButton.AutoSize = true;
      this.ProxyRadioButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ProxyRadioButton.Location = new System.Drawing.Point(23, 96);
      this.ProxyRadioButton.Name = "ProxyRadioButton";
      this.ProxyRadioButton.Size = new System.Drawing.Size(218, 21);
      this.ProxyRadioButton.TabIndex = 2;
      this.ProxyRadioButton.Text = "Through this SIP proxy/server";
      this.ProxyRadioButton.UseVisualStyleBackColor = true;
      // 
      // GatewayPanel
      // 
      this.GatewayPanel.Controls.Add(this.LABEL_GATEWAY);
      this.GatewayPanel.Controls.Add(this.BUTTON_BROWSE);
      this.GatewayPanel.Controls.Add(this.GATEWAY_URL);
      this.GatewayPanel.Location = new System.Drawing.Point(25, 54);
      this.GatewayPanel.Name = "GatewayPanel";
      this.GatewayPanel.Size = new System.Drawing.Size(562, 35);
      this.GatewayPanel.TabIndex = 1;
      // 
      // ProxyPanel
      // 
      this.ProxyPanel.Controls.Add(this.RegistrarPanel);
      this.ProxyPanel.Controls.Add(this.PROXY_PASSWORD);
      this.ProxyPanel.Controls.Add(this.PROXY_URL);
      this.ProxyPanel.Controls.Add(this.LABEL_PROXY_PASSWORD);
      this.ProxyPanel.Controls.Add(this.LABEL_PROXY_URL);
      this.ProxyPanel.Controls.Add(this.PROXY_USER);
      this.ProxyPanel.Controls.Add(this.LABEL_PROXY_USER);
      this.ProxyPanel.Enabled = false;
      this.ProxyPanel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ProxyPanel.Location = new System.Drawing.Point(25, 122);
      this.ProxyPanel.Name = "ProxyPanel";
      this.ProxyPanel.Size = new System.Drawing.Size(562, 246);
      this.ProxyPanel.TabIndex = 3;
      // 
      // RegistrarPanel
      // 
      this.RegistrarPanel.Controls.Add(this.RegistrarBackPanel);
      this.RegistrarPanel.Controls.Add(this.SameLogonAsProxyCheckBox);
      this.RegistrarPanel.Location = new System.Drawing.Point(0, 92);
      this.RegistrarPanel.Name = "RegistrarPanel";
      this.RegistrarPanel.Size = new System.Drawing.Size(457, 151);
      this.RegistrarPanel.TabIndex = 14;
      // 
      // RegistrarBackPanel
      // 
      this.RegistrarBackPanel.Controls.Add(this.RegistrarFillPanel);
      this.RegistrarBackPanel.Controls.Add(this.RegistrarTopPanel);
      this.RegistrarBackPanel.Location = new System.Drawing.Point(0, 27);
      this.RegistrarBackPanel.Name = "RegistrarBackPanel";
      this.RegistrarBackPanel.Size = new System.Drawing.Size(454, 124);
      this.RegistrarBackPanel.TabIndex = 10;
      // 
      // RegistrarFillPanel
      // 
      this.RegistrarFillPanel.Controls.Add(this.REGISTRAR_AOR);
      this.RegistrarFillPanel.Controls.Add(this.RegistrarAORLabel);
      this.RegistrarFillPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.RegistrarFillPanel.Location = new System.Drawing.Point(0, 90);
      this.RegistrarFillPanel.Name = "RegistrarFillPanel";
      this.RegistrarFillPanel.Size = new System.Drawing.Size(454, 34);
      this.RegistrarFillPanel.TabIndex = 1;
      // 
      // REGISTRAR_AOR
      // 
      this.REGISTRAR_AOR.Location = new System.Drawing.Point(116, 2);
      this.REGISTRAR_AOR.Name = "REGISTRAR_AOR";
      this.REGISTRAR_AOR.Size = new System.Drawing.Size(264, 25);
      this.REGISTRAR_AOR.TabIndex = 8;
      // 
      // RegistrarAORLabel
      // 
      this.RegistrarAORLabel.Location = new System.Drawing.Point(6, 4);
      this.RegistrarAORLabel.Name = "RegistrarAORLabel";
      this.RegistrarAORLabel.Size = new System.Drawing.Size(103, 19);
      this.RegistrarAORLabel.TabIndex = 7;
      this.RegistrarAORLabel.Text = "AoR:";
      this.RegistrarAORLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.RegistrarAORLabel.UseCompatibleTextRendering = true;
      // 
      // RegistrarTopPanel
      // 
      this.RegistrarTopPanel.Controls.Add(this.REGISTRAR_URL);
      this.RegistrarTopPanel.Controls.Add(this.REGISTRAR_PASSWORD);
      this.RegistrarTopPanel.Controls.Add(this.label13);
      this.RegistrarTopPanel.Controls.Add(this.label11);
      this.RegistrarTopPanel.Controls.Add(this.REGISTRAR_USER);
      this.RegistrarTopPanel.Controls.Add(this.label10);
      this.RegistrarTopPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.RegistrarTopPanel.Location = new System.Drawing.Point(0, 0);
      this.RegistrarTopPanel.Name = "RegistrarTopPanel";
      this.RegistrarTopPanel.Size = new System.Drawing.Size(454, 90);
      this.RegistrarTopPanel.TabIndex = 0;
      // 
      // REGISTRAR_URL
      // 
      this.REGISTRAR_URL.Location = new System.Drawing.Point(116, 2);
      this.REGISTRAR_URL.Name = "REGISTRAR_URL";
      this.REGISTRAR_URL.Size = new System.Drawing.Size(328, 25);
      this.REGISTRAR_URL.TabIndex = 2;
      // 
      // REGISTRAR_PASSWORD
      // 
      this.REGISTRAR_PASSWORD.Location = new System.Drawing.Point(116, 62);
      this.REGISTRAR_PASSWORD.Name = "REGISTRAR_PASSWORD";
      this.REGISTRAR_PASSWORD.Size = new System.Drawing.Size(263, 25);
      this.REGISTRAR_PASSWORD.TabIndex = 6;
      this.REGISTRAR_PASSWORD.UseSystemPasswordChar = true;
      // 
      // label13
      // 
      this.label13.Location = new System.Drawing.Point(6, 4);
      this.label13.Name = "label13";
      this.label13.Size = new System.Drawing.Size(104, 19);
      this.label13.TabIndex = 1;
      this.label13.Text = "Registrar:";
      this.label13.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.label13.UseCompatibleTextRendering = true;
      // 
      // label11
      // 
      this.label11.Location = new System.Drawing.Point(6, 64);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(103, 19);
      this.label11.TabIndex = 5;
      this.label11.Text = "Password:";
      this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.label11.UseCompatibleTextRendering = true;
      // 
      // REGISTRAR_USER
      // 
      this.REGISTRAR_USER.Location = new System.Drawing.Point(116, 32);
      this.REGISTRAR_USER.Name = "REGISTRAR_USER";
      this.REGISTRAR_USER.Size = new System.Drawing.Size(263, 25);
      this.REGISTRAR_USER.TabIndex = 4;
      // 
      // label10
      // 
      this.label10.Location = new System.Drawing.Point(6, 34);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(104, 19);
      this.label10.TabIndex = 3;
      this.label10.Text = "User name:";
      this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.label10.UseCompatibleTextRendering = true;
      // 
      // SameLogonAsProxyCheckBox
      // 
      this.SameLogonAsProxyCheckBox.AutoSize = true;
      this.SameLogonAsProxyCheckBox.BackColor = System.Drawing.Color.Transparent;
      this.SameLogonAsProxyCheckBox.Location = new System.Drawing.Point(10, 5);
      this.SameLogonAsProxyCheckBox.Name = "SameLogonAsProxyCheckBox";
      this.SameLogonAsProxyCheckBox.Size = new System.Drawing.Size(319, 21);
      this.SameLogonAsProxyCheckBox.TabIndex = 0;
      this.SameLogonAsProxyCheckBox.Text = "SIP registrar logon same as SIP proxy/server";
      this.SameLogonAsProxyCheckBox.UseVisualStyleBackColor = true;
      this.SameLogonAsProxyCheckBox.CheckedChanged += new System.EventHandler(this.SameLogonAsProxyCheckBox_CheckedChanged);
      // 
      // PROXY_PASSWORD
      // 
      this.PROXY_PASSWORD.Location = new System.Drawing.Point(116, 63);
      this.PROXY_PASSWORD.Name = "PROXY_PASSWORD";
      this.PROXY_PASSWORD.Size = new System.Drawing.Size(263, 25);
      this.PROXY_PASSWORD.TabIndex = 5;
      this.PROXY_PASSWORD.UseSystemPasswordChar = true;
      this.PROXY_PASSWORD.TextChanged += new System.EventHandler(this.common_proxy_TextChanged);
      // 
      // PROXY_URL
      // 
      this.PROXY_URL.Location = new System.Drawing.Point(116, 3);
      this.PROXY_URL.Name = "PROXY_URL";
      this.PROXY_URL.Size = new System.Drawing.Size(328, 25);
      this.PROXY_URL.TabIndex = 1;
      this.PROXY_URL.TextChanged += new System.EventHandler(this.common_proxy_TextChanged);
      // 
      // LABEL_PROXY_PASSWORD
      // 
      this.LABEL_PROXY_PASSWORD.Location = new System.Drawing.Point(14, 69);
      this.LABEL_PROXY_PASSWORD.Name = "LABEL_PROXY_PASSWORD";
      this.LABEL_PROXY_PASSWORD.Size = new System.Drawing.Size(96, 17);
      this.LABEL_PROXY_PASSWORD.TabIndex = 4;
      this.LABEL_PROXY_PASSWORD.Text = "Password:";
      this.LABEL_PROXY_PASSWORD.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // LABEL_PROXY_URL
      // 
      this.LABEL_PROXY_URL.Location = new System.Drawing.Point(14, 6);
      this.LABEL_PROXY_URL.Name = "LABEL_PROXY_URL";
      this.LABEL_PROXY_URL.Size = new System.Drawing.Size(96, 17);
      this.LABEL_PROXY_URL.TabIndex = 0;
      this.LABEL_PROXY_URL.Text = "Proxy:";
      this.LABEL_PROXY_URL.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // PROXY_USER
      // 
      this.PROXY_USER.Location = new System.Drawing.Point(116, 33);
      this.PROXY_USER.Name = "PROXY_USER";
      this.PROXY_USER.Size = new System.Drawing.Size(263, 25);
      this.PROXY_USER.TabIndex = 3;
      this.PROXY_USER.TextChanged += new System.EventHandler(this.common_proxy_TextChanged);
      // 
      // LABEL_PROXY_USER
      // 
      this.LABEL_PROXY_USER.Location = new System.Drawing.Point(14, 36);
      this.LABEL_PROXY_USER.Name = "LABEL_PROXY_USER";
      this.LABEL_PROXY_USER.Size = new System.Drawing.Size(96, 17);
      this.LABEL_PROXY_USER.TabIndex = 2;
      this.LABEL_PROXY_USER.Text = "User Name:";
      this.LABEL_PROXY_USER.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new System.Drawing.Point(19, 12);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(237, 17);
      this.label3.TabIndex = 5;
      this.label3.Text = "SIP T.38 VoIP Gateway Connection";
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
      this.flowLayoutPanel1.Controls.Add(this.LABEL_PORT_COUNT);
      this.flowLayoutPanel1.Controls.Add(this.PORT_COUNT);
      this.flowLayoutPanel1.Location = new System.Drawing.Point(515, 8);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(149, 30);
      this.flowLayoutPanel1.TabIndex = 3;
      // 
      // BasicPanel
      // 
      this.BasicPanel.Controls.Add(this.ShowAdvancedLinkLabel);
      this.BasicPanel.Controls.Add(this.BasicGatewayComboBox);
      this.BasicPanel.Controls.Add(this.label1);
      this.BasicPanel.Location = new System.Drawing.Point(13, 14);
      this.BasicPanel.Name = "BasicPanel";
      this.BasicPanel.Size = new System.Drawing.Size(553, 165);
      this.BasicPanel.TabIndex = 1;
      this.BasicPanel.Visible = false;
      // 
      // ShowAdvancedLinkLabel
      // 
      this.ShowAdvancedLinkLabel.AutoSize = true;
      this.ShowAdvancedLinkLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowAdvancedLinkLabel.Location = new System.Drawing.Point(315, 98);
      this.ShowAdvancedLinkLabel.Name = "ShowAdvancedLinkLabel";
      this.ShowAdvancedLinkLabel.Size = new System.Drawing.Size(170, 17);
      this.ShowAdvancedLinkLabel.TabIndex = 2;
      this.ShowAdvancedLinkLabel.TabStop = true;
      this.ShowAdvancedLinkLabel.Text = "Show Advanced Settings";
      this.ShowAdvancedLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ShowAdvancedLinkLabel_LinkClicked);
      // 
      // BasicGatewayComboBox
      // 
      this.BasicGatewayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.BasicGatewayComboBox.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.BasicGatewayComboBox.FormattingEnabled = true;
      this.BasicGatewayComboBox.Location = new System.Drawing.Point(70, 52);
      this.BasicGatewayComboBox.Name = "BasicGatewayComboBox";
      this.BasicGatewayComboBox.Size = new System.Drawing.Size(415, 25);
      this.BasicGatewayComboBox.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(67, 32);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(340, 17);
      this.label1.TabIndex = 0;
      this.label1.Text = "Select the VoIP gateway that will be used for faxing:";
      // 
      // UpdateBasicGatewayListTimer
      // 
      this.UpdateBasicGatewayListTimer.Interval = 3000;
      this.UpdateBasicGatewayListTimer.Tick += new System.EventHandler(this.UpdateBasicGatewayListTimer_Tick);
      // 
      // SetupGatewayControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.AdvancedPanel);
      this.Controls.Add(this.BasicPanel);
      this.Name = "SetupGatewayControl";
      this.Size = new System.Drawing.Size(679, 422);
      this.Leave += new System.EventHandler(this.control_leave);
      this.Enter += new System.EventHandler(this.control_enter);
      ((System.ComponentModel.ISupportInitialize)(this.PORT_COUNT)).EndInit();
      this.AdvancedPanel.ResumeLayout(false);
      this.AdvancedPanel.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.GatewayPanel.ResumeLayout(false);
      this.GatewayPanel.PerformLayout();
      this.ProxyPanel.ResumeLayout(false);
      this.ProxyPanel.PerformLayout();
      this.RegistrarPanel.ResumeLayout(false);
      this.RegistrarPanel.PerformLayout();
      this.RegistrarBackPanel.ResumeLayout(false);
      this.RegistrarFillPanel.ResumeLayout(false);
      this.RegistrarFillPanel.PerformLayout();
      this.RegistrarTopPanel.ResumeLayout(false);
      this.RegistrarTopPanel.PerformLayout();
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.BasicPanel.ResumeLayout(false);
      this.BasicPanel.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.Button BUTTON_BROWSE;
    private System.Windows.Forms.Label LABEL_PORT_COUNT;
    private System.Windows.Forms.TextBox GATEWAY_URL;
    private System.Windows.Forms.Label LABEL_GATEWAY;
    private System.Windows.Forms.NumericUpDown PORT_COUNT;
    private System.Windows.Forms.Panel AdvancedPanel;
    private System.Windows.Forms.Panel BasicPanel;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.LinkLabel ShowAdvancedLinkLabel;
    private System.Windows.Forms.ComboBox BasicGatewayComboBox;
    private System.Windows.Forms.Timer UpdateBasicGatewayListTimer;
    private System.Windows.Forms.RadioButton ProxyRadioButton;
    private System.Windows.Forms.RadioButton GatewayRadioButton;
    private System.Windows.Forms.Panel GatewayPanel;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Panel ProxyPanel;
    private System.Windows.Forms.Panel RegistrarPanel;
    private System.Windows.Forms.Panel RegistrarBackPanel;
    private System.Windows.Forms.Panel RegistrarFillPanel;
    private System.Windows.Forms.TextBox REGISTRAR_AOR;
    private System.Windows.Forms.Label RegistrarAORLabel;
    private System.Windows.Forms.Panel RegistrarTopPanel;
    public System.Windows.Forms.TextBox REGISTRAR_URL;
    private System.Windows.Forms.TextBox REGISTRAR_PASSWORD;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.TextBox REGISTRAR_USER;
    private System.Windows.Forms.Label label10;
    public System.Windows.Forms.CheckBox SameLogonAsProxyCheckBox;
    private System.Windows.Forms.TextBox PROXY_PASSWORD;
    private System.Windows.Forms.TextBox PROXY_URL;
    private System.Windows.Forms.Label LABEL_PROXY_PASSWORD;
    private System.Windows.Forms.Label LABEL_PROXY_URL;
    private System.Windows.Forms.TextBox PROXY_USER;
    private System.Windows.Forms.Label LABEL_PROXY_USER;
  }
}
