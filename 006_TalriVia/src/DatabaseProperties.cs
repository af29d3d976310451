/*
 * Edits the storage settings of one or more port server database entries in a modal dialog and, on
 * OK, writes the result back into the caller's list. The constructor merges the entries into
 * shared controls, showing "[Multiple values]" where they disagree and marking such controls by
 * storing their font in Tag; the key and text handlers clear that mark once the user edits the
 * control. save() validates the visible panel and applies the controls onto the list from
 * copy_list. It then asks a server through IPFS_CONFIG_COMMANDS what the create actions would
 * delete, confirms with the user and sends the creation commands. The nested SQL_TEST struct
 * checks a SQL login either in process or through a temporary Windows service that swaps an XML
 * file with this program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Implements ActionDialog_Interface so that an ActionDialog can ask it, step by step through
	/// NextAction, for the port server stop sequence.
	/// </summary>
	internal class DatabaseProperties : Form, ActionDialog_Interface
	{
		/// <summary>
		/// Name under which the temporary test service is registered and later deleted in
		/// TestSQLLinkLabel_LinkClicked.
		/// </summary>
		private const string TEST_SQL_SERVICE_NAME = "FBTestSQL";
		/// <summary>
		/// Placeholder shown in a text box, or inserted as item 0 of a combo box, when the edited
		/// entries hold different values for that field.
		/// </summary>
		public const string MULTIVALUE_str = "[Multiple values]";

		/// <summary>
		/// Values are positions in InterfaceComboBox, so they must follow the order in which the
		/// constructor adds its items; Multi exists only when the entries use more than one
		/// interface.
		/// </summary>
		private enum InterfaceIndex
		{
			MySQL = 0,
			SQLServer = 1,
			SQLServerCompact = 2,
			RADIUS = 3,
			External = 4,
			Multi = 5,
		}

		/// <summary>
		/// Positions of the two items of SqlAccessComboBox: integrated Windows login, or explicit
		/// user name and password.
		/// </summary>
		private enum SqlAccessIndex
		{
			Integrated = 0,
			UserAndPassword = 1,
		}

		/// <summary>
		/// Builds the confirmation text shown by save; each AppendToDo line gets the next number,
		/// for example "  1) Stop the Port Server" and then "  2) Create ...".
		/// </summary>
		private class ToDoStringBuilder
		{
			/// <summary>
			/// Number given to the next AppendToDo line; it starts at 1 and rises by one per call.
			/// </summary>
			public int action_count = 1;
			private StringBuilder sb = new StringBuilder();

			public void AppendToDo( string str )
			{
				sb.Append( "  " );
				sb.Append( action_count++ );
				sb.Append( ") " );
				sb.AppendLine( str );
			}

			public void AppendLine()
			{
				sb.AppendLine();
			}

			public void AppendLine( string str )
			{
				sb.AppendLine( str );
			}

			public void Append( string str )
			{
				sb.Append( str );
			}

			public override string ToString()
			{
				return sb.ToString();
			}
		}

		/// <summary>
		/// Positions of the items in DbActionsComboBox and TableActionsComboBox: keep the current
		/// object, or create it, re-creating it if it already exists.
		/// </summary>
		private enum ActionIndex
		{
			NoAction = 0,
			Create = 1,
		}

		/// <summary>
		/// Carries one SQL login check. Because it is a struct, its methods write result into the
		/// variable they are called on; calling them through a copy would lose the result.
		/// </summary>
		public struct SQL_TEST
		{
			/// <summary>
			/// Written in place of a null user name or password so that null, meaning no explicit
			/// credentials, survives the XML file and comes back as null rather than as text.
			/// </summary>
			private const string NULL_STR = "(_null_)";

			public string server;
			public string user_name;
			public string user_password;
			/// <summary>
			/// After a test, no error leaves this as it was (null on a fresh struct); otherwise it
			/// holds the error message.
			/// </summary>
			public string result;
			public DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE db_interface_type;

			/// <summary>
			/// Saves settings and result as an Info element with children T (interface), S
			/// (server), U and P (credentials, null-encoded) and R (result); import reads the same
			/// layout back.
			/// </summary>
			public void export( string file )
			{
				System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
				System.Xml.XmlNode root = xml.CreateElement( "Info" );
				xml.AppendChild( root );
				XmlDoc.SetElementText( root, "T", db_interface_type.ToString() );
				XmlDoc.SetElementText( root, "S", server );
				XmlDoc.SetElementText( root, "U", encode_str( user_name ) );
				XmlDoc.SetElementText( root, "P", encode_str( user_password ) );
				XmlDoc.SetElementText( root, "R", result );
				xml.Save( file );
			}

			private string encode_str( string input )
			{
				if ( input == null )
				{
					return NULL_STR;
				}

				return input;
			}

			/// <summary>
			/// Reverses encode_str: only the exact marker text turns back into null, any other text
			/// is kept.
			/// </summary>
			private string decode_str( string output )
			{
				if ( output == NULL_STR )
				{
					return null;
				}

				return output;
			}

			/// <summary>
			/// Loads what export wrote. The interface name is parsed case-insensitively, and
			/// Enum.Parse throws if T holds a name the enum lacks.
			/// </summary>
			public void import( string file )
			{
				System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
				xml.Load( file );
				System.Xml.XmlNode root = xml.DocumentElement;
				db_interface_type = (DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE)Enum.Parse( typeof(DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE), XmlDoc.GetElementText( root, "T" ), true );
				server = XmlDoc.GetElementText( root, "S" );
				user_name = decode_str( XmlDoc.GetElementText( root, "U" ) );
				user_password = decode_str( XmlDoc.GetElementText( root, "P" ) );
				result = XmlDoc.GetElementText( root, "R" );
			}

			/// <summary>
			/// Opens and closes one SQL Server connection built from the struct's fields; success
			/// leaves result untouched, and any exception's message becomes result.
			/// </summary>
			private void mssql_test()
			{
				try
				{
					using ( System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection( SQL_UTIL.get_connection_string( server, user_name, user_password, null ) ) )
					{
						conn.Open();
						conn.Close();
					}
				}
				catch ( Exception ex )
				{
					result = ex.Message;
				}
			}

			/// <summary>
			/// A null or empty return from init_server, or a false return from open_connection,
			/// copies last_error_str into result; exceptions also land in result.
			/// </summary>
			private void Mysql_test()
			{
				try
				{
					DATABASE_UTIL mysql = new MySQL_UTIL( false );
					if ( string.IsNullOrEmpty( mysql.init_server( server, user_name, user_password ) ) )
					{
						result = mysql.last_error_str;
					}
					else if ( !mysql.open_connection( null ) )
					{
						result = mysql.last_error_str;
					}
					else
					{
						mysql.close_connection();
					}
				}
				catch ( Exception ex )
				{
					result = ex.Message;
				}
			}

			/// <summary>
			/// Reads the settings from the file, runs internal_test, and overwrites the same file,
			/// so the outcome travels back in R to whoever wrote the file.
			/// </summary>
			public void external_test( string sql_test_args_file )
			{
				import( sql_test_args_file );
				internal_test();
				export( sql_test_args_file );
			}

			/// <summary>
			/// Only MSSQL gets the SQL Server check; every other interface value, not just MySQL,
			/// goes to the MySQL check.
			/// </summary>
			public void internal_test()
			{
				if ( db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL )
				{
					mssql_test();
				}
				else
				{
					Mysql_test();
				}
			}
		}

		/// <summary>
		/// Distinct interfaces found among the edited entries, in first-seen order; more than one
		/// selects the Multi item.
		/// </summary>
		private List<DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE> input_interfaces = new List<DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE>();

		/// <summary>
		/// Used to stop the fax service in GetNextActionMessage and handed on to SqlFailoverDialog.
		/// </summary>
		private SetupFaxHardware SFH;
		/// <summary>
		/// The caller's own list object; it is cleared and refilled with the saved entries only
		/// when OK succeeds.
		/// </summary>
		private List<DRIVERS_CONFIG.PORT_SERVER_DB> original_db_list;
		/// <summary>
		/// Source that save copies from; starts as the same list object as original_db_list and is
		/// replaced by the saved list once the failover dialog is accepted.
		/// </summary>
		private List<DRIVERS_CONFIG.PORT_SERVER_DB> working_db_list;
		/// <summary>
		/// Port server roles switched on; the connection test skips services whose role is not in
		/// this list.
		/// </summary>
		private List<DRIVERS_CONFIG.PORT_SERVER_TYPE> enabled_servers;
		/// <summary>
		/// True when editing failover settings: the interface is locked and the failover button
		/// hidden.
		/// </summary>
		private bool failover_edit;
		/// <summary>
		/// False while the constructor fills the controls, so change handlers do not treat that
		/// filling as user edits.
		/// </summary>
		private bool gui_init_complete = false;
		/// <summary>
		/// The install folder's Databases subfolder: default place for compact database files and
		/// the first choice in the SQL Server folder list.
		/// </summary>
		private string db_path;
		/// <summary>
		/// Position of SqlBottomPanel captured when the form is first shown, used to put it back
		/// when the folder row reappears.
		/// </summary>
		private Point original_sql_bottom_panel_loc;
		/// <summary>
		/// Step counter for GetNextActionMessage; save resets it to 0 before showing the
		/// ActionDialog.
		/// </summary>
		private int NextAction;

		/// <summary>
		/// These static fields live for the whole process and are shared by every dialog instance:
		/// the SQL Server browse runs at most once, MySQL server names saved earlier are offered
		/// again, and the connector warning appears once.
		/// </summary>
		private static List<string> browsed_sql_servers = null;
		private static List<string> mysql_servers_seen_before = null;
		private static bool have_tested_for_MySQL = false;
		/// <summary>
		/// Per instance: the server drop-down is filled only on its first opening in this dialog.
		/// </summary>
		private bool have_imported_browsed_servers = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button MyOKButton;
		private System.Windows.Forms.Button MyCancelButton;
		private System.Windows.Forms.TextBox TypeTextBox;
		private System.Windows.Forms.TabPage DbTabPage;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.ComboBox InterfaceComboBox;
		private System.Windows.Forms.TabPage SQL_TabPage;
		private System.Windows.Forms.TabPage RADIUS_TabPage;
		private System.Windows.Forms.Panel SQL_Panel;
		private System.Windows.Forms.ComboBox SqlServerComboBox;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ComboBox TableActionsComboBox;
		private System.Windows.Forms.ComboBox DbActionsComboBox;
		private System.Windows.Forms.ComboBox SqlAccessComboBox;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox UserNameTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox TableTextBox;
		private System.Windows.Forms.TextBox DatabaseTextBox;
		private System.Windows.Forms.Label SqlServerLabel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.TabPage EXTERNAL_TabPage;
		private System.Windows.Forms.Panel RADIUS_Panel;
		private System.Windows.Forms.ListView RADIUSListView;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Button RADIUSDeleteButton;
		private System.Windows.Forms.Button RADIUSModifyButton;
		private System.Windows.Forms.Button RADIUSAddButton;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.TextBox RADIUSSendTimeoutTextBox;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.TextBox RADIUSMaxSendAttemptsTextBox;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Button RADIUSDownButton;
		private System.Windows.Forms.Button RADIUSUpButton;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Panel EXTERNAL_Panel;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.TextBox ExternalProviderTextBox;
		private System.Windows.Forms.CheckBox RADIUSLogPacketsCheckBox;
		private System.Windows.Forms.CheckBox RADIUSSendEmptyStringsCheckBox;
		private System.Windows.Forms.CheckBox ShowPWCheckBox;
		private System.Windows.Forms.LinkLabel TestSQLLinkLabel;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel TopSQLPanel;
		private System.Windows.Forms.Label SqlFolderLabel;
		private System.Windows.Forms.Panel SqlBottomPanel;
		private System.Windows.Forms.Button RADIUSAdvancedButton;
		private EmptyDefaultComboBox SqlFolderComboBox;
		private System.Windows.Forms.CheckBox ClusterCheckBox;
		private System.Windows.Forms.Button SqlFailoverButton;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label3;
		private EmptyDefaultTextBox ConnectSecondsTextBox;

		/// <summary>
		/// The same db_list object is kept as both original_db_list and working_db_list. Each
		/// entry's values are merged into the shared controls one at a time, so fields that differ
		/// between entries end in the multi-value state that append_TextBox_multi describes.
		/// </summary>
		public DatabaseProperties( SetupFaxHardware SFH, List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list, List<DRIVERS_CONFIG.PORT_SERVER_TYPE> enabled_servers, bool failover_edit )
		{
			this.SFH = SFH;
			this.original_db_list = this.working_db_list = db_list;
			this.enabled_servers = enabled_servers;
			this.failover_edit = failover_edit;
			this.db_path = Path.Combine( Program.get_install_dir(), "Databases" );

			InitializeComponent();

			TestSQLLinkLabel.TabStop = false;

			if ( failover_edit )
			{
				DbTabPage.Text = "Failover Configuration";

				if ( db_list.Count > 1 )
				{
					DbTabPage.Text += " - Multiple Databases";
				}
			}
			else if ( db_list.Count > 1 )
			{
				DbTabPage.Text = "Multiple Databases";
			}

			// Removes the SQL, RADIUS and External tab pages (each removal shifts the next one
			// into index 1), leaving only DbTabPage; their panels are later moved onto DbTabPage
			// by common_SelectedIndexChanged.
			tabControl1.TabPages.RemoveAt( 1 );
			tabControl1.TabPages.RemoveAt( 1 );
			tabControl1.TabPages.RemoveAt( 1 );

			// Default for when no entry is RADIUS; a RADIUS entry below overwrites it.
			RADIUSSendEmptyStringsCheckBox.Checked = true;

			foreach ( DRIVERS_CONFIG.PORT_SERVER_DB db in db_list )
			{
				// Builds a comma-separated list of the entries' types, e.g. "AccountsDb,
				// BillingDb".
				if ( TypeTextBox.Text != string.Empty )
				{
					TypeTextBox.Text += ", ";
				}

				TypeTextBox.Text += db.type;

				DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE tmp_input_interface = db.db_interface_type;
				switch ( tmp_input_interface )
				{
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL:
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL:

						append_ComboBox_multi( SqlServerComboBox, db.sql_server );
						append_TextBox_multi( UserNameTextBox, db.sql_user_name );
						// A true return means the passwords differ; ticking Show turns masking off
						// so the placeholder text reads as words instead of dots.
						if ( append_TextBox_multi( PasswordTextBox, db.sql_user_password ) )
						{
							ShowPWCheckBox.Checked = true;
						}
						append_TextBox_multi( ConnectSecondsTextBox, db.connect_seconds.ToString() );
						break;

					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS:

						// Each RADIUS entry overwrites these four settings, so the last one wins,
						// while the server list comes from the first RADIUS entry only.
						RADIUSMaxSendAttemptsTextBox.Text = db.radius.max_send_attempts.ToString();
						RADIUSSendTimeoutTextBox.Text = db.radius.send_timeout_ms.ToString();
						RADIUSSendEmptyStringsCheckBox.Checked = db.radius.send_empty_strings;
						RADIUSLogPacketsCheckBox.Checked = db.radius.log_packets;
						if ( RADIUSListView.Items.Count == 0 )
						{
							foreach ( DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server in db.radius.server_list )
							{
								add_RADIUS_server_to_list( server );
							}
						}
						break;

					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.ExternalProvider:

						ExternalProviderTextBox.Text = db.db_provider;
						break;
				}

				// SQL Server Compact has no server or login but does share the database and table
				// fields.
				if ( tmp_input_interface == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL
					|| tmp_input_interface == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL
					|| tmp_input_interface == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE )
				{
					append_TextBox_multi( DatabaseTextBox, db.database );
					// Table names are not merged with the placeholder: they are listed
					// comma-separated, and once two or more are listed the box becomes read-only,
					// which makes save skip table validation and leave each entry's table alone.
					if ( TableTextBox.Text != string.Empty )
					{
						TableTextBox.Text += ", ";
						TableTextBox.ReadOnly = true;
					}
					TableTextBox.Text += db.table;
				}

				if ( !input_interfaces.Contains( tmp_input_interface ) )
				{
					input_interfaces.Add( tmp_input_interface );
				}
			}

			// A stored 0 connect timeout is shown as an empty box (the box's default text); save
			// turns an empty box back into 0.
			if ( ConnectSecondsTextBox.Text == "0" )
			{
				ConnectSecondsTextBox.Text = string.Empty;
			}

			// An empty user name selects Windows Authentication; any text, including the
			// multi-value placeholder, selects User and Password.
			SqlAccessComboBox.SelectedIndex = UserNameTextBox.Text == string.Empty ? 0 : 1;

			// Added in InterfaceIndex order. Setting SelectedIndex below already runs
			// common_SelectedIndexChanged, which shows the matching panel but skips its
			// default-name logic because Tag is still null.
			InterfaceComboBox.Items.Add( "MySQL" );
			InterfaceComboBox.Items.Add( "SQL Server" );
			InterfaceComboBox.Items.Add( "SQL Server Compact" );
			InterfaceComboBox.Items.Add( "RADIUS" );
			InterfaceComboBox.Items.Add( "External Provider" );

			if ( input_interfaces.Count > 1 )
			{
				InterfaceComboBox.Items.Add( MULTIVALUE_str );
				InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.Multi;
			}
			else
			{
				switch ( input_interfaces[0] )
				{
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL: InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.MySQL; break;
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL: InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.SQLServer; break;
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE: InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.SQLServerCompact; break;
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS: InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.RADIUS; break;
					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.ExternalProvider: InterfaceComboBox.SelectedIndex = (int)InterfaceIndex.External; break;
				}
			}

			// Remembers the starting interface index; common_SelectedIndexChanged compares against
			// it to choose between no action and create, and the non-null Tag tells that handler
			// the constructor is done.
			InterfaceComboBox.Tag = InterfaceComboBox.SelectedIndex;

			// Assigns TableActionsComboBox first and then DbActionsComboBox, whose change handler
			// enables the table action box.
			DbActionsComboBox.SelectedIndex = TableActionsComboBox.SelectedIndex = (int)ActionIndex.NoAction;

			if ( failover_edit )
			{
				InterfaceComboBox.Enabled = false;
				SqlFailoverButton.Visible = false;

				SqlServerComboBox.Focus();
			}

			gui_init_complete = true;
		}

		/// <summary>
		/// Runs after layout, so the bottom panel's designed position can be captured before
		/// update_sql_bottom_panel_display moves it.
		/// </summary>
		private void DatabaseProperties_Shown( object sender, EventArgs e )
		{
			original_sql_bottom_panel_loc = SqlBottomPanel.Location;
			update_sql_bottom_panel_display();

			if ( failover_edit )
			{
				// Offsets the failover dialog 70 pixels right and 50 down from where it opened.
				this.Location = new Point( this.Location.X + 70, this.Location.Y + 50 );
				this.StartPosition = FormStartPosition.Manual;
			}
		}

		/// <summary>
		/// Shows the SQL folder row only for SQL Server with Create database selected. Hiding it
		/// moves SqlBottomPanel up to the folder label's position and showing it restores the saved
		/// position. Nothing happens before the constructor finishes, and controls are touched only
		/// when visibility must change; otherwise set_vis stays null.
		/// </summary>
		public void update_sql_bottom_panel_display()
		{
			bool? set_vis = null;

			if ( gui_init_complete )
			{
				if ( InterfaceComboBox.SelectedIndex == (int)InterfaceIndex.SQLServer && DbActionsComboBox.SelectedIndex == (int)ActionIndex.Create )
				{
					if ( !SqlFolderComboBox.Visible )
					{
						SqlBottomPanel.Location = original_sql_bottom_panel_loc;
						set_vis = true;
						// The Databases folder is offered as a choice the first time the row
						// appears; the box's default text stands for the server's own data folder.
						if ( SqlFolderComboBox.Items.Count == 0 )
						{
							SqlFolderComboBox.Items.Add( db_path );

						}
						SqlFolderComboBox.Text = SqlFolderComboBox.Text;
					}
				}
				else
				{
					if ( SqlFolderComboBox.Visible )
					{
						SqlBottomPanel.Location = SqlFolderLabel.Location;
						set_vis = false;
					}
				}
			}

			if ( set_vis != null )
			{
				SqlFolderComboBox.Visible = set_vis.Value;
				// Lets the move and visibility change paint before the handler returns.
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Merges one entry's value into a text box. If the box is empty or already equal, it takes
		/// new_str and returns false. Otherwise the values differ: on the first difference the font
		/// is stored in Tag (the multi-value mark) and the placeholder shown, and it returns true
		/// then and on each later call. Example: "sa", "sa", "admin" gives false, false, true, and
		/// the box reads "[Multiple values]".
		/// </summary>
		private bool append_TextBox_multi( TextBox tb, string new_str )
		{
			if ( tb.Text != string.Empty && tb.Text != new_str )
			{
				if ( !Control_is_multi_value( tb ) )
				{
					tb.Tag = tb.Font;
					// Numbers-only input is lifted so the placeholder text can be shown; the key
					// and text handlers turn it back on.
					if ( tb == ConnectSecondsTextBox )
					{
						ConnectSecondsTextBox.NumbersOnly = false;
					}
					tb.Text = MULTIVALUE_str;
				}

				return true;
			}

			tb.Text = new_str;
			return false;
		}

		/// <summary>
		/// Same merge for a combo box, except that each distinct non-empty value is also added to
		/// the drop-down list, and the multi-value state inserts the placeholder as item 0 and
		/// selects it, so the list still offers every entry's server.
		/// </summary>
		private void append_ComboBox_multi( ComboBox tb, string new_str )
		{
			if ( new_str != string.Empty && tb.FindStringExact( new_str ) < 0 )
			{
				tb.Items.Add( new_str );
			}

			if ( tb.Text != string.Empty && tb.Text != new_str )
			{
				if ( !Control_is_multi_value( tb ) )
				{
					tb.Tag = tb.Font;

					tb.Items.Insert( 0, MULTIVALUE_str );

					tb.SelectedIndex = 0;
				}
			}
			else
			{
				tb.Text = new_str;
			}
		}

		private void MyCancelButton_Click( object sender, EventArgs e )
		{
			Close();
		}

		/// <summary>
		/// A null from save means a missing field, a declined confirmation or a failed command, and
		/// the dialog stays open. On success the caller's list object is refilled in place rather
		/// than replaced, and setting DialogResult closes the modal dialog.
		/// </summary>
		private void MyOKButton_Click( object sender, EventArgs e )
		{
			List<DRIVERS_CONFIG.PORT_SERVER_DB> new_db_list = save();
			if ( new_db_list != null )
			{
				this.original_db_list.Clear();
				this.original_db_list.AddRange( new_db_list );
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Returns the edited entries, or null when a required field is empty (focus moves there),
		/// the user declines the confirmation, or a server command fails. Only the fields of the
		/// chosen interface are checked, and the Multi item passes without checks.
		/// </summary>
		private List<DRIVERS_CONFIG.PORT_SERVER_DB> save()
		{
			string db_name = DatabaseTextBox.Text.Trim();
			string table_name = TableTextBox.Text.Trim();
			string server = SqlServerComboBox.Text.Trim();
			int send_timeout = 0;
			int max_send_attempts = 0;

			switch ( (InterfaceIndex)InterfaceComboBox.SelectedIndex )
			{
				case InterfaceIndex.MySQL:
				case InterfaceIndex.SQLServer:
				case InterfaceIndex.SQLServerCompact:

					if ( db_name == string.Empty )
					{
						DatabaseTextBox.Focus();
						return null;
					}
					// A read-only table box holds several names and is not saved, so it needs no
					// value.
					if ( !TableTextBox.ReadOnly && table_name == string.Empty )
					{
						TableTextBox.Focus();
						return null;
					}
					// The server is required only while its panel is showing, which excludes SQL
					// Server Compact and any Multi selection without a MySQL or SQL Server entry.
					if ( TopSQLPanel.Visible && SqlServerComboBox.Text == string.Empty )
					{
						SqlServerComboBox.Focus();
						return null;
					}
					break;

				case InterfaceIndex.RADIUS:

					if ( RADIUSListView.Items.Count == 0 )
					{
						MessageBox.Show( "Need at least one server" );
						return null;
					}
					if ( !int.TryParse( RADIUSMaxSendAttemptsTextBox.Text, out max_send_attempts ) )
					{
						RADIUSMaxSendAttemptsTextBox.Focus();
						return null;
					}
					if ( !int.TryParse( RADIUSSendTimeoutTextBox.Text, out send_timeout ) )
					{
						RADIUSSendTimeoutTextBox.Focus();
						return null;
					}
					break;

				case InterfaceIndex.External:
					if ( ExternalProviderTextBox.Text.Length == 0 )
					{
						ExternalProviderTextBox.Focus();
						return null;
					}
					break;
			}

			List<IPFS_DB_ACTION> creating_dbs = new List<IPFS_DB_ACTION>();
			List<IPFS_DB_ACTION> creating_tables = new List<IPFS_DB_ACTION>();
			// Works on the list returned by copy_list; the caller's list is refilled only in
			// MyOKButton_Click.
			List<DRIVERS_CONFIG.PORT_SERVER_DB> new_db_list = DRIVERS_CONFIG.PORT_SERVER_DB.copy_list( working_db_list );
			foreach ( DRIVERS_CONFIG.PORT_SERVER_DB working_db in new_db_list )
			{
				DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE orig_db_interface = working_db.db_interface_type;
				working_db.db_interface_type = interface_type_from_gui_selection();
				if ( working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.Multi )
				{
					// The mixed-values entry keeps each store's own interface. Only SQL stores
					// take the settings shown on the SQL panel.
					working_db.db_interface_type = orig_db_interface;
					if ( orig_db_interface == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS
						|| orig_db_interface == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.ExternalProvider )
					{
						continue;
					}
				}
				// Multi never reaches this switch, since it was replaced by the entry's own
				// interface above, so the default branch handles the three SQL kinds.
				switch ( working_db.db_interface_type )
				{
					default:
						working_db.db_provider = string.Empty;
						if ( working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE )
						{
							// Compact files need no server or login, so these are blanked.
							working_db.sql_server = working_db.sql_user_name = working_db.sql_user_password = string.Empty;
						}
						else
						{
							if ( working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL
							|| working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL )
							{
								// A control still in the multi-value state leaves each entry's own
								// value untouched; only fields the user edited, or that agreed
								// from the start, are written.
								if ( !Control_is_multi_value( SqlServerComboBox ) )
								{
									working_db.sql_server = server;
								}
								if ( SqlAccessComboBox.SelectedIndex == (int)SqlAccessIndex.UserAndPassword )
								{
									if ( !Control_is_multi_value( UserNameTextBox ) )
									{
										working_db.sql_user_name = UserNameTextBox.Text.Trim();
									}
									if ( !Control_is_multi_value( PasswordTextBox ) )
									{
										working_db.sql_user_password = PasswordTextBox.Text.Trim();
									}
								}
								else
								{
									// Windows Authentication is stored as an empty user name and
									// password.
									working_db.sql_user_name = working_db.sql_user_password = string.Empty;
								}
							}

							if ( !Control_is_multi_value( ConnectSecondsTextBox ) )
							{
								string connect_seconds_str = ConnectSecondsTextBox.Text.Trim();
								// An empty box stores 0, which the constructor shows back as an
								// empty box.
								working_db.connect_seconds = connect_seconds_str.Length == 0 ? 0 : int.Parse( connect_seconds_str );
							}
						}

						// The name is written when the box holds one value, or when the entry
						// changes interface while the box is multi-valued; then the entry's own
						// name is reused but reshaped for the new interface, e.g. C:\Data\Main.sdf
						// moving to SQL Server becomes Main.
						if ( !Control_is_multi_value( DatabaseTextBox ) || orig_db_interface != working_db.db_interface_type )
						{
							if ( Control_is_multi_value( DatabaseTextBox ) )
							{
								db_name = working_db.database;
							}
							working_db.database = fix_db_name_for_save( working_db.db_interface_type, db_name );
						}

						if ( !TableTextBox.ReadOnly && !Control_is_multi_value( TableTextBox ) )
						{
							working_db.table = table_name;
						}

						// Folder the create command uses: none for MySQL, the folder box text for
						// SQL Server, and the install Databases folder for Compact. This local
						// hides the db_path field.
						string db_path;
						if ( working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL )
						{
							// Remembers each MySQL server name for the rest of the process so the
							// server drop-down of later dialogs offers it.
							if ( !string.IsNullOrEmpty( working_db.sql_server ) )
							{
								if ( mysql_servers_seen_before == null )
								{
									mysql_servers_seen_before = new List<string>();
								}
								if ( !mysql_servers_seen_before.Contains( working_db.sql_server ) )
								{
									mysql_servers_seen_before.Add( working_db.sql_server );
								}
							}
							db_path = string.Empty;
						}
						else if ( working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL )
						{
							db_path = SqlFolderComboBox.Text.Trim();
						}
						else
						{
							db_path = this.db_path;
						}

						// Fallback names use the same folder, so MySQL gets just
						// "NSPortServerMain" because its path is empty, while Compact gets a name
						// inside the Databases folder; neither goes through fix_db_name_for_save.
						if ( string.IsNullOrEmpty( working_db.database ) )
						{
							working_db.database = default_database_name_from_db_type( working_db.type, db_path );
						}
						if ( string.IsNullOrEmpty( working_db.table ) )
						{
							working_db.table = default_table_name_from_db_type( working_db.type );
						}

						// One create-database action per distinct database name (exact text
						// match), so the send and receive queues, which default to the same
						// database, produce only one.
						if ( DbActionsComboBox.SelectedIndex == (int)ActionIndex.Create )
						{
							bool db_already_created = false;
							foreach ( IPFS_DB_ACTION action in creating_dbs )
							{
								if ( action.db.database == working_db.database )
								{
									db_already_created = true;
									break;
								}
							}
							if ( !db_already_created )
							{
								creating_dbs.Add( new IPFS_DB_ACTION( "CreateDatabase", db_path, null, false, working_db ) );
							}
						}
						// One create-table action per entry; the cluster storage flag applies only
						// to MySQL with the box ticked.
						if ( TableActionsComboBox.SelectedIndex != (int)ActionIndex.NoAction )
						{
							creating_tables.Add( new IPFS_DB_ACTION( "CreateTable", null, null, working_db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL && ClusterCheckBox.Checked, working_db ) );
						}
						break;

					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS:

						working_db.db_provider = "IPFSServerRADIUS.dll";
						// The server list is rebuilt from the list view in its displayed order, so
						// the up and down buttons decide the saved order; each Tag is copied with
						// copy().
						working_db.radius.server_list.Clear();
						foreach ( ListViewItem item in RADIUSListView.Items )
						{
							working_db.radius.server_list.Add( ( (DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER)item.Tag ).copy() );
						}
						working_db.radius.max_send_attempts = max_send_attempts;
						working_db.radius.send_timeout_ms = send_timeout;
						working_db.radius.send_empty_strings = RADIUSSendEmptyStringsCheckBox.Checked;
						working_db.radius.log_packets = RADIUSLogPacketsCheckBox.Checked;
						break;

					case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.ExternalProvider:
						working_db.db_provider = ExternalProviderTextBox.Text;
						break;
				}
			}

			// Starts as OK so that a save with no create actions skips the confirmation and
			// returns the list.
			DialogResult result = DialogResult.OK;
			while ( true )
			{
				if ( creating_tables.Count > 0 || creating_dbs.Count > 0 )
				{
					// Checked before the confirmation so the to-do list can include stopping the
					// service.
					bool is_port_server_running = this.is_port_server_running();

					ToDoStringBuilder todo = new ToDoStringBuilder();

					string dup_action = null;
					bool needs_deleting_existing = false;

					// Keyed by get_db_hashcode so each database is queried once even when several
					// actions name it.
					Dictionary<int, DRIVERS_CONFIG.PORT_SERVER_DB> init_dbs = new Dictionary<int, DRIVERS_CONFIG.PORT_SERVER_DB>();
					if ( creating_dbs.Count > 0 )
					{
						// Builds the warning wording: "databases", "tables" or "databases/tables".
						dup_action = "databases";
						foreach ( IPFS_DB_ACTION action in creating_dbs )
						{
							init_dbs[action.db.get_db_hashcode()] = action.db;
						}
					}
					if ( creating_tables.Count > 0 )
					{
						if ( dup_action != null )
						{
							dup_action += "/";
						}
						dup_action += "tables";

						foreach ( IPFS_DB_ACTION action in creating_tables )
						{
							init_dbs[action.db.get_db_hashcode()] = action.db;
						}
					}

					// First round trip: one command per distinct database, whose reply is read
					// back per action through get_GetTableCountsPreDelete_response_db to warn
					// about existing tables and records. A failed send aborts the save.
					IPFS_CONFIG_COMMANDS sync_server = new IPFS_CONFIG_COMMANDS( this );
					sync_server.BeginSection( "Commands" );
					foreach ( DRIVERS_CONFIG.PORT_SERVER_DB db in init_dbs.Values )
					{
						sync_server.AddRaw( new IPFS_DB_ACTION( db ).GetText() );
					}
					sync_server.EndSection();
					if ( !sync_server.send( 60000 ) )
					{
						return null;
					}

					todo.AppendLine( "This configuration requires the following actions:" );
					todo.AppendLine();
					if ( is_port_server_running )
					{
						todo.AppendToDo( "Stop the Port Server" );
						todo.AppendLine();
					}

					foreach ( IPFS_DB_ACTION action in creating_dbs )
					{
						string db_action;
						if ( !string.IsNullOrEmpty( action.sql_db_path ) )
						{
							db_action = "Create " + action.db.get_interface_str() + " database \"" + action.db.database + "\" in \"" + action.sql_db_path + "\"";
						}
						else
						{
							db_action = "Create " + action.db.get_interface_str() + " database \"" + action.db.database + "\"";
						}

						// A reply listing any Table children means the database already holds
						// tables; with 4 of them the line gains "[Warning: The 4 tables in this
						// existing database will be deleted.]".
						System.Xml.XmlNode refNode = action.get_GetTableCountsPreDelete_response_db( sync_server );
						if ( refNode != null )
						{
							System.Xml.XmlNodeList table_nodes = refNode.SelectNodes( "Table" );
							int table_count = table_nodes.Count;
							if ( table_count > 0 )
							{
								db_action += " [Warning: The " + pluralize( table_count, "table" ) + " in this existing database will be deleted.]";
								needs_deleting_existing = true;
							}
						}

						todo.AppendToDo( db_action );
						todo.AppendLine();
					}

					foreach ( IPFS_DB_ACTION action in creating_tables )
					{
						string db_action = "Create table \"" + action.db.table + "\" in database \"" + action.db.database + "\"";
						if ( action.cluster_storage_engine )
						{
							db_action += " (in the MySQL Cluster storage engine)";
						}
						System.Xml.XmlNode refNode = action.get_GetTableCountsPreDelete_response_db( sync_server );
						if ( refNode != null )
						{
							// Finds the table by case-insensitive name; a missing, unreadable or
							// non-positive RecordCount gives no warning, and the search ends at
							// the first match either way.
							foreach ( System.Xml.XmlNode table_node in refNode.SelectNodes( "Table" ) )
							{
								if ( string.Compare( table_node.InnerText, action.db.table, StringComparison.OrdinalIgnoreCase ) == 0 )
								{
									System.Xml.XmlAttribute count_attr = table_node.Attributes["RecordCount"];
									if ( count_attr == null )
									{
										break;
									}
									else
									{
										int record_count;
										if ( !int.TryParse( count_attr.Value, out record_count ) )
										{
											break;
										}
										if ( record_count <= 0 )
										{
											break;
										}

										db_action += " [Warning: The " + pluralize( record_count, "record" ) + " in this existing table will be deleted.]";
										needs_deleting_existing = true;
										break;
									}
								}
							}
						}

						todo.AppendToDo( db_action );
						todo.AppendLine();
					}

					todo.Append( "Perform these actions?" );

					// With data at risk and an OS major version of 6 or later, a task dialog is
					// used whose OK stays disabled until its verification box is ticked (see
					// task_dialog_callback); otherwise a plain OK/Cancel box is shown. Both
					// default to Cancel.
					if ( needs_deleting_existing && Environment.OSVersion.Version.Major >= 6 )
					{
						Microsoft.Samples.TaskDialog task_dialog = new Microsoft.Samples.TaskDialog();
						task_dialog.Buttons = new Microsoft.Samples.TaskDialogButton[]
							{
								new Microsoft.Samples.TaskDialogButton( 0, "OK" ),
								new Microsoft.Samples.TaskDialogButton( 1, "Cancel" ),
							};
						task_dialog.DefaultButton = 1;
						task_dialog.Content = todo.ToString();
						task_dialog.MainIcon = Microsoft.Samples.TaskDialogIcon.Warning;
						task_dialog.MainInstruction = "Warning: Existing " + dup_action + " will be deleted!";
						task_dialog.VerificationText = "I understand that existing " + dup_action + " will be deleted.";
						task_dialog.WindowTitle = "Database Actions";
						task_dialog.Callback += task_dialog_callback;
						// Button id 0 is OK; any other return counts as Cancel.
						result = task_dialog.Show( this ) == 0 ? DialogResult.OK : DialogResult.Cancel;
					}
					else
					{
						result = MessageBox.Show( this,
													todo.ToString(),
													"Database Actions",
													MessageBoxButtons.OKCancel,
													MessageBoxIcon.Warning,
													MessageBoxDefaultButton.Button2 );
					}

					if ( result == DialogResult.OK )
					{
						// Stops the running port server through ActionDialog before anything is
						// created; NextAction is reset so GetNextActionMessage starts at its first
						// step.
						if ( is_port_server_running )
						{
							NextAction = 0;
							using ( ActionDialog dlg = new ActionDialog( this ) )
							{
								dlg.ShowDialog( this );
							}
						}

						// Second round trip sends the real create commands, every database command
						// ahead of every table command. A failed send turns the result into Cancel
						// so save returns null.
						sync_server = new IPFS_CONFIG_COMMANDS( this );
						sync_server.BeginSection( "Commands" );
						foreach ( IPFS_DB_ACTION action in creating_dbs )
						{
							sync_server.AddRaw( action.GetText() );
						}
						foreach ( IPFS_DB_ACTION action in creating_tables )
						{
							sync_server.AddRaw( action.GetText() );
						}
						sync_server.EndSection();
						if ( !sync_server.send( 60000 ) )
						{
							result = DialogResult.Cancel;
						}
					}
				}

				if ( result != DialogResult.OK )
				{
					return null;
				}

				return new_db_list;
			}
		}

		/// <summary>
		/// Keeps the task dialog's OK button (id 0) disabled when it opens and then ties it to the
		/// verification checkbox.
		/// </summary>
		private bool task_dialog_callback( Microsoft.Samples.ActiveTaskDialog taskDialog, Microsoft.Samples.TaskDialogNotificationArgs args, object callbackData )
		{
			switch ( args.Notification )
			{
				case Microsoft.Samples.TaskDialogNotification.Created:
					taskDialog.EnableButton( 0, false );
					break;

				case Microsoft.Samples.TaskDialogNotification.VerificationClicked:
					taskDialog.EnableButton( 0, args.VerificationFlagChecked );
					break;
			}
			return false;
		}

		/// <summary>
		/// Prefixes the count and adds "s" only above 1: 1 gives "1 table", 3 gives "3 tables".
		/// </summary>
		private string pluralize( int count, string str )
		{
			str = count + " " + str;
			if ( count > 1 )
			{
				str += "s";
			}
			return str;
		}

		/// <summary>
		/// True as soon as any listed service reports Running. A service that cannot be queried,
		/// such as one not installed, throws and is skipped.
		/// </summary>
		private bool is_port_server_running()
		{
			foreach ( ACTIVE_SERVICE item in Program.get_ACTIVE_SERVICE_list() )
			{
				try
				{
					using ( ServiceController ctlr = new ServiceController( item.service_name ) )
					{
						if ( ctlr.Status == ServiceControllerStatus.Running )
						{
							return true;
						}
					}
				}
				catch {}
			}

			return false;
		}

		/// <summary>
		/// Reshapes a database name for an interface. MySQL and SQL Server take only the file name
		/// and drop a .mdb or .sdf extension of any case, so C:\Data\Main.SDF becomes Main. Compact
		/// forces .sdf and, when no slash is present, places the file in the Databases folder, so
		/// Billing becomes Billing.sdf there. Empty names and other interfaces come back unchanged.
		/// </summary>
		private string fix_db_name_for_save( DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE it, string db_name )
		{
			if ( it == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL || it == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL )
			{
				db_name = Path.GetFileName( db_name );
				string ext = Path.GetExtension( db_name.ToLower() );
				if ( ext == ".mdb" || ext == ".sdf" )
				{
					db_name = Path.ChangeExtension( db_name, null );
				}
			}
			else if ( it == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE )
			{
				if ( db_name.Length > 0 )
				{
					db_name = Path.ChangeExtension( db_name, ".sdf" );
					if ( db_name.IndexOfAny( new char[] { '/', '\\' } ) < 0 )
					{
						db_name = Path.Combine( this.db_path, db_name );
					}
				}
			}

			return db_name;
		}

		/// <summary>
		/// Any key other than Tab, Shift or Ctrl on a multi-valued control starts a fresh value: a
		/// combo box loses its placeholder item, the text is cleared, the stored font is put back
		/// and Tag is cleared, so save will then write this field to every entry.
		/// </summary>
		private void common_Control_KeyDown( object sender, KeyEventArgs e )
		{
			switch ( e.KeyCode )
			{
				case Keys.Tab:
				case Keys.ShiftKey:
				case Keys.ControlKey:
					return;
			}

			Control ctl = (Control)sender;
			if ( Control_is_multi_value( ctl ) )
			{
				if ( ctl is ComboBox )
				{
					ComboBox ctl_combo = (ComboBox)ctl;
					ctl_combo.Items.Remove( MULTIVALUE_str );
				}

				// The connect timeout box returns to numbers-only, and a non-digit first key is
				// swallowed so it does not land in the emptied box.
				if ( ctl == ConnectSecondsTextBox )
				{
					ConnectSecondsTextBox.NumbersOnly = true;
					if ( !Char.IsDigit( (char)e.KeyValue ) )
					{
						e.SuppressKeyPress = true;
						e.Handled = true;
					}
				}

				ctl.Text = string.Empty;
				ctl.Font = ctl.Tag as Font;
				ctl.Tag = null;
			}
		}

		/// <summary>
		/// Runs for every change to the shared text controls once the constructor is done. A
		/// multi-valued control changed without a key press, such as by pasting or picking a list
		/// item, has the placeholder text removed and leaves the multi-value state.
		/// </summary>
		private void common_Control_TextChanged( object sender, EventArgs e )
		{
			if ( !gui_init_complete )
			{
				return;
			}

			Control ctl = (Control)sender;
			if ( Control_is_multi_value( ctl ) )
			{
				if ( ctl is ComboBox )
				{
					ComboBox ctl_combo = (ComboBox)ctl;
					ctl_combo.Items.Remove( MULTIVALUE_str );
				}
				if ( ctl == ConnectSecondsTextBox )
				{
					ConnectSecondsTextBox.NumbersOnly = true;
				}
				
				ctl.Text = ctl.Text.Replace( MULTIVALUE_str, string.Empty );
				ctl.Font = ctl.Tag as Font;
				ctl.Tag = null;
			}
			else if ( ctl is TextBox )
			{
				// For a single-valued box the action combo follows the text: with several entries
				// any change selects Create; with one entry Create is chosen only when the text
				// differs from its stored name ignoring case, so "Main" to "main2" gives Create
				// and back to "MAIN" gives no action.
				TextBox db_name_ctl = (TextBox)ctl;
				if ( db_name_ctl == DatabaseTextBox )
				{
					if ( working_db_list.Count > 1 || string.Compare( working_db_list[0].database, db_name_ctl.Text, true ) != 0 )
					{
						DbActionsComboBox.SelectedIndex = (int)ActionIndex.Create;
					}
					else
					{
						DbActionsComboBox.SelectedIndex = (int)ActionIndex.NoAction;
					}
				}
				else if ( db_name_ctl == TableTextBox )
				{
					// Skipped while a database create has forced and locked the table action.
					if ( TableActionsComboBox.Enabled )
					{
						if ( working_db_list.Count > 1 || string.Compare( working_db_list[0].table, db_name_ctl.Text, true ) != 0 )
						{
							TableActionsComboBox.SelectedIndex = (int)ActionIndex.Create;
						}
						else
						{
							TableActionsComboBox.SelectedIndex = (int)ActionIndex.NoAction;
						}
					}
				}
			}
		}

		/// <summary>
		/// The multi-value mark is a non-null Tag; append_TextBox_multi and append_ComboBox_multi
		/// set it to the control's font.
		/// </summary>
		private bool Control_is_multi_value( Control ctl )
		{
			return ctl.Tag != null;
		}

		/// <summary>
		/// Shared by InterfaceComboBox and SqlAccessComboBox and always reads the current
		/// interface, not the sender. It moves that interface's panel onto DbTabPage, sets which
		/// SQL fields are shown and enabled, and, only for a user change of interface, fills
		/// default names and picks the database action.
		/// </summary>
		private void common_SelectedIndexChanged( object sender, EventArgs e )
		{
			InterfaceIndex new_interface = (InterfaceIndex)InterfaceComboBox.SelectedIndex;

			if ( new_interface == InterfaceIndex.MySQL )
			{
				ClusterCheckBox.Visible = true;
				TableActionsComboBox_SelectedIndexChanged( null, null );
			}
			else
			{
				ClusterCheckBox.Visible = false;
			}

			Panel new_panel;
			switch ( new_interface )
			{
				default:
					new_panel = SQL_Panel;
					break;

				case InterfaceIndex.RADIUS:
					// Empty RADIUS settings get 3 send attempts and 500 milliseconds between them.
					if ( RADIUSMaxSendAttemptsTextBox.Text.Length == 0 )
					{
						RADIUSMaxSendAttemptsTextBox.Text = 3.ToString();
					}
					if ( RADIUSSendTimeoutTextBox.Text.Length == 0 )
					{
						RADIUSSendTimeoutTextBox.Text = 500.ToString();
					}
					new_panel = RADIUS_Panel;
					break;

				case InterfaceIndex.External:
					new_panel = EXTERNAL_Panel;
					break;
			}

			Control.ControlCollection parent = DbTabPage.Controls;
			// Adding the panel to DbTabPage takes it from whatever parent held it; the three
			// panels are removed first so only one is shown.
			if ( !parent.Contains( new_panel ) )
			{
				parent.Remove( SQL_Panel );
				parent.Remove( RADIUS_Panel );
				parent.Remove( EXTERNAL_Panel );
				parent.Add( new_panel );
			}

			SqlServerComboBox.Select( 0, 0 );
			if ( new_panel == SQL_Panel && InterfaceComboBox.SelectedIndex != (int)InterfaceIndex.SQLServerCompact )
			{
				SqlServerLabel.Text = InterfaceComboBox.SelectedIndex == (int)InterfaceIndex.MySQL ? "MySQL Server:" : "SQL Server:";

				// Login fields are usable only with User and Password access.
				UserNameTextBox.Enabled = PasswordTextBox.Enabled = ShowPWCheckBox.Enabled = SqlAccessComboBox.SelectedIndex == (int)SqlAccessIndex.UserAndPassword;
				SqlFailoverButton.Visible = !failover_edit;

				if ( InterfaceComboBox.SelectedIndex == (int)InterfaceIndex.Multi )
				{
					// For mixed interfaces the server and login fields appear only if some entry
					// uses MySQL or SQL Server, and failover stays disabled.
					TopSQLPanel.Visible = input_interfaces.Contains( DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL ) || input_interfaces.Contains( DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL );
					SqlFailoverButton.Enabled = false;
				}
				else
				{
					TopSQLPanel.Visible = true;
					SqlFailoverButton.Enabled = !failover_edit;
				}

				ConnectSecondsTextBox.Text = ConnectSecondsTextBox.Text; // not sure why this is needed to push the text to the left
			}
			else
			{
				TopSQLPanel.Visible = false;
				SqlFailoverButton.Visible = false;
			}

			ComboBox cbox = sender as ComboBox;
			// Tag is null while the constructor sets the first selection, and a change of SQL
			// access has a different sender, so this block runs only when the user changes the
			// interface.
			if ( cbox == InterfaceComboBox && cbox.Tag != null )
			{
				DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE new_intf_type = interface_type_from_gui_selection();

				// For a single entry with empty boxes, defaults are filled in; the database name
				// is then reshaped for the new interface, so switching to Compact turns
				// Databases\NSPortServerMain into Databases\NSPortServerMain.sdf, and switching
				// that to MySQL gives NSPortServerMain.
				if ( TableTextBox.Text.Length == 0 && working_db_list.Count == 1 )
				{
					switch ( new_intf_type )
					{
						case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL:
						case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE:
						case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL:
							TableTextBox.Text = default_table_name_from_db_type( working_db_list[0].type );
							break;
					}
				}

				if ( !Control_is_multi_value( DatabaseTextBox ) )
				{
					if ( DatabaseTextBox.Text.Length == 0 && working_db_list.Count == 1 )
					{
						switch ( new_intf_type )
						{
							case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL:
							case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE:
							case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL:
								DatabaseTextBox.Text = default_database_name_from_db_type( working_db_list[0].type, db_path );
								break;
						}
					}
					DatabaseTextBox.Text = fix_db_name_for_save( new_intf_type, DatabaseTextBox.Text );
				}

				// Runs after the text assignments above, whose TextChanged handling also sets this
				// combo, so this choice wins: back at the starting interface means no action, any
				// other means Create.
				DbActionsComboBox.SelectedIndex = cbox.SelectedIndex == (int)cbox.Tag ? (int)ActionIndex.NoAction : (int)ActionIndex.Create;
			}

			update_sql_bottom_panel_display();

			// The connector check runs at most once per process, the first time MySQL is selected.
			if ( have_tested_for_MySQL == false && InterfaceComboBox.SelectedIndex == (int)InterfaceIndex.MySQL )
			{
				have_tested_for_MySQL = true;

				show_warning_if_MySQL_not_installed();
			}
		}

		/// <summary>
		/// Returns true when the MySQL connector is found. Otherwise it offers to open the
		/// connector's download page in the default browser, ignores any failure to start it, and
		/// returns false whatever the user chose.
		/// </summary>
		private bool show_warning_if_MySQL_not_installed()
		{
			if( ! MySQL_UTIL.is_MySQL_connector_installed() )
			{
				if ( MessageBox.Show( this,
										"MySQL Connector/Net not detected.  It can be installed from here:\r\n\r\nhttp://dev.mysql.com/downloads/connector/net\r\n\r\nOpen website now?",
										this.Text,
										MessageBoxButtons.OKCancel,
										MessageBoxIcon.Exclamation )
						== DialogResult.OK )
				{
					try
					{
						System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo( @"http://dev.mysql.com/downloads/connector/net" );
						sInfo.UseShellExecute = true;
						using ( System.Diagnostics.Process.Start( sInfo ) ) {}
					}
					catch {}
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Fixed table name per store type; any type not listed, such as CalledNumbersDb, gets
		/// CALLED_NUMBERS_TABLE.
		/// </summary>
		private string default_table_name_from_db_type( DRIVERS_CONFIG.PORT_SERVER_DB_TYPE type )
		{
			switch ( type )
			{
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.AccountsDb:			return "ACCOUNTS_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.RcvRoutingDb:		return "RCV_ROUTING_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.SndRoutingDb:		return "SND_ROUTING_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.ServersDb:		return "SERVERS_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.ServerAlertsDb:	return "SERVER_ALERTS_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.ClientLogsDb:		return "CLIENT_LOGS_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.BillingDb:		return "BILLING_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.QueueSndDb:		return "QUEUE_SND_TABLE";
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.QueueRcvDb:		return "QUEUE_RCV_TABLE";
				default:								return "CALLED_NUMBERS_TABLE";
			}
		}

		/// <summary>
		/// Database name per store type joined to path: billing and called numbers each get their
		/// own, both queue types share one, and all other types share the main database.
		/// </summary>
		private string default_database_name_from_db_type( DRIVERS_CONFIG.PORT_SERVER_DB_TYPE type, string path )
		{
			switch ( type )
			{
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.BillingDb:			return Path.Combine( path, "NSPortServerBilling" );
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.CalledNumbersDb:	return Path.Combine( path, "NSPortServerCalledNumbers" );
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.QueueSndDb:
				case DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.QueueRcvDb:	
					return Path.Combine( path, "NSPortServerQueues" );
				default:									return Path.Combine( path, "NSPortServerMain" );
			}
		}

		/// <summary>
		/// Inverse of the InterfaceIndex order; the Multi item, or no selection at all, maps to
		/// INTERFACE_TYPE.Multi.
		/// </summary>
		private DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE interface_type_from_gui_selection()
		{
			switch ( (InterfaceIndex)InterfaceComboBox.SelectedIndex )
			{
				case InterfaceIndex.MySQL:					return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL;
				case InterfaceIndex.SQLServer:				return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL;
				case InterfaceIndex.SQLServerCompact:		return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.SQLCE;
				case InterfaceIndex.RADIUS:					return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS;
				case InterfaceIndex.External:				return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.ExternalProvider;
				default:									return DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.Multi;
			}
		}

		/// <summary>
		/// Creating the database forces table creation and locks that choice; going back to no
		/// action unlocks it but keeps the table choice made so far. The folder row follows the
		/// database action.
		/// </summary>
		private void DbActionsComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( DbActionsComboBox.SelectedIndex == (int)ActionIndex.Create )
			{
				TableActionsComboBox.SelectedIndex = (int)ActionIndex.Create;
				TableActionsComboBox.Enabled = false;
			}
			else
			{
				TableActionsComboBox.Enabled = true;
			}

			update_sql_bottom_panel_display();
		}

		/// <summary>
		/// The new server's host string starts as ":1812", the standard RADIUS authentication port
		/// with no host; it joins the list only if the dialog returns OK, after which the button
		/// states are refreshed.
		/// </summary>
		private void RADIUSAddButton_Click( object sender, EventArgs e )
		{
			DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server = new DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER
			{
				host = ":1812"
			};
			RADIUSServerDialog dlg = new RADIUSServerDialog( server );
			if ( dlg.ShowDialog( this ) == DialogResult.OK )
			{
				add_RADIUS_server_to_list( server );
				RADIUSListView_SelectedIndexChanged( null, null );
			}
		}

		private void RADIUSListView_DoubleClick( object sender, EventArgs e )
		{
			RADIUSModifyButton_Click( null, null );
		}

		/// <summary>
		/// RADIUSServerDialog is given the SERVER object held in the row's Tag, and after OK the
		/// row's three columns are refreshed from that same object; double-clicking a row comes
		/// here too.
		/// </summary>
		private void RADIUSModifyButton_Click( object sender, EventArgs e )
		{
			if ( RADIUSListView.SelectedItems.Count > 0 )
			{
				ListViewItem item = RADIUSListView.SelectedItems[0];
				DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server = (DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER)item.Tag;
				RADIUSServerDialog dlg = new RADIUSServerDialog( server );
				if ( dlg.ShowDialog( this ) == DialogResult.OK )
				{
					ListViewItem.ListViewSubItemCollection subItems = item.SubItems;
					subItems[0].Text = server.get_host_only();
					subItems[1].Text = server.get_port_only();
					subItems[2].Text = server.shared_secret;
				}

				RADIUSListView.Focus();
			}
		}

		/// <summary>
		/// Asks first, with No as the default button.
		/// </summary>
		private void RADIUSDeleteButton_Click( object sender, EventArgs e )
		{
			if ( RADIUSListView.SelectedItems.Count > 0 )
			{
				if ( MessageBox.Show( this,
										"Delete the selected RADIUS server configuration?",
										"Delete RADIUS Server",
										MessageBoxButtons.YesNo,
										MessageBoxIcon.Question,
										MessageBoxDefaultButton.Button2 ) == DialogResult.Yes )
				{
					RADIUSListView.Items.Remove( RADIUSListView.SelectedItems[0] );
				}

				RADIUSListView.Focus();
			}
		}

		/// <summary>
		/// The row keeps the SERVER object in Tag, which save copies from and the modify handler
		/// edits.
		/// </summary>
		private void add_RADIUS_server_to_list( DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.SERVER server )
		{
			ListViewItem item = new ListViewItem( new string[] { server.get_host_only(), server.get_port_only(), server.shared_secret } );
			item.Tag = server;
			RADIUSListView.Items.Add( item );
		}

		/// <summary>
		/// The four row buttons are enabled only while a row is selected.
		/// </summary>
		private void RADIUSListView_SelectedIndexChanged( object sender, EventArgs e )
		{
			RADIUSDownButton.Enabled = RADIUSUpButton.Enabled = RADIUSModifyButton.Enabled = RADIUSDeleteButton.Enabled = RADIUSListView.SelectedItems.Count > 0;
		}

		private void RADIUSUpButton_Click( object sender, EventArgs e )
		{
			move_RADIUS_server_up_down( true );
		}

		private void RADIUSDownButton_Click( object sender, EventArgs e )
		{
			move_RADIUS_server_up_down( false );
		}

		/// <summary>
		/// Moves the selected row one place; int.MinValue marks no move, which happens for the
		/// first row going up or the last going down. In three rows, index 1 moving down is removed
		/// and reinserted at 2. The row stays selected and the list focused.
		/// </summary>
		private void move_RADIUS_server_up_down( bool up )
		{
			if ( RADIUSListView.SelectedItems.Count > 0 )
			{
				ListViewItem item = RADIUSListView.SelectedItems[0];
				int old_index = item.Index;
				int new_index = int.MinValue;
				if ( up )
				{
					if ( old_index > 0 )
					{
						new_index = old_index - 1;
					}
				}
				else
				{
					if ( old_index < RADIUSListView.Items.Count - 1 )
					{
						new_index = old_index + 1;
					}
				}

				if ( new_index != int.MinValue )
				{
					RADIUSListView.Items.RemoveAt( old_index );
					RADIUSListView.Items.Insert( new_index, item );
				}

				item.Selected = item.Focused = true;

				RADIUSListView.Focus();
			}
		}

		/// <summary>
		/// Fills the server drop-down once per dialog. For SQL Server it browses the network once
		/// per process, showing a wait cursor and a tooltip for up to 25 seconds; names come out as
		/// server or server\instance, without duplicates and sorted. For MySQL it offers servers
		/// saved earlier in this process; other interfaces add nothing.
		/// </summary>
		private void SqlServerComboBox_DropDown( object sender, EventArgs e )
		{
			if ( have_imported_browsed_servers )
			{
				return;
			}

			// Set before the work, so a browse that fails or finds nothing is not retried on the
			// next drop-down in this dialog.
			have_imported_browsed_servers = true;

			List<string> servers = null;
			switch ( interface_type_from_gui_selection() )
			{
				case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL:
					if ( browsed_sql_servers == null )
					{
						List<string> found_servers = new List<string>();
						this.Cursor = Cursors.WaitCursor;
						Point tip_location = this.PointToClient( SqlServerComboBox.PointToScreen( SqlServerComboBox.Location ) );
						toolTip1.Show( "Browsing for SQL servers...", this, tip_location, 25000 );
						Application.DoEvents();

						try
						{
							System.Data.Sql.SqlDataSourceEnumerator enumerator = System.Data.Sql.SqlDataSourceEnumerator.Instance;
							DataTable sources = enumerator.GetDataSources();
							foreach ( DataRow row in sources.Rows )
							{
								string server_name = string.Empty;
								string instance_name = string.Empty;
								foreach ( DataColumn column in sources.Columns )
								{
									if ( column.ColumnName == "ServerName" )
									{
										server_name = row[column].ToString();
									}
									else if ( column.ColumnName == "InstanceName" )
									{
										instance_name = row[column].ToString();
									}
								}

								if ( server_name != string.Empty )
								{
									if ( instance_name != string.Empty )
									{
										server_name = server_name + "\\" + instance_name;
									}
									if ( !found_servers.Contains( server_name ) )
									{
										found_servers.Add( server_name );
									}
								}
							}
						}
						catch {}

						this.Cursor = Cursors.Default;
						toolTip1.Hide( this );
						Application.DoEvents();

						found_servers.Sort();
						browsed_sql_servers = found_servers;
					}
					servers = browsed_sql_servers;
					break;

				case DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL:
					servers = mysql_servers_seen_before;
					break;
			}

			if ( servers != null )
			{
				foreach ( string server in servers )
				{
					// Names already in the list, such as those the constructor added from the
					// entries, are not added again.
					if ( !SqlServerComboBox.Items.Contains( server ) )
					{
						SqlServerComboBox.Items.Add( server );
					}
				}
			}
		}

		/// <summary>
		/// Checked shows the password in plain text.
		/// </summary>
		private void ShowPWCheckBox_CheckedChanged( object sender, EventArgs e )
		{
			PasswordTextBox.UseSystemPasswordChar = !ShowPWCheckBox.Checked;
		}

		/// <summary>
		/// Tests the SQL login shown in the dialog and reports success or the error in a message
		/// box. With User and Password the test runs in this process; with Windows Authentication
		/// it runs as the logon account of each enabled port server service, stopping at the first
		/// failure. The link is disabled meanwhile so a second click cannot start another test.
		/// </summary>
		private void TestSQLLinkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			TestSQLLinkLabel.Enabled = false;

			string test_result = null;
			bool help_install_MySQL_ODBC = true;
			SQL_TEST sql_test = new SQL_TEST();
			sql_test.server = SqlServerComboBox.Text.Trim();
			sql_test.db_interface_type = interface_type_from_gui_selection();
			// Null credentials mean a Windows Authentication test, and they stay null when the
			// boxes are multi-valued.
			sql_test.user_name = sql_test.user_password = null;

			if ( sql_test.server.Length == 0 )
			{
				test_result = "Missing \"" + SqlServerLabel.Text + "\"";
			}
			else if ( SqlAccessComboBox.SelectedIndex == (int)SqlAccessIndex.UserAndPassword )
			{
				if ( !Control_is_multi_value( UserNameTextBox ) )
				{
					sql_test.user_name = UserNameTextBox.Text.Trim();
				}
				if ( !Control_is_multi_value( PasswordTextBox ) )
				{
					sql_test.user_password = PasswordTextBox.Text.Trim();
				}
				if ( sql_test.user_name == null || sql_test.user_password == null )
				{
					test_result = "Can't test multiple names/passwords.\r\n\r\nTesting can take place if you select one database configuration only.";
				}
			}

			// If MySQL is chosen and its connector is missing, the warning replaces the test and
			// the result box is suppressed.
			if ( sql_test.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL
					&& !show_warning_if_MySQL_not_installed() )
			{
				help_install_MySQL_ODBC = false;
			}
			else if ( test_result == null )
			{
				this.Cursor = Cursors.WaitCursor;
				Application.DoEvents();

				try
				{
					if ( SqlAccessComboBox.SelectedIndex == (int)SqlAccessIndex.UserAndPassword )
					{
						sql_test.internal_test();

						if ( sql_test.result != null )
						{
							test_result = sql_test.result;
						}
					}
					else
					{
						List<string> usernames_seen = new List<string>();
						foreach ( string service_name in Program.get_service_list() )
						{
							// Each service is tested only if its role is enabled.
							if ( service_name == "NSPSConnectionServer" && !enabled_servers.Contains( DRIVERS_CONFIG.PORT_SERVER_TYPE.CS ) )
							{
								continue;
							}
							if ( service_name == "NSPSPortServer" && !enabled_servers.Contains( DRIVERS_CONFIG.PORT_SERVER_TYPE.PS ) )
							{
								continue;
							}
							if ( service_name == "NSPSQueueServer" && !enabled_servers.Contains( DRIVERS_CONFIG.PORT_SERVER_TYPE.QS ) )
							{
								continue;
							}
							if ( service_name == "NSPSDatabaseServer" && !enabled_servers.Contains( DRIVERS_CONFIG.PORT_SERVER_TYPE.DS ) )
							{
								continue;
							}

							// The service's logon account comes from its ObjectName registry
							// value; missing values and accounts already tested are skipped.
							string username = ServerInspection.get_HKLM_value( @"SYSTEM\CurrentControlSet\Services\" + service_name, "ObjectName", null );
							if ( username == null || usernames_seen.Contains( username ) )
							{
								continue;
							}
							usernames_seen.Add( username );

							bool can_use_SCM = false;
							// LocalSystem, written as .\LocalSystem, and NT AUTHORITY accounts
							// need no password, so the test runs inside a temporary service
							// started under that account; other accounts are impersonated with a
							// password the user types.
							if ( username.Equals( "LocalSystem", StringComparison.OrdinalIgnoreCase ) )
							{
								username = @".\" + username;
								can_use_SCM = true;
							}
							else if ( username.StartsWith( "NT AUTHORITY", StringComparison.OrdinalIgnoreCase ) )
							{
								can_use_SCM = true;
							}

							if ( can_use_SCM )
							{
								Win32SCManager mgr = new Win32SCManager();

								string tmp_file;
								// Registers TestSQLConnectionService.exe as a demand-start service
								// under the account; a failure to register becomes the result.
								if ( !mgr.create_service( Path.Combine( Application.StartupPath, "TestSQLConnectionService.exe" ),
															TEST_SQL_SERVICE_NAME,
															"Test SQL Connection",
															Win32SCManager.ServiceStartType.DemandStart,
															username,
															null ) )
								{
									test_result = mgr.m_last_error_str;
								}
								else
								{
									// The settings go out in a uniquely named temp file and are
									// read back from that same file once test_service returns.
									tmp_file = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) + ".tmp";
									sql_test.export( tmp_file );

									try
									{
										// The service is given this program's path, the /TESTSQL
										// switch and the file path.
										string[] test_args = { Application.ExecutablePath, "/TESTSQL", tmp_file };
										if ( !mgr.test_service( TEST_SQL_SERVICE_NAME, test_args ) )
										{
											test_result = mgr.m_last_error_str;
										}
										else
										{
											sql_test.import( tmp_file );

											// After the file round trip an empty result means the
											// login worked.
											if ( sql_test.result != string.Empty )
											{
												test_result = sql_test.result;
											}
										}
									}
									finally
									{
										// The temp file and the temporary service are removed
										// whether the test worked or not.
										File.Delete( tmp_file );
										mgr.delete_service( TEST_SQL_SERVICE_NAME );
									}
								}
							}
							else
							{
								using ( TestServiceLogonDialog dlg = new TestServiceLogonDialog() )
								{
									dlg.UserTextBox.Text = username;
									// Cancelling the password prompt ends the loop and suppresses
									// the result box.
									if ( dlg.ShowDialog( this ) != DialogResult.OK )
									{
										help_install_MySQL_ODBC = false;
										break;
									}

									// The test runs while impersonating the typed account; a
									// non-null error_str means the logon failed and becomes the
									// result.
									using ( IMPERSONATE_USER impersonate_user = new IMPERSONATE_USER( dlg.UserTextBox.Text, dlg.PasswordTextBox.Text ) )
									{
										if ( impersonate_user.error_str != null )
										{
											test_result = impersonate_user.error_str;
										}
										else
										{
											sql_test.internal_test();

											if ( sql_test.result != null )
											{
												test_result = sql_test.result;
											}
										}
									}
								}
							}

							if ( test_result != null )
							{
								break;
							}
						}

						// Finding no service account to test at all is reported as a failure.
						if ( test_result == null && usernames_seen.Count == 0 )
						{
							test_result = "No Port Server service configurations found!";
						}
					}
				}
				catch ( Exception ex )
				{
					test_result = ex.Message;
				}

				this.Cursor = Cursors.Default;
			}

			if ( help_install_MySQL_ODBC )
			{
				MessageBox.Show( this,
					test_result == null ? "Successful login" : "Failed login:\r\n\r\n" + test_result,
					"Test Results",
					MessageBoxButtons.OK,
					test_result == null ? MessageBoxIcon.Information : MessageBoxIcon.Error );
			}

			TestSQLLinkLabel.Enabled = true;
			TestSQLLinkLabel.Focus();
		}

		#region ActionDialog_Interface Members

		/// <summary>
		/// Each call advances NextAction by one: step 0 returns the "Stopping ..." label, step 1
		/// stops the fax service and returns null, and any later call also returns null. An
		/// exception is shown to the user and returns "Error".
		/// </summary>
		string ActionDialog_Interface.GetNextActionMessage( ref bool abort )
		{
			string action_label = null;

			try
			{
				switch ( NextAction++ )
				{
					case 0:
						action_label = string.Format( "Stopping {0}...", Program.get_action_product_name() );
						break;

					case 1:
						SFH.StopFaxService();
						action_label = null;
						break;
				}
			}
			catch ( Exception ex )
			{
				FaxExceptionDialog.ShowDialog(ex);
				action_label = "Error";
			}

			return action_label;
		}

		#endregion

		/// <summary>
		/// Loads the advanced dialog from the first working entry and, on OK, writes its choices
		/// straight into every working entry. Called numbers item 0 stands for in-stream start and
		/// end sessions, item 1 for high-level start with in-stream end; any other stored
		/// combination shows as item 1.
		/// </summary>
		private void RADIUSAdvancedButton_Click( object sender, EventArgs e )
		{
			using ( var advanced_dlg = new RADIUSAdvancedDialog() )
			{
				DRIVERS_CONFIG.PORT_SERVER_DB db1 = working_db_list[0];

				if ( db1.radius.called_numbers_support == ( DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamStartSession | DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamEndSession ) )
				{
					advanced_dlg.CalledNumbersSupportComboBox.SelectedIndex = 0;
				}
				else
				{
					advanced_dlg.CalledNumbersSupportComboBox.SelectedIndex = 1;
				}

				// uuid_format is used directly as the combo index.
				advanced_dlg.UUIDFormatComboBox.SelectedIndex = db1.radius.uuid_format;
				advanced_dlg.UUIDCheckBox.Checked = db1.radius.uuid_mode;

				if ( advanced_dlg.ShowDialog( this ) == DialogResult.OK )
				{
					foreach ( DRIVERS_CONFIG.PORT_SERVER_DB db in working_db_list )
					{
						if ( advanced_dlg.CalledNumbersSupportComboBox.SelectedIndex == 0 )
						{
							db.radius.called_numbers_support = DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamStartSession | DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamEndSession;
						}
						else
						{
							db.radius.called_numbers_support = DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.HighLevelStartSession | DRIVERS_CONFIG.PORT_SERVER_DB.RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamEndSession;
						}

						db.radius.uuid_format = advanced_dlg.UUIDFormatComboBox.SelectedIndex;
						db.radius.uuid_mode = advanced_dlg.UUIDCheckBox.Checked;
					}
				}
			}
		}

		/// <summary>
		/// The cluster engine box can be ticked only when MySQL is chosen and the table is being
		/// created.
		/// </summary>
		private void TableActionsComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( InterfaceComboBox.SelectedIndex == (int)InterfaceIndex.MySQL )
			{
				ClusterCheckBox.Enabled = TableActionsComboBox.SelectedIndex == (int)ActionIndex.Create;
			}
		}

		/// <summary>
		/// Runs the full save first, including confirmations and any create commands, then opens
		/// the failover dialog on the saved list. If that dialog returns OK, the saved list becomes
		/// the working list for the next save; the caller's list still changes only on OK here.
		/// Create commands already sent by save stay done even if the failover dialog is cancelled.
		/// </summary>
		private void SqlFailoverButton_Click( object sender, EventArgs e )
		{
			List<DRIVERS_CONFIG.PORT_SERVER_DB> new_db_list = save();
			if ( new_db_list == null )
			{
				return;
			}

			using ( SqlFailoverDialog dlg = new SqlFailoverDialog( SFH, new_db_list, enabled_servers ) )
			{
				if ( dlg.ShowDialog( this ) == DialogResult.OK )
				{
					working_db_list = new_db_list;
				}
			}
		}

		/// <summary>
		/// Releases the component container, which owns toolTip1.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds the controls and wires their events. The SQL, RADIUS and External panels start on
		/// their own tab pages, which the constructor removes before the panels are moved onto
		/// DbTabPage. Several text controls share common_Control_TextChanged and
		/// common_Control_KeyDown, and InterfaceComboBox and SqlAccessComboBox share
		/// common_SelectedIndexChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.MyOKButton = new System.Windows.Forms.Button();
			this.MyCancelButton = new System.Windows.Forms.Button();
			this.TypeTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.DbTabPage = new System.Windows.Forms.TabPage();
			this.InterfaceComboBox = new System.Windows.Forms.ComboBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.SQL_TabPage = new System.Windows.Forms.TabPage();
			this.SQL_Panel = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.SqlFailoverButton = new System.Windows.Forms.Button();
			this.SqlFolderComboBox = new EmptyDefaultComboBox();
			this.SqlBottomPanel = new System.Windows.Forms.Panel();
			this.ClusterCheckBox = new System.Windows.Forms.CheckBox();
			this.label9 = new System.Windows.Forms.Label();
			this.DbActionsComboBox = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.TableActionsComboBox = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.TableTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.DatabaseTextBox = new System.Windows.Forms.TextBox();
			this.SqlFolderLabel = new System.Windows.Forms.Label();
			this.TopSQLPanel = new System.Windows.Forms.Panel();
			this.ConnectSecondsTextBox = new EmptyDefaultTextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SqlServerLabel = new System.Windows.Forms.Label();
			this.TestSQLLinkLabel = new System.Windows.Forms.LinkLabel();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.ShowPWCheckBox = new System.Windows.Forms.CheckBox();
			this.UserNameTextBox = new System.Windows.Forms.TextBox();
			this.SqlServerComboBox = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.SqlAccessComboBox = new System.Windows.Forms.ComboBox();
			this.RADIUS_TabPage = new System.Windows.Forms.TabPage();
			this.RADIUS_Panel = new System.Windows.Forms.Panel();
			this.RADIUSAdvancedButton = new System.Windows.Forms.Button();
			this.RADIUSLogPacketsCheckBox = new System.Windows.Forms.CheckBox();
			this.RADIUSSendEmptyStringsCheckBox = new System.Windows.Forms.CheckBox();
			this.RADIUSDownButton = new System.Windows.Forms.Button();
			this.RADIUSUpButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.RADIUSMaxSendAttemptsTextBox = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.RADIUSSendTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.RADIUSDeleteButton = new System.Windows.Forms.Button();
			this.RADIUSModifyButton = new System.Windows.Forms.Button();
			this.RADIUSAddButton = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.RADIUSListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.EXTERNAL_TabPage = new System.Windows.Forms.TabPage();
			this.EXTERNAL_Panel = new System.Windows.Forms.Panel();
			this.ExternalProviderTextBox = new System.Windows.Forms.TextBox();
			this.label20 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
			this.DbTabPage.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SQL_TabPage.SuspendLayout();
			this.SQL_Panel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SqlBottomPanel.SuspendLayout();
			this.TopSQLPanel.SuspendLayout();
			this.RADIUS_TabPage.SuspendLayout();
			this.RADIUS_Panel.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.EXTERNAL_TabPage.SuspendLayout();
			this.EXTERNAL_Panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// MyOKButton
			// 
			this.MyOKButton.Location = new System.Drawing.Point( 269, 475 );
			this.MyOKButton.Name = "MyOKButton";
			this.MyOKButton.Size = new System.Drawing.Size( 80, 25 );
			this.MyOKButton.TabIndex = 1;
			this.MyOKButton.Text = "OK";
			this.MyOKButton.UseCompatibleTextRendering = true;
			this.MyOKButton.UseVisualStyleBackColor = true;
			this.MyOKButton.Click += new System.EventHandler( this.MyOKButton_Click );
			// 
			// MyCancelButton
			// 
			this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.MyCancelButton.Location = new System.Drawing.Point( 366, 475 );
			this.MyCancelButton.Name = "MyCancelButton";
			this.MyCancelButton.Size = new System.Drawing.Size( 80, 25 );
			this.MyCancelButton.TabIndex = 2;
			this.MyCancelButton.Text = "Cancel";
			this.MyCancelButton.UseCompatibleTextRendering = true;
			this.MyCancelButton.UseVisualStyleBackColor = true;
			this.MyCancelButton.Click += new System.EventHandler( this.MyCancelButton_Click );
			// 
			// TypeTextBox
			// 
			this.TypeTextBox.Location = new System.Drawing.Point( 133, 18 );
			this.TypeTextBox.Name = "TypeTextBox";
			this.TypeTextBox.ReadOnly = true;
			this.TypeTextBox.Size = new System.Drawing.Size( 361, 25 );
			this.TypeTextBox.TabIndex = 1;
			this.TypeTextBox.TabStop = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 13, 18 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 117, 23 );
			this.label1.TabIndex = 0;
			this.label1.Text = "Type:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point( 25, 49 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 105, 23 );
			this.label2.TabIndex = 2;
			this.label2.Text = "Interface:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DbTabPage
			// 
			this.DbTabPage.Controls.Add( this.InterfaceComboBox );
			this.DbTabPage.Controls.Add( this.TypeTextBox );
			this.DbTabPage.Controls.Add( this.label1 );
			this.DbTabPage.Controls.Add( this.label2 );
			this.DbTabPage.Location = new System.Drawing.Point( 4, 26 );
			this.DbTabPage.Name = "DbTabPage";
			this.DbTabPage.Padding = new System.Windows.Forms.Padding( 3 );
			this.DbTabPage.Size = new System.Drawing.Size( 675, 455 );
			this.DbTabPage.TabIndex = 0;
			this.DbTabPage.Text = "Database";
			this.DbTabPage.UseVisualStyleBackColor = true;
			// 
			// InterfaceComboBox
			// 
			this.InterfaceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.InterfaceComboBox.FormattingEnabled = true;
			this.InterfaceComboBox.Location = new System.Drawing.Point( 133, 49 );
			this.InterfaceComboBox.Name = "InterfaceComboBox";
			this.InterfaceComboBox.Size = new System.Drawing.Size( 361, 25 );
			this.InterfaceComboBox.TabIndex = 3;
			this.InterfaceComboBox.SelectedIndexChanged += new System.EventHandler( this.common_SelectedIndexChanged );
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add( this.DbTabPage );
			this.tabControl1.Controls.Add( this.SQL_TabPage );
			this.tabControl1.Controls.Add( this.RADIUS_TabPage );
			this.tabControl1.Controls.Add( this.EXTERNAL_TabPage );
			this.tabControl1.Location = new System.Drawing.Point( 14, 10 );
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size( 683, 455 );
			this.tabControl1.TabIndex = 0;
			this.tabControl1.TabStop = false;
			// 
			// SQL_TabPage
			// 
			this.SQL_TabPage.Controls.Add( this.SQL_Panel );
			this.SQL_TabPage.Location = new System.Drawing.Point( 4, 26 );
			this.SQL_TabPage.Name = "SQL_TabPage";
			this.SQL_TabPage.Size = new System.Drawing.Size( 675, 425 );
			this.SQL_TabPage.TabIndex = 1;
			this.SQL_TabPage.Text = "SQL";
			this.SQL_TabPage.UseVisualStyleBackColor = true;
			// 
			// SQL_Panel
			// 
			this.SQL_Panel.Controls.Add( this.panel1 );
			this.SQL_Panel.Controls.Add( this.TopSQLPanel );
			this.SQL_Panel.Location = new System.Drawing.Point( 0, 74 );
			this.SQL_Panel.Margin = new System.Windows.Forms.Padding( 0 );
			this.SQL_Panel.Name = "SQL_Panel";
			this.SQL_Panel.Size = new System.Drawing.Size( 675, 348 );
			this.SQL_Panel.TabIndex = 3;
			// 
			// panel1
			// 
			this.panel1.Controls.Add( this.SqlFolderComboBox );
			this.panel1.Controls.Add( this.SqlBottomPanel );
			this.panel1.Controls.Add( this.label6 );
			this.panel1.Controls.Add( this.DatabaseTextBox );
			this.panel1.Controls.Add( this.SqlFolderLabel );
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point( 0, 165 );
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size( 675, 183 );
			this.panel1.TabIndex = 1;
			// 
			// SqlFailoverButton
			// 
			this.SqlFailoverButton.Location = new System.Drawing.Point( 525, 126 );
			this.SqlFailoverButton.Name = "SqlFailoverButton";
			this.SqlFailoverButton.Size = new System.Drawing.Size( 118, 23 );
			this.SqlFailoverButton.TabIndex = 5;
			this.SqlFailoverButton.Text = "Failover...";
			this.SqlFailoverButton.UseCompatibleTextRendering = true;
			this.SqlFailoverButton.UseVisualStyleBackColor = true;
			this.SqlFailoverButton.Click += new System.EventHandler( this.SqlFailoverButton_Click );
			// 
			// SqlFolderComboBox
			// 
			this.SqlFolderComboBox.AllowColon = true;
			this.SqlFolderComboBox.AllowComma = true;
			this.SqlFolderComboBox.AllowSplat = false;
			this.SqlFolderComboBox.DefaultText = "[Default SQL Server Data Folder]";
			this.SqlFolderComboBox.Location = new System.Drawing.Point( 133, 43 );
			this.SqlFolderComboBox.Name = "SqlFolderComboBox";
			this.SqlFolderComboBox.Size = new System.Drawing.Size( 526, 25 );
			this.SqlFolderComboBox.TabIndex = 3;
			// 
			// SqlBottomPanel
			// 
			this.SqlBottomPanel.Controls.Add( this.ClusterCheckBox );
			this.SqlBottomPanel.Controls.Add( this.label9 );
			this.SqlBottomPanel.Controls.Add( this.DbActionsComboBox );
			this.SqlBottomPanel.Controls.Add( this.label7 );
			this.SqlBottomPanel.Controls.Add( this.TableActionsComboBox );
			this.SqlBottomPanel.Controls.Add( this.label10 );
			this.SqlBottomPanel.Controls.Add( this.TableTextBox );
			this.SqlBottomPanel.Location = new System.Drawing.Point( 14, 73 );
			this.SqlBottomPanel.Margin = new System.Windows.Forms.Padding( 0 );
			this.SqlBottomPanel.Name = "SqlBottomPanel";
			this.SqlBottomPanel.Size = new System.Drawing.Size( 658, 100 );
			this.SqlBottomPanel.TabIndex = 4;
			// 
			// ClusterCheckBox
			// 
			this.ClusterCheckBox.AutoSize = true;
			this.ClusterCheckBox.Font = new System.Drawing.Font( "Arial", 7.2F );
			this.ClusterCheckBox.Location = new System.Drawing.Point( 489, 75 );
			this.ClusterCheckBox.Name = "ClusterCheckBox";
			this.ClusterCheckBox.Size = new System.Drawing.Size( 152, 19 );
			this.ClusterCheckBox.TabIndex = 6;
			this.ClusterCheckBox.Text = "Cluster storage engine";
			this.toolTip1.SetToolTip( this.ClusterCheckBox, "Create table in MySQL Cluster storage engine" );
			this.ClusterCheckBox.UseVisualStyleBackColor = true;
			this.ClusterCheckBox.Visible = false;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point( 3, 0 );
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size( 113, 23 );
			this.label9.TabIndex = 0;
			this.label9.Text = "Action:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DbActionsComboBox
			// 
			this.DbActionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DbActionsComboBox.FormattingEnabled = true;
			this.DbActionsComboBox.Items.AddRange( new object[] {
				"Use current setting (no action)",
				"Create database (or re-create if already exists)"} );
			this.DbActionsComboBox.Location = new System.Drawing.Point( 119, 0 );
			this.DbActionsComboBox.Name = "DbActionsComboBox";
			this.DbActionsComboBox.Size = new System.Drawing.Size( 361, 25 );
			this.DbActionsComboBox.TabIndex = 1;
			this.DbActionsComboBox.SelectedIndexChanged += new System.EventHandler( this.DbActionsComboBox_SelectedIndexChanged );
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label7.Location = new System.Drawing.Point( 0, 42 );
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size( 116, 23 );
			this.label7.TabIndex = 2;
			this.label7.Text = "Table:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TableActionsComboBox
			// 
			this.TableActionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TableActionsComboBox.FormattingEnabled = true;
			this.TableActionsComboBox.Items.AddRange( new object[] {
				"Use current setting (no action)",
				"Create table (or re-create if already exists)"} );
			this.TableActionsComboBox.Location = new System.Drawing.Point( 119, 71 );
			this.TableActionsComboBox.Name = "TableActionsComboBox";
			this.TableActionsComboBox.Size = new System.Drawing.Size( 361, 25 );
			this.TableActionsComboBox.TabIndex = 5;
			this.TableActionsComboBox.SelectedIndexChanged += new System.EventHandler( this.TableActionsComboBox_SelectedIndexChanged );
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point( 3, 71 );
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size( 113, 23 );
			this.label10.TabIndex = 4;
			this.label10.Text = "Action:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TableTextBox
			// 
			this.TableTextBox.Location = new System.Drawing.Point( 119, 42 );
			this.TableTextBox.Name = "TableTextBox";
			this.TableTextBox.Size = new System.Drawing.Size( 361, 25 );
			this.TableTextBox.TabIndex = 3;
			this.TableTextBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			this.TableTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label6.Location = new System.Drawing.Point( 5, 14 );
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size( 125, 23 );
			this.label6.TabIndex = 0;
			this.label6.Text = "Database:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DatabaseTextBox
			// 
			this.DatabaseTextBox.Location = new System.Drawing.Point( 133, 14 );
			this.DatabaseTextBox.Name = "DatabaseTextBox";
			this.DatabaseTextBox.Size = new System.Drawing.Size( 526, 25 );
			this.DatabaseTextBox.TabIndex = 1;
			this.DatabaseTextBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			this.DatabaseTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			// 
			// SqlFolderLabel
			// 
			this.SqlFolderLabel.Location = new System.Drawing.Point( 14, 43 );
			this.SqlFolderLabel.Margin = new System.Windows.Forms.Padding( 0, 0, 3, 0 );
			this.SqlFolderLabel.Name = "SqlFolderLabel";
			this.SqlFolderLabel.Size = new System.Drawing.Size( 116, 23 );
			this.SqlFolderLabel.TabIndex = 2;
			this.SqlFolderLabel.Text = "Folder:";
			this.SqlFolderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TopSQLPanel
			// 
			this.TopSQLPanel.Controls.Add( this.ConnectSecondsTextBox );
			this.TopSQLPanel.Controls.Add( this.label12 );
			this.TopSQLPanel.Controls.Add( this.label3 );
			this.TopSQLPanel.Controls.Add( this.SqlServerLabel );
			this.TopSQLPanel.Controls.Add( this.TestSQLLinkLabel );
			this.TopSQLPanel.Controls.Add( this.PasswordTextBox );
			this.TopSQLPanel.Controls.Add( this.ShowPWCheckBox );
			this.TopSQLPanel.Controls.Add( this.UserNameTextBox );
			this.TopSQLPanel.Controls.Add( this.SqlServerComboBox );
			this.TopSQLPanel.Controls.Add( this.label4 );
			this.TopSQLPanel.Controls.Add( this.label5 );
			this.TopSQLPanel.Controls.Add( this.label8 );
			this.TopSQLPanel.Controls.Add( this.SqlAccessComboBox );
			this.TopSQLPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopSQLPanel.Location = new System.Drawing.Point( 0, 0 );
			this.TopSQLPanel.Name = "TopSQLPanel";
			this.TopSQLPanel.Size = new System.Drawing.Size( 675, 165 );
			this.TopSQLPanel.TabIndex = 0;
			// 
			// ConnectSecondsTextBox
			// 
			this.ConnectSecondsTextBox.DefaultText = "[Default]";
			this.ConnectSecondsTextBox.Location = new System.Drawing.Point( 133, 137 );
			this.ConnectSecondsTextBox.Name = "ConnectSecondsTextBox";
			this.ConnectSecondsTextBox.NumbersOnly = true;
			this.ConnectSecondsTextBox.Size = new System.Drawing.Size( 118, 25 );
			this.ConnectSecondsTextBox.TabIndex = 9;
			this.ConnectSecondsTextBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			this.ConnectSecondsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point( 260, 140 );
			this.label12.Margin = new System.Windows.Forms.Padding( 6, 5, 3, 0 );
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size( 64, 17 );
			this.label12.TabIndex = 10;
			this.label12.Text = "seconds";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point( 5, 138 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 125, 23 );
			this.label3.TabIndex = 8;
			this.label3.Text = "Connect timeout:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SqlServerLabel
			// 
			this.SqlServerLabel.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.SqlServerLabel.Location = new System.Drawing.Point( 5, 14 );
			this.SqlServerLabel.Name = "SqlServerLabel";
			this.SqlServerLabel.Size = new System.Drawing.Size( 125, 23 );
			this.SqlServerLabel.TabIndex = 0;
			this.SqlServerLabel.Text = "SQL Server:";
			this.SqlServerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TestSQLLinkLabel
			// 
			this.TestSQLLinkLabel.AutoSize = true;
			this.TestSQLLinkLabel.Font = new System.Drawing.Font( "Arial", 7.2F );
			this.TestSQLLinkLabel.Location = new System.Drawing.Point( 504, 59 );
			this.TestSQLLinkLabel.Margin = new System.Windows.Forms.Padding( 0 );
			this.TestSQLLinkLabel.Name = "TestSQLLinkLabel";
			this.TestSQLLinkLabel.Size = new System.Drawing.Size( 124, 15 );
			this.TestSQLLinkLabel.TabIndex = 11;
			this.TestSQLLinkLabel.TabStop = true;
			this.TestSQLLinkLabel.Text = "&Test SQL Connection";
			this.TestSQLLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.TestSQLLinkLabel_LinkClicked );
			// 
			// PasswordTextBox
			// 
			this.PasswordTextBox.Location = new System.Drawing.Point( 133, 107 );
			this.PasswordTextBox.Name = "PasswordTextBox";
			this.PasswordTextBox.Size = new System.Drawing.Size( 361, 25 );
			this.PasswordTextBox.TabIndex = 7;
			this.PasswordTextBox.UseSystemPasswordChar = true;
			this.PasswordTextBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			this.PasswordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			// 
			// ShowPWCheckBox
			// 
			this.ShowPWCheckBox.AutoSize = true;
			this.ShowPWCheckBox.Font = new System.Drawing.Font( "Arial", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.ShowPWCheckBox.Location = new System.Drawing.Point( 503, 111 );
			this.ShowPWCheckBox.Name = "ShowPWCheckBox";
			this.ShowPWCheckBox.Size = new System.Drawing.Size( 57, 19 );
			this.ShowPWCheckBox.TabIndex = 12;
			this.ShowPWCheckBox.TabStop = false;
			this.ShowPWCheckBox.Text = "&Show";
			this.ShowPWCheckBox.UseVisualStyleBackColor = true;
			this.ShowPWCheckBox.CheckedChanged += new System.EventHandler( this.ShowPWCheckBox_CheckedChanged );
			// 
			// UserNameTextBox
			// 
			this.UserNameTextBox.Location = new System.Drawing.Point( 133, 76 );
			this.UserNameTextBox.Name = "UserNameTextBox";
			this.UserNameTextBox.Size = new System.Drawing.Size( 361, 25 );
			this.UserNameTextBox.TabIndex = 5;
			this.UserNameTextBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			this.UserNameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			// 
			// SqlServerComboBox
			// 
			this.SqlServerComboBox.Location = new System.Drawing.Point( 133, 14 );
			this.SqlServerComboBox.Name = "SqlServerComboBox";
			this.SqlServerComboBox.Size = new System.Drawing.Size( 361, 25 );
			this.SqlServerComboBox.TabIndex = 1;
			this.SqlServerComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.common_Control_KeyDown );
			this.SqlServerComboBox.DropDown += new System.EventHandler( this.SqlServerComboBox_DropDown );
			this.SqlServerComboBox.TextChanged += new System.EventHandler( this.common_Control_TextChanged );
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point( 5, 76 );
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size( 125, 23 );
			this.label4.TabIndex = 4;
			this.label4.Text = "User name:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point( 5, 107 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 125, 23 );
			this.label5.TabIndex = 6;
			this.label5.Text = "Password:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point( 5, 45 );
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size( 125, 23 );
			this.label8.TabIndex = 2;
			this.label8.Text = "SQL Access:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SqlAccessComboBox
			// 
			this.SqlAccessComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SqlAccessComboBox.FormattingEnabled = true;
			this.SqlAccessComboBox.Items.AddRange( new object[] {
				"Windows Authentication",
				"User and Password"} );
			this.SqlAccessComboBox.Location = new System.Drawing.Point( 133, 45 );
			this.SqlAccessComboBox.Name = "SqlAccessComboBox";
			this.SqlAccessComboBox.Size = new System.Drawing.Size( 361, 25 );
			this.SqlAccessComboBox.TabIndex = 3;
			this.SqlAccessComboBox.SelectedIndexChanged += new System.EventHandler( this.common_SelectedIndexChanged );
			// 
			// RADIUS_TabPage
			// 
			this.RADIUS_TabPage.Controls.Add( this.RADIUS_Panel );
			this.RADIUS_TabPage.Location = new System.Drawing.Point( 4, 26 );
			this.RADIUS_TabPage.Name = "RADIUS_TabPage";
			this.RADIUS_TabPage.Size = new System.Drawing.Size( 675, 455 );
			this.RADIUS_TabPage.TabIndex = 2;
			this.RADIUS_TabPage.Text = "RADIUS";
			this.RADIUS_TabPage.UseVisualStyleBackColor = true;
			// 
			// RADIUS_Panel
			// 
			this.RADIUS_Panel.Controls.Add( this.RADIUSAdvancedButton );
			this.RADIUS_Panel.Controls.Add( this.RADIUSLogPacketsCheckBox );
			this.RADIUS_Panel.Controls.Add( this.RADIUSSendEmptyStringsCheckBox );
			this.RADIUS_Panel.Controls.Add( this.RADIUSDownButton );
			this.RADIUS_Panel.Controls.Add( this.RADIUSUpButton );
			this.RADIUS_Panel.Controls.Add( this.flowLayoutPanel2 );
			this.RADIUS_Panel.Controls.Add( this.flowLayoutPanel1 );
			this.RADIUS_Panel.Controls.Add( this.label14 );
			this.RADIUS_Panel.Controls.Add( this.label13 );
			this.RADIUS_Panel.Controls.Add( this.RADIUSDeleteButton );
			this.RADIUS_Panel.Controls.Add( this.RADIUSModifyButton );
			this.RADIUS_Panel.Controls.Add( this.RADIUSAddButton );
			this.RADIUS_Panel.Controls.Add( this.label11 );
			this.RADIUS_Panel.Controls.Add( this.RADIUSListView );
			this.RADIUS_Panel.Location = new System.Drawing.Point( 0, 74 );
			this.RADIUS_Panel.Margin = new System.Windows.Forms.Padding( 0 );
			this.RADIUS_Panel.Name = "RADIUS_Panel";
			this.RADIUS_Panel.Size = new System.Drawing.Size( 675, 344 );
			this.RADIUS_Panel.TabIndex = 3;
			// 
			// RADIUSAdvancedButton
			// 
			this.RADIUSAdvancedButton.Location = new System.Drawing.Point( 528, 314 );
			this.RADIUSAdvancedButton.Name = "RADIUSAdvancedButton";
			this.RADIUSAdvancedButton.Size = new System.Drawing.Size( 118, 23 );
			this.RADIUSAdvancedButton.TabIndex = 13;
			this.RADIUSAdvancedButton.Text = "Advanced...";
			this.RADIUSAdvancedButton.UseCompatibleTextRendering = true;
			this.RADIUSAdvancedButton.UseVisualStyleBackColor = true;
			this.RADIUSAdvancedButton.Click += new System.EventHandler( this.RADIUSAdvancedButton_Click );
			// 
			// RADIUSLogPacketsCheckBox
			// 
			this.RADIUSLogPacketsCheckBox.AutoSize = true;
			this.RADIUSLogPacketsCheckBox.Location = new System.Drawing.Point( 133, 247 );
			this.RADIUSLogPacketsCheckBox.Name = "RADIUSLogPacketsCheckBox";
			this.RADIUSLogPacketsCheckBox.Size = new System.Drawing.Size( 308, 21 );
			this.RADIUSLogPacketsCheckBox.TabIndex = 12;
			this.RADIUSLogPacketsCheckBox.Text = "Save RADIUS packet trace to server log file";
			this.RADIUSLogPacketsCheckBox.UseVisualStyleBackColor = true;
			// 
			// RADIUSSendEmptyStringsCheckBox
			// 
			this.RADIUSSendEmptyStringsCheckBox.AutoSize = true;
			this.RADIUSSendEmptyStringsCheckBox.Location = new System.Drawing.Point( 133, 223 );
			this.RADIUSSendEmptyStringsCheckBox.Name = "RADIUSSendEmptyStringsCheckBox";
			this.RADIUSSendEmptyStringsCheckBox.Size = new System.Drawing.Size( 349, 21 );
			this.RADIUSSendEmptyStringsCheckBox.TabIndex = 11;
			this.RADIUSSendEmptyStringsCheckBox.Text = "Send RADIUS attribute even if text value is empty ";
			this.RADIUSSendEmptyStringsCheckBox.UseVisualStyleBackColor = true;
			// 
			// RADIUSDownButton
			// 
			this.RADIUSDownButton.Enabled = false;
			this.RADIUSDownButton.Image = global::TalriVia.Properties.Resources.ArrowDown;
			this.RADIUSDownButton.Location = new System.Drawing.Point( 612, 67 );
			this.RADIUSDownButton.Name = "RADIUSDownButton";
			this.RADIUSDownButton.Size = new System.Drawing.Size( 24, 23 );
			this.RADIUSDownButton.TabIndex = 6;
			this.RADIUSDownButton.TabStop = false;
			this.RADIUSDownButton.UseVisualStyleBackColor = true;
			this.RADIUSDownButton.Click += new System.EventHandler( this.RADIUSDownButton_Click );
			// 
			// RADIUSUpButton
			// 
			this.RADIUSUpButton.Enabled = false;
			this.RADIUSUpButton.Image = global::TalriVia.Properties.Resources.ArrowUp;
			this.RADIUSUpButton.Location = new System.Drawing.Point( 612, 38 );
			this.RADIUSUpButton.Name = "RADIUSUpButton";
			this.RADIUSUpButton.Size = new System.Drawing.Size( 24, 23 );
			this.RADIUSUpButton.TabIndex = 5;
			this.RADIUSUpButton.TabStop = false;
			this.RADIUSUpButton.UseVisualStyleBackColor = true;
			this.RADIUSUpButton.Click += new System.EventHandler( this.RADIUSUpButton_Click );
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add( this.RADIUSMaxSendAttemptsTextBox );
			this.flowLayoutPanel2.Controls.Add( this.label16 );
			this.flowLayoutPanel2.Location = new System.Drawing.Point( 133, 188 );
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size( 478, 27 );
			this.flowLayoutPanel2.TabIndex = 10;
			// 
			// RADIUSMaxSendAttemptsTextBox
			// 
			this.RADIUSMaxSendAttemptsTextBox.Location = new System.Drawing.Point( 0, 0 );
			this.RADIUSMaxSendAttemptsTextBox.Margin = new System.Windows.Forms.Padding( 0 );
			this.RADIUSMaxSendAttemptsTextBox.Name = "RADIUSMaxSendAttemptsTextBox";
			this.RADIUSMaxSendAttemptsTextBox.Size = new System.Drawing.Size( 100, 25 );
			this.RADIUSMaxSendAttemptsTextBox.TabIndex = 0;
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point( 106, 0 );
			this.label16.Margin = new System.Windows.Forms.Padding( 6, 0, 3, 0 );
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size( 294, 23 );
			this.label16.TabIndex = 1;
			this.label16.Text = "(Max send attempts per server)";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add( this.RADIUSSendTimeoutTextBox );
			this.flowLayoutPanel1.Controls.Add( this.label15 );
			this.flowLayoutPanel1.Location = new System.Drawing.Point( 133, 156 );
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size( 478, 27 );
			this.flowLayoutPanel1.TabIndex = 8;
			// 
			// RADIUSSendTimeoutTextBox
			// 
			this.RADIUSSendTimeoutTextBox.Location = new System.Drawing.Point( 0, 0 );
			this.RADIUSSendTimeoutTextBox.Margin = new System.Windows.Forms.Padding( 0 );
			this.RADIUSSendTimeoutTextBox.Name = "RADIUSSendTimeoutTextBox";
			this.RADIUSSendTimeoutTextBox.Size = new System.Drawing.Size( 100, 25 );
			this.RADIUSSendTimeoutTextBox.TabIndex = 0;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point( 106, 0 );
			this.label15.Margin = new System.Windows.Forms.Padding( 6, 0, 3, 0 );
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size( 294, 23 );
			this.label15.TabIndex = 1;
			this.label15.Text = "(Milliseconds between send attempts)";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point( 7, 188 );
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size( 123, 23 );
			this.label14.TabIndex = 9;
			this.label14.Text = "Send attempts:";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point( 5, 156 );
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size( 125, 23 );
			this.label13.TabIndex = 7;
			this.label13.Text = "Send timeout:";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// RADIUSDeleteButton
			// 
			this.RADIUSDeleteButton.Enabled = false;
			this.RADIUSDeleteButton.Location = new System.Drawing.Point( 360, 120 );
			this.RADIUSDeleteButton.Name = "RADIUSDeleteButton";
			this.RADIUSDeleteButton.Size = new System.Drawing.Size( 98, 23 );
			this.RADIUSDeleteButton.TabIndex = 4;
			this.RADIUSDeleteButton.Text = "Delete...";
			this.RADIUSDeleteButton.UseCompatibleTextRendering = true;
			this.RADIUSDeleteButton.UseVisualStyleBackColor = true;
			this.RADIUSDeleteButton.Click += new System.EventHandler( this.RADIUSDeleteButton_Click );
			// 
			// RADIUSModifyButton
			// 
			this.RADIUSModifyButton.Enabled = false;
			this.RADIUSModifyButton.Location = new System.Drawing.Point( 246, 120 );
			this.RADIUSModifyButton.Name = "RADIUSModifyButton";
			this.RADIUSModifyButton.Size = new System.Drawing.Size( 98, 23 );
			this.RADIUSModifyButton.TabIndex = 3;
			this.RADIUSModifyButton.Text = "Modify...";
			this.RADIUSModifyButton.UseCompatibleTextRendering = true;
			this.RADIUSModifyButton.UseVisualStyleBackColor = true;
			this.RADIUSModifyButton.Click += new System.EventHandler( this.RADIUSModifyButton_Click );
			// 
			// RADIUSAddButton
			// 
			this.RADIUSAddButton.Location = new System.Drawing.Point( 133, 120 );
			this.RADIUSAddButton.Name = "RADIUSAddButton";
			this.RADIUSAddButton.Size = new System.Drawing.Size( 98, 23 );
			this.RADIUSAddButton.TabIndex = 2;
			this.RADIUSAddButton.Text = "Add...";
			this.RADIUSAddButton.UseCompatibleTextRendering = true;
			this.RADIUSAddButton.UseVisualStyleBackColor = true;
			this.RADIUSAddButton.Click += new System.EventHandler( this.RADIUSAddButton_Click );
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point( 5, 14 );
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size( 125, 23 );
			this.label11.TabIndex = 0;
			this.label11.Text = "RADIUS servers:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// RADIUSListView
			// 
			this.RADIUSListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2,
				this.columnHeader3} );
			this.RADIUSListView.FullRowSelect = true;
			this.RADIUSListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.RADIUSListView.HideSelection = false;
			this.RADIUSListView.Location = new System.Drawing.Point( 133, 14 );
			this.RADIUSListView.MultiSelect = false;
			this.RADIUSListView.Name = "RADIUSListView";
			this.RADIUSListView.Size = new System.Drawing.Size( 471, 100 );
			this.RADIUSListView.TabIndex = 1;
			this.RADIUSListView.UseCompatibleStateImageBehavior = false;
			this.RADIUSListView.View = System.Windows.Forms.View.Details;
			this.RADIUSListView.SelectedIndexChanged += new System.EventHandler( this.RADIUSListView_SelectedIndexChanged );
			this.RADIUSListView.DoubleClick += new System.EventHandler( this.RADIUSListView_DoubleClick );
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Host name or IP address";
			this.columnHeader1.Width = 200;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Port number";
			this.columnHeader2.Width = 105;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Shared secret";
			this.columnHeader3.Width = 133;
			// 
			// EXTERNAL_TabPage
			// 
			this.EXTERNAL_TabPage.Controls.Add( this.EXTERNAL_Panel );
			this.EXTERNAL_TabPage.Location = new System.Drawing.Point( 4, 26 );
			this.EXTERNAL_TabPage.Name = "EXTERNAL_TabPage";
			this.EXTERNAL_TabPage.Size = new System.Drawing.Size( 675, 455 );
			this.EXTERNAL_TabPage.TabIndex = 3;
			this.EXTERNAL_TabPage.Text = "External";
			this.EXTERNAL_TabPage.UseVisualStyleBackColor = true;
			// 
			// EXTERNAL_Panel
			// 
			this.EXTERNAL_Panel.Controls.Add( this.ExternalProviderTextBox );
			this.EXTERNAL_Panel.Controls.Add( this.label20 );
			this.EXTERNAL_Panel.Location = new System.Drawing.Point( 0, 74 );
			this.EXTERNAL_Panel.Margin = new System.Windows.Forms.Padding( 0 );
			this.EXTERNAL_Panel.Name = "EXTERNAL_Panel";
			this.EXTERNAL_Panel.Size = new System.Drawing.Size( 675, 286 );
			this.EXTERNAL_Panel.TabIndex = 3;
			// 
			// ExternalProviderTextBox
			// 
			this.ExternalProviderTextBox.Location = new System.Drawing.Point( 133, 14 );
			this.ExternalProviderTextBox.Name = "ExternalProviderTextBox";
			this.ExternalProviderTextBox.Size = new System.Drawing.Size( 446, 25 );
			this.ExternalProviderTextBox.TabIndex = 1;
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point( 3, 17 );
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size( 125, 23 );
			this.label20.TabIndex = 0;
			this.label20.Text = "Provider DLL:";
			this.label20.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// toolTip1
			// 
			this.toolTip1.UseAnimation = false;
			this.toolTip1.UseFading = false;
			// 
			// DatabaseProperties
			// 
			this.AcceptButton = this.MyOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 8F, 17F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.MyCancelButton;
			this.ClientSize = new System.Drawing.Size( 714, 512 );
			this.Controls.Add( this.SqlFailoverButton );
			this.Controls.Add( this.tabControl1 );
			this.Controls.Add( this.MyCancelButton );
			this.Controls.Add( this.MyOKButton );
			this.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatabaseProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Database Properties";
			this.Shown += new System.EventHandler( this.DatabaseProperties_Shown );
			this.DbTabPage.ResumeLayout( false );
			this.DbTabPage.PerformLayout();
			this.tabControl1.ResumeLayout( false );
			this.SQL_TabPage.ResumeLayout( false );
			this.SQL_Panel.ResumeLayout( false );
			this.panel1.ResumeLayout( false );
			this.panel1.PerformLayout();
			this.SqlBottomPanel.ResumeLayout( false );
			this.SqlBottomPanel.PerformLayout();
			this.TopSQLPanel.ResumeLayout( false );
			this.TopSQLPanel.PerformLayout();
			this.RADIUS_TabPage.ResumeLayout( false );
			this.RADIUS_Panel.ResumeLayout( false );
			this.RADIUS_Panel.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout( false );
			this.flowLayoutPanel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout( false );
			this.flowLayoutPanel1.PerformLayout();
			this.EXTERNAL_TabPage.ResumeLayout( false );
			this.EXTERNAL_Panel.ResumeLayout( false );
			this.EXTERNAL_Panel.PerformLayout();
			this.ResumeLayout( false );
		}

		#endregion
	}
}
