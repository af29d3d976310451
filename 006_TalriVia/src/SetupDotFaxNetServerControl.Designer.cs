namespace TalriVia
{
    partial class SetupDotFaxNetServerControl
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
            this.SIPRemoteContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.AddToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RemoveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SIPRemoteBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.EnableT38ModeCheckbox = new System.Windows.Forms.CheckBox();
            this.PortConfigGroupBox = new System.Windows.Forms.GroupBox();
            this.SendAndReceivePortCountLabel = new System.Windows.Forms.Label();
            this.SendAndReceivePortCountNnumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.ReceivePortCountLabel = new System.Windows.Forms.Label();
            this.SendPortCountLabel = new System.Windows.Forms.Label();
            this.ReceivePortCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.SendPortCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.RemoveSipRemoteButton = new System.Windows.Forms.Button();
            this.AddSipRemoteButton = new System.Windows.Forms.Button();
            this.EditSipRemoteButton = new System.Windows.Forms.Button();
            this.SIPRemoteGridView = new FBDataGridView();
            this.gatewayAddressDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CapacityColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.passwordDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SIPRegistrationGroupBox = new System.Windows.Forms.GroupBox();
            this.RegistrarServerPssswordTextBox = new System.Windows.Forms.TextBox();
            this.RegistrarServerUserNameTextBox = new System.Windows.Forms.TextBox();
            this.RegistrarServerNameTextBox = new System.Windows.Forms.TextBox();
            this.RegistrarPasswordLabel = new System.Windows.Forms.Label();
            this.RegistrarUserNameLabel = new System.Windows.Forms.Label();
            this.RegistrarServerLabel = new System.Windows.Forms.Label();
            this.EnableSIPRegistrationCheckBox = new System.Windows.Forms.CheckBox();
            this.AudioCodecsGroup = new System.Windows.Forms.GroupBox();
            this.G729CheckBox = new System.Windows.Forms.CheckBox();
            this.G711ALawCheckBox = new System.Windows.Forms.CheckBox();
            this.G711ULawCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.AdvancedButton = new System.Windows.Forms.Button();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.SIPRemoteContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SIPRemoteBindingSource)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.PortConfigGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SendAndReceivePortCountNnumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReceivePortCountNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SendPortCountNumericUpDown)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SIPRemoteGridView)).BeginInit();
            this.SIPRegistrationGroupBox.SuspendLayout();
            this.AudioCodecsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // SIPRemoteContextMenuStrip
            // 
            this.SIPRemoteContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem,
            this.toolStripSeparator1,
            this.AddToolStripMenuItem,
            this.RemoveToolStripMenuItem,
            this.EditToolStripMenuItem});
            this.SIPRemoteContextMenuStrip.Name = "SIPRemoteContextMenuStrip";
            this.SIPRemoteContextMenuStrip.Size = new System.Drawing.Size(169, 120);
            this.SIPRemoteContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.SIPRemoteContextMenuStrip_Opening);
            // 
            // moveUpToolStripMenuItem
            // 
            this.moveUpToolStripMenuItem.Image = global::TalriVia.Properties.Resources.ArrowUp;
            this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
            this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.moveUpToolStripMenuItem.Text = "Move Up";
            this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
            // 
            // moveDownToolStripMenuItem
            // 
            this.moveDownToolStripMenuItem.Image = global::TalriVia.Properties.Resources.ArrowDown;
            this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
            this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.moveDownToolStripMenuItem.Text = "Move Down";
            this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.moveDownToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(165, 6);
            // 
            // AddToolStripMenuItem
            // 
            this.AddToolStripMenuItem.Name = "AddToolStripMenuItem";
            this.AddToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.AddToolStripMenuItem.Text = "Add";
            this.AddToolStripMenuItem.Click += new System.EventHandler(this.AddToolStripMenuItem_Click);
            // 
            // RemoveToolStripMenuItem
            // 
            this.RemoveToolStripMenuItem.Name = "RemoveToolStripMenuItem";
            this.RemoveToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.RemoveToolStripMenuItem.Text = "Remove";
            this.RemoveToolStripMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItem_Click);
            // 
            // EditToolStripMenuItem
            // 
            this.EditToolStripMenuItem.Name = "EditToolStripMenuItem";
            this.EditToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.EditToolStripMenuItem.Text = "Edit";
            this.EditToolStripMenuItem.Click += new System.EventHandler(this.EditToolStripMenuItem_Click);
            // 
            // SIPRemoteBindingSource
            // 
            this.SIPRemoteBindingSource.DataSource = typeof(TalriVia.SIPRemote);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.EnableT38ModeCheckbox);
            this.groupBox1.Location = new System.Drawing.Point(569, 326);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(160, 76);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configuration Mode";
            // 
            // EnableT38ModeCheckbox
            // 
            this.EnableT38ModeCheckbox.AutoSize = true;
            this.EnableT38ModeCheckbox.Location = new System.Drawing.Point(18, 36);
            this.EnableT38ModeCheckbox.Margin = new System.Windows.Forms.Padding(4);
            this.EnableT38ModeCheckbox.Name = "EnableT38ModeCheckbox";
            this.EnableT38ModeCheckbox.Size = new System.Drawing.Size(138, 21);
            this.EnableT38ModeCheckbox.TabIndex = 0;
            this.EnableT38ModeCheckbox.Text = "Enable T38 Invite";
            this.EnableT38ModeCheckbox.UseVisualStyleBackColor = true;
            this.EnableT38ModeCheckbox.CheckedChanged += new System.EventHandler(this.EnableT38ModeCheckbox_CheckedChanged);
            // 
            // PortConfigGroupBox
            // 
            this.PortConfigGroupBox.Controls.Add(this.SendAndReceivePortCountLabel);
            this.PortConfigGroupBox.Controls.Add(this.SendAndReceivePortCountNnumericUpDown);
            this.PortConfigGroupBox.Controls.Add(this.ReceivePortCountLabel);
            this.PortConfigGroupBox.Controls.Add(this.SendPortCountLabel);
            this.PortConfigGroupBox.Controls.Add(this.ReceivePortCountNumericUpDown);
            this.PortConfigGroupBox.Controls.Add(this.SendPortCountNumericUpDown);
            this.PortConfigGroupBox.Location = new System.Drawing.Point(11, 38);
            this.PortConfigGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.PortConfigGroupBox.Name = "PortConfigGroupBox";
            this.PortConfigGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.PortConfigGroupBox.Size = new System.Drawing.Size(268, 133);
            this.PortConfigGroupBox.TabIndex = 1;
            this.PortConfigGroupBox.TabStop = false;
            this.PortConfigGroupBox.Text = "Port Configuration";
            // 
            // SendAndReceivePortCountLabel
            // 
            this.SendAndReceivePortCountLabel.AutoSize = true;
            this.SendAndReceivePortCountLabel.Location = new System.Drawing.Point(9, 32);
            this.SendAndReceivePortCountLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SendAndReceivePortCountLabel.Name = "SendAndReceivePortCountLabel";
            this.SendAndReceivePortCountLabel.Size = new System.Drawing.Size(170, 17);
            this.SendAndReceivePortCountLabel.TabIndex = 0;
            this.SendAndReceivePortCountLabel.Tag = "";
            this.SendAndReceivePortCountLabel.Text = "Send and Receive Ports:";
            // 
            // SendAndReceivePortCountNnumericUpDown
            // 
            this.SendAndReceivePortCountNnumericUpDown.Location = new System.Drawing.Point(194, 29);
            this.SendAndReceivePortCountNnumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.SendAndReceivePortCountNnumericUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.SendAndReceivePortCountNnumericUpDown.Name = "SendAndReceivePortCountNnumericUpDown";
            this.SendAndReceivePortCountNnumericUpDown.Size = new System.Drawing.Size(56, 25);
            this.SendAndReceivePortCountNnumericUpDown.TabIndex = 1;
            this.SendAndReceivePortCountNnumericUpDown.ValueChanged += new System.EventHandler(this.SendAndReceivePortCountNnumericUpDown_ValueChanged);
            // 
            // ReceivePortCountLabel
            // 
            this.ReceivePortCountLabel.AutoSize = true;
            this.ReceivePortCountLabel.Location = new System.Drawing.Point(10, 61);
            this.ReceivePortCountLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ReceivePortCountLabel.Name = "ReceivePortCountLabel";
            this.ReceivePortCountLabel.Size = new System.Drawing.Size(170, 17);
            this.ReceivePortCountLabel.TabIndex = 2;
            this.ReceivePortCountLabel.Text = "Receive-only Port Count:";
            // 
            // SendPortCountLabel
            // 
            this.SendPortCountLabel.AutoSize = true;
            this.SendPortCountLabel.Location = new System.Drawing.Point(10, 91);
            this.SendPortCountLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SendPortCountLabel.Name = "SendPortCountLabel";
            this.SendPortCountLabel.Size = new System.Drawing.Size(151, 17);
            this.SendPortCountLabel.TabIndex = 4;
            this.SendPortCountLabel.Text = "Send-only Port Count:";
            // 
            // ReceivePortCountNumericUpDown
            // 
            this.ReceivePortCountNumericUpDown.Location = new System.Drawing.Point(194, 59);
            this.ReceivePortCountNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.ReceivePortCountNumericUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.ReceivePortCountNumericUpDown.Name = "ReceivePortCountNumericUpDown";
            this.ReceivePortCountNumericUpDown.Size = new System.Drawing.Size(56, 25);
            this.ReceivePortCountNumericUpDown.TabIndex = 3;
            this.ReceivePortCountNumericUpDown.ValueChanged += new System.EventHandler(this.ReceivePortCountNumericUpDown_ValueChanged);
            // 
            // SendPortCountNumericUpDown
            // 
            this.SendPortCountNumericUpDown.Location = new System.Drawing.Point(194, 89);
            this.SendPortCountNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.SendPortCountNumericUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.SendPortCountNumericUpDown.Name = "SendPortCountNumericUpDown";
            this.SendPortCountNumericUpDown.Size = new System.Drawing.Size(56, 25);
            this.SendPortCountNumericUpDown.TabIndex = 5;
            this.SendPortCountNumericUpDown.ValueChanged += new System.EventHandler(this.SendPortCountNumericUpDown_ValueChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.RemoveSipRemoteButton);
            this.groupBox2.Controls.Add(this.AddSipRemoteButton);
            this.groupBox2.Controls.Add(this.EditSipRemoteButton);
            this.groupBox2.Controls.Add(this.SIPRemoteGridView);
            this.groupBox2.Location = new System.Drawing.Point(11, 179);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(546, 223);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Remote Gateways";
            // 
            // RemoveSipRemoteButton
            // 
            this.RemoveSipRemoteButton.Location = new System.Drawing.Point(126, 183);
            this.RemoveSipRemoteButton.Margin = new System.Windows.Forms.Padding(4);
            this.RemoveSipRemoteButton.Name = "RemoveSipRemoteButton";
            this.RemoveSipRemoteButton.Size = new System.Drawing.Size(100, 26);
            this.RemoveSipRemoteButton.TabIndex = 2;
            this.RemoveSipRemoteButton.Text = "&Remove";
            this.RemoveSipRemoteButton.UseVisualStyleBackColor = true;
            this.RemoveSipRemoteButton.Click += new System.EventHandler(this.RemoveSipRemoteButton_Click);
            // 
            // AddSipRemoteButton
            // 
            this.AddSipRemoteButton.Location = new System.Drawing.Point(13, 183);
            this.AddSipRemoteButton.Margin = new System.Windows.Forms.Padding(4);
            this.AddSipRemoteButton.Name = "AddSipRemoteButton";
            this.AddSipRemoteButton.Size = new System.Drawing.Size(100, 26);
            this.AddSipRemoteButton.TabIndex = 1;
            this.AddSipRemoteButton.Text = "&Add";
            this.AddSipRemoteButton.UseVisualStyleBackColor = true;
            this.AddSipRemoteButton.Click += new System.EventHandler(this.AddSipRemoteButton_Click);
            // 
            // EditSipRemoteButton
            // 
            this.EditSipRemoteButton.Location = new System.Drawing.Point(239, 183);
            this.EditSipRemoteButton.Margin = new System.Windows.Forms.Padding(4);
            this.EditSipRemoteButton.Name = "EditSipRemoteButton";
            this.EditSipRemoteButton.Size = new System.Drawing.Size(100, 26);
            this.EditSipRemoteButton.TabIndex = 3;
            this.EditSipRemoteButton.Text = "&Edit";
            this.EditSipRemoteButton.UseVisualStyleBackColor = true;
            this.EditSipRemoteButton.Click += new System.EventHandler(this.EditSipRemoteButton_Click);
            // 
            // SIPRemoteGridView
            // 
            this.SIPRemoteGridView.AllowDrop = true;
            this.SIPRemoteGridView.AllowUserToAddRows = false;
            this.SIPRemoteGridView.AllowUserToDeleteRows = false;
            this.SIPRemoteGridView.AllowUserToResizeColumns = false;
            this.SIPRemoteGridView.AllowUserToResizeRows = false;
            this.SIPRemoteGridView.AutoGenerateColumns = false;
            this.SIPRemoteGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.SIPRemoteGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.SIPRemoteGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.SIPRemoteGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SIPRemoteGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.gatewayAddressDataGridViewTextBoxColumn,
            this.CapacityColumn,
            this.userNameDataGridViewTextBoxColumn,
            this.passwordDataGridViewTextBoxColumn});
            this.SIPRemoteGridView.ContextMenuStrip = this.SIPRemoteContextMenuStrip;
            this.SIPRemoteGridView.DataSource = this.SIPRemoteBindingSource;
            this.SIPRemoteGridView.Location = new System.Drawing.Point(13, 25);
            this.SIPRemoteGridView.Margin = new System.Windows.Forms.Padding(4);
            this.SIPRemoteGridView.MultiSelect = false;
            this.SIPRemoteGridView.Name = "SIPRemoteGridView";
            this.SIPRemoteGridView.ReadOnly = true;
            this.SIPRemoteGridView.RowHeadersVisible = false;
            this.SIPRemoteGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.SIPRemoteGridView.RowTemplate.Height = 24;
            this.SIPRemoteGridView.RowTemplate.ReadOnly = true;
            this.SIPRemoteGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.SIPRemoteGridView.ShowEditingIcon = false;
            this.SIPRemoteGridView.Size = new System.Drawing.Size(520, 146);
            this.SIPRemoteGridView.TabIndex = 0;
            this.SIPRemoteGridView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SIPRemoteGridView_MouseDown);
            this.SIPRemoteGridView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.SIPRemoteGridView_MouseDoubleClick);
            // 
            // gatewayAddressDataGridViewTextBoxColumn
            // 
            this.gatewayAddressDataGridViewTextBoxColumn.DataPropertyName = "GatewayAddress";
            this.gatewayAddressDataGridViewTextBoxColumn.HeaderText = "Address";
            this.gatewayAddressDataGridViewTextBoxColumn.Name = "gatewayAddressDataGridViewTextBoxColumn";
            this.gatewayAddressDataGridViewTextBoxColumn.ReadOnly = true;
            this.gatewayAddressDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CapacityColumn
            // 
            this.CapacityColumn.DataPropertyName = "Capacity";
            this.CapacityColumn.HeaderText = "Capacity";
            this.CapacityColumn.Name = "CapacityColumn";
            this.CapacityColumn.ReadOnly = true;
            this.CapacityColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // userNameDataGridViewTextBoxColumn
            // 
            this.userNameDataGridViewTextBoxColumn.DataPropertyName = "UserName";
            this.userNameDataGridViewTextBoxColumn.HeaderText = "User Name";
            this.userNameDataGridViewTextBoxColumn.Name = "userNameDataGridViewTextBoxColumn";
            this.userNameDataGridViewTextBoxColumn.ReadOnly = true;
            this.userNameDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // passwordDataGridViewTextBoxColumn
            // 
            this.passwordDataGridViewTextBoxColumn.DataPropertyName = "Password";
            this.passwordDataGridViewTextBoxColumn.HeaderText = "Password";
            this.passwordDataGridViewTextBoxColumn.Name = "passwordDataGridViewTextBoxColumn";
            this.passwordDataGridViewTextBoxColumn.ReadOnly = true;
            this.passwordDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // SIPRegistrationGroupBox
            // 
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarServerPssswordTextBox);
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarServerUserNameTextBox);
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarServerNameTextBox);
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarPasswordLabel);
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarUserNameLabel);
            this.SIPRegistrationGroupBox.Controls.Add(this.RegistrarServerLabel);
            this.SIPRegistrationGroupBox.Location = new System.Drawing.Point(291, 38);
            this.SIPRegistrationGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.SIPRegistrationGroupBox.Name = "SIPRegistrationGroupBox";
            this.SIPRegistrationGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.SIPRegistrationGroupBox.Size = new System.Drawing.Size(438, 133);
            this.SIPRegistrationGroupBox.TabIndex = 4;
            this.SIPRegistrationGroupBox.TabStop = false;
            // 
            // RegistrarServerPssswordTextBox
            // 
            this.RegistrarServerPssswordTextBox.Enabled = false;
            this.RegistrarServerPssswordTextBox.Location = new System.Drawing.Point(165, 88);
            this.RegistrarServerPssswordTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.RegistrarServerPssswordTextBox.Name = "RegistrarServerPssswordTextBox";
            this.RegistrarServerPssswordTextBox.Size = new System.Drawing.Size(256, 25);
            this.RegistrarServerPssswordTextBox.TabIndex = 5;
            // 
            // RegistrarServerUserNameTextBox
            // 
            this.RegistrarServerUserNameTextBox.Enabled = false;
            this.RegistrarServerUserNameTextBox.Location = new System.Drawing.Point(165, 58);
            this.RegistrarServerUserNameTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.RegistrarServerUserNameTextBox.Name = "RegistrarServerUserNameTextBox";
            this.RegistrarServerUserNameTextBox.Size = new System.Drawing.Size(256, 25);
            this.RegistrarServerUserNameTextBox.TabIndex = 3;
            // 
            // RegistrarServerNameTextBox
            // 
            this.RegistrarServerNameTextBox.Enabled = false;
            this.RegistrarServerNameTextBox.Location = new System.Drawing.Point(165, 28);
            this.RegistrarServerNameTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.RegistrarServerNameTextBox.Name = "RegistrarServerNameTextBox";
            this.RegistrarServerNameTextBox.Size = new System.Drawing.Size(256, 25);
            this.RegistrarServerNameTextBox.TabIndex = 1;
            // 
            // RegistrarPasswordLabel
            // 
            this.RegistrarPasswordLabel.AutoSize = true;
            this.RegistrarPasswordLabel.Location = new System.Drawing.Point(21, 91);
            this.RegistrarPasswordLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RegistrarPasswordLabel.Name = "RegistrarPasswordLabel";
            this.RegistrarPasswordLabel.Size = new System.Drawing.Size(78, 17);
            this.RegistrarPasswordLabel.TabIndex = 4;
            this.RegistrarPasswordLabel.Text = "Password:";
            // 
            // RegistrarUserNameLabel
            // 
            this.RegistrarUserNameLabel.AutoSize = true;
            this.RegistrarUserNameLabel.Location = new System.Drawing.Point(21, 61);
            this.RegistrarUserNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RegistrarUserNameLabel.Name = "RegistrarUserNameLabel";
            this.RegistrarUserNameLabel.Size = new System.Drawing.Size(86, 17);
            this.RegistrarUserNameLabel.TabIndex = 2;
            this.RegistrarUserNameLabel.Text = "User Name:";
            // 
            // RegistrarServerLabel
            // 
            this.RegistrarServerLabel.AutoSize = true;
            this.RegistrarServerLabel.Location = new System.Drawing.Point(21, 31);
            this.RegistrarServerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RegistrarServerLabel.Name = "RegistrarServerLabel";
            this.RegistrarServerLabel.Size = new System.Drawing.Size(119, 17);
            this.RegistrarServerLabel.TabIndex = 0;
            this.RegistrarServerLabel.Text = "Registrar Server:";
            // 
            // EnableSIPRegistrationCheckBox
            // 
            this.EnableSIPRegistrationCheckBox.AutoSize = true;
            this.EnableSIPRegistrationCheckBox.Location = new System.Drawing.Point(304, 38);
            this.EnableSIPRegistrationCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.EnableSIPRegistrationCheckBox.Name = "EnableSIPRegistrationCheckBox";
            this.EnableSIPRegistrationCheckBox.Size = new System.Drawing.Size(132, 21);
            this.EnableSIPRegistrationCheckBox.TabIndex = 3;
            this.EnableSIPRegistrationCheckBox.Text = "SIP Registration";
            this.EnableSIPRegistrationCheckBox.UseVisualStyleBackColor = true;
            this.EnableSIPRegistrationCheckBox.CheckedChanged += new System.EventHandler(this.EnableSIPRegistrationCheckBox_CheckedChanged);
            // 
            // AudioCodecsGroup
            // 
            this.AudioCodecsGroup.Controls.Add(this.G729CheckBox);
            this.AudioCodecsGroup.Controls.Add(this.G711ALawCheckBox);
            this.AudioCodecsGroup.Controls.Add(this.G711ULawCheckBox);
            this.AudioCodecsGroup.Location = new System.Drawing.Point(569, 179);
            this.AudioCodecsGroup.Margin = new System.Windows.Forms.Padding(4);
            this.AudioCodecsGroup.Name = "AudioCodecsGroup";
            this.AudioCodecsGroup.Padding = new System.Windows.Forms.Padding(4);
            this.AudioCodecsGroup.Size = new System.Drawing.Size(160, 139);
            this.AudioCodecsGroup.TabIndex = 6;
            this.AudioCodecsGroup.TabStop = false;
            this.AudioCodecsGroup.Text = "Audio Codecs";
            // 
            // G729CheckBox
            // 
            this.G729CheckBox.AutoSize = true;
            this.G729CheckBox.Location = new System.Drawing.Point(20, 91);
            this.G729CheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.G729CheckBox.Name = "G729CheckBox";
            this.G729CheckBox.Size = new System.Drawing.Size(66, 21);
            this.G729CheckBox.TabIndex = 2;
            this.G729CheckBox.Text = "G.729";
            this.G729CheckBox.UseVisualStyleBackColor = true;
            // 
            // G711ALawCheckBox
            // 
            this.G711ALawCheckBox.AutoSize = true;
            this.G711ALawCheckBox.Location = new System.Drawing.Point(20, 63);
            this.G711ALawCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.G711ALawCheckBox.Name = "G711ALawCheckBox";
            this.G711ALawCheckBox.Size = new System.Drawing.Size(110, 21);
            this.G711ALawCheckBox.TabIndex = 1;
            this.G711ALawCheckBox.Text = "G.711 a-Law";
            this.G711ALawCheckBox.UseVisualStyleBackColor = true;
            // 
            // G711ULawCheckBox
            // 
            this.G711ULawCheckBox.AutoSize = true;
            this.G711ULawCheckBox.Location = new System.Drawing.Point(20, 36);
            this.G711ULawCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.G711ULawCheckBox.Name = "G711ULawCheckBox";
            this.G711ULawCheckBox.Size = new System.Drawing.Size(118, 21);
            this.G711ULawCheckBox.TabIndex = 0;
            this.G711ULawCheckBox.Text = "G.711 µ-Law  ";
            this.G711ULawCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "IP Fax (SIP T.38) Gateway";
            // 
            // AdvancedButton
            // 
            this.AdvancedButton.Location = new System.Drawing.Point(11, 413);
            this.AdvancedButton.Margin = new System.Windows.Forms.Padding(4);
            this.AdvancedButton.Name = "AdvancedButton";
            this.AdvancedButton.Size = new System.Drawing.Size(118, 26);
            this.AdvancedButton.TabIndex = 8;
            this.AdvancedButton.Text = "Ad&vanced...";
            this.AdvancedButton.UseVisualStyleBackColor = true;
            this.AdvancedButton.Click += new System.EventHandler(this.AdvancedButton_Click);
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new System.Drawing.Point(425, 413);
            this.ApplyButton.Margin = new System.Windows.Forms.Padding(4);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(132, 26);
            this.ApplyButton.TabIndex = 9;
            this.ApplyButton.Text = "A&pply Changes";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Visible = false;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // SetupDotFaxNetServerControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.AdvancedButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.PortConfigGroupBox);
            this.Controls.Add(this.EnableSIPRegistrationCheckBox);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.SIPRegistrationGroupBox);
            this.Controls.Add(this.AudioCodecsGroup);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SetupDotFaxNetServerControl";
            this.Size = new System.Drawing.Size(745, 457);
            this.Leave += new System.EventHandler(this.control_leave);
            this.Enter += new System.EventHandler(this.control_enter);
            this.SIPRemoteContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SIPRemoteBindingSource)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.PortConfigGroupBox.ResumeLayout(false);
            this.PortConfigGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SendAndReceivePortCountNnumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReceivePortCountNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SendPortCountNumericUpDown)).EndInit();
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SIPRemoteGridView)).EndInit();
            this.SIPRegistrationGroupBox.ResumeLayout(false);
            this.SIPRegistrationGroupBox.PerformLayout();
            this.AudioCodecsGroup.ResumeLayout(false);
            this.AudioCodecsGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.BindingSource SIPRemoteBindingSource;
        private System.Windows.Forms.ContextMenuStrip SIPRemoteContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem moveUpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveDownToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem AddToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RemoveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditToolStripMenuItem;
        private System.Windows.Forms.GroupBox PortConfigGroupBox;
        private System.Windows.Forms.Label SendAndReceivePortCountLabel;
        private System.Windows.Forms.NumericUpDown SendAndReceivePortCountNnumericUpDown;
        private System.Windows.Forms.Label ReceivePortCountLabel;
        private System.Windows.Forms.Label SendPortCountLabel;
        private System.Windows.Forms.NumericUpDown ReceivePortCountNumericUpDown;
        private System.Windows.Forms.NumericUpDown SendPortCountNumericUpDown;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.Button RemoveSipRemoteButton;
        private System.Windows.Forms.Button AddSipRemoteButton;
        private System.Windows.Forms.Button EditSipRemoteButton;
        public FBDataGridView SIPRemoteGridView;
        private System.Windows.Forms.GroupBox SIPRegistrationGroupBox;
        private System.Windows.Forms.TextBox RegistrarServerPssswordTextBox;
        private System.Windows.Forms.TextBox RegistrarServerUserNameTextBox;
        private System.Windows.Forms.TextBox RegistrarServerNameTextBox;
        private System.Windows.Forms.Label RegistrarPasswordLabel;
        private System.Windows.Forms.Label RegistrarUserNameLabel;
        private System.Windows.Forms.Label RegistrarServerLabel;
        private System.Windows.Forms.CheckBox EnableSIPRegistrationCheckBox;
        private System.Windows.Forms.GroupBox AudioCodecsGroup;
        private System.Windows.Forms.CheckBox G729CheckBox;
        private System.Windows.Forms.CheckBox G711ALawCheckBox;
        private System.Windows.Forms.CheckBox G711ULawCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox EnableT38ModeCheckbox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn gatewayAddressDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn CapacityColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn userNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn passwordDataGridViewTextBoxColumn;
        private System.Windows.Forms.Button AdvancedButton;
        private System.Windows.Forms.Button ApplyButton;
    }
}
