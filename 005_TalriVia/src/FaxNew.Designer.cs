namespace TalriVia {
  partial class FaxNew {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaxNew));
      this.BUTTON_SEND = new System.Windows.Forms.Button();
      this.BUTTON_CANCEL = new System.Windows.Forms.Button();
      this.SEND_COUNT = new System.Windows.Forms.NumericUpDown();
      this.LABEL_RECEIVER_ADDRESS = new System.Windows.Forms.Label();
      this.RECEIVER_ADDRESS = new System.Windows.Forms.TextBox();
      this.ALLOW_DIALING_SAME_NUMBER = new System.Windows.Forms.CheckBox();
      this.FAX_COARSE_RESOLUTION = new System.Windows.Forms.CheckBox();
      this.LABEL_PORT_TO_USE = new System.Windows.Forms.Label();
      this.PORT_TO_USE = new System.Windows.Forms.ComboBox();
      this.GROUPBOX_FAX_HEADER = new System.Windows.Forms.GroupBox();
      this.FAX_HEADER = new System.Windows.Forms.ComboBox();
      this.LABEL_CUSTOM_FAX_HEADER = new System.Windows.Forms.Label();
      this.SENDER_NAME = new System.Windows.Forms.TextBox();
      this.LABEL_SENDER_NAME = new System.Windows.Forms.Label();
      this.RECEIVER_NAME = new System.Windows.Forms.TextBox();
      this.LABEL_RECEIVER_NAME = new System.Windows.Forms.Label();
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
      this.OPEN_FILE_DIALOG = new System.Windows.Forms.OpenFileDialog();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.AutoIncrementCSIDCheckBox = new System.Windows.Forms.CheckBox();
      this.SUBADDRESS = new System.Windows.Forms.TextBox();
      this.LABEL_SUBADDRESS = new System.Windows.Forms.Label();
      this.SEND_ANI = new System.Windows.Forms.TextBox();
      this.LABEL_SEND_ANI = new System.Windows.Forms.Label();
      this.SEND_CSID = new System.Windows.Forms.TextBox();
      this.LABEL_SEND_CSID = new System.Windows.Forms.Label();
      this.BUTTON_ADD_TEXT = new System.Windows.Forms.Button();
      this.LABEL_COUNT = new System.Windows.Forms.Label();
      this.KEEP_OPEN = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.SEND_COUNT)).BeginInit();
      this.GROUPBOX_FAX_HEADER.SuspendLayout();
      this.CONTEXTMENU_FILE_LIST.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // BUTTON_SEND
      // 
      this.BUTTON_SEND.Enabled = false;
      this.BUTTON_SEND.Location = new System.Drawing.Point(497, 474);
      this.BUTTON_SEND.Margin = new System.Windows.Forms.Padding(4);
      this.BUTTON_SEND.Name = "BUTTON_SEND";
      this.BUTTON_SEND.Size = new System.Drawing.Size(100, 28);
      this.BUTTON_SEND.TabIndex = 12;
      this.BUTTON_SEND.Text = "&Send";
      this.BUTTON_SEND.UseVisualStyleBackColor = true;
      this.BUTTON_SEND.Click += new System.EventHandler(this.BUTTON_REPEATED_SEND_Click);
      // 
      // BUTTON_CANCEL
      // 
      this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.BUTTON_CANCEL.Location = new System.Drawing.Point(389, 474);
      this.BUTTON_CANCEL.Margin = new System.Windows.Forms.Padding(4);
      this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
      this.BUTTON_CANCEL.Size = new System.Drawing.Size(100, 28);
      this.BUTTON_CANCEL.TabIndex = 11;
      this.BUTTON_CANCEL.Text = "Cancel";
      this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
      this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
      // 
      // SEND_COUNT
      // 
      this.SEND_COUNT.Location = new System.Drawing.Point(664, 474);
      this.SEND_COUNT.Margin = new System.Windows.Forms.Padding(4);
      this.SEND_COUNT.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
      this.SEND_COUNT.Name = "SEND_COUNT";
      this.SEND_COUNT.Size = new System.Drawing.Size(84, 22);
      this.SEND_COUNT.TabIndex = 14;
      this.SEND_COUNT.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      // 
      // LABEL_RECEIVER_ADDRESS
      // 
      this.LABEL_RECEIVER_ADDRESS.AutoSize = true;
      this.LABEL_RECEIVER_ADDRESS.Location = new System.Drawing.Point(17, 25);
      this.LABEL_RECEIVER_ADDRESS.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_RECEIVER_ADDRESS.Name = "LABEL_RECEIVER_ADDRESS";
      this.LABEL_RECEIVER_ADDRESS.Size = new System.Drawing.Size(88, 17);
      this.LABEL_RECEIVER_ADDRESS.TabIndex = 0;
      this.LABEL_RECEIVER_ADDRESS.Text = "Fax &Number:";
      // 
      // RECEIVER_ADDRESS
      // 
      this.RECEIVER_ADDRESS.AutoCompleteCustomSource.AddRange(new string[] {
            "5330@10.0.0.224"});
      this.RECEIVER_ADDRESS.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
      this.RECEIVER_ADDRESS.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
      this.RECEIVER_ADDRESS.Location = new System.Drawing.Point(132, 20);
      this.RECEIVER_ADDRESS.Margin = new System.Windows.Forms.Padding(4);
      this.RECEIVER_ADDRESS.Name = "RECEIVER_ADDRESS";
      this.RECEIVER_ADDRESS.Size = new System.Drawing.Size(248, 22);
      this.RECEIVER_ADDRESS.TabIndex = 1;
      this.RECEIVER_ADDRESS.WordWrap = false;
      // 
      // ALLOW_DIALING_SAME_NUMBER
      // 
      this.ALLOW_DIALING_SAME_NUMBER.AutoSize = true;
      this.ALLOW_DIALING_SAME_NUMBER.Location = new System.Drawing.Point(21, 52);
      this.ALLOW_DIALING_SAME_NUMBER.Margin = new System.Windows.Forms.Padding(4);
      this.ALLOW_DIALING_SAME_NUMBER.Name = "ALLOW_DIALING_SAME_NUMBER";
      this.ALLOW_DIALING_SAME_NUMBER.Size = new System.Drawing.Size(194, 21);
      this.ALLOW_DIALING_SAME_NUMBER.TabIndex = 2;
      this.ALLOW_DIALING_SAME_NUMBER.Text = "Allow &dialing same number";
      this.ALLOW_DIALING_SAME_NUMBER.UseVisualStyleBackColor = true;
      // 
      // FAX_COARSE_RESOLUTION
      // 
      this.FAX_COARSE_RESOLUTION.AutoSize = true;
      this.FAX_COARSE_RESOLUTION.Location = new System.Drawing.Point(255, 52);
      this.FAX_COARSE_RESOLUTION.Margin = new System.Windows.Forms.Padding(4);
      this.FAX_COARSE_RESOLUTION.Name = "FAX_COARSE_RESOLUTION";
      this.FAX_COARSE_RESOLUTION.Size = new System.Drawing.Size(98, 21);
      this.FAX_COARSE_RESOLUTION.TabIndex = 3;
      this.FAX_COARSE_RESOLUTION.Text = "Fax &Coarse";
      this.FAX_COARSE_RESOLUTION.UseVisualStyleBackColor = true;
      // 
      // LABEL_PORT_TO_USE
      // 
      this.LABEL_PORT_TO_USE.AutoSize = true;
      this.LABEL_PORT_TO_USE.Location = new System.Drawing.Point(367, 53);
      this.LABEL_PORT_TO_USE.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_PORT_TO_USE.Name = "LABEL_PORT_TO_USE";
      this.LABEL_PORT_TO_USE.Size = new System.Drawing.Size(38, 17);
      this.LABEL_PORT_TO_USE.TabIndex = 4;
      this.LABEL_PORT_TO_USE.Text = "&Port:";
      // 
      // PORT_TO_USE
      // 
      this.PORT_TO_USE.FormattingEnabled = true;
      this.PORT_TO_USE.Location = new System.Drawing.Point(413, 49);
      this.PORT_TO_USE.Margin = new System.Windows.Forms.Padding(4);
      this.PORT_TO_USE.Name = "PORT_TO_USE";
      this.PORT_TO_USE.Size = new System.Drawing.Size(332, 24);
      this.PORT_TO_USE.TabIndex = 5;
      this.PORT_TO_USE.Text = "<First Available>";
      // 
      // GROUPBOX_FAX_HEADER
      // 
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.FAX_HEADER);
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.LABEL_CUSTOM_FAX_HEADER);
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.SENDER_NAME);
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.LABEL_SENDER_NAME);
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.RECEIVER_NAME);
      this.GROUPBOX_FAX_HEADER.Controls.Add(this.LABEL_RECEIVER_NAME);
      this.GROUPBOX_FAX_HEADER.Location = new System.Drawing.Point(21, 193);
      this.GROUPBOX_FAX_HEADER.Margin = new System.Windows.Forms.Padding(4);
      this.GROUPBOX_FAX_HEADER.Name = "GROUPBOX_FAX_HEADER";
      this.GROUPBOX_FAX_HEADER.Padding = new System.Windows.Forms.Padding(4);
      this.GROUPBOX_FAX_HEADER.Size = new System.Drawing.Size(725, 112);
      this.GROUPBOX_FAX_HEADER.TabIndex = 7;
      this.GROUPBOX_FAX_HEADER.TabStop = false;
      this.GROUPBOX_FAX_HEADER.Text = "Fax Header Info";
      // 
      // FAX_HEADER
      // 
      this.FAX_HEADER.FormattingEnabled = true;
      this.FAX_HEADER.Items.AddRange(new object[] {
            "<Default>",
            "To: %15!s! From: %14!s!      %11!u! %12!s!     Page %2!u! of %13!u!"});
      this.FAX_HEADER.Location = new System.Drawing.Point(123, 31);
      this.FAX_HEADER.Margin = new System.Windows.Forms.Padding(4);
      this.FAX_HEADER.Name = "FAX_HEADER";
      this.FAX_HEADER.Size = new System.Drawing.Size(572, 24);
      this.FAX_HEADER.TabIndex = 1;
      this.FAX_HEADER.Text = "<Default>";
      // 
      // LABEL_CUSTOM_FAX_HEADER
      // 
      this.LABEL_CUSTOM_FAX_HEADER.AutoSize = true;
      this.LABEL_CUSTOM_FAX_HEADER.Location = new System.Drawing.Point(20, 34);
      this.LABEL_CUSTOM_FAX_HEADER.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_CUSTOM_FAX_HEADER.Name = "LABEL_CUSTOM_FAX_HEADER";
      this.LABEL_CUSTOM_FAX_HEADER.Size = new System.Drawing.Size(85, 17);
      this.LABEL_CUSTOM_FAX_HEADER.TabIndex = 0;
      this.LABEL_CUSTOM_FAX_HEADER.Text = "Fax &Header:";
      // 
      // SENDER_NAME
      // 
      this.SENDER_NAME.Location = new System.Drawing.Point(416, 64);
      this.SENDER_NAME.Margin = new System.Windows.Forms.Padding(4);
      this.SENDER_NAME.Name = "SENDER_NAME";
      this.SENDER_NAME.Size = new System.Drawing.Size(279, 22);
      this.SENDER_NAME.TabIndex = 5;
      // 
      // LABEL_SENDER_NAME
      // 
      this.LABEL_SENDER_NAME.AutoSize = true;
      this.LABEL_SENDER_NAME.Location = new System.Drawing.Point(364, 68);
      this.LABEL_SENDER_NAME.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_SENDER_NAME.Name = "LABEL_SENDER_NAME";
      this.LABEL_SENDER_NAME.Size = new System.Drawing.Size(44, 17);
      this.LABEL_SENDER_NAME.TabIndex = 4;
      this.LABEL_SENDER_NAME.Text = "&From:";
      // 
      // RECEIVER_NAME
      // 
      this.RECEIVER_NAME.Location = new System.Drawing.Point(59, 64);
      this.RECEIVER_NAME.Margin = new System.Windows.Forms.Padding(4);
      this.RECEIVER_NAME.Name = "RECEIVER_NAME";
      this.RECEIVER_NAME.Size = new System.Drawing.Size(279, 22);
      this.RECEIVER_NAME.TabIndex = 3;
      // 
      // LABEL_RECEIVER_NAME
      // 
      this.LABEL_RECEIVER_NAME.AutoSize = true;
      this.LABEL_RECEIVER_NAME.Location = new System.Drawing.Point(20, 68);
      this.LABEL_RECEIVER_NAME.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_RECEIVER_NAME.Name = "LABEL_RECEIVER_NAME";
      this.LABEL_RECEIVER_NAME.Size = new System.Drawing.Size(29, 17);
      this.LABEL_RECEIVER_NAME.TabIndex = 2;
      this.LABEL_RECEIVER_NAME.Text = "&To:";
      // 
      // BUTTON_ADD_FILE
      // 
      this.BUTTON_ADD_FILE.Location = new System.Drawing.Point(28, 348);
      this.BUTTON_ADD_FILE.Margin = new System.Windows.Forms.Padding(4);
      this.BUTTON_ADD_FILE.Name = "BUTTON_ADD_FILE";
      this.BUTTON_ADD_FILE.Size = new System.Drawing.Size(100, 28);
      this.BUTTON_ADD_FILE.TabIndex = 8;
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
      this.FILE_LIST.Location = new System.Drawing.Point(144, 313);
      this.FILE_LIST.Margin = new System.Windows.Forms.Padding(4);
      this.FILE_LIST.Name = "FILE_LIST";
      this.FILE_LIST.Size = new System.Drawing.Size(601, 134);
      this.FILE_LIST.TabIndex = 10;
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
      this.CONTEXTMENU_FILE_LIST.Size = new System.Drawing.Size(298, 176);
      this.CONTEXTMENU_FILE_LIST.Opening += new System.ComponentModel.CancelEventHandler(this.CONTEXTMENU_FILE_LIST_Opening);
      // 
      // MENUITEM_DELETE_FILE
      // 
      this.MENUITEM_DELETE_FILE.Name = "MENUITEM_DELETE_FILE";
      this.MENUITEM_DELETE_FILE.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_DELETE_FILE.Text = "&Delete File(s)";
      this.MENUITEM_DELETE_FILE.Click += new System.EventHandler(this.MENUITEM_DELETE_FILE_Click);
      // 
      // MENUITEM_SEP1
      // 
      this.MENUITEM_SEP1.Name = "MENUITEM_SEP1";
      this.MENUITEM_SEP1.Size = new System.Drawing.Size(294, 6);
      // 
      // MENUITEM_NO_FAX_HEADER
      // 
      this.MENUITEM_NO_FAX_HEADER.Name = "MENUITEM_NO_FAX_HEADER";
      this.MENUITEM_NO_FAX_HEADER.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_NO_FAX_HEADER.Text = "No Fax Header";
      this.MENUITEM_NO_FAX_HEADER.Click += new System.EventHandler(this.MENUITEM_NO_FAX_HEADER_Click);
      // 
      // MENUITEM_NO_PAGE_BREAK
      // 
      this.MENUITEM_NO_PAGE_BREAK.Name = "MENUITEM_NO_PAGE_BREAK";
      this.MENUITEM_NO_PAGE_BREAK.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_NO_PAGE_BREAK.Text = "No Page Break After";
      this.MENUITEM_NO_PAGE_BREAK.Click += new System.EventHandler(this.MENUITEM_NO_PAGE_BREAK_Click);
      // 
      // MENUITEM_SEP2
      // 
      this.MENUITEM_SEP2.Name = "MENUITEM_SEP2";
      this.MENUITEM_SEP2.Size = new System.Drawing.Size(294, 6);
      // 
      // MENUITEM_TEXT_COMPRESSED
      // 
      this.MENUITEM_TEXT_COMPRESSED.Name = "MENUITEM_TEXT_COMPRESSED";
      this.MENUITEM_TEXT_COMPRESSED.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_TEXT_COMPRESSED.Text = "Render with - Compressed Font";
      this.MENUITEM_TEXT_COMPRESSED.Click += new System.EventHandler(this.MENUITEM_TEXT_COMPRESSED_Click);
      // 
      // MENUITEM_SEP3
      // 
      this.MENUITEM_SEP3.Name = "MENUITEM_SEP3";
      this.MENUITEM_SEP3.Size = new System.Drawing.Size(294, 6);
      // 
      // MENUITEM_PAGE_SIZE_LETTER
      // 
      this.MENUITEM_PAGE_SIZE_LETTER.Checked = true;
      this.MENUITEM_PAGE_SIZE_LETTER.CheckState = System.Windows.Forms.CheckState.Checked;
      this.MENUITEM_PAGE_SIZE_LETTER.Name = "MENUITEM_PAGE_SIZE_LETTER";
      this.MENUITEM_PAGE_SIZE_LETTER.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_PAGE_SIZE_LETTER.Text = "Page Size - Letter";
      this.MENUITEM_PAGE_SIZE_LETTER.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_LETTER_Click);
      // 
      // MENUITEM_PAGE_SIZE_LEGAL
      // 
      this.MENUITEM_PAGE_SIZE_LEGAL.Name = "MENUITEM_PAGE_SIZE_LEGAL";
      this.MENUITEM_PAGE_SIZE_LEGAL.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_PAGE_SIZE_LEGAL.Text = "Page Size - Legal";
      this.MENUITEM_PAGE_SIZE_LEGAL.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_LEGAL_Click);
      // 
      // MENUITEM_PAGE_SIZE_DOCUMENT
      // 
      this.MENUITEM_PAGE_SIZE_DOCUMENT.Name = "MENUITEM_PAGE_SIZE_DOCUMENT";
      this.MENUITEM_PAGE_SIZE_DOCUMENT.Size = new System.Drawing.Size(297, 22);
      this.MENUITEM_PAGE_SIZE_DOCUMENT.Text = "Page Size - Document";
      this.MENUITEM_PAGE_SIZE_DOCUMENT.Click += new System.EventHandler(this.MENUITEM_PAGE_SIZE_DOCUMENT_Click);
      // 
      // OPEN_FILE_DIALOG
      // 
      this.OPEN_FILE_DIALOG.FileName = "Add File";
      this.OPEN_FILE_DIALOG.Filter = "TIF,TXT,PCX or DCX Files|*.tif;*.pcx;*.dcx;*.txt";
      this.OPEN_FILE_DIALOG.Multiselect = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.AutoIncrementCSIDCheckBox);
      this.groupBox1.Controls.Add(this.SUBADDRESS);
      this.groupBox1.Controls.Add(this.LABEL_SUBADDRESS);
      this.groupBox1.Controls.Add(this.SEND_ANI);
      this.groupBox1.Controls.Add(this.LABEL_SEND_ANI);
      this.groupBox1.Controls.Add(this.SEND_CSID);
      this.groupBox1.Controls.Add(this.LABEL_SEND_CSID);
      this.groupBox1.Location = new System.Drawing.Point(21, 82);
      this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox1.Size = new System.Drawing.Size(725, 103);
      this.groupBox1.TabIndex = 6;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Routing Data";
      // 
      // AutoIncrementCSIDCheckBox
      // 
      this.AutoIncrementCSIDCheckBox.AutoSize = true;
      this.AutoIncrementCSIDCheckBox.Location = new System.Drawing.Point(349, 34);
      this.AutoIncrementCSIDCheckBox.Name = "AutoIncrementCSIDCheckBox";
      this.AutoIncrementCSIDCheckBox.Size = new System.Drawing.Size(315, 21);
      this.AutoIncrementCSIDCheckBox.TabIndex = 2;
      this.AutoIncrementCSIDCheckBox.Text = "Auto-increment numeric CSID after each send";
      this.AutoIncrementCSIDCheckBox.UseVisualStyleBackColor = true;
      this.AutoIncrementCSIDCheckBox.CheckedChanged += new System.EventHandler(this.AutoIncrementCSIDCheckBox_CheckedChanged);
      // 
      // SUBADDRESS
      // 
      this.SUBADDRESS.Location = new System.Drawing.Point(447, 63);
      this.SUBADDRESS.Margin = new System.Windows.Forms.Padding(4);
      this.SUBADDRESS.Name = "SUBADDRESS";
      this.SUBADDRESS.Size = new System.Drawing.Size(248, 22);
      this.SUBADDRESS.TabIndex = 6;
      // 
      // LABEL_SUBADDRESS
      // 
      this.LABEL_SUBADDRESS.AutoSize = true;
      this.LABEL_SUBADDRESS.Location = new System.Drawing.Point(351, 67);
      this.LABEL_SUBADDRESS.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_SUBADDRESS.Name = "LABEL_SUBADDRESS";
      this.LABEL_SUBADDRESS.Size = new System.Drawing.Size(88, 17);
      this.LABEL_SUBADDRESS.TabIndex = 5;
      this.LABEL_SUBADDRESS.Text = "Su&baddress:";
      // 
      // SEND_ANI
      // 
      this.SEND_ANI.Location = new System.Drawing.Point(111, 64);
      this.SEND_ANI.Margin = new System.Windows.Forms.Padding(4);
      this.SEND_ANI.Name = "SEND_ANI";
      this.SEND_ANI.Size = new System.Drawing.Size(227, 22);
      this.SEND_ANI.TabIndex = 4;
      // 
      // LABEL_SEND_ANI
      // 
      this.LABEL_SEND_ANI.AutoSize = true;
      this.LABEL_SEND_ANI.Location = new System.Drawing.Point(28, 68);
      this.LABEL_SEND_ANI.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_SEND_ANI.Name = "LABEL_SEND_ANI";
      this.LABEL_SEND_ANI.Size = new System.Drawing.Size(34, 17);
      this.LABEL_SEND_ANI.TabIndex = 3;
      this.LABEL_SEND_ANI.Text = "A&NI:";
      // 
      // SEND_CSID
      // 
      this.SEND_CSID.Location = new System.Drawing.Point(111, 32);
      this.SEND_CSID.Margin = new System.Windows.Forms.Padding(4);
      this.SEND_CSID.Name = "SEND_CSID";
      this.SEND_CSID.Size = new System.Drawing.Size(227, 22);
      this.SEND_CSID.TabIndex = 1;
      // 
      // LABEL_SEND_CSID
      // 
      this.LABEL_SEND_CSID.AutoSize = true;
      this.LABEL_SEND_CSID.Location = new System.Drawing.Point(28, 36);
      this.LABEL_SEND_CSID.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_SEND_CSID.Name = "LABEL_SEND_CSID";
      this.LABEL_SEND_CSID.Size = new System.Drawing.Size(43, 17);
      this.LABEL_SEND_CSID.TabIndex = 0;
      this.LABEL_SEND_CSID.Text = "CS&ID:";
      // 
      // BUTTON_ADD_TEXT
      // 
      this.BUTTON_ADD_TEXT.Location = new System.Drawing.Point(28, 384);
      this.BUTTON_ADD_TEXT.Margin = new System.Windows.Forms.Padding(4);
      this.BUTTON_ADD_TEXT.Name = "BUTTON_ADD_TEXT";
      this.BUTTON_ADD_TEXT.Size = new System.Drawing.Size(100, 28);
      this.BUTTON_ADD_TEXT.TabIndex = 9;
      this.BUTTON_ADD_TEXT.Text = "Add &Text..";
      this.BUTTON_ADD_TEXT.UseVisualStyleBackColor = true;
      this.BUTTON_ADD_TEXT.Click += new System.EventHandler(this.BUTTON_ADD_TEXT_Click);
      // 
      // LABEL_COUNT
      // 
      this.LABEL_COUNT.AutoSize = true;
      this.LABEL_COUNT.Location = new System.Drawing.Point(605, 476);
      this.LABEL_COUNT.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LABEL_COUNT.Name = "LABEL_COUNT";
      this.LABEL_COUNT.Size = new System.Drawing.Size(49, 17);
      this.LABEL_COUNT.TabIndex = 13;
      this.LABEL_COUNT.Text = "Count:";
      // 
      // KEEP_OPEN
      // 
      this.KEEP_OPEN.AutoSize = true;
      this.KEEP_OPEN.Location = new System.Drawing.Point(28, 478);
      this.KEEP_OPEN.Margin = new System.Windows.Forms.Padding(4);
      this.KEEP_OPEN.Name = "KEEP_OPEN";
      this.KEEP_OPEN.Size = new System.Drawing.Size(212, 21);
      this.KEEP_OPEN.TabIndex = 15;
      this.KEEP_OPEN.Text = "Leave dialog open after send";
      this.KEEP_OPEN.UseVisualStyleBackColor = true;
      // 
      // FaxNew
      // 
      this.AcceptButton = this.BUTTON_SEND;
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.BUTTON_CANCEL;
      this.ClientSize = new System.Drawing.Size(768, 516);
      this.Controls.Add(this.KEEP_OPEN);
      this.Controls.Add(this.BUTTON_ADD_TEXT);
      this.Controls.Add(this.LABEL_COUNT);
      this.Controls.Add(this.BUTTON_ADD_FILE);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.GROUPBOX_FAX_HEADER);
      this.Controls.Add(this.FILE_LIST);
      this.Controls.Add(this.PORT_TO_USE);
      this.Controls.Add(this.RECEIVER_ADDRESS);
      this.Controls.Add(this.FAX_COARSE_RESOLUTION);
      this.Controls.Add(this.LABEL_PORT_TO_USE);
      this.Controls.Add(this.LABEL_RECEIVER_ADDRESS);
      this.Controls.Add(this.ALLOW_DIALING_SAME_NUMBER);
      this.Controls.Add(this.SEND_COUNT);
      this.Controls.Add(this.BUTTON_SEND);
      this.Controls.Add(this.BUTTON_CANCEL);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(4);
      this.MaximizeBox = false;
      this.Name = "FaxNew";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Send Fax";
      this.Load += new System.EventHandler(this.FaxNew_Load);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FaxNew_FormClosed_1);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FaxNew_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.SEND_COUNT)).EndInit();
      this.GROUPBOX_FAX_HEADER.ResumeLayout(false);
      this.GROUPBOX_FAX_HEADER.PerformLayout();
      this.CONTEXTMENU_FILE_LIST.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button BUTTON_SEND;
    private System.Windows.Forms.Button BUTTON_CANCEL;
    private System.Windows.Forms.NumericUpDown SEND_COUNT;
    private System.Windows.Forms.Label LABEL_RECEIVER_ADDRESS;
    private System.Windows.Forms.TextBox RECEIVER_ADDRESS;
    private System.Windows.Forms.CheckBox ALLOW_DIALING_SAME_NUMBER;
    private System.Windows.Forms.CheckBox FAX_COARSE_RESOLUTION;
    private System.Windows.Forms.Label LABEL_PORT_TO_USE;
    private System.Windows.Forms.ComboBox PORT_TO_USE;
    private System.Windows.Forms.GroupBox GROUPBOX_FAX_HEADER;
    private System.Windows.Forms.TextBox SENDER_NAME;
    private System.Windows.Forms.Label LABEL_SENDER_NAME;
    private System.Windows.Forms.TextBox RECEIVER_NAME;
    private System.Windows.Forms.Label LABEL_RECEIVER_NAME;
    private System.Windows.Forms.Button BUTTON_ADD_FILE;
    private System.Windows.Forms.ListView FILE_LIST;
    private System.Windows.Forms.ContextMenuStrip CONTEXTMENU_FILE_LIST;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_DELETE_FILE;
    private System.Windows.Forms.OpenFileDialog OPEN_FILE_DIALOG;
    private System.Windows.Forms.ColumnHeader COL_NAME;
    private System.Windows.Forms.Label LABEL_CUSTOM_FAX_HEADER;
    private System.Windows.Forms.ComboBox FAX_HEADER;
    private System.Windows.Forms.ColumnHeader COL_FLAGS;
    private System.Windows.Forms.ColumnHeader COL_PAGE_LENGTH;
    private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP1;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_NO_FAX_HEADER;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_NO_PAGE_BREAK;
    private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP2;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_TEXT_COMPRESSED;
    private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP3;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_LETTER;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_LEGAL;
    private System.Windows.Forms.ToolStripMenuItem MENUITEM_PAGE_SIZE_DOCUMENT;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.TextBox SUBADDRESS;
    private System.Windows.Forms.Label LABEL_SUBADDRESS;
    private System.Windows.Forms.TextBox SEND_CSID;
    private System.Windows.Forms.Label LABEL_SEND_CSID;
    private System.Windows.Forms.Button BUTTON_ADD_TEXT;
    private System.Windows.Forms.Label LABEL_COUNT;
    private System.Windows.Forms.CheckBox KEEP_OPEN;
    private System.Windows.Forms.TextBox SEND_ANI;
    private System.Windows.Forms.Label LABEL_SEND_ANI;
    private System.Windows.Forms.CheckBox AutoIncrementCSIDCheckBox;
  }
}
