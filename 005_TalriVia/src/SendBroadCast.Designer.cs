namespace TalriVia
{
    partial class SendBroadCast
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.CheckBox KEEP_OPEN;
        private System.Windows.Forms.Label LABEL_COUNT;
        private System.Windows.Forms.Button BUTTON_ADD_TEXT;
        private System.Windows.Forms.GroupBox GROUPBOX_ROUTING_DATA;
        private System.Windows.Forms.TextBox SEND_CSID;
        private System.Windows.Forms.Label LABEL_SEND_CSID;
        private System.Windows.Forms.GroupBox GROUPBOX_FAX_HEADER;
        private System.Windows.Forms.ComboBox FAX_HEADER;
        private System.Windows.Forms.Label LABEL_CUSTOM_FAX_HEADER;
        private System.Windows.Forms.TextBox SENDER_NAME;
        private System.Windows.Forms.Label LABEL_SENDER_NAME;
        private System.Windows.Forms.Button BUTTON_ADD_FILE;
        private System.Windows.Forms.ListView FILE_LIST;
        private System.Windows.Forms.ColumnHeader COL_NAME;
        private System.Windows.Forms.ColumnHeader COL_PAGE_LENGTH;
        private System.Windows.Forms.ColumnHeader COL_FLAGS;
        private System.Windows.Forms.CheckBox ALLOW_DIALING_SAME_NUMBER;
        private System.Windows.Forms.TextBox BROADCAST_LIST;
        private System.Windows.Forms.Label LABEL_BROADCAST_LIST;
        private System.Windows.Forms.Button BUTTON_SEND;
        private System.Windows.Forms.Button BUTTON_CANCEL;
        private System.Windows.Forms.Button SELECT_BROADCAST_LIST;
        private System.Windows.Forms.TextBox MESSAGE_COUNT;
        private System.Windows.Forms.OpenFileDialog OPEN_FILE_DIALOG;
        private System.Windows.Forms.Button SELECT_REPORT;
        private System.Windows.Forms.TextBox REPORT_FILE;
        private System.Windows.Forms.Label labelReportFile;
        private System.Windows.Forms.SaveFileDialog SAVE_FILE_DIALOG;
        private System.Windows.Forms.Label LABEL_SENT;
        private System.Windows.Forms.Label LABEL_SUCCESS;
        private System.Windows.Forms.Label LABEL_FAILED;
        private System.Windows.Forms.Label TOTAL_SUCCESS;
        private System.Windows.Forms.Label TOTAL_FAILED;
        private System.Windows.Forms.Panel PROGRESS_PANEL;
        private System.Windows.Forms.Label TOTAL_SENT;
        private System.Windows.Forms.CheckBox DONT_DELETE_SENT;
        private System.Windows.Forms.CheckBox FAX_COARSE_RESOLUTION;
        private System.Windows.Forms.ContextMenuStrip CONTEXTMENU_FILE_LIST;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_DELETE_FILE;
        private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP1;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_NO_FAX_HEADER;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_NO_PAGE_BREAK;
        private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP2;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_TEXT_COMPRESSED;
        private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP3;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_LETTER;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_LEGAL;
        private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_DOCUMENT;
        private System.Windows.Forms.Button BUTTON_PAUSE;
        private System.Windows.Forms.Label LABEL_PAUSED;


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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendBroadCast));
            this.KEEP_OPEN = new System.Windows.Forms.CheckBox();
            this.LABEL_COUNT = new System.Windows.Forms.Label();
            this.BUTTON_ADD_TEXT = new System.Windows.Forms.Button();
            this.GROUPBOX_ROUTING_DATA = new System.Windows.Forms.GroupBox();
            this.SEND_CSID = new System.Windows.Forms.TextBox();
            this.LABEL_SEND_CSID = new System.Windows.Forms.Label();
            this.GROUPBOX_FAX_HEADER = new System.Windows.Forms.GroupBox();
            this.FAX_HEADER = new System.Windows.Forms.ComboBox();
            this.LABEL_CUSTOM_FAX_HEADER = new System.Windows.Forms.Label();
            this.SENDER_NAME = new System.Windows.Forms.TextBox();
            this.LABEL_SENDER_NAME = new System.Windows.Forms.Label();
            this.BUTTON_ADD_FILE = new System.Windows.Forms.Button();
            this.FILE_LIST = new System.Windows.Forms.ListView();
            this.COL_NAME = new System.Windows.Forms.ColumnHeader();
            this.COL_PAGE_LENGTH = new System.Windows.Forms.ColumnHeader();
            this.COL_FLAGS = new System.Windows.Forms.ColumnHeader();
            this.CONTEXTMENU_FILE_LIST = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MENUITEM_DELETE_FILE = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_SEP1 = new System.Windows.Forms.ToolStripSeparator();
            this.MENUITEM_NO_FAX_HEADER = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_NO_PAGE_BREAK = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_SEP2 = new System.Windows.Forms.ToolStripSeparator();
            this.MENUITEM_TEXT_COMPRESSED = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_SEP3 = new System.Windows.Forms.ToolStripSeparator();
            this.MENUITEM_PAGE_SIZE_LETTER = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_PAGE_SIZE_LEGAL = new System.Windows.Forms.ToolStripMenuItem();
            this.MENUITEM_PAGE_SIZE_DOCUMENT = new System.Windows.Forms.ToolStripMenuItem();
            this.ALLOW_DIALING_SAME_NUMBER = new System.Windows.Forms.CheckBox();
            this.BROADCAST_LIST = new System.Windows.Forms.TextBox();
            this.LABEL_BROADCAST_LIST = new System.Windows.Forms.Label();
            this.BUTTON_SEND = new System.Windows.Forms.Button();
            this.BUTTON_CANCEL = new System.Windows.Forms.Button();
            this.SELECT_BROADCAST_LIST = new System.Windows.Forms.Button();
            this.MESSAGE_COUNT = new System.Windows.Forms.TextBox();
            this.OPEN_FILE_DIALOG = new System.Windows.Forms.OpenFileDialog();
            this.SELECT_REPORT = new System.Windows.Forms.Button();
            this.REPORT_FILE = new System.Windows.Forms.TextBox();
            this.labelReportFile = new System.Windows.Forms.Label();
            this.SAVE_FILE_DIALOG = new System.Windows.Forms.SaveFileDialog();
            this.LABEL_SENT = new System.Windows.Forms.Label();
            this.LABEL_SUCCESS = new System.Windows.Forms.Label();
            this.LABEL_FAILED = new System.Windows.Forms.Label();
            this.TOTAL_SUCCESS = new System.Windows.Forms.Label();
            this.TOTAL_FAILED = new System.Windows.Forms.Label();
            this.PROGRESS_PANEL = new System.Windows.Forms.Panel();
            this.LABEL_PAUSED = new System.Windows.Forms.Label();
            this.BUTTON_PAUSE = new System.Windows.Forms.Button();
            this.TOTAL_SENT = new System.Windows.Forms.Label();
            this.DONT_DELETE_SENT = new System.Windows.Forms.CheckBox();
            this.FAX_COARSE_RESOLUTION = new System.Windows.Forms.CheckBox();
            this.GROUPBOX_ROUTING_DATA.SuspendLayout();
            this.GROUPBOX_FAX_HEADER.SuspendLayout();
            this.CONTEXTMENU_FILE_LIST.SuspendLayout();
            this.PROGRESS_PANEL.SuspendLayout();
            this.SuspendLayout();
            // 
            // KEEP_OPEN
            // 
            this.KEEP_OPEN.AutoSize = true;
            this.KEEP_OPEN.Location = new System.Drawing.Point(17, 410);
            this.KEEP_OPEN.Name = "KEEP_OPEN";
            this.KEEP_OPEN.Size = new System.Drawing.Size(164, 17);
            this.KEEP_OPEN.TabIndex = 36;
            this.KEEP_OPEN.Text = "Leave dialog open after send";
            this.KEEP_OPEN.UseVisualStyleBackColor = true;
            // 
            // LABEL_COUNT
            // 
            this.LABEL_COUNT.AutoSize = true;
            this.LABEL_COUNT.Location = new System.Drawing.Point(456, 412);
            this.LABEL_COUNT.Name = "LABEL_COUNT";
            this.LABEL_COUNT.Size = new System.Drawing.Size(38, 13);
            this.LABEL_COUNT.TabIndex = 35;
            this.LABEL_COUNT.Text = "Count:";
            // 
            // BUTTON_ADD_TEXT
            // 
            this.BUTTON_ADD_TEXT.Location = new System.Drawing.Point(17, 334);
            this.BUTTON_ADD_TEXT.Name = "BUTTON_ADD_TEXT";
            this.BUTTON_ADD_TEXT.Size = new System.Drawing.Size(75, 23);
            this.BUTTON_ADD_TEXT.TabIndex = 34;
            this.BUTTON_ADD_TEXT.Text = "Add &Text..";
            this.BUTTON_ADD_TEXT.UseVisualStyleBackColor = true;
            this.BUTTON_ADD_TEXT.Click += new System.EventHandler(this.BUTTON_ADD_TEXT_Click);
            // 
            // GROUPBOX_ROUTING_DATA
            // 
            this.GROUPBOX_ROUTING_DATA.Controls.Add(this.SEND_CSID);
            this.GROUPBOX_ROUTING_DATA.Controls.Add(this.LABEL_SEND_CSID);
            this.GROUPBOX_ROUTING_DATA.Location = new System.Drawing.Point(12, 99);
            this.GROUPBOX_ROUTING_DATA.Name = "GROUPBOX_ROUTING_DATA";
            this.GROUPBOX_ROUTING_DATA.Size = new System.Drawing.Size(544, 54);
            this.GROUPBOX_ROUTING_DATA.TabIndex = 33;
            this.GROUPBOX_ROUTING_DATA.TabStop = false;
            this.GROUPBOX_ROUTING_DATA.Text = "Routing Data";
            // 
            // SEND_CSID
            // 
            this.SEND_CSID.Location = new System.Drawing.Point(92, 22);
            this.SEND_CSID.Name = "SEND_CSID";
            this.SEND_CSID.Size = new System.Drawing.Size(187, 20);
            this.SEND_CSID.TabIndex = 2;
            // 
            // LABEL_SEND_CSID
            // 
            this.LABEL_SEND_CSID.AutoSize = true;
            this.LABEL_SEND_CSID.Location = new System.Drawing.Point(45, 29);
            this.LABEL_SEND_CSID.Name = "LABEL_SEND_CSID";
            this.LABEL_SEND_CSID.Size = new System.Drawing.Size(35, 13);
            this.LABEL_SEND_CSID.TabIndex = 1;
            this.LABEL_SEND_CSID.Text = "CS&ID:";
            // 
            // GROUPBOX_FAX_HEADER
            // 
            this.GROUPBOX_FAX_HEADER.Controls.Add(this.FAX_HEADER);
            this.GROUPBOX_FAX_HEADER.Controls.Add(this.LABEL_CUSTOM_FAX_HEADER);
            this.GROUPBOX_FAX_HEADER.Controls.Add(this.SENDER_NAME);
            this.GROUPBOX_FAX_HEADER.Controls.Add(this.LABEL_SENDER_NAME);
            this.GROUPBOX_FAX_HEADER.Location = new System.Drawing.Point(12, 159);
            this.GROUPBOX_FAX_HEADER.Name = "GROUPBOX_FAX_HEADER";
            this.GROUPBOX_FAX_HEADER.Size = new System.Drawing.Size(544, 91);
            this.GROUPBOX_FAX_HEADER.TabIndex = 27;
            this.GROUPBOX_FAX_HEADER.TabStop = false;
            this.GROUPBOX_FAX_HEADER.Text = "Fax Header Info";
            // 
            // FAX_HEADER
            // 
            this.FAX_HEADER.FormattingEnabled = true;
            this.FAX_HEADER.Items.AddRange(new object[] {
            "<Default>",
            "<None>",
            "To: %15!s! From: %14!s!      %11!u! %12!s!     Page %2!u! of %13!u!"});
            this.FAX_HEADER.Location = new System.Drawing.Point(92, 25);
            this.FAX_HEADER.Name = "FAX_HEADER";
            this.FAX_HEADER.Size = new System.Drawing.Size(430, 21);
            this.FAX_HEADER.TabIndex = 1;
            this.FAX_HEADER.Text = "<Default>";
            // 
            // LABEL_CUSTOM_FAX_HEADER
            // 
            this.LABEL_CUSTOM_FAX_HEADER.AutoSize = true;
            this.LABEL_CUSTOM_FAX_HEADER.Location = new System.Drawing.Point(15, 28);
            this.LABEL_CUSTOM_FAX_HEADER.Name = "LABEL_CUSTOM_FAX_HEADER";
            this.LABEL_CUSTOM_FAX_HEADER.Size = new System.Drawing.Size(65, 13);
            this.LABEL_CUSTOM_FAX_HEADER.TabIndex = 0;
            this.LABEL_CUSTOM_FAX_HEADER.Text = "Fax &Header:";
            // 
            // SENDER_NAME
            // 
            this.SENDER_NAME.Location = new System.Drawing.Point(92, 55);
            this.SENDER_NAME.Name = "SENDER_NAME";
            this.SENDER_NAME.Size = new System.Drawing.Size(210, 20);
            this.SENDER_NAME.TabIndex = 5;
            // 
            // LABEL_SENDER_NAME
            // 
            this.LABEL_SENDER_NAME.AutoSize = true;
            this.LABEL_SENDER_NAME.Location = new System.Drawing.Point(53, 58);
            this.LABEL_SENDER_NAME.Name = "LABEL_SENDER_NAME";
            this.LABEL_SENDER_NAME.Size = new System.Drawing.Size(33, 13);
            this.LABEL_SENDER_NAME.TabIndex = 4;
            this.LABEL_SENDER_NAME.Text = "&From:";
            // 
            // BUTTON_ADD_FILE
            // 
            this.BUTTON_ADD_FILE.Location = new System.Drawing.Point(17, 305);
            this.BUTTON_ADD_FILE.Name = "BUTTON_ADD_FILE";
            this.BUTTON_ADD_FILE.Size = new System.Drawing.Size(75, 23);
            this.BUTTON_ADD_FILE.TabIndex = 28;
            this.BUTTON_ADD_FILE.Text = "&Add File...";
            this.BUTTON_ADD_FILE.UseVisualStyleBackColor = true;
            this.BUTTON_ADD_FILE.Click += new System.EventHandler(this.BUTTON_ADD_FILE_Click);
            // 
            // FILE_LIST
            // 
            this.FILE_LIST.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.COL_NAME,
            this.COL_PAGE_LENGTH,
            this.COL_FLAGS});
            this.FILE_LIST.ContextMenuStrip = this.CONTEXTMENU_FILE_LIST;
            this.FILE_LIST.FullRowSelect = true;
            this.FILE_LIST.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.FILE_LIST.Location = new System.Drawing.Point(104, 276);
            this.FILE_LIST.Name = "FILE_LIST";
            this.FILE_LIST.Size = new System.Drawing.Size(452, 110);
            this.FILE_LIST.TabIndex = 29;
            this.FILE_LIST.UseCompatibleStateImageBehavior = false;
            this.FILE_LIST.View = System.Windows.Forms.View.Details;
            // 
            // COL_NAME
            // 
            this.COL_NAME.Text = "Name";
            this.COL_NAME.Width = 263;
            // 
            // COL_PAGE_LENGTH
            // 
            this.COL_PAGE_LENGTH.Text = "Size";
            this.COL_PAGE_LENGTH.Width = 63;
            // 
            // COL_FLAGS
            // 
            this.COL_FLAGS.Text = "Properties";
            this.COL_FLAGS.Width = 122;
            // 
            // CONTEXTMENU_FILE_LIST
            // 
            this.CONTEXTMENU_FILE_LIST.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MENUITEM_DELETE_FILE,
            this.MENUITEM_SEP1,
            this.MENUITEM_NO_FAX_HEADER,
            this.MENUITEM_NO_PAGE_BREAK,
            this.MENUITEM_SEP2,
            this.MENUITEM_TEXT_COMPRESSED,
            this.MENUITEM_SEP3,
            this.MENUITEM_PAGE_SIZE_LETTER,
            this.MENUITEM_PAGE_SIZE_LEGAL,
            this.MENUITEM_PAGE_SIZE_DOCUMENT});
            this.CONTEXTMENU_FILE_LIST.Name = "CONTEXTMENU_FILE_LIST";
            this.CONTEXTMENU_FILE_LIST.Size = new System.Drawing.Size(238, 176);
            this.CONTEXTMENU_FILE_LIST.Opening += new System.ComponentModel.CancelEventHandler(this.CONTEXTMENU_FILE_LIST_Opening);
            // 
            // MENUITEM_DELETE_FILE
            // 
            this.MENUITEM_DELETE_FILE.Name = "MENUITEM_DELETE_FILE";
            this.MENUITEM_DELETE_FILE.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_DELETE_FILE.Text = "&Delete File(s)";
            this.MENUITEM_DELETE_FILE.Click += new System.EventHandler(this.MENUITEM_DELETE_FILE_Click);
            // 
            // MENUITEM_SEP1
            // 
            this.MENUITEM_SEP1.Name = "MENUITEM_SEP1";
            this.MENUITEM_SEP1.Size = new System.Drawing.Size(234, 6);
            // 
            // MENUITEM_NO_FAX_HEADER
            // 
            this.MENUITEM_NO_FAX_HEADER.Name = "MENUITEM_NO_FAX_HEADER";
            this.MENUITEM_NO_FAX_HEADER.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_NO_FAX_HEADER.Text = "No Fax Header";
            this.MENUITEM_NO_FAX_HEADER.Click += new System.EventHandler(this.MENUITEM_NO_FAX_HEADER_Click);
            // 
            // MENUITEM_NO_PAGE_BREAK
            // 
            this.MENUITEM_NO_PAGE_BREAK.Name = "MENUITEM_NO_PAGE_BREAK";
            this.MENUITEM_NO_PAGE_BREAK.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_NO_PAGE_BREAK.Text = "No Page Break After";
            this.MENUITEM_NO_PAGE_BREAK.Click += new System.EventHandler(this.MENUITEM_NO_PAGE_BREAK_Click);
            // 
            // MENUITEM_SEP2
            // 
            this.MENUITEM_SEP2.Name = "MENUITEM_SEP2";
            this.MENUITEM_SEP2.Size = new System.Drawing.Size(234, 6);
            // 
            // MENUITEM_TEXT_COMPRESSED
            // 
            this.MENUITEM_TEXT_COMPRESSED.Name = "MENUITEM_TEXT_COMPRESSED";
            this.MENUITEM_TEXT_COMPRESSED.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_TEXT_COMPRESSED.Text = "Render with - Compressed Font";
            this.MENUITEM_TEXT_COMPRESSED.Click += new System.EventHandler(this.MENUITEM_TEXT_COMPRESSED_Click);
            // 
            // MENUITEM_SEP3
            // 
            this.MENUITEM_SEP3.Name = "MENUITEM_SEP3";
            this.MENUITEM_SEP3.Size = new System.Drawing.Size(234, 6);
            // 
            // MENUITEM_PAGE_SIZE_LETTER
            // 
            this.MENUITEM_PAGE_SIZE_LETTER.Checked = true;
            this.MENUITEM_PAGE_SIZE_LETTER.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MENUITEM_PAGE_SIZE_LETTER.Name = "MENUITEM_PAGE_SIZE_LETTER";
            this.MENUITEM_PAGE_SIZE_LETTER.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_PAGE_SIZE_LETTER.Text = "Page Size - Letter";
            this.MENUITEM_PAGE_SIZE_LETTER.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_LETTER_Click);
            // 
            // MENUITEM_PAGE_SIZE_LEGAL
            // 
            this.MENUITEM_PAGE_SIZE_LEGAL.Name = "MENUITEM_PAGE_SIZE_LEGAL";
            this.MENUITEM_PAGE_SIZE_LEGAL.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_PAGE_SIZE_LEGAL.Text = "Page Size - Legal";
            this.MENUITEM_PAGE_SIZE_LEGAL.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_LEGAL_Click);
            // 
            // MENUITEM_PAGE_SIZE_DOCUMENT
            // 
            this.MENUITEM_PAGE_SIZE_DOCUMENT.Name = "MENUITEM_PAGE_SIZE_DOCUMENT";
            this.MENUITEM_PAGE_SIZE_DOCUMENT.Size = new System.Drawing.Size(237, 22);
            this.MENUITEM_PAGE_SIZE_DOCUMENT.Text = "Page Size - Document";
            this.MENUITEM_PAGE_SIZE_DOCUMENT.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_DOCUMENT_Click);
            // 
            // ALLOW_DIALING_SAME_NUMBER
            // 
            this.ALLOW_DIALING_SAME_NUMBER.AutoSize = true;
            this.ALLOW_DIALING_SAME_NUMBER.Location = new System.Drawing.Point(12, 74);
            this.ALLOW_DIALING_SAME_NUMBER.Name = "ALLOW_DIALING_SAME_NUMBER";
            this.ALLOW_DIALING_SAME_NUMBER.Size = new System.Drawing.Size(150, 17);
            this.ALLOW_DIALING_SAME_NUMBER.TabIndex = 23;
            this.ALLOW_DIALING_SAME_NUMBER.Text = "Allow &dialing same number";
            this.ALLOW_DIALING_SAME_NUMBER.UseVisualStyleBackColor = true;
            // 
            // BROADCAST_LIST
            // 
            this.BROADCAST_LIST.AutoCompleteCustomSource.AddRange(new string[] {
            "5330@10.0.0.224"});
            this.BROADCAST_LIST.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.BROADCAST_LIST.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.BROADCAST_LIST.Location = new System.Drawing.Point(103, 12);
            this.BROADCAST_LIST.Name = "BROADCAST_LIST";
            this.BROADCAST_LIST.Size = new System.Drawing.Size(355, 20);
            this.BROADCAST_LIST.TabIndex = 22;
            this.BROADCAST_LIST.WordWrap = false;
            // 
            // LABEL_BROADCAST_LIST
            // 
            this.LABEL_BROADCAST_LIST.AutoSize = true;
            this.LABEL_BROADCAST_LIST.Location = new System.Drawing.Point(17, 16);
            this.LABEL_BROADCAST_LIST.Name = "LABEL_BROADCAST_LIST";
            this.LABEL_BROADCAST_LIST.Size = new System.Drawing.Size(77, 13);
            this.LABEL_BROADCAST_LIST.TabIndex = 21;
            this.LABEL_BROADCAST_LIST.Text = "Broadcast List:";
            // 
            // BUTTON_SEND
            // 
            this.BUTTON_SEND.Location = new System.Drawing.Point(368, 407);
            this.BUTTON_SEND.Name = "BUTTON_SEND";
            this.BUTTON_SEND.Size = new System.Drawing.Size(75, 23);
            this.BUTTON_SEND.TabIndex = 32;
            this.BUTTON_SEND.Text = "&Send";
            this.BUTTON_SEND.UseVisualStyleBackColor = true;
            this.BUTTON_SEND.Click += new System.EventHandler(this.BUTTON_SEND_Click);
            // 
            // BUTTON_CANCEL
            // 
            this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BUTTON_CANCEL.Location = new System.Drawing.Point(287, 407);
            this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
            this.BUTTON_CANCEL.Size = new System.Drawing.Size(75, 23);
            this.BUTTON_CANCEL.TabIndex = 31;
            this.BUTTON_CANCEL.Text = "Cancel";
            this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
            this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
            // 
            // SELECT_BROADCAST_LIST
            // 
            this.SELECT_BROADCAST_LIST.Location = new System.Drawing.Point(459, 10);
            this.SELECT_BROADCAST_LIST.Name = "SELECT_BROADCAST_LIST";
            this.SELECT_BROADCAST_LIST.Size = new System.Drawing.Size(98, 23);
            this.SELECT_BROADCAST_LIST.TabIndex = 37;
            this.SELECT_BROADCAST_LIST.Text = "&Select List...";
            this.SELECT_BROADCAST_LIST.UseVisualStyleBackColor = true;
            this.SELECT_BROADCAST_LIST.Click += new System.EventHandler(this.SELECT_BROADCAST_LIST_Click);
            // 
            // MESSAGE_COUNT
            // 
            this.MESSAGE_COUNT.Location = new System.Drawing.Point(500, 410);
            this.MESSAGE_COUNT.Name = "MESSAGE_COUNT";
            this.MESSAGE_COUNT.ReadOnly = true;
            this.MESSAGE_COUNT.Size = new System.Drawing.Size(57, 20);
            this.MESSAGE_COUNT.TabIndex = 38;
            this.MESSAGE_COUNT.Text = "0";
            // 
            // OPEN_FILE_DIALOG
            // 
            this.OPEN_FILE_DIALOG.FileName = "Add File";
            this.OPEN_FILE_DIALOG.Filter = "CSV|*.csv;*.csv";
            this.OPEN_FILE_DIALOG.Multiselect = true;
            // 
            // SELECT_REPORT
            // 
            this.SELECT_REPORT.Location = new System.Drawing.Point(440, 36);
            this.SELECT_REPORT.Name = "SELECT_REPORT";
            this.SELECT_REPORT.Size = new System.Drawing.Size(116, 23);
            this.SELECT_REPORT.TabIndex = 41;
            this.SELECT_REPORT.Text = "&Save Report To...";
            this.SELECT_REPORT.UseVisualStyleBackColor = true;
            this.SELECT_REPORT.Click += new System.EventHandler(this.SELECT_REPORT_Click);
            // 
            // REPORT_FILE
            // 
            this.REPORT_FILE.AutoCompleteCustomSource.AddRange(new string[] {
            "5330@10.0.0.224"});
            this.REPORT_FILE.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.REPORT_FILE.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.REPORT_FILE.Location = new System.Drawing.Point(103, 38);
            this.REPORT_FILE.Name = "REPORT_FILE";
            this.REPORT_FILE.Size = new System.Drawing.Size(336, 20);
            this.REPORT_FILE.TabIndex = 40;
            this.REPORT_FILE.WordWrap = false;
            // 
            // labelReportFile
            // 
            this.labelReportFile.AutoSize = true;
            this.labelReportFile.Location = new System.Drawing.Point(17, 42);
            this.labelReportFile.Name = "labelReportFile";
            this.labelReportFile.Size = new System.Drawing.Size(61, 13);
            this.labelReportFile.TabIndex = 39;
            this.labelReportFile.Text = "Report File:";
            // 
            // LABEL_SENT
            // 
            this.LABEL_SENT.AutoSize = true;
            this.LABEL_SENT.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_SENT.Location = new System.Drawing.Point(137, 158);
            this.LABEL_SENT.Name = "LABEL_SENT";
            this.LABEL_SENT.Size = new System.Drawing.Size(94, 20);
            this.LABEL_SENT.TabIndex = 0;
            this.LABEL_SENT.Text = "Sent Count:";
            // 
            // LABEL_SUCCESS
            // 
            this.LABEL_SUCCESS.AutoSize = true;
            this.LABEL_SUCCESS.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_SUCCESS.Location = new System.Drawing.Point(153, 87);
            this.LABEL_SUCCESS.Name = "LABEL_SUCCESS";
            this.LABEL_SUCCESS.Size = new System.Drawing.Size(78, 20);
            this.LABEL_SUCCESS.TabIndex = 1;
            this.LABEL_SUCCESS.Text = "Success :";
            // 
            // LABEL_FAILED
            // 
            this.LABEL_FAILED.AutoSize = true;
            this.LABEL_FAILED.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_FAILED.Location = new System.Drawing.Point(175, 122);
            this.LABEL_FAILED.Name = "LABEL_FAILED";
            this.LABEL_FAILED.Size = new System.Drawing.Size(56, 20);
            this.LABEL_FAILED.TabIndex = 2;
            this.LABEL_FAILED.Text = "Failed:";
            // 
            // TOTAL_SUCCESS
            // 
            this.TOTAL_SUCCESS.AutoSize = true;
            this.TOTAL_SUCCESS.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TOTAL_SUCCESS.Location = new System.Drawing.Point(252, 87);
            this.TOTAL_SUCCESS.Name = "TOTAL_SUCCESS";
            this.TOTAL_SUCCESS.Size = new System.Drawing.Size(19, 20);
            this.TOTAL_SUCCESS.TabIndex = 3;
            this.TOTAL_SUCCESS.Text = "0";
            // 
            // TOTAL_FAILED
            // 
            this.TOTAL_FAILED.AutoSize = true;
            this.TOTAL_FAILED.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TOTAL_FAILED.Location = new System.Drawing.Point(252, 122);
            this.TOTAL_FAILED.Name = "TOTAL_FAILED";
            this.TOTAL_FAILED.Size = new System.Drawing.Size(19, 20);
            this.TOTAL_FAILED.TabIndex = 4;
            this.TOTAL_FAILED.Text = "0";
            // 
            // PROGRESS_PANEL
            // 
            this.PROGRESS_PANEL.Controls.Add(this.LABEL_PAUSED);
            this.PROGRESS_PANEL.Controls.Add(this.BUTTON_PAUSE);
            this.PROGRESS_PANEL.Controls.Add(this.TOTAL_SENT);
            this.PROGRESS_PANEL.Controls.Add(this.TOTAL_FAILED);
            this.PROGRESS_PANEL.Controls.Add(this.TOTAL_SUCCESS);
            this.PROGRESS_PANEL.Controls.Add(this.LABEL_FAILED);
            this.PROGRESS_PANEL.Controls.Add(this.LABEL_SUCCESS);
            this.PROGRESS_PANEL.Controls.Add(this.LABEL_SENT);
            this.PROGRESS_PANEL.Location = new System.Drawing.Point(12, 74);
            this.PROGRESS_PANEL.Name = "PROGRESS_PANEL";
            this.PROGRESS_PANEL.Size = new System.Drawing.Size(544, 326);
            this.PROGRESS_PANEL.TabIndex = 42;
            // 
            // LABEL_PAUSED
            // 
            this.LABEL_PAUSED.AutoSize = true;
            this.LABEL_PAUSED.ForeColor = System.Drawing.Color.DimGray;
            this.LABEL_PAUSED.Location = new System.Drawing.Point(115, 260);
            this.LABEL_PAUSED.Name = "LABEL_PAUSED";
            this.LABEL_PAUSED.Size = new System.Drawing.Size(316, 13);
            this.LABEL_PAUSED.TabIndex = 7;
            this.LABEL_PAUSED.Text = "Broacast Paused.  Messages already in send queue will continue.";
            this.LABEL_PAUSED.Visible = false;
            // 
            // BUTTON_PAUSE
            // 
            this.BUTTON_PAUSE.Location = new System.Drawing.Point(356, 288);
            this.BUTTON_PAUSE.Name = "BUTTON_PAUSE";
            this.BUTTON_PAUSE.Size = new System.Drawing.Size(75, 23);
            this.BUTTON_PAUSE.TabIndex = 6;
            this.BUTTON_PAUSE.Text = "Pause";
            this.BUTTON_PAUSE.UseVisualStyleBackColor = true;
            this.BUTTON_PAUSE.Click += new System.EventHandler(this.BUTTON_PAUSE_Click);
            // 
            // TOTAL_SENT
            // 
            this.TOTAL_SENT.AutoSize = true;
            this.TOTAL_SENT.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TOTAL_SENT.Location = new System.Drawing.Point(252, 161);
            this.TOTAL_SENT.Name = "TOTAL_SENT";
            this.TOTAL_SENT.Size = new System.Drawing.Size(19, 20);
            this.TOTAL_SENT.TabIndex = 5;
            this.TOTAL_SENT.Text = "0";
            // 
            // DONT_DELETE_SENT
            // 
            this.DONT_DELETE_SENT.AutoSize = true;
            this.DONT_DELETE_SENT.Location = new System.Drawing.Point(407, 74);
            this.DONT_DELETE_SENT.Name = "DONT_DELETE_SENT";
            this.DONT_DELETE_SENT.Size = new System.Drawing.Size(156, 17);
            this.DONT_DELETE_SENT.TabIndex = 24;
            this.DONT_DELETE_SENT.Text = "Don\'t delete sent messages";
            this.DONT_DELETE_SENT.UseVisualStyleBackColor = true;
            // 
            // FAX_COARSE_RESOLUTION
            // 
            this.FAX_COARSE_RESOLUTION.AutoSize = true;
            this.FAX_COARSE_RESOLUTION.Location = new System.Drawing.Point(246, 74);
            this.FAX_COARSE_RESOLUTION.Name = "FAX_COARSE_RESOLUTION";
            this.FAX_COARSE_RESOLUTION.Size = new System.Drawing.Size(79, 17);
            this.FAX_COARSE_RESOLUTION.TabIndex = 6;
            this.FAX_COARSE_RESOLUTION.Text = "Fax &Coarse";
            this.FAX_COARSE_RESOLUTION.UseVisualStyleBackColor = true;
            // 
            // SendBroadCast
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 441);
            this.Controls.Add(this.FAX_COARSE_RESOLUTION);
            this.Controls.Add(this.DONT_DELETE_SENT);
            this.Controls.Add(this.SELECT_REPORT);
            this.Controls.Add(this.REPORT_FILE);
            this.Controls.Add(this.labelReportFile);
            this.Controls.Add(this.MESSAGE_COUNT);
            this.Controls.Add(this.SELECT_BROADCAST_LIST);
            this.Controls.Add(this.KEEP_OPEN);
            this.Controls.Add(this.LABEL_COUNT);
            this.Controls.Add(this.BUTTON_ADD_TEXT);
            this.Controls.Add(this.GROUPBOX_ROUTING_DATA);
            this.Controls.Add(this.GROUPBOX_FAX_HEADER);
            this.Controls.Add(this.BUTTON_ADD_FILE);
            this.Controls.Add(this.FILE_LIST);
            this.Controls.Add(this.ALLOW_DIALING_SAME_NUMBER);
            this.Controls.Add(this.BROADCAST_LIST);
            this.Controls.Add(this.LABEL_BROADCAST_LIST);
            this.Controls.Add(this.BUTTON_SEND);
            this.Controls.Add(this.BUTTON_CANCEL);
            this.Controls.Add(this.PROGRESS_PANEL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendBroadCast";
            this.Text = "Broadcast";
            this.Load += new System.EventHandler(this.SendBroadCast_Load);
            this.GROUPBOX_ROUTING_DATA.ResumeLayout(false);
            this.GROUPBOX_ROUTING_DATA.PerformLayout();
            this.GROUPBOX_FAX_HEADER.ResumeLayout(false);
            this.GROUPBOX_FAX_HEADER.PerformLayout();
            this.CONTEXTMENU_FILE_LIST.ResumeLayout(false);
            this.PROGRESS_PANEL.ResumeLayout(false);
            this.PROGRESS_PANEL.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
