namespace TalriVia {
    partial class SetupDialog {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupDialog));
            this.CONFIG = new System.Windows.Forms.TabControl();
            this.TAB_LICENSE = new System.Windows.Forms.TabPage();
            this.setupLicenseControl = new TalriVia.SetupLicenseControl();
            this.TAB_HARDWARE = new System.Windows.Forms.TabPage();
            this.setupHardwareControl = new TalriVia.SetupHardwareControl();
            this.TAB_DOTNETFAX = new System.Windows.Forms.TabPage();
            this.setupDotFaxNetServerControl = new TalriVia.SetupDotFaxNetServerControl();
            this.TAB_GATEWAY = new System.Windows.Forms.TabPage();
            this.setupGatewayControl = new TalriVia.SetupGatewayControl();
            this.TAB_DEFAULTS = new System.Windows.Forms.TabPage();
            this.setupDefaultsControl = new TalriVia.SetupDefaultsControl();
            this.TAB_CLIENT = new System.Windows.Forms.TabPage();
            this.setupPortClientControl = new TalriVia.SetupPortClientControl();
            this.TAB_SERVER = new System.Windows.Forms.TabPage();
            this.setupPortServerControl = new TalriVia.SetupPortServerControl();
            this.TAB_PORTS = new System.Windows.Forms.TabPage();
            this.setupPortsControl = new TalriVia.SetupPortsControl();
            this.TAB_UPDATES = new System.Windows.Forms.TabPage();
            this.setupUpdatesControl = new TalriVia.SetupUpdatesControl();
            this.TAB_DIAGNOSTICS = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.InspectorButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.RESTORE_CONFIG_BUTTON = new System.Windows.Forms.Button();
            this.SAVE_CONFIG_BUTTON = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.StartServiceLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ShowErrorLinkLabel = new System.Windows.Forms.LinkLabel();
            this.StopServiceLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ServicesListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.BUTTON_CANCEL = new System.Windows.Forms.Button();
            this.BUTTON_OK = new System.Windows.Forms.Button();
            this.OPEN_FILE_DIALOG = new System.Windows.Forms.OpenFileDialog();
            this.SAVE_FILE_DIALOG = new System.Windows.Forms.SaveFileDialog();
            this.CONFIG.SuspendLayout();
            this.TAB_LICENSE.SuspendLayout();
            this.TAB_HARDWARE.SuspendLayout();
            this.TAB_DOTNETFAX.SuspendLayout();
            this.TAB_GATEWAY.SuspendLayout();
            this.TAB_DEFAULTS.SuspendLayout();
            this.TAB_CLIENT.SuspendLayout();
            this.TAB_SERVER.SuspendLayout();
            this.TAB_PORTS.SuspendLayout();
            this.TAB_UPDATES.SuspendLayout();
            this.TAB_DIAGNOSTICS.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // CONFIG
            // 
            this.CONFIG.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CONFIG.Controls.Add(this.TAB_LICENSE);
            this.CONFIG.Controls.Add(this.TAB_HARDWARE);
            this.CONFIG.Controls.Add(this.TAB_DOTNETFAX);
            this.CONFIG.Controls.Add(this.TAB_GATEWAY);
            this.CONFIG.Controls.Add(this.TAB_DEFAULTS);
            this.CONFIG.Controls.Add(this.TAB_CLIENT);
            this.CONFIG.Controls.Add(this.TAB_SERVER);
            this.CONFIG.Controls.Add(this.TAB_PORTS);
            this.CONFIG.Controls.Add(this.TAB_UPDATES);
            this.CONFIG.Controls.Add(this.TAB_DIAGNOSTICS);
            this.CONFIG.Font = new System.Drawing.Font("Arial", 9F);
            this.CONFIG.Location = new System.Drawing.Point(16, 16);
            this.CONFIG.Margin = new System.Windows.Forms.Padding(4);
            this.CONFIG.Name = "CONFIG";
            this.CONFIG.SelectedIndex = 0;
            this.CONFIG.Size = new System.Drawing.Size(755, 480);
            this.CONFIG.TabIndex = 0;
            this.CONFIG.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.CONFIG_Selecting);
            this.CONFIG.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.CONFIG_Deselecting);
            // 
            // TAB_LICENSE
            // 
            this.TAB_LICENSE.Controls.Add(this.setupLicenseControl);
            this.TAB_LICENSE.Location = new System.Drawing.Point(4, 26);
            this.TAB_LICENSE.Margin = new System.Windows.Forms.Padding(4);
            this.TAB_LICENSE.Name = "TAB_LICENSE";
            this.TAB_LICENSE.Size = new System.Drawing.Size(747, 450);
            this.TAB_LICENSE.TabIndex = 0;
            this.TAB_LICENSE.Text = "Licensing";
            this.TAB_LICENSE.UseVisualStyleBackColor = true;
            // 
            // setupLicenseControl
            // 
            this.setupLicenseControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupLicenseControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupLicenseControl.Location = new System.Drawing.Point(0, 0);
            this.setupLicenseControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupLicenseControl.Name = "setupLicenseControl";
            this.setupLicenseControl.Size = new System.Drawing.Size(747, 450);
            this.setupLicenseControl.TabIndex = 0;
            // 
            // TAB_HARDWARE
            // 
            this.TAB_HARDWARE.Controls.Add(this.setupHardwareControl);
            this.TAB_HARDWARE.Location = new System.Drawing.Point(4, 26);
            this.TAB_HARDWARE.Margin = new System.Windows.Forms.Padding(4);
            this.TAB_HARDWARE.Name = "TAB_HARDWARE";
            this.TAB_HARDWARE.Size = new System.Drawing.Size(747, 450);
            this.TAB_HARDWARE.TabIndex = 1;
            this.TAB_HARDWARE.Text = "Hardware";
            this.TAB_HARDWARE.UseVisualStyleBackColor = true;
            // 
            // setupHardwareControl
            // 
            this.setupHardwareControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupHardwareControl.Location = new System.Drawing.Point(0, 0);
            this.setupHardwareControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupHardwareControl.Name = "setupHardwareControl";
            this.setupHardwareControl.Size = new System.Drawing.Size(747, 450);
            this.setupHardwareControl.TabIndex = 10;
            // 
            // TAB_DOTNETFAX
            // 
            this.TAB_DOTNETFAX.Controls.Add(this.setupDotFaxNetServerControl);
            this.TAB_DOTNETFAX.Location = new System.Drawing.Point(4, 26);
            this.TAB_DOTNETFAX.Name = "TAB_DOTNETFAX";
            this.TAB_DOTNETFAX.Size = new System.Drawing.Size(747, 450);
            this.TAB_DOTNETFAX.TabIndex = 9;
            this.TAB_DOTNETFAX.Text = "VoIP Fax";
            this.TAB_DOTNETFAX.UseVisualStyleBackColor = true;
            // 
            // setupDotFaxNetServerControl
            // 
            this.setupDotFaxNetServerControl.AutoSize = true;
            this.setupDotFaxNetServerControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupDotFaxNetServerControl.Location = new System.Drawing.Point(3, 6);
            this.setupDotFaxNetServerControl.Margin = new System.Windows.Forms.Padding(4);
            this.setupDotFaxNetServerControl.Name = "setupDotFaxNetServerControl";
            this.setupDotFaxNetServerControl.Size = new System.Drawing.Size(734, 443);
            this.setupDotFaxNetServerControl.TabIndex = 0;
            // 
            // TAB_GATEWAY
            // 
            this.TAB_GATEWAY.Controls.Add(this.setupGatewayControl);
            this.TAB_GATEWAY.Location = new System.Drawing.Point(4, 26);
            this.TAB_GATEWAY.Margin = new System.Windows.Forms.Padding(4);
            this.TAB_GATEWAY.Name = "TAB_GATEWAY";
            this.TAB_GATEWAY.Size = new System.Drawing.Size(747, 450);
            this.TAB_GATEWAY.TabIndex = 3;
            this.TAB_GATEWAY.Text = "T.38 Gateway";
            this.TAB_GATEWAY.UseVisualStyleBackColor = true;
            // 
            // setupGatewayControl
            // 
            this.setupGatewayControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupGatewayControl.Location = new System.Drawing.Point(0, 0);
            this.setupGatewayControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupGatewayControl.Name = "setupGatewayControl";
            this.setupGatewayControl.Size = new System.Drawing.Size(747, 450);
            this.setupGatewayControl.TabIndex = 0;
            // 
            // TAB_DEFAULTS
            // 
            this.TAB_DEFAULTS.Controls.Add(this.setupDefaultsControl);
            this.TAB_DEFAULTS.Location = new System.Drawing.Point(4, 26);
            this.TAB_DEFAULTS.Margin = new System.Windows.Forms.Padding(0);
            this.TAB_DEFAULTS.Name = "TAB_DEFAULTS";
            this.TAB_DEFAULTS.Size = new System.Drawing.Size(747, 450);
            this.TAB_DEFAULTS.TabIndex = 2;
            this.TAB_DEFAULTS.Text = "Defaults";
            this.TAB_DEFAULTS.UseVisualStyleBackColor = true;
            // 
            // setupDefaultsControl
            // 
            this.setupDefaultsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupDefaultsControl.Location = new System.Drawing.Point(0, 0);
            this.setupDefaultsControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupDefaultsControl.Name = "setupDefaultsControl";
            this.setupDefaultsControl.Size = new System.Drawing.Size(747, 450);
            this.setupDefaultsControl.TabIndex = 0;
            // 
            // TAB_CLIENT
            // 
            this.TAB_CLIENT.Controls.Add(this.setupPortClientControl);
            this.TAB_CLIENT.Location = new System.Drawing.Point(4, 26);
            this.TAB_CLIENT.Name = "TAB_CLIENT";
            this.TAB_CLIENT.Size = new System.Drawing.Size(747, 450);
            this.TAB_CLIENT.TabIndex = 7;
            this.TAB_CLIENT.Text = "Network Client";
            this.TAB_CLIENT.UseVisualStyleBackColor = true;
            // 
            // setupPortClientControl
            // 
            this.setupPortClientControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupPortClientControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupPortClientControl.Location = new System.Drawing.Point(0, 0);
            this.setupPortClientControl.Name = "setupPortClientControl";
            this.setupPortClientControl.Size = new System.Drawing.Size(747, 450);
            this.setupPortClientControl.TabIndex = 0;
            // 
            // TAB_SERVER
            // 
            this.TAB_SERVER.Controls.Add(this.setupPortServerControl);
            this.TAB_SERVER.Location = new System.Drawing.Point(4, 26);
            this.TAB_SERVER.Name = "TAB_SERVER";
            this.TAB_SERVER.Size = new System.Drawing.Size(747, 450);
            this.TAB_SERVER.TabIndex = 8;
            this.TAB_SERVER.Text = "Port Server";
            this.TAB_SERVER.UseVisualStyleBackColor = true;
            // 
            // setupPortServerControl
            // 
            this.setupPortServerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupPortServerControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupPortServerControl.Location = new System.Drawing.Point(0, 0);
            this.setupPortServerControl.Name = "setupPortServerControl";
            this.setupPortServerControl.Size = new System.Drawing.Size(747, 450);
            this.setupPortServerControl.TabIndex = 0;
            // 
            // TAB_PORTS
            // 
            this.TAB_PORTS.Controls.Add(this.setupPortsControl);
            this.TAB_PORTS.Location = new System.Drawing.Point(4, 26);
            this.TAB_PORTS.Margin = new System.Windows.Forms.Padding(0);
            this.TAB_PORTS.Name = "TAB_PORTS";
            this.TAB_PORTS.Size = new System.Drawing.Size(747, 450);
            this.TAB_PORTS.TabIndex = 4;
            this.TAB_PORTS.Text = "Ports";
            this.TAB_PORTS.UseVisualStyleBackColor = true;
            // 
            // setupPortsControl
            // 
            this.setupPortsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupPortsControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setupPortsControl.Location = new System.Drawing.Point(0, 0);
            this.setupPortsControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupPortsControl.Name = "setupPortsControl";
            this.setupPortsControl.Padding = new System.Windows.Forms.Padding(8);
            this.setupPortsControl.Size = new System.Drawing.Size(747, 450);
            this.setupPortsControl.TabIndex = 0;
            // 
            // TAB_UPDATES
            // 
            this.TAB_UPDATES.Controls.Add(this.setupUpdatesControl);
            this.TAB_UPDATES.Location = new System.Drawing.Point(4, 26);
            this.TAB_UPDATES.Margin = new System.Windows.Forms.Padding(0);
            this.TAB_UPDATES.Name = "TAB_UPDATES";
            this.TAB_UPDATES.Size = new System.Drawing.Size(747, 450);
            this.TAB_UPDATES.TabIndex = 5;
            this.TAB_UPDATES.Text = "Updates";
            this.TAB_UPDATES.UseVisualStyleBackColor = true;
            // 
            // setupUpdatesControl
            // 
            this.setupUpdatesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setupUpdatesControl.Location = new System.Drawing.Point(0, 0);
            this.setupUpdatesControl.Margin = new System.Windows.Forms.Padding(0);
            this.setupUpdatesControl.Name = "setupUpdatesControl";
            this.setupUpdatesControl.Size = new System.Drawing.Size(747, 450);
            this.setupUpdatesControl.TabIndex = 0;
            // 
            // TAB_DIAGNOSTICS
            // 
            this.TAB_DIAGNOSTICS.Controls.Add(this.groupBox1);
            this.TAB_DIAGNOSTICS.Controls.Add(this.groupBox2);
            this.TAB_DIAGNOSTICS.Controls.Add(this.groupBox3);
            this.TAB_DIAGNOSTICS.Location = new System.Drawing.Point(4, 26);
            this.TAB_DIAGNOSTICS.Name = "TAB_DIAGNOSTICS";
            this.TAB_DIAGNOSTICS.Size = new System.Drawing.Size(747, 450);
            this.TAB_DIAGNOSTICS.TabIndex = 6;
            this.TAB_DIAGNOSTICS.Text = "Diagnostics";
            this.TAB_DIAGNOSTICS.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.InspectorButton);
            this.groupBox1.Location = new System.Drawing.Point(12, 296);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(721, 118);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Support";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(15, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(688, 49);
            this.label2.TabIndex = 0;
            this.label2.Text = "Current configuration and system information can be packaged and sent to our support department using the Inspector.";
            // 
            // InspectorButton
            // 
            this.InspectorButton.Location = new System.Drawing.Point(15, 78);
            this.InspectorButton.Name = "InspectorButton";
            this.InspectorButton.Size = new System.Drawing.Size(141, 26);
            this.InspectorButton.TabIndex = 1;
            this.InspectorButton.Text = "Run Inspector...";
            this.InspectorButton.UseVisualStyleBackColor = true;
            this.InspectorButton.Click += new System.EventHandler(this.InspectorButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.RESTORE_CONFIG_BUTTON);
            this.groupBox2.Controls.Add(this.SAVE_CONFIG_BUTTON);
            this.groupBox2.Location = new System.Drawing.Point(12, 187);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(721, 101);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Save/Restore Configuration";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(691, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "The current configuration can be saved, and then restored at a later time.";
            // 
            // RESTORE_CONFIG_BUTTON
            // 
            this.RESTORE_CONFIG_BUTTON.Location = new System.Drawing.Point(252, 60);
            this.RESTORE_CONFIG_BUTTON.Name = "RESTORE_CONFIG_BUTTON";
            this.RESTORE_CONFIG_BUTTON.Size = new System.Drawing.Size(226, 26);
            this.RESTORE_CONFIG_BUTTON.TabIndex = 2;
            this.RESTORE_CONFIG_BUTTON.Text = "Restore Saved Configuration...";
            this.RESTORE_CONFIG_BUTTON.UseVisualStyleBackColor = true;
            this.RESTORE_CONFIG_BUTTON.Click += new System.EventHandler(this.MENUITEM_LOAD_Click);
            // 
            // SAVE_CONFIG_BUTTON
            // 
            this.SAVE_CONFIG_BUTTON.Location = new System.Drawing.Point(15, 60);
            this.SAVE_CONFIG_BUTTON.Name = "SAVE_CONFIG_BUTTON";
            this.SAVE_CONFIG_BUTTON.Size = new System.Drawing.Size(220, 26);
            this.SAVE_CONFIG_BUTTON.TabIndex = 1;
            this.SAVE_CONFIG_BUTTON.Text = "Save Current Configuration...";
            this.SAVE_CONFIG_BUTTON.UseVisualStyleBackColor = true;
            this.SAVE_CONFIG_BUTTON.Click += new System.EventHandler(this.MENUITEM_SAVE_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.StartServiceLinkLabel);
            this.groupBox3.Controls.Add(this.ShowErrorLinkLabel);
            this.groupBox3.Controls.Add(this.StopServiceLinkLabel);
            this.groupBox3.Controls.Add(this.ServicesListView);
            this.groupBox3.Location = new System.Drawing.Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(721, 167);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Fax Service(s)";
            // 
            // StartServiceLinkLabel
            // 
            this.StartServiceLinkLabel.AutoSize = true;
            this.StartServiceLinkLabel.Enabled = false;
            this.StartServiceLinkLabel.Location = new System.Drawing.Point(12, 40);
            this.StartServiceLinkLabel.Name = "StartServiceLinkLabel";
            this.StartServiceLinkLabel.Size = new System.Drawing.Size(39, 17);
            this.StartServiceLinkLabel.TabIndex = 1;
            this.StartServiceLinkLabel.TabStop = true;
            this.StartServiceLinkLabel.Text = "Start";
            this.StartServiceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StartServiceLinkLabel_LinkClicked);
            // 
            // ShowErrorLinkLabel
            // 
            this.ShowErrorLinkLabel.AutoSize = true;
            this.ShowErrorLinkLabel.Location = new System.Drawing.Point(12, 82);
            this.ShowErrorLinkLabel.Name = "ShowErrorLinkLabel";
            this.ShowErrorLinkLabel.Size = new System.Drawing.Size(41, 17);
            this.ShowErrorLinkLabel.TabIndex = 3;
            this.ShowErrorLinkLabel.TabStop = true;
            this.ShowErrorLinkLabel.Text = "Error";
            this.ShowErrorLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ShowErrorLinkLabel_LinkClicked);
            // 
            // StopServiceLinkLabel
            // 
            this.StopServiceLinkLabel.AutoSize = true;
            this.StopServiceLinkLabel.Enabled = false;
            this.StopServiceLinkLabel.Location = new System.Drawing.Point(12, 61);
            this.StopServiceLinkLabel.Name = "StopServiceLinkLabel";
            this.StopServiceLinkLabel.Size = new System.Drawing.Size(38, 17);
            this.StopServiceLinkLabel.TabIndex = 2;
            this.StopServiceLinkLabel.TabStop = true;
            this.StopServiceLinkLabel.Text = "Stop";
            this.StopServiceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StopServiceLinkLabel_LinkClicked);
            // 
            // ServicesListView
            // 
            this.ServicesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.ServicesListView.FullRowSelect = true;
            this.ServicesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ServicesListView.HideSelection = false;
            this.ServicesListView.Location = new System.Drawing.Point(59, 24);
            this.ServicesListView.Name = "ServicesListView";
            this.ServicesListView.Size = new System.Drawing.Size(644, 129);
            this.ServicesListView.TabIndex = 0;
            this.ServicesListView.UseCompatibleStateImageBehavior = false;
            this.ServicesListView.View = System.Windows.Forms.View.Details;
            this.ServicesListView.SelectedIndexChanged += new System.EventHandler(this.ServicesListView_SelectedIndexChanged);
            this.ServicesListView.DoubleClick += new System.EventHandler(this.ServicesListView_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 184;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 248;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Status";
            this.columnHeader3.Width = 190;
            // 
            // BUTTON_CANCEL
            // 
            this.BUTTON_CANCEL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BUTTON_CANCEL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_CANCEL.Location = new System.Drawing.Point(671, 505);
            this.BUTTON_CANCEL.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
            this.BUTTON_CANCEL.Size = new System.Drawing.Size(100, 28);
            this.BUTTON_CANCEL.TabIndex = 2;
            this.BUTTON_CANCEL.Text = "Cancel";
            this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
            this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
            // 
            // BUTTON_OK
            // 
            this.BUTTON_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BUTTON_OK.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_OK.Location = new System.Drawing.Point(561, 505);
            this.BUTTON_OK.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_OK.Name = "BUTTON_OK";
            this.BUTTON_OK.Size = new System.Drawing.Size(100, 28);
            this.BUTTON_OK.TabIndex = 1;
            this.BUTTON_OK.Text = "OK";
            this.BUTTON_OK.UseVisualStyleBackColor = true;
            this.BUTTON_OK.Click += new System.EventHandler(this.BUTTON_OK_Click);
            // 
            // OPEN_FILE_DIALOG
            // 
            this.OPEN_FILE_DIALOG.Filter = "Config Files (*.xml)|*.xml";
            this.OPEN_FILE_DIALOG.Title = "Open Configuration";
            // 
            // SAVE_FILE_DIALOG
            // 
            this.SAVE_FILE_DIALOG.Filter = "Config Files (*.xml)|*.xml";
            this.SAVE_FILE_DIALOG.Title = "Save Configuration";
            // 
            // SetupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(787, 541);
            this.Controls.Add(this.BUTTON_OK);
            this.Controls.Add(this.BUTTON_CANCEL);
            this.Controls.Add(this.CONFIG);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".";
            this.Load += new System.EventHandler(this.SetupDialog_Load);
            this.Shown += new System.EventHandler(this.SetupDialog_Shown);
            this.CONFIG.ResumeLayout(false);
            this.TAB_LICENSE.ResumeLayout(false);
            this.TAB_HARDWARE.ResumeLayout(false);
            this.TAB_DOTNETFAX.ResumeLayout(false);
            this.TAB_DOTNETFAX.PerformLayout();
            this.TAB_GATEWAY.ResumeLayout(false);
            this.TAB_DEFAULTS.ResumeLayout(false);
            this.TAB_CLIENT.ResumeLayout(false);
            this.TAB_SERVER.ResumeLayout(false);
            this.TAB_PORTS.ResumeLayout(false);
            this.TAB_UPDATES.ResumeLayout(false);
            this.TAB_DIAGNOSTICS.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl CONFIG;
        private System.Windows.Forms.TabPage TAB_PORTS;
        private System.Windows.Forms.TabPage TAB_DEFAULTS;
        private System.Windows.Forms.TabPage TAB_CLIENT;
        private System.Windows.Forms.Button BUTTON_CANCEL;
        private System.Windows.Forms.Button BUTTON_OK;
        private System.Windows.Forms.TabPage TAB_LICENSE;
        private System.Windows.Forms.TabPage TAB_UPDATES;
        private System.Windows.Forms.TabPage TAB_HARDWARE;
        private SetupLicenseControl setupLicenseControl;
        private SetupHardwareControl setupHardwareControl;
        private SetupDefaultsControl setupDefaultsControl;
        private System.Windows.Forms.TabPage TAB_GATEWAY;
        private SetupGatewayControl setupGatewayControl;
        private SetupUpdatesControl setupUpdatesControl;
        private SetupPortsControl setupPortsControl;
        private System.Windows.Forms.OpenFileDialog OPEN_FILE_DIALOG;
        private System.Windows.Forms.SaveFileDialog SAVE_FILE_DIALOG;
        private System.Windows.Forms.TabPage TAB_DIAGNOSTICS;
        private System.Windows.Forms.Button InspectorButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button RESTORE_CONFIG_BUTTON;
        private System.Windows.Forms.Button SAVE_CONFIG_BUTTON;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private SetupPortClientControl setupPortClientControl;
        private System.Windows.Forms.TabPage TAB_SERVER;
        private SetupPortServerControl setupPortServerControl;
        private System.Windows.Forms.ListView ServicesListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.LinkLabel ShowErrorLinkLabel;
        private System.Windows.Forms.LinkLabel StopServiceLinkLabel;
        private System.Windows.Forms.LinkLabel StartServiceLinkLabel;
        private System.Windows.Forms.TabPage TAB_DOTNETFAX;
        private SetupDotFaxNetServerControl setupDotFaxNetServerControl;
    }
}
