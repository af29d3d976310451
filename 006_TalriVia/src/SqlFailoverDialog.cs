/*
 * Edits an ordered sequence of failover configurations shared by one or more base database
 * entries. Each base entry in working_db_list carries its own failover_list, and these lists are
 * kept the same length, so index i across every list forms one configuration row in the list view.
 * Add, Modify, Delete and Up/Down all act on the same index in every list, then
 * fill_FailoverDbListView rebuilds the rows. DatabaseProperties edits the entries of one row,
 * which are matched back to their base entries by type. OK validates every list before the
 * caller's list is replaced; Cancel leaves the caller's list as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
    class SqlFailoverDialog : Form
    {
        /// <summary>
        /// Only passed through to each DatabaseProperties dialog.
        /// </summary>
        private SetupFaxHardware SFH;
        private List<DRIVERS_CONFIG.PORT_SERVER_DB> original_db_list;  // will be changed only when user clicks OK
        private List<DRIVERS_CONFIG.PORT_SERVER_DB> working_db_list;   // original will be replaced by a copy of this

        /// <summary>
        /// Only passed through to each DatabaseProperties dialog.
        /// </summary>
        private List<DRIVERS_CONFIG.PORT_SERVER_TYPE> enabled_servers;

        private IContainer components = null;
        private Button MyOKButton;
        private Button MyCancelButton;
        private Button DownButton;
        private Button UpButton;
        private Button DeleteButton;
        private Button ModifyButton;
        private Button AddButton;
        private Panel UpDownPanel;
        private Panel ButtonPanel;
        private Panel TopPanel;
        private Label label1;
        private Panel BottomPanel;
        private Panel MidPanel;
        private Panel ListBackPanel;
        private ListView FailoverDbListView;
        private ColumnHeader SqlServerColumnHeader;
        private MyToolStrip toolStrip1;
        private ToolStripLabel FailoverLabel;
        private Panel panel1;

        public SqlFailoverDialog(SetupFaxHardware SFH, List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list, List<DRIVERS_CONFIG.PORT_SERVER_TYPE> enabled_servers)
        {
            this.SFH = SFH;
            this.original_db_list = db_list;
            this.working_db_list = DRIVERS_CONFIG.PORT_SERVER_DB.copy_list(db_list);
            this.enabled_servers = enabled_servers;

            InitializeComponent();
            // Reads db_list[0], so the caller must pass at least one database; the column title
            // follows that entry's interface type.
            SqlServerColumnHeader.Text = db_list[0].db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL ? "MySQL Server" : "SQL Server";

            // Do some checking and initialization
            if (working_db_list.Count == 1)
            {
                // Only one database. Just make sure that failover list is initialized
                DRIVERS_CONFIG.PORT_SERVER_DB db = working_db_list[0];
                // Every later step indexes failover_list, so it must never be null.
                if (db.failover_list == null)
                    db.failover_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB>();
            }
            else
            {
                FailoverLabel.Text += " - Multiple Databases";
                // Multiple databases. Find the longest failover list, and make
                // sure all databases have failover lists with the same number of empty entries.
                int failover_count = 0;
                // First pass: replaces null lists and finds the longest one. For example, lists of
                // length 2, null and 3 give failover_count 3.
                foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                {
                    if (db.failover_list == null)
                        db.failover_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB>();
                    else if (db.failover_list.Count > failover_count)
                        failover_count = db.failover_list.Count;
                }
                // ready to actually build up failover lists
                DRIVERS_CONFIG.PORT_SERVER_DB empty_db;
                // Second pass pads the shorter lists so all rows line up. In the example, the list
                // of 2 gets one padding entry and the former null list gets three.
                foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                {
                    while (db.failover_list.Count < failover_count)
                    {
                        // The padding entry is built from its own base entry so it keeps that
                        // entry's type, but its server name is blank. OK rejects it until a server
                        // is filled in.
                        empty_db = new DRIVERS_CONFIG.PORT_SERVER_DB(db);
                        empty_db.sql_server = string.Empty;
                        db.failover_list.Add(empty_db);
                    }
                }
            }

            fill_FailoverDbListView(-1);
        }

        /// <summary>
        /// The row count is read from the first list only, which is correct only while all lists
        /// have equal length.
        /// </summary>
        private int get_failover_config_count()
        {
            return working_db_list[0].failover_list.Count;
        }

        /// <summary>
        /// A selected_index of -1 leaves nothing selected and skips update_buttons.
        /// </summary>
        private void fill_FailoverDbListView(int selected_index)
        {
            FailoverDbListView.BeginUpdate();
            try
            {
                FailoverDbListView.Items.Clear();
                List<ListViewItem> new_items = new List<ListViewItem>();
                int count = get_failover_config_count();
                for (int i = 0; i < count; i++)
                {
                    // get "server name" label
                    string sql_server_name = null;
                    DRIVERS_CONFIG.PORT_SERVER_DB db;
                    // Shows the server name only if every base entry's failover at row i has the
                    // same name, ignoring case. For example, "SrvA" and "srva" give "1: SrvA",
                    // while "SrvA" and "SrvB" give "[Multiple values]".
                    foreach (DRIVERS_CONFIG.PORT_SERVER_DB working_db in working_db_list)
                    {
                        db = working_db.failover_list[i];
                        if (sql_server_name == null)
                            sql_server_name = db.sql_server;
                        else if (String.Compare(sql_server_name, db.sql_server, true) != 0)
                        {
                            sql_server_name = "[Multiple values]";
                            break;
                        }
                    }
                    // create the item
                    ListViewItem item = new ListViewItem(string.Format("{0}: {1}", i+1, sql_server_name));
                    new_items.Add(item);
                }
                // update the list
                FailoverDbListView.Items.AddRange(new_items.ToArray());
            }
            finally { FailoverDbListView.EndUpdate(); }

            // Restore selection
            if (selected_index >= 0)
            {
                // selected_index must be below the row count just built, or indexing Items throws.
                ListViewItem item = FailoverDbListView.Items[selected_index];
                item.Selected = item.Focused = true;
                FailoverDbListView.Focus();
                FailoverDbListView.EnsureVisible(selected_index);

                update_buttons();
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // Builds a blank set of entries, one per base entry, so DatabaseProperties starts from
            // empty server fields.
            List<DRIVERS_CONFIG.PORT_SERVER_DB> dest_db_list = DRIVERS_CONFIG.PORT_SERVER_DB.copy_list(working_db_list);

            // nullify all the entries - since this is a new configuration
            foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in dest_db_list)
            {
                db.sql_server = string.Empty;
                db.failover_list = null;
            }

            using (DatabaseProperties dlg = new DatabaseProperties(SFH, dest_db_list, enabled_servers, true))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                        db.failover_list.Add(get_db_by_type(dest_db_list, db));
                    // Selects the row that was just added, which is the last one.
                    fill_FailoverDbListView(get_failover_config_count()-1);
                }
            }
        }

        private void FailoverDbListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Reuses Modify; with no selection, nothing happens.
            ModifyButton_Click(null, null);
        }

        private void ModifyButton_Click(object sender, EventArgs e)
        {
            if (FailoverDbListView.SelectedItems.Count > 0)
            {
                // MultiSelect is off, so at most one item can be selected.
                int current_index = FailoverDbListView.SelectedItems[0].Index;

                // Extract "current" failover configuration entries
                List<DRIVERS_CONFIG.PORT_SERVER_DB> current_config = new List<DRIVERS_CONFIG.PORT_SERVER_DB>();
                // Collects the entries at this row from every list for the properties dialog.
                foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                    current_config.Add(db.failover_list[current_index]);

                using (DatabaseProperties dlg = new DatabaseProperties(SFH, current_config, enabled_servers, true))
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                            db.failover_list[current_index] = get_db_by_type(current_config, db);
                        fill_FailoverDbListView(current_index);
                    }
                }
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (FailoverDbListView.SelectedItems.Count > 0)
            {
                // Button2 makes "No" the default answer.
                if (MessageBox.Show(this, "Delete the selected failover configuration?",
                            "Delete Failover Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    int current_index = FailoverDbListView.SelectedItems[0].Index;
                    foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                    {
                        List<DRIVERS_CONFIG.PORT_SERVER_DB> failover_list = db.failover_list;
                        // Removes the row from every list so the remaining rows stay aligned.
                        failover_list.RemoveAt(current_index);
                    }
                    // Picks the row to reselect. With 3 rows, deleting index 2 leaves count 2, so
                    // index 1 is selected; deleting the only row selects nothing.
                    int count = get_failover_config_count();
                    if (count == 0)
                        current_index = -1;
                    else if (current_index >= count)
                        current_index--;
                    fill_FailoverDbListView(current_index);
                }
            }
        }

        /// <summary>
        /// Gets a db from db_list, that has the same type as db
        /// </summary>
        private static DRIVERS_CONFIG.PORT_SERVER_DB get_db_by_type(List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list, DRIVERS_CONFIG.PORT_SERVER_DB db)
        {
            // Returns the first entry with a matching type. It throws if none is found, so every
            // base type must appear in db_list.
            foreach (DRIVERS_CONFIG.PORT_SERVER_DB db2 in db_list)
                if (db2.type == db.type)
                    return db2;
            throw new Exception("Not found " + db.type);
        }

        private void SqlFailoverDialog_Shown(object sender, EventArgs e)
        {
            // Stretches the single column across the list's client width, less a vertical
            // scrollbar's width and 8 more pixels.
            SqlServerColumnHeader.Width = FailoverDbListView.ClientRectangle.Width - SystemInformation.VerticalScrollBarWidth - 8;
        }

        private void FailoverDbListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            update_buttons();
        }

        private void update_buttons()
        {
            int selected = FailoverDbListView.SelectedItems.Count;
            // Up and Down stay enabled at the ends of the list; UpDownButton_Click then simply
            // makes no move.
            bool upDown = (FailoverDbListView.Items.Count > 1) && selected > 0;
            UpButton.Enabled = DownButton.Enabled = upDown;
            // Modify and Delete work on exactly one selected row.
            ModifyButton.Enabled = DeleteButton.Enabled = (selected == 1);
        }

        private void UpDownButton_Click(object sender, EventArgs e)
        {
            if (FailoverDbListView.SelectedItems.Count > 0)
            {
                int current_index = FailoverDbListView.SelectedItems[0].Index;
                // int.MinValue marks "no move", but the list is still refreshed below to restore
                // the selection and buttons.
                int new_index = int.MinValue;

                if (sender == UpButton)
                {
                    if (current_index > 0)
                        new_index = current_index - 1;
                }
                else
                {
                    // DownButton
                    if (current_index < (get_failover_config_count() - 1))
                        new_index = current_index + 1;
                }
                if (new_index != int.MinValue)
                {
                    // The same move is applied to every list to keep rows aligned.
                    foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
                    {
                        List<DRIVERS_CONFIG.PORT_SERVER_DB> failover_list = db.failover_list;
                        DRIVERS_CONFIG.PORT_SERVER_DB db1 = failover_list[current_index];
                        failover_list.RemoveAt(current_index);
                        failover_list.Insert(new_index, db1);
                    }
                    current_index = new_index;
                }

                fill_FailoverDbListView(current_index);
            }
        }

        private void MyCancelButton_Click(object sender, EventArgs e)
        {
            // MyCancelButton also has DialogResult.Cancel set in InitializeComponent.
            DialogResult = DialogResult.Cancel;
        }

        private void MyOKButton_Click(object sender, EventArgs e)
        {
            // Several checks before we can take the final step
            foreach (DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list)
            {
                // Check against the base sql server
                int base_hash = get_db_hash_code(db);
                // Check for dupes
                List<int> hashes = new List<int>();

                foreach (DRIVERS_CONFIG.PORT_SERVER_DB fail_db in db.failover_list)
                {
                    // Because the loop returns at the first error, hashes.Count equals this
                    // entry's zero-based position whenever a message is built.
                    int current_item = hashes.Count;
                    // Cannot be an empty string
                    string errorMsg = null;
                    if (fail_db.sql_server.Trim().Length == 0)
                        errorMsg = "Server name missing in configuration #" + (current_item+1) + ".";
                    else
                    {
                        // Cannot be equal to the base sql server
                        int hash = get_db_hash_code(fail_db);
                        // Compares hashes of the five fields in get_db_hash_code, uppercased, so a
                        // difference only in letter case counts as equal.
                        if (hash == base_hash)
                            errorMsg = "Failover configuration #" + (current_item+1) + " cannot be equal to the base configuration.";
                        // Cannot be equal to the other Failover configs 
                        else if (hashes.Contains(hash))
                        {
                            errorMsg = "No two failover configurations can be equal.";
                        }
                        else
                            hashes.Add(hash);
                    }
                    // Make error conditions visible to user
                    if (errorMsg != null)
                    {
                        // Shows the error, reselects the offending row, and returns without
                        // setting DialogResult, so the form stays open for correction.
                        MessageBox.Show(this, errorMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // Make the failover list visible
                        fill_FailoverDbListView(current_item);
                        // Dialog stays open
                        return;
                    }
                }
            }
            // All check pass, accept the result from setup dlg
            original_db_list.Clear();
            // The caller's list object is refilled in place, so the caller sees the accepted
            // entries through the reference it passed in.
            original_db_list.AddRange(working_db_list);
            DialogResult = DialogResult.OK;
        }

        private int get_db_hash_code(DRIVERS_CONFIG.PORT_SERVER_DB db)
        {
            // Joins server, user, password, database and table with '|' and uppercases the result
            // before hashing. Two entries that differ only in letter case therefore hash the same.
            return string.Format("{0}|{1}|{2}|{3}|{4}", db.sql_server, db.sql_user_name, db.sql_user_password, db.database, db.table).ToUpper().GetHashCode();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only released when it is not null; it is never assigned in this form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the list and Add/Modify/Delete fill the middle, Up/Down sit on the
        /// right, and OK/Cancel sit at the bottom. Modify, Delete, Up and Down start disabled until
        /// update_buttons runs, and the column title "." is replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SqlFailoverDialog));
            this.MyOKButton = new Button();
            this.MyCancelButton = new Button();
            this.ButtonPanel = new Panel();
            this.panel1 = new Panel();
            this.AddButton = new Button();
            this.ModifyButton = new Button();
            this.DeleteButton = new Button();
            this.UpDownPanel = new Panel();
            this.UpButton = new Button();
            this.DownButton = new Button();
            this.TopPanel = new Panel();
            this.label1 = new Label();
            this.BottomPanel = new Panel();
            this.MidPanel = new Panel();
            this.ListBackPanel = new Panel();
            this.FailoverDbListView = new ListView();
            this.SqlServerColumnHeader = new ColumnHeader();
            this.toolStrip1 = new MyToolStrip();
            this.FailoverLabel = new ToolStripLabel();
            this.ButtonPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.UpDownPanel.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.MidPanel.SuspendLayout();
            this.ListBackPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // MyOKButton
            // 
            this.MyOKButton.Location = new Point(212, 15);
            this.MyOKButton.Name = "MyOKButton";
            this.MyOKButton.Size = new Size(95, 25);
            this.MyOKButton.TabIndex = 0;
            this.MyOKButton.Text = "OK";
            this.MyOKButton.UseCompatibleTextRendering = true;
            this.MyOKButton.UseVisualStyleBackColor = true;
            this.MyOKButton.Click += new EventHandler(this.MyOKButton_Click);
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.DialogResult = DialogResult.Cancel;
            this.MyCancelButton.Location = new Point(340, 15);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new Size(95, 25);
            this.MyCancelButton.TabIndex = 1;
            this.MyCancelButton.Text = "Cancel";
            this.MyCancelButton.UseCompatibleTextRendering = true;
            this.MyCancelButton.UseVisualStyleBackColor = true;
            this.MyCancelButton.Click += new EventHandler(this.MyCancelButton_Click);
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.BackColor = SystemColors.ControlDark;
            this.ButtonPanel.Controls.Add(this.panel1);
            this.ButtonPanel.Dock = DockStyle.Bottom;
            this.ButtonPanel.Location = new Point(0, 121);
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Padding = new Padding(0, 1, 0, 0);
            this.ButtonPanel.Size = new Size(610, 41);
            this.ButtonPanel.TabIndex = 13;
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.AddButton);
            this.panel1.Controls.Add(this.ModifyButton);
            this.panel1.Controls.Add(this.DeleteButton);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(610, 40);
            this.panel1.TabIndex = 10;
            // 
            // AddButton
            // 
            this.AddButton.Location = new Point(7, 9);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new Size(98, 23);
            this.AddButton.TabIndex = 7;
            this.AddButton.Text = "Add...";
            this.AddButton.UseCompatibleTextRendering = true;
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new EventHandler(this.AddButton_Click);
            // 
            // ModifyButton
            // 
            this.ModifyButton.Enabled = false;
            this.ModifyButton.Location = new Point(120, 9);
            this.ModifyButton.Name = "ModifyButton";
            this.ModifyButton.Size = new Size(98, 23);
            this.ModifyButton.TabIndex = 8;
            this.ModifyButton.Text = "Modify...";
            this.ModifyButton.UseCompatibleTextRendering = true;
            this.ModifyButton.UseVisualStyleBackColor = true;
            this.ModifyButton.Click += new EventHandler(this.ModifyButton_Click);
            // 
            // DeleteButton
            // 
            this.DeleteButton.Enabled = false;
            this.DeleteButton.Location = new Point(234, 9);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new Size(98, 23);
            this.DeleteButton.TabIndex = 9;
            this.DeleteButton.Text = "Delete...";
            this.DeleteButton.UseCompatibleTextRendering = true;
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new EventHandler(this.DeleteButton_Click);
            // 
            // UpDownPanel
            // 
            this.UpDownPanel.Controls.Add(this.UpButton);
            this.UpDownPanel.Controls.Add(this.DownButton);
            this.UpDownPanel.Dock = DockStyle.Right;
            this.UpDownPanel.Location = new Point(624, 70);
            this.UpDownPanel.Name = "UpDownPanel";
            this.UpDownPanel.Size = new Size(33, 233);
            this.UpDownPanel.TabIndex = 12;
            // 
            // UpButton
            // 
            this.UpButton.Enabled = false;
            this.UpButton.Image = global::TalriVia.Properties.Resources.ArrowUp;
            this.UpButton.Location = new Point(9, 29);
            this.UpButton.Name = "UpButton";
            this.UpButton.Size = new Size(24, 23);
            this.UpButton.TabIndex = 10;
            this.UpButton.TabStop = false;
            this.UpButton.UseVisualStyleBackColor = true;
            this.UpButton.Click += new EventHandler(this.UpDownButton_Click);
            // 
            // DownButton
            // 
            this.DownButton.Enabled = false;
            this.DownButton.Image = global::TalriVia.Properties.Resources.ArrowDown;
            this.DownButton.Location = new Point(9, 58);
            this.DownButton.Name = "DownButton";
            this.DownButton.Size = new Size(24, 23);
            this.DownButton.TabIndex = 11;
            this.DownButton.TabStop = false;
            this.DownButton.UseVisualStyleBackColor = true;
            this.DownButton.Click += new EventHandler(this.UpDownButton_Click);
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.label1);
            this.TopPanel.Dock = DockStyle.Top;
            this.TopPanel.Location = new Point(10, 10);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(647, 60);
            this.TopPanel.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(647, 54);
            this.label1.TabIndex = 6;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.MyOKButton);
            this.BottomPanel.Controls.Add(this.MyCancelButton);
            this.BottomPanel.Dock = DockStyle.Bottom;
            this.BottomPanel.Location = new Point(10, 261);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new Size(614, 42);
            this.BottomPanel.TabIndex = 10;
            // 
            // MidPanel
            // 
            this.MidPanel.BorderStyle = BorderStyle.Fixed3D;
            this.MidPanel.Controls.Add(this.ListBackPanel);
            this.MidPanel.Controls.Add(this.toolStrip1);
            this.MidPanel.Dock = DockStyle.Fill;
            this.MidPanel.Location = new Point(10, 70);
            this.MidPanel.Name = "MidPanel";
            this.MidPanel.Size = new Size(614, 191);
            this.MidPanel.TabIndex = 11;
            // 
            // ListBackPanel
            // 
            this.ListBackPanel.Controls.Add(this.FailoverDbListView);
            this.ListBackPanel.Controls.Add(this.ButtonPanel);
            this.ListBackPanel.Dock = DockStyle.Fill;
            this.ListBackPanel.Location = new Point(0, 25);
            this.ListBackPanel.Name = "ListBackPanel";
            this.ListBackPanel.Padding = new Padding(0, 1, 0, 0);
            this.ListBackPanel.Size = new Size(610, 162);
            this.ListBackPanel.TabIndex = 2;
            // 
            // FailoverDbListView
            // 
            this.FailoverDbListView.BorderStyle = BorderStyle.None;
            this.FailoverDbListView.Columns.AddRange(new ColumnHeader[] {
            this.SqlServerColumnHeader});
            this.FailoverDbListView.Dock = DockStyle.Fill;
            this.FailoverDbListView.FullRowSelect = true;
            this.FailoverDbListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.FailoverDbListView.HideSelection = false;
            this.FailoverDbListView.Location = new Point(0, 1);
            this.FailoverDbListView.MultiSelect = false;
            this.FailoverDbListView.Name = "FailoverDbListView";
            this.FailoverDbListView.Size = new Size(610, 120);
            this.FailoverDbListView.TabIndex = 1;
            this.FailoverDbListView.UseCompatibleStateImageBehavior = false;
            this.FailoverDbListView.View = View.Details;
            this.FailoverDbListView.MouseDoubleClick += new MouseEventHandler(this.FailoverDbListView_MouseDoubleClick);
            this.FailoverDbListView.SelectedIndexChanged += new EventHandler(this.FailoverDbListView_SelectedIndexChanged);
            // 
            // SqlServerColumnHeader
            // 
            this.SqlServerColumnHeader.Text = ".";
            this.SqlServerColumnHeader.Width = 354;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.FailoverLabel});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(610, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // FailoverLabel
            // 
            this.FailoverLabel.Name = "FailoverLabel";
            this.FailoverLabel.Size = new Size(219, 22);
            this.FailoverLabel.Text = "Failover Configuration Sequence";
            this.FailoverLabel.TextImageRelation = TextImageRelation.TextBeforeImage;
            // 
            // SqlFailoverDialog
            // 
            this.AcceptButton = this.MyOKButton;
            this.AutoScaleDimensions = new SizeF(8F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.MyCancelButton;
            this.ClientSize = new Size(667, 313);
            this.Controls.Add(this.MidPanel);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.UpDownPanel);
            this.Controls.Add(this.TopPanel);
            this.Font = new Font("Arial", 9F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlFailoverDialog";
            this.Padding = new Padding(10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Failover";
            this.Shown += new EventHandler(this.SqlFailoverDialog_Shown);
            this.ButtonPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.UpDownPanel.ResumeLayout(false);
            this.TopPanel.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.MidPanel.ResumeLayout(false);
            this.MidPanel.PerformLayout();
            this.ListBackPanel.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
