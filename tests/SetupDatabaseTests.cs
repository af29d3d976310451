/*
 * Drives the setup program's database, SQL failover and HTTP proxy dialogs in-process and checks
 * the configuration objects they write back. Private controls are set through reflection and
 * private handlers are invoked directly. While a handler blocks in a modal dialog, a WinForms
 * timer started in the constructor polls Application.OpenForms: it records and closes message
 * boxes, confirms the database-actions prompt by ticking its check box, and fills a nested
 * DatabaseProperties from failover_servers. Every form the timer sees is kept in shown and
 * disposed by Dispose. One test runs the program's own assembly as a child process with /TESTSQL
 * to check the file-based login test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// 006 setup program: the Port Server database dialog on MariaDB (server 127.0.0.1, user and
	/// password talrivia, databases talrivia_*, made by .ci/run), the SQL failover dialog, the HTTP
	/// proxy dialog and /TESTSQL. Dialogs are driven through their own handlers; the modal ones
	/// they open are answered by a timer, message boxes are closed and their text kept.
	/// </summary>
	public class SetupDatabaseTests : IDisposable
	{
		/// <summary>
		/// Address and credentials of the local database server; mysql_store, fill, connect and the
		/// /TESTSQL test all read these, so changing one affects every test.
		/// </summary>
		const string server = "127.0.0.1", user = "talrivia", password = "talrivia";
		/// <summary>
		/// Text of each message box the timer handled, in the order seen. Tests compare it after
		/// the dialog is gone, so any unexpected box shows up as an extra entry. xUnit builds a new
		/// instance per test, so each test starts with it empty.
		/// </summary>
		readonly List<string> messages = new List<string>();
		/// <summary>
		/// Its ticks are dispatched by the UI thread's message loop, so it fires only while a modal
		/// dialog or DoEvents is pumping messages. That is how it reaches dialogs opened from
		/// inside a handler the test is still waiting on.
		/// </summary>
		readonly System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
		// Answers a DatabaseProperties opened by the failover dialog: the server to type in.
		readonly Queue<string> failover_servers = new Queue<string>();
		/// <summary>
		/// Set only when the database-actions form appears; otherwise it stays null.
		/// </summary>
		string task_dialog_text;

		public SetupDatabaseTests()
		{
			// Polls every 100 ms; each tick handles at most one form.
			dialogs.Interval = 100;
			dialogs.Tick += answer_dialogs;
			dialogs.Start();
		}

		// Every form the dialog timer saw, disposed at the end while its owner's font still lives:
		// Mono does not list a dialog shown with an owner among the owner's OwnedForms.
		readonly System.Collections.Generic.List<Form> shown = new System.Collections.Generic.List<Form>();

		/// <summary>
		/// Disposes in reverse of the order the forms were first seen.
		/// </summary>
		public void Dispose()
		{
			dialogs.Stop();
			for (int i = shown.Count - 1; i >= 0; i--)
				shown[i].Dispose();
		}

		/// <summary>
		/// The break after any handled branch ends the loop once one form has been dealt with.
		/// Closing a form removes it from Application.OpenForms, so enumeration must not continue
		/// over the changed collection. Unhandled forms fall through to continue.
		/// </summary>
		void answer_dialogs(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms)
			{
				// Every open form is recorded for disposal, whether or not this tick answers it.
				if (!shown.Contains(form))
					shown.Add(form);
				// Compared by type name rather than typeof; the box's text comes from its
				// non-public msgbox_text field.
				if (form.GetType().Name == "MessageBoxForm")
				{
					string text = (string)field(form, "msgbox_text");
					messages.Add(text);
					// A box titled "Database Actions" is ended with OK so the dialog goes on with
					// the action; any other box is only closed.
					if (form.Text == "Database Actions")
						form.DialogResult = DialogResult.OK;
					else
						form.Close();
				}
				else if (form.GetType() == typeof(Form) && form.Text == "Database Actions")
				{
					// The TaskDialog stand-in: OK stays off until the verification box is ticked.
					Button ok = null;
					// First pass: keep the prompt label's text and find the OK button; the check
					// box is handled in the second pass below.
					foreach (Control c in form.Controls)
					{
						if (c is Label && c.Text.Contains("Perform these actions"))
							task_dialog_text = c.Text;
						if (c is Button && c.Text == "OK")
							ok = (Button)c;
					}
					// Asserts the prompt cannot be accepted before its check box is ticked, and
					// can be afterwards.
					Assert.False(ok.Enabled);
					foreach (Control c in form.Controls)
						if (c is CheckBox)
							((CheckBox)c).Checked = true;
					Assert.True(ok.Enabled);
					ok.PerformClick();
				}
				else if (form is DatabaseProperties && failover_servers.Count > 0 && form.Visible)
				{
					// Types the next queued server and runs the dialog's own OK handler; one
					// server is consumed per nested dialog.
					control<ComboBox>(form, "SqlServerComboBox").Text = failover_servers.Dequeue();
					click(form, "MyOKButton_Click");
				}
				else
					continue;
				break;
			}
		}

		/// <summary>
		/// Walks from the runtime type up through its base types. GetField with NonPublic does not
		/// return private fields declared on a base class, so the loop is needed. Throws
		/// MissingFieldException naming the type when no level has the field.
		/// </summary>
		static object field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		/// <summary>
		/// A field of another type makes the cast throw InvalidCastException.
		/// </summary>
		static T control<T>(Form form, string name) where T : Control
		{
			return (T)field(form, name);
		}

		/// <summary>
		/// Invokes a non-public instance handler with the form as sender and EventArgs.Empty.
		/// GetMethod returns null for an unknown name, so a misspelt handler fails with
		/// NullReferenceException.
		/// </summary>
		static void click(object form, string handler)
		{
			form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
		}

		/// <summary>
		/// Accounts-store entry on the MySQL interface, pointing at the test server with table
		/// ACCOUNTS_TABLE; tests pass the database name.
		/// </summary>
		static DRIVERS_CONFIG.PORT_SERVER_DB mysql_store(string database)
		{
			DRIVERS_CONFIG.PORT_SERVER_DB db = new DRIVERS_CONFIG.PORT_SERVER_DB(DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.AccountsDb, null);
			db.db_interface_type = DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL;
			db.sql_server = server;
			db.sql_user_name = user;
			db.sql_user_password = password;
			db.database = database;
			db.table = "ACCOUNTS_TABLE";
			return db;
		}

		/// <summary>
		/// Shown modeless, so the call returns and the test keeps driving the dialog; anything
		/// modal it opens is answered by the timer.
		/// </summary>
		static DatabaseProperties open(List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list)
		{
			DatabaseProperties dlg = new DatabaseProperties(null, db_list, new List<DRIVERS_CONFIG.PORT_SERVER_TYPE>(), false);
			dlg.Show();
			return dlg;
		}

		/// <summary>
		/// Fills the SQL part of the dialog the way a user does: interface, server, user, password.
		/// </summary>
		static void fill(DatabaseProperties dlg, int interface_index, string pw)
		{
			// Index 0 is the interface the MySQL tests use; the failed-login test also uses 1,
			// which its comment ties to SQL Server.
			control<ComboBox>(dlg, "InterfaceComboBox").SelectedIndex = interface_index;
			control<ComboBox>(dlg, "SqlServerComboBox").Text = server;
			control<ComboBox>(dlg, "SqlAccessComboBox").SelectedIndex = 1;
			control<TextBox>(dlg, "UserNameTextBox").Text = user;
			control<TextBox>(dlg, "PasswordTextBox").Text = pw;
		}

		/// <summary>
		/// Fails the test at once if the server cannot be set up or the connection does not open,
		/// with last_error_str as the assertion message.
		/// </summary>
		static MySQL_UTIL connect()
		{
			MySQL_UTIL db = new MySQL_UTIL(false);
			Assert.NotNull(db.init_server(server, user, password));
			Assert.True(db.open_connection(null), db.last_error_str);
			return db;
		}

		[Fact]
		public void MySQL_store_is_set_up_and_its_login_tested()
		{
			// Starts from an empty accounts entry, so every value checked after OK came from the
			// dialog.
			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB>();
			db_list.Add(new DRIVERS_CONFIG.PORT_SERVER_DB(DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.AccountsDb, null));
			using (DatabaseProperties dlg = open(db_list))
			{
				fill(dlg, 0, password);
				control<TextBox>(dlg, "DatabaseTextBox").Text = "talrivia_store";
				control<ComboBox>(dlg, "DbActionsComboBox").SelectedIndex = 0;
				control<ComboBox>(dlg, "TableActionsComboBox").SelectedIndex = 0;
				// Called with a null sender and null args; the login result arrives as a message
				// box that the timer records.
				dlg.GetType().GetMethod("TestSQLLinkLabel_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { null, null });
				click(dlg, "MyOKButton_Click");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// Exactly one box is expected, so OK itself must not raise any message.
			Assert.Equal(new[] { "Successful login" }, messages.ToArray());
			Assert.Equal(DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL, db_list[0].db_interface_type);
			Assert.Equal(server, db_list[0].sql_server);
			Assert.Equal(user, db_list[0].sql_user_name);
			Assert.Equal("talrivia_store", db_list[0].database);
			Assert.Equal("ACCOUNTS_TABLE", db_list[0].table);
		}

		/// <summary>
		/// A MySQL and a RADIUS store open together on the mixed-values interface; OK leaves each
		/// its own interface and provider.
		/// </summary>
		[Fact]
		public void Stores_of_different_interfaces_keep_their_own_through_OK()
		{
			DRIVERS_CONFIG.PORT_SERVER_DB radius = new DRIVERS_CONFIG.PORT_SERVER_DB(DRIVERS_CONFIG.PORT_SERVER_DB_TYPE.BillingDb, null);
			radius.db_interface_type = DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS;
			radius.db_provider = DRIVERS_CONFIG.PORT_SERVER_DB.DB_PROVIDER_DLL_RADIUS;
			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { mysql_store("talrivia_store"), radius };
			using (DatabaseProperties dlg = open(db_list))
			{
				// Two stores on different interfaces make the interface box show MULTIVALUE_str
				// instead of either type.
				Assert.Equal(DatabaseProperties.MULTIVALUE_str, control<ComboBox>(dlg, "InterfaceComboBox").Text);
				click(dlg, "MyOKButton_Click");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			Assert.Equal(DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL, db_list[0].db_interface_type);
			Assert.Equal(DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.RADIUS, db_list[1].db_interface_type);
			Assert.Equal(DRIVERS_CONFIG.PORT_SERVER_DB.DB_PROVIDER_DLL_RADIUS, db_list[1].db_provider);
			// No box at all: OK with mixed values raises no warning.
			Assert.Empty(messages);
		}

		/// <summary>
		/// Create database over one holding a table with records: IPFSConfig (stand-in) counts
		/// them, the data-loss warning needs its check box, then the database is made anew. The
		/// table layout is not in the tree, so CreateTable comes back as an error, shown by the
		/// dialog's own message.
		/// </summary>
		[Fact]
		public void Creating_over_an_existing_database_warns_of_data_loss_and_recreates_it()
		{
			// Builds the precondition: a fresh talrivia_create holding ACCOUNTS_TABLE with two
			// rows, for the dialog to count.
			MySQL_UTIL db = connect();
			if (db.find_database("talrivia_create"))
				db.delete_database("talrivia_create");
			Assert.True(db.create_database("talrivia_create", null, 0), db.last_error_str);
			db.change_database("talrivia_create");
			Assert.True(db.create_table("ACCOUNTS_TABLE", new[] { "ID INT" }));
			db.add_record_no_identity_column("ACCOUNTS_TABLE", new[] { "ID" }, new[] { "1" });
			db.add_record_no_identity_column("ACCOUNTS_TABLE", new[] { "ID" }, new[] { "2" });

			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { mysql_store("talrivia_create") };
			using (DatabaseProperties dlg = open(db_list))
			{
				// Index 1 picks the create-database action.
				control<ComboBox>(dlg, "DbActionsComboBox").SelectedIndex = 1;
				click(dlg, "MyOKButton_Click");
				// The dialog does not close with OK, because table creation reports an error.
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
			}

			// The prompt text is checked only when the OS major version is 6 or higher; on other
			// versions task_dialog_text is not asserted.
			if (Environment.OSVersion.Version.Major >= 6)
				Assert.Contains("The 2 records in this existing table will be deleted.", task_dialog_text);
			// The error names the step and table; the database still exists but has no tables, so
			// the old one with its two rows was dropped and made anew.
			Assert.Contains(messages, m => m.Contains("CreateTable, ACCOUNTS_TABLE"));
			Assert.True(db.find_database("talrivia_create"));
			db.change_database("talrivia_create");
			Assert.Empty(db.get_tables());
			db.delete_database("talrivia_create");
			db.close_connection();
		}

		[Fact]
		public void Failed_logins_are_reported_by_the_login_test()
		{
			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { mysql_store("talrivia_store") };
			using (DatabaseProperties dlg = open(db_list))
			{
				// Wrong password on interface 0, then the right password on interface 1. Each test
				// posts one box, so two failures are expected, in that order.
				fill(dlg, 0, "wrong");
				dlg.GetType().GetMethod("TestSQLLinkLabel_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { null, null });
				// SQL Server can't be had here: its connection fails.
				fill(dlg, 1, password);
				dlg.GetType().GetMethod("TestSQLLinkLabel_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { null, null });
			}
			Assert.Equal(2, messages.Count);
			Assert.StartsWith("Failed login:", messages[0]);
			// The first failure carries the server's access-denied text for the test user.
			Assert.Contains("Access denied for user 'talrivia'", messages[0]);
			Assert.StartsWith("Failed login:", messages[1]);
		}

		[Fact]
		public void Failover_sets_are_added_and_reordered()
		{
			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { mysql_store("talrivia_store") };
			using (SqlFailoverDialog dlg = new SqlFailoverDialog(null, db_list, new List<DRIVERS_CONFIG.PORT_SERVER_TYPE>()))
			{
				dlg.Show();
				// Each server is queued before its Add click, because the Add handler opens a
				// DatabaseProperties that the timer fills from this queue.
				failover_servers.Enqueue("127.0.0.2");
				click(dlg, "AddButton_Click");
				failover_servers.Enqueue("127.0.0.3");
				click(dlg, "AddButton_Click");
				ListView list = control<ListView>(dlg, "FailoverDbListView");
				// List items are numbered by position, as "n: server".
				Assert.Equal(new[] { "1: 127.0.0.2", "2: 127.0.0.3" }, new[] { list.Items[0].Text, list.Items[1].Text });
				// The second set is selected after the add; Up moves it first.
				dlg.GetType().GetMethod("UpDownButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { control<Button>(dlg, "UpButton"), EventArgs.Empty });
				Assert.Equal("1: 127.0.0.3", list.Items[0].Text);
				click(dlg, "MyOKButton_Click");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// After OK the failover list follows the reordered list. Each set copies the base
			// store's database.
			Assert.Equal(new[] { "127.0.0.3", "127.0.0.2" }, db_list[0].failover_list.ConvertAll(f => f.sql_server).ToArray());
			Assert.Equal("talrivia_store", db_list[0].failover_list[0].database);
		}

		[Fact]
		public void A_failover_set_equal_to_the_base_store_is_refused()
		{
			DRIVERS_CONFIG.PORT_SERVER_DB db = mysql_store("talrivia_store");
			// A failover set made by the copy constructor from the base store itself, so the two
			// compare equal.
			db.failover_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { new DRIVERS_CONFIG.PORT_SERVER_DB(db) };
			List<DRIVERS_CONFIG.PORT_SERVER_DB> db_list = new List<DRIVERS_CONFIG.PORT_SERVER_DB> { db };
			using (SqlFailoverDialog dlg = new SqlFailoverDialog(null, db_list, new List<DRIVERS_CONFIG.PORT_SERVER_TYPE>()))
			{
				dlg.Show();
				click(dlg, "MyOKButton_Click");
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
			}
			// The refusal names the failover set by its 1-based position.
			Assert.Equal(new[] { "Failover configuration #1 cannot be equal to the base configuration." }, messages.ToArray());
		}

		/// <summary>
		/// Get Table posts IPFSProxy/GetStats to the proxy URL; the test runs the proxy's side on a
		/// loopback listener.
		/// </summary>
		[Fact]
		public void Proxy_routing_table_is_read_from_the_proxy()
		{
			// Port found free just before the listener binds it.
			int port = free_port();
			string request = null;
			using (HttpListener listener = new HttpListener())
			{
				// The prefix is the root, so the listener also receives the dialog's request to
				// /nsps/nsps.aspx.
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				Thread proxy = new Thread(() =>
				{
					// GetContext blocks for exactly one request; this thread then answers and
					// ends, and Join below waits for it.
					HttpListenerContext ctx = listener.GetContext();
					request = new StreamReader(ctx.Request.InputStream).ReadToEnd();
					// Canned reply: status OK and one group, Main, with two routes, targets 1 and
					// 2.
					byte[] answer = Encoding.UTF8.GetBytes("<IPFSProxy><GetStatsResponse><Status>OK</Status><StatusNum>0</StatusNum><RoutingTable>"
						+ "<Group><Name>Main</Name><Route Target=\"1\">http://fax1.example/nsps.aspx</Route><Route Target=\"2\">http://fax2.example/nsps.aspx</Route></Group>"
						+ "</RoutingTable></GetStatsResponse></IPFSProxy>");
					ctx.Response.ContentType = "text/xml";
					ctx.Response.OutputStream.Write(answer, 0, answer.Length);
					ctx.Response.Close();
				});
				proxy.Start();

				XmlDocument proxy_xml = new XmlDocument();
				proxy_xml.LoadXml("<IPFS><HttpProxyServer /></IPFS>");
				// The File node is created by its own XmlDocument, separate from proxy_xml.
				XmlNode file_node = new XmlDocument().CreateElement("File");
				file_node.InnerText = "HttpProxy.xml";
				DRIVERS_CONFIG.PORT_SERVER_XML.NEW_HTTP_PROXY http_proxy = new DRIVERS_CONFIG.PORT_SERVER_XML.NEW_HTTP_PROXY(null, proxy_xml, file_node);
				using (HttpProxyDialog dlg = new HttpProxyDialog(http_proxy, null))
				{
					dlg.Show();
					control<TextBox>(dlg, "ProxyUrlTextBox").Text = "http://127.0.0.1:" + port + "/nsps/nsps.aspx";
					control<TextBox>(dlg, "AdminPasswordTextBox").Text = "secret";
					// Posts the request and fills RoutingTableListView from the reply before
					// returning.
					click(dlg, "GetTableButton_Click");
					ListView routes = control<ListView>(dlg, "RoutingTableListView");
					Assert.Equal(2, routes.Items.Count);
					// Routes are grouped under a "Group: " header; the first sub-item is the
					// target and the second the URL.
					Assert.Equal("Group: Main", routes.Items[0].Group.Header);
					Assert.Equal(new[] { "1", "http://fax1.example/nsps.aspx" }, new[] { routes.Items[0].SubItems[0].Text, routes.Items[0].SubItems[1].Text });
					click(dlg, "MyOKButton_Click");
					Assert.Equal(DialogResult.OK, dlg.DialogResult);
				}
				// Joined before request is read, so the listener thread's write is finished.
				proxy.Join();

				Assert.Empty(messages);
				XmlDocument sent = new XmlDocument();
				sent.LoadXml(request);
				// The request's GetStats/RoutingTable must hold 2. PW2, passed through Program.pw2
				// with false, must give back the typed admin password.
				Assert.Equal("2", sent.SelectSingleNode("//GetStats/RoutingTable").InnerText);
				Assert.Equal("secret", Program.pw2(sent.SelectSingleNode("//PW2").InnerText, false));
				// OK stored the URL in psi.proxy_url and kept both routes from the reply.
				Assert.Equal("http://127.0.0.1:" + port + "/nsps/nsps.aspx", http_proxy.psi.proxy_url);
				Assert.Equal(2, http_proxy.get_RoutingTable().SelectNodes("Group/Route").Count);
			}
		}

		static int free_port()
		{
			// Binding port 0 lets the OS choose a free loopback port. The listener is stopped at
			// once so HttpListener can take that port.
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// The login test under a service account: the program run with /TESTSQL reads the test
		/// from the file and writes the result back, where the dialog reads it.
		/// </summary>
		[Fact]
		public void TESTSQL_runs_the_login_test_of_a_file()
		{
			// Unique temp file, deleted in finally even when an assertion fails.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".tmp");
			try
			{
				// First the correct password, then a wrong one, on the same file.
				foreach (string pw in new[] { password, "wrong" })
				{
					DatabaseProperties.SQL_TEST test = new DatabaseProperties.SQL_TEST();
					test.db_interface_type = DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL;
					test.server = server;
					test.user_name = user;
					test.user_password = pw;
					test.export(file);

					// Runs the test assembly's program under mono with the file path quoted. The
					// process must exit with 0 within 60 seconds even when the login fails; the
					// outcome is read back from the file.
					ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(DatabaseProperties).Assembly.Location + "\" /TESTSQL \"" + file + "\"");
					psi.UseShellExecute = false;
					using (Process p = Process.Start(psi))
					{
						Assert.True(p.WaitForExit(60000));
						Assert.Equal(0, p.ExitCode);
					}

					test = new DatabaseProperties.SQL_TEST();
					test.import(file);
					// An empty result means success; a failure leaves the server's access-denied
					// text.
					if (pw == password)
						Assert.Equal(string.Empty, test.result);
					else
						Assert.Contains("Access denied", test.result);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
