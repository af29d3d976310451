namespace TalriVia
{
    partial class HttpProxyDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProxyUrlTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.MainGroupBox = new System.Windows.Forms.GroupBox();
            this.OtherIISLabel = new System.Windows.Forms.Label();
            this.AdminPasswordTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.GetTableButton = new System.Windows.Forms.Button();
            this.MyOKButton = new System.Windows.Forms.Button();
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.RoutingTableListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.ChangeIISLinkLabel = new System.Windows.Forms.LinkLabel();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.BodyPanel = new System.Windows.Forms.Panel();
            this.MainGroupBox.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.BodyPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProxyUrlTextBox
            // 
            this.ProxyUrlTextBox.Font = new System.Drawing.Font("Arial", 9F);
            this.ProxyUrlTextBox.Location = new System.Drawing.Point(123, 30);
            this.ProxyUrlTextBox.Name = "ProxyUrlTextBox";
            this.ProxyUrlTextBox.Size = new System.Drawing.Size(581, 25);
            this.ProxyUrlTextBox.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(113, 17);
            this.label2.TabIndex = 0;
            this.label2.Text = "Http-proxy Url:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MainGroupBox
            // 
            this.MainGroupBox.Controls.Add(this.OtherIISLabel);
            this.MainGroupBox.Controls.Add(this.AdminPasswordTextBox);
            this.MainGroupBox.Controls.Add(this.label7);
            this.MainGroupBox.Controls.Add(this.GetTableButton);
            this.MainGroupBox.Controls.Add(this.ProxyUrlTextBox);
            this.MainGroupBox.Controls.Add(this.label2);
            this.MainGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.MainGroupBox.Location = new System.Drawing.Point(10, 10);
            this.MainGroupBox.Name = "MainGroupBox";
            this.MainGroupBox.Size = new System.Drawing.Size(738, 191);
            this.MainGroupBox.TabIndex = 0;
            this.MainGroupBox.TabStop = false;
            this.MainGroupBox.Text = "Http-proxy Located On Another Computer";
            // 
            // OtherIISLabel
            // 
            this.OtherIISLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OtherIISLabel.Location = new System.Drawing.Point(6, 125);
            this.OtherIISLabel.Name = "OtherIISLabel";
            this.OtherIISLabel.Padding = new System.Windows.Forms.Padding(8, 4, 8, 0);
            this.OtherIISLabel.Size = new System.Drawing.Size(718, 58);
            this.OtherIISLabel.TabIndex = 2;
            this.OtherIISLabel.Text = "This form is for getting the Routing Table from an Http-proxy that is already inst" +
                "alled.\r\n\r\nIf you haven\'t installed an Http-proxy yet, then you can use the \"Chan" +
                "ge Location\" button below to get to another form that helps you pick a computer" +
                " to automatically install one on.\r\n";
            // 
            // AdminPasswordTextBox
            // 
            this.AdminPasswordTextBox.Location = new System.Drawing.Point(123, 61);
            this.AdminPasswordTextBox.Name = "AdminPasswordTextBox";
            this.AdminPasswordTextBox.Size = new System.Drawing.Size(224, 25);
            this.AdminPasswordTextBox.TabIndex = 2;
            this.AdminPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(6, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(113, 17);
            this.label7.TabIndex = 14;
            this.label7.Text = "Password:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // GetTableButton
            // 
            this.GetTableButton.Location = new System.Drawing.Point(123, 92);
            this.GetTableButton.Name = "GetTableButton";
            this.GetTableButton.Size = new System.Drawing.Size(228, 23);
            this.GetTableButton.TabIndex = 13;
            this.GetTableButton.Text = "Get Routing Table From Host";
            this.GetTableButton.UseCompatibleTextRendering = true;
            this.GetTableButton.UseVisualStyleBackColor = true;
            this.GetTableButton.Click += new System.EventHandler(this.GetTableButton_Click);
            // 
            // MyOKButton
            // 
            this.MyOKButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.MyOKButton.Location = new System.Drawing.Point(275, 11);
            this.MyOKButton.Name = "MyOKButton";
            this.MyOKButton.Size = new System.Drawing.Size(84, 23);
            this.MyOKButton.TabIndex = 2;
            this.MyOKButton.Text = "OK";
            this.MyOKButton.UseCompatibleTextRendering = true;
            this.MyOKButton.UseVisualStyleBackColor = true;
            this.MyOKButton.Click += new System.EventHandler(this.MyOKButton_Click);
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.MyCancelButton.Location = new System.Drawing.Point(380, 11);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(84, 23);
            this.MyCancelButton.TabIndex = 3;
            this.MyCancelButton.Text = "Cancel";
            this.MyCancelButton.UseCompatibleTextRendering = true;
            this.MyCancelButton.UseVisualStyleBackColor = true;
            this.MyCancelButton.Click += new System.EventHandler(this.MyCancelButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.RoutingTableListView);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(12, 6, 12, 10);
            this.groupBox2.Size = new System.Drawing.Size(738, 294);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Http-Proxy Routing Table";
            // 
            // RoutingTableListView
            // 
            this.RoutingTableListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.RoutingTableListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RoutingTableListView.FullRowSelect = true;
            this.RoutingTableListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.RoutingTableListView.HideSelection = false;
            this.RoutingTableListView.Location = new System.Drawing.Point(12, 24);
            this.RoutingTableListView.Name = "RoutingTableListView";
            this.RoutingTableListView.Size = new System.Drawing.Size(714, 260);
            this.RoutingTableListView.TabIndex = 0;
            this.RoutingTableListView.UseCompatibleStateImageBehavior = false;
            this.RoutingTableListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Target";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Routes to this Intranet Url";
            this.columnHeader2.Width = 435;
            // 
            // ChangeIISLinkLabel
            // 
            this.ChangeIISLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.ChangeIISLinkLabel.AutoSize = true;
            this.ChangeIISLinkLabel.Font = new System.Drawing.Font("Arial", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ChangeIISLinkLabel.Location = new System.Drawing.Point(614, 10);
            this.ChangeIISLinkLabel.Name = "ChangeIISLinkLabel";
            this.ChangeIISLinkLabel.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.ChangeIISLinkLabel.Size = new System.Drawing.Size(120, 16);
            this.ChangeIISLinkLabel.TabIndex = 17;
            this.ChangeIISLinkLabel.TabStop = true;
            this.ChangeIISLinkLabel.Text = "Change Location";
            this.ChangeIISLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ChangeIISLinkLabel_LinkClicked);
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.MyOKButton);
            this.BottomPanel.Controls.Add(this.MyCancelButton);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(10, 501);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(738, 35);
            this.BottomPanel.TabIndex = 18;
            // 
            // BodyPanel
            // 
            this.BodyPanel.BackColor = System.Drawing.Color.Transparent;
            this.BodyPanel.Controls.Add(this.groupBox2);
            this.BodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BodyPanel.Location = new System.Drawing.Point(10, 201);
            this.BodyPanel.Name = "BodyPanel";
            this.BodyPanel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.BodyPanel.Size = new System.Drawing.Size(738, 300);
            this.BodyPanel.TabIndex = 19;
            // 
            // HttpProxyDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(758, 546);
            this.Controls.Add(this.BodyPanel);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.ChangeIISLinkLabel);
            this.Controls.Add(this.MainGroupBox);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "HttpProxyDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Http-proxy Configuration";
            this.Shown += new System.EventHandler(this.HttpProxyDialog_Shown);
            this.Resize += new System.EventHandler(this.HttpProxyDialog_Resize);
            this.MainGroupBox.ResumeLayout(false);
            this.MainGroupBox.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.BodyPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox ProxyUrlTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox MainGroupBox;
        private System.Windows.Forms.Button MyOKButton;
        private System.Windows.Forms.Button MyCancelButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ListView RoutingTableListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label OtherIISLabel;
        private System.Windows.Forms.Button GetTableButton;
        private System.Windows.Forms.TextBox AdminPasswordTextBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.LinkLabel ChangeIISLinkLabel;
        private System.Windows.Forms.Panel BottomPanel;
        private System.Windows.Forms.Panel BodyPanel;
    }
}
