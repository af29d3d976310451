/*
 * Exercises the fax admin screens: FaxAdmin, FaxNew, SendBroadCast, FaxAPITest and
 * FaxAPITestConfigure. Each test builds a form, sets its private controls through reflection and
 * invokes handlers directly or with PerformClick. It then checks labels, message-box texts,
 * written files, and the sent queue as FaxAPI reports it. A test must fill file_names or
 * typed_text before the click that opens the matching dialog, because the timer answers from them
 * on its next tick. The constructor and Dispose reset the settings file and the CASFAX_DATA_DIR
 * variable, so no test sees another's queues or console settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// 005 FaxAdmin: its screens driven through their own handlers, with the fax engine stand-in
	/// (CASFax.dll, data in a folder of each test) behind FaxAPI. Modal dialogs the screens open
	/// are answered by a timer: file dialogs get a file name, AddText gets text, FieldMatchImport
	/// is accepted and message boxes are closed, their text kept. The forms the timer saw are
	/// disposed at the end of each test: a dialog shown with an owner and left to the finalizer
	/// lays that owner out again, whose fonts may have been finalized first.
	/// </summary>
	public class FaxAdminTests : IDisposable
	{
		/// <summary>
		/// The program's settings file: the executable path with its extension replaced by .xml. It
		/// is deleted before and after each test, so only the console tests that copy FaxAdmin.xml
		/// here see any settings.
		/// </summary>
		static readonly string settings_path = Path.ChangeExtension(Application.ExecutablePath, ".xml");
		/// <summary>
		/// A fresh folder per test instance, named with a GUID so parallel or repeated runs do not
		/// share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "faxadmin_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Texts of the message boxes the timer closed, in order. Several tests compare the whole
		/// array, so an unexpected extra box fails them.
		/// </summary>
		readonly List<string> messages = new List<string>();
		/// <summary>
		/// One entry is consumed per file dialog. If a dialog appears with the queue empty, Dequeue
		/// throws inside the tick.
		/// </summary>
		readonly Queue<string> file_names = new Queue<string>();
		string typed_text;
		/// <summary>
		/// This is a Windows Forms timer, so its ticks run on the UI thread while a modal dialog's
		/// message loop pumps. That is what lets it answer a dialog the test's own call is blocked
		/// on.
		/// </summary>
		readonly Timer dialogs = new Timer();
		/// <summary>
		/// Disposed last-seen first, so a dialog is disposed before a screen the timer noticed
		/// earlier.
		/// </summary>
		readonly List<Form> shown = new List<Form>();

		public FaxAdminTests()
		{
			Directory.CreateDirectory(dir);
			// The tests later read queue folders under this engine path, such as
			// queues/Q_ID_SENT/<handle>.
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", Path.Combine(dir, "engine"));
			// File.Delete does nothing when the file is absent, so a first run does not fail here.
			File.Delete(settings_path);
			dialogs.Interval = 100;
			dialogs.Tick += answer_dialogs;
			dialogs.Start();
		}

		public void Dispose()
		{
			// Stopping first keeps a tick from touching forms while they are being disposed.
			dialogs.Stop();
			for (int i = shown.Count - 1; i >= 0; i--)
				shown[i].Dispose();
			File.Delete(settings_path);
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", null);
		}

		/// <summary>
		/// Answers at most one form per tick. Forms it does not recognise are skipped by continue,
		/// and the loop ends after the first one handled. For example, with FaxNew and a file
		/// dialog open, FaxNew is skipped and the dialog gets the next queued name.
		/// </summary>
		void answer_dialogs(object sender, EventArgs e)
		{
			// Leaving the loop right after an answer means the enumeration of OpenForms does not
			// go on past a form that has just been closed or given a result.
			foreach (Form form in Application.OpenForms)
			{
				if (!shown.Contains(form))
					shown.Add(form);
				// The typed_text value is set as the dialog's TEXT, and OK is set as its result.
				// Setting DialogResult on a modal form ends its ShowDialog call with that value.
				if (form is AddText)
				{
					((AddText)form).TEXT.Text = typed_text;
					form.DialogResult = DialogResult.OK;
				}
				else if (form is FieldMatchImport)
					((Button)form.Controls.Find("BUTTON_OK", true)[0]).PerformClick();
				else if (form.GetType().Name == "MessageBoxForm")
				{
					// The box's text is read from its private msgbox_text field before the box is
					// closed.
					messages.Add((string)field(form, "msgbox_text"));
					form.Close();
				}
				else if (form.GetType().Name == "DialogForm")
				{
					// The form's owner field holds the FileDialog. Its file-name combo box gets
					// the queued path, and its open/save button is pressed as a user would.
					FileDialog dialog = (FileDialog)field(form, "owner");
					((ComboBox)field(dialog, "fileNameComboBox")).Text = file_names.Dequeue();
					((Button)field(dialog, "openSaveButton")).PerformClick();
				}
				else
					continue;
				break;
			}
		}

		/// <summary>
		/// Walks up the base types because GetField does not return private fields declared on a
		/// base class. If no type in the chain has the field, it throws MissingFieldException
		/// naming the runtime type.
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
		/// A control of the wrong type fails here with InvalidCastException.
		/// </summary>
		static T control<T>(Form form, string name) where T : Control
		{
			return (T)field(form, name);
		}

		/// <summary>
		/// Looks up non-public instance methods only. An exception thrown by the handler reaches
		/// the test wrapped in TargetInvocationException.
		/// </summary>
		static void call(object o, string method, params object[] args)
		{
			o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		/// <summary>
		/// Passes the form as sender with EventArgs.Empty, matching the signature of a Click
		/// handler.
		/// </summary>
		static void click(object form, string handler)
		{
			call(form, handler, form, EventArgs.Empty);
		}

		/// <summary>
		/// Returns the full path, so the test can queue it for a file dialog or put it into a
		/// control.
		/// </summary>
		string file(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Opens a separate FaxAPI and returns one BEGIN_SECTION node per message in the sent
		/// queue. The finally block disposes the API even if GetQueue throws.
		/// </summary>
		static XmlNodeList sent_queue()
		{
			FaxAPI api = new FaxAPI();
			try
			{
				return api.GetQueue(Q_ID.Q_ID_SENT).SelectNodes("/TAGLIST/BEGIN_SECTION");
			}
			finally
			{
				api.Dispose();
			}
		}

		/// <summary>
		/// Asserting here makes a test that needs a running service fail at its setup step.
		/// </summary>
		static void start_service()
		{
			FaxAPI api = new FaxAPI();
			Assert.True(api.StartService());
			api.Dispose();
		}

		/// <summary>
		/// Sends a message with only a receiver and an empty file list. The tests then expect it in
		/// the sent queue.
		/// </summary>
		static void send_fax(string number)
		{
			FaxAPI api = new FaxAPI();
			MESSAGE message = new MESSAGE();
			message.RECEIVER_ADDRESS = number;
			message.FILE_LIST = new CONTENT_PART[0];
			api.SendMessage(message);
			api.Dispose();
		}

		[Fact]
		public void Main_window_starts_and_stops_the_service_and_shows_queue_counts()
		{
			using (FaxAdmin form = new FaxAdmin())
			{
				form.Show();
				Assert.Equal("Stopped", control<Label>(form, "LABEL_SERVICE_STATE").Text);
				control<Button>(form, "BUTTON_START").PerformClick();
				Assert.Equal("Running", control<Label>(form, "LABEL_SERVICE_STATE").Text);
				send_fax("5550100");
				// The refresh handler is invoked directly instead of waiting for the form's own
				// timer. The queue list's rows are indexed by the Q_ID value cast to int.
				click(form, "REFRESH_TIMER_Tick");
				ListViewItem sent = control<ListView>(form, "QUEUE_COUNTS").Items[(int)Q_ID.Q_ID_SENT];
				Assert.Equal(new[] { "Q_ID_SENT", "1", "1" }, new[] { sent.SubItems[0].Text, sent.SubItems[1].Text, sent.SubItems[2].Text });
				control<Button>(form, "BUTTON_STOP").PerformClick();
				Assert.Equal("Stopped", control<Label>(form, "LABEL_SERVICE_STATE").Text);
				Assert.True(control<Button>(form, "BUTTON_START").Enabled);
				form.Close();
			}
		}

		[Fact]
		public void Send_fax_is_refused_while_the_service_is_stopped()
		{
			using (FaxAdmin form = new FaxAdmin())
			{
				form.Show();
				// This extra handler closes FaxNew only once a message has been recorded, so the
				// refused send can return. The expected text starts with the exception's type
				// name, as Exception.ToString gives it.
				dialogs.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f is FaxNew && messages.Count > 0) { f.Close(); break; } };
				click(form, "BUTTON_SEND_FAX_Click");
				form.Close();
			}
			Assert.StartsWith("System.ApplicationException: Fax service stopped !!!", messages[0]);
		}

		[Fact]
		public void Send_fax_with_two_files_and_typed_text_reaches_the_sent_queue()
		{
			start_service();
			typed_text = "Typed cover note";
			using (FaxNew form = new FaxNew())
			{
				form.Show();
				control<TextBox>(form, "RECEIVER_ADDRESS").Text = "5551234";
				control<TextBox>(form, "RECEIVER_NAME").Text = "Bob";
				// Each name is queued just before the click whose file dialog will take it. The
				// typed text of the third part is checked later as file 3.txt in the message's
				// folder.
				file_names.Enqueue(file("page1.txt", "page one"));
				click(form, "BUTTON_ADD_FILE_Click");
				file_names.Enqueue(file("page2.tif", "II*\0"));
				click(form, "BUTTON_ADD_FILE_Click");
				click(form, "BUTTON_ADD_TEXT_Click");
				control<Button>(form, "BUTTON_SEND").PerformClick();
			}
			XmlNode fax = sent_queue()[0];
			Assert.Equal("Bob", fax.SelectSingleNode("RECEIVER_NAME").InnerText);
			Assert.Equal("0", fax.SelectSingleNode("MESSAGE_COMPLETION_CODE").InnerText);
			string types = "";
			foreach (XmlNode type in fax.SelectNodes("BEGIN_SECTION/CONTENT_TYPE"))
				types += type.InnerText + " ";
			Assert.Equal("1 4 1 ", types);
			string engine = Path.Combine(dir, "engine", "queues", "Q_ID_SENT", fax.SelectSingleNode("MESSAGE_HANDLE").InnerText);
			Assert.Equal("Typed cover note", File.ReadAllText(Path.Combine(engine, "3.txt")));
		}

		[Fact]
		public void Send_fax_refuses_auto_increment_of_a_non_numeric_csid()
		{
			start_service();
			using (FaxNew form = new FaxNew())
			{
				form.Show();
				// Checking auto-increment with the non-numeric CSID "abc" is undone by the form,
				// and exactly one message box is shown.
				control<TextBox>(form, "SEND_CSID").Text = "abc";
				control<CheckBox>(form, "AutoIncrementCSIDCheckBox").Checked = true;
				Assert.False(control<CheckBox>(form, "AutoIncrementCSIDCheckBox").Checked);
				form.Close();
			}
			Assert.Equal(new[] { "The CSID field must contain a numeric value!" }, messages.ToArray());
		}

		[Fact]
		public void Broadcast_to_three_rows_writes_each_result_to_the_report()
		{
			start_service();
			file("note.txt", "attachment of the first row");
			string report = Path.Combine(dir, "report.csv");
			using (SendBroadCast form = new SendBroadCast())
			{
				form.Show();
				// Three data rows under a header: MESSAGE_COUNT shows 3, and the report has 4
				// lines, a header plus one per row. Only Ann's row names an attachment; the common
				// file is added to every row.
				file_names.Enqueue(file("list.csv", "To,Fax,Attachment\nAnn,5550001,note.txt\nBen,5550002,\nCal,5550003,\n"));
				click(form, "SELECT_BROADCAST_LIST_Click");
				Assert.Equal("3", control<TextBox>(form, "MESSAGE_COUNT").Text);
				file_names.Enqueue(file("common.tif", "II*\0"));
				click(form, "BUTTON_ADD_FILE_Click");
				control<TextBox>(form, "REPORT_FILE").Text = report;
				control<CheckBox>(form, "KEEP_OPEN").Checked = true;
				control<Button>(form, "BUTTON_SEND").PerformClick();
				Assert.Equal("3", control<Label>(form, "TOTAL_SUCCESS").Text);
				form.Close();
			}
			string[] rows = File.ReadAllLines(report);
			Assert.Equal(4, rows.Length);
			Assert.Contains(",0,Success,,5550001,Ann,", rows[1]);
			Assert.Contains(",Ann,", rows[1]);
			Assert.Contains(",Ben,", rows[2]);
			Assert.Contains(",Cal,", rows[3]);
			Assert.Equal("2", rows[1].Split(',')[25]); // ATTACHMENT_COUNT: the row's file and the common file
			// DONT_DELETE_SENT stays unchecked, so none of the three sent messages is left in the
			// queue.
			Assert.Equal(0, sent_queue().Count);
		}

		[Fact]
		public void Broadcast_keeping_sent_messages_reports_each_once_over_several_pumps()
		{
			start_service();
			// a message still sending keeps the broadcast pumping until it is moved to SENT
			string queues = Path.Combine(dir, "engine", "queues");
			Directory.CreateDirectory(Path.Combine(queues, "Q_ID_SENDING", "held"));
			File.WriteAllText(Path.Combine(queues, "Q_ID_SENDING", "held", "entry.xml"),
				"<BEGIN_SECTION><MESSAGE_HANDLE>held</MESSAGE_HANDLE><MESSAGE_COMPLETION_CODE>0</MESSAGE_COMPLETION_CODE><RECEIVER_NAME>Dee</RECEIVER_NAME></BEGIN_SECTION>");
			string report = Path.Combine(dir, "report.csv");
			using (Timer sent = new Timer { Interval = 2500 })
			using (SendBroadCast form = new SendBroadCast())
			{
				// After 2.5 s this moves the held entry from SENDING to SENT. The pump keeps
				// running until then, and Dee becomes a fourth success reported once, on the last
				// report line.
				sent.Tick += (o, e) => { sent.Stop(); Directory.Move(Path.Combine(queues, "Q_ID_SENDING", "held"), Path.Combine(queues, "Q_ID_SENT", "held")); };
				form.Show();
				file_names.Enqueue(file("list.csv", "To,Fax\nAnn,5550001\nBen,5550002\nCal,5550003\n"));
				click(form, "SELECT_BROADCAST_LIST_Click");
				control<TextBox>(form, "REPORT_FILE").Text = report;
				control<CheckBox>(form, "DONT_DELETE_SENT").Checked = true;
				control<CheckBox>(form, "KEEP_OPEN").Checked = true;
				sent.Start();
				control<Button>(form, "BUTTON_SEND").PerformClick();
				Assert.Equal("4", control<Label>(form, "TOTAL_SUCCESS").Text);
				form.Close();
			}
			string[] rows = File.ReadAllLines(report);
			Assert.Equal(5, rows.Length);
			Assert.Contains(",Dee,", rows[4]);
			// With DONT_DELETE_SENT checked, all four messages stay in the sent queue.
			Assert.Equal(4, sent_queue().Count);
		}

		[Fact]
		public void Broadcast_refuses_to_keep_more_than_1000_sent_messages()
		{
			start_service();
			List<string> lines = new List<string> { "To,Fax" };
			// The loop runs i from 0 to 1000, giving 1001 rows, one over the limit checked when
			// sent messages are kept.
			for (int i = 0; i < 1001; i++)
				lines.Add("P" + i + ",555" + i);
			using (SendBroadCast form = new SendBroadCast())
			{
				form.Show();
				file_names.Enqueue(file("big.csv", String.Join("\n", lines.ToArray())));
				click(form, "SELECT_BROADCAST_LIST_Click");
				control<CheckBox>(form, "DONT_DELETE_SENT").Checked = true;
				control<Button>(form, "BUTTON_SEND").PerformClick();
				form.Close();
			}
			Assert.Equal(new[] { "Sent counts greater than 1000 are not allowed when not deleting sent messages!" }, messages.ToArray());
			Assert.Equal(0, sent_queue().Count);
		}

		[Fact]
		public void Api_console_runs_a_typed_command_and_a_sample_from_exe_xml()
		{
			start_service();
			// Copying FaxAdmin.xml to the settings path gives the console its samples menu. Its
			// second item is expected to be "Get Ports Info".
			File.Copy(Path.Combine(SharedLibTests.bin_dir, "FaxAdmin.xml"), settings_path);
			using (FaxAPITest form = new FaxAPITest())
			{
				form.Show();
				control<TextBox>(form, "REQUEST_XML").Text = "<TAGLIST><GET_COUNTS_INFO/></TAGLIST>";
				control<Button>(form, "BUTTON_PROCESS_CMD").PerformClick();
				Assert.Contains("<SENT_Q_COUNT>0</SENT_Q_COUNT>", control<TextBox>(form, "RESPONSE_XML").Text);

				ToolStripMenuItem samples = (ToolStripMenuItem)field(form, "MENUITEM_SAMPLES");
				Assert.Equal("Get Ports Info", samples.DropDownItems[1].Text);
				samples.DropDownItems[1].PerformClick();
				control<Button>(form, "BUTTON_PROCESS_CMD").PerformClick();
				Assert.Contains("<PORT_NAME>IPF_PORT_0001</PORT_NAME>", control<TextBox>(form, "RESPONSE_XML").Text);
				form.Close();
			}
		}

		[Fact]
		public void Api_console_configure_changes_the_sample_file()
		{
			File.Copy(Path.Combine(SharedLibTests.bin_dir, "FaxAdmin.xml"), settings_path);
			string other = file("other.xml", "<FaxAdmin><MenuCmds><Cmd><Title>Other</Title><Data><TAGLIST><GET_SERVICE_STATE/></TAGLIST></Data></Cmd></MenuCmds></FaxAdmin>");
			using (FaxAPITestConfigure form = new FaxAPITestConfigure())
			{
				form.Show();
				// The configure form starts with the current settings path. Accepting with
				// other.xml makes a fresh console list only the one command from that file.
				Assert.Equal(settings_path, control<TextBox>(form, "MENU_XML_FILE").Text);
				control<TextBox>(form, "MENU_XML_FILE").Text = other;
				control<Button>(form, "BUTTON_ACCEPT").PerformClick();
			}
			using (FaxAPITest form = new FaxAPITest())
			{
				form.Show();
				ToolStripMenuItem samples = (ToolStripMenuItem)field(form, "MENUITEM_SAMPLES");
				Assert.Equal(1, samples.DropDownItems.Count);
				Assert.Equal("Other", samples.DropDownItems[0].Text);
				form.Close();
			}
		}

		[Fact]
		public void Api_console_shows_why_a_malformed_request_can_not_be_formatted()
		{
			using (FaxAPITest form = new FaxAPITest())
			{
				form.Show();
				control<TextBox>(form, "REQUEST_XML").Text = "<TAGLIST><GET_PORTS_INFO/>";
				// A cut-off request is left as typed, and the XML parser's error goes to the
				// response box.
				click(form, "LABEL_INPUT_XML_Click");
				Assert.Equal("<TAGLIST><GET_PORTS_INFO/>", control<TextBox>(form, "REQUEST_XML").Text);
				Assert.StartsWith("Unexpected end of file", control<TextBox>(form, "RESPONSE_XML").Text);
				form.Close();
			}
		}

		[Fact]
		public void Queue_log_writes_sent_to_csv_and_xml_and_deletes_when_asked()
		{
			start_service();
			send_fax("5550200");
			string csv = Path.Combine(dir, "sent.csv"), xml = Path.Combine(dir, "sent.xml");
			using (FaxAdmin form = new FaxAdmin())
			{
				form.Show();
				// WriteQueueLog is called with a path, and the written files show it picks CSV or
				// XML by extension. The first call, without LOG_DELETE, leaves the message in the
				// queue; the second, with it, removes it.
				call(form, "WriteQueueLog", csv);
				Assert.Equal(1, sent_queue().Count);
				control<CheckBox>(form, "LOG_DELETE").Checked = true;
				call(form, "WriteQueueLog", xml);
				form.Close();
			}
			string[] rows = File.ReadAllLines(csv);
			Assert.StartsWith("\uFEFFSTART_TIME,MESSAGE_HANDLE,", rows[0]);
			Assert.Contains(",0,Success,,5550200,", rows[1]);
			XmlDocument log = new XmlDocument();
			log.Load(xml);
			Assert.Equal("5550200", log.SelectSingleNode("/Log/BEGIN_SECTION/RECEIVER_ADDRESS").InnerText);
			Assert.Equal(0, sent_queue().Count);
		}

		[Fact]
		public void Queue_log_refuses_a_queue_other_than_sent_or_received()
		{
			start_service();
			send_fax("5550300");
			using (FaxAdmin form = new FaxAdmin())
			{
				form.Show();
				// Choosing the send queue with delete checked brings one refusal message, and the
				// sent fax is left where it was.
				control<ComboBox>(form, "LOG_QUEUE").Text = Q_ID.Q_ID_SEND.ToString();
				control<CheckBox>(form, "LOG_DELETE").Checked = true;
				call(form, "WriteQueueLog", Path.Combine(dir, "send.xml"));
				form.Close();
			}
			Assert.Equal(new[] { "That queue can not be logged at this time." }, messages.ToArray());
			Assert.Equal(1, sent_queue().Count);
		}
	}
}
