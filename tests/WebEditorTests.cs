/*
 * Each test builds an editor control from a model, queues the dialogs it expects with step, then
 * calls a button handler by reflection through click. When the handler opens a modal dialog, that
 * dialog's message loop lets the 50 ms timer tick. answer_dialog takes the last open form and
 * either records and closes a message box or runs the next queued step whose type name matches.
 * Steps must be queued in the order the dialogs appear, since only the head of the queue is tried.
 * Once the handler returns, get_ui copies the control back into the model for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The HTTP service's configuration editors (007 FB_WEB_SITE_CTRL, FB_WEB_APP_FORM,
	/// FB_VIRTUAL_FOLDER_FORM, FB_IP_FILTER_CTRL, FB_IP_RANGE_FORM, IP_ADDRESS_FORM; 013
	/// HTTP_SERVER_CTRL) driven through their own handlers. The modal dialogs they open are answered
	/// by a timer, one step per dialog in the order they appear; message boxes are closed and their
	/// text kept. The forms the timer saw are disposed at the end of each test: a dialog shown
	/// with an owner and left to the finalizer lays that owner out again, whose fonts may have
	/// been finalized first.
	/// </summary>
	public class WebEditorTests : IDisposable
	{
		/// <summary>
		/// The head of the queue is compared with the open form's type name; each action runs once
		/// and is then removed.
		/// </summary>
		readonly Queue<KeyValuePair<string, Action<Form>>> steps = new Queue<KeyValuePair<string, Action<Form>>>();
		readonly List<string> messages = new List<string>();
		readonly Timer dialogs = new Timer();
		/// <summary>
		/// Measures how long the top form has matched neither a message box nor the next step; it
		/// is reset whenever a step runs.
		/// </summary>
		readonly Stopwatch waited = new Stopwatch();
		readonly List<Form> shown = new List<Form>();

		public WebEditorTests()
		{
			// A Windows Forms timer ticks only while messages are pumped, which a modal dialog's
			// loop does.
			dialogs.Interval = 50;
			dialogs.Tick += answer_dialog;
			dialogs.Start();
		}

		public void Dispose()
		{
			dialogs.Stop();
			for (int i = shown.Count - 1; i >= 0; i--)
				shown[i].Dispose();
		}

		void step(string form_type, Action<Form> action)
		{
			steps.Enqueue(new KeyValuePair<string, Action<Form>>(form_type, action));
		}

		void answer_dialog(object sender, EventArgs e)
		{
			// The last form enumerated is taken as the one to answer; the scheme relies on a newly
			// opened dialog coming after its owner.
			Form top = null;
			foreach (Form form in Application.OpenForms)
			{
				if (!shown.Contains(form))
					shown.Add(form);
				top = form;
			}
			// No form is open, as before any handler runs, so there is nothing to do.
			if (top == null)
				return;
			if (top.GetType().Name == "MessageBoxForm")
			{
				messages.Add((string)field(top, "msgbox_text"));
				top.Close();
			}
			else if (steps.Count > 0 && steps.Peek().Key == top.GetType().Name)
			{
				// A step ran, so the stall measurement starts over.
				waited.Reset();
				steps.Dequeue().Value(top);
			}
			else if (!waited.IsRunning)
				waited.Start();
			else if (waited.ElapsedMilliseconds > 20000)
			{
				// a dialog no step expects: cancel it so the test fails instead of hanging
				waited.Reset();
				// Setting DialogResult on a modal form closes it and makes its ShowDialog return
				// Cancel, so the handler and the test go on.
				top.DialogResult = DialogResult.Cancel;
			}
		}

		static object field(object o, string name)
		{
			// GetField does not return private fields declared on a base class, so each type up
			// the chain is asked in turn.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f.GetValue(o);
			}
			// Names both the form type and the field, so a renamed control is reported plainly.
			throw new MissingFieldException(o.GetType().Name, name);
		}

		static void text(object o, string name, string value)
		{
			((Control)field(o, name)).Text = value;
		}

		static void click(object o, string handler)
		{
			// The handler receives the object itself as sender; only private instance methods are
			// looked up.
			o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { o, EventArgs.Empty });
		}

		/// <summary>
		/// For a handler that opens another modal dialog: it runs after the timer's tick returns.
		/// </summary>
		static void click_later(Form form, object o, string handler)
		{
			// BeginInvoke queues the call, so this tick finishes first. The new dialog's modal
			// loop then runs outside answer_dialog, and later ticks can answer it.
			form.BeginInvoke((MethodInvoker)delegate { click(o, handler); });
		}

		static FB_WEB_SITE_CTRL site_ctrl(FB_WEB_SITE web_site)
		{
			FB_WEB_SITE_CTRL ctrl = new FB_WEB_SITE_CTRL();
			// set_ui fills the control from the site; get_ui later writes the edits back.
			ctrl.set_ui(web_site);
			return ctrl;
		}

		static FB_WEB_APP web_app(string name, string virtual_path)
		{
			FB_WEB_APP app = new FB_WEB_APP();
			app.name = name;
			app.virtual_path = virtual_path;
			// The physical path is derived from the virtual one, so "/shop/" gives "/srv/shop/".
			// Together with idle_msecs 60000, these are the values the edit test expects to
			// survive.
			app.physical_path = "/srv" + virtual_path;
			app.idle_msecs = 60000;
			return app;
		}

		[Fact]
		public void Web_app_with_a_folder_is_added_to_the_site()
		{
			FB_WEB_SITE web_site = new FB_WEB_SITE();
			FB_WEB_SITE_CTRL ctrl = site_ctrl(web_site);
			// Three dialogs nest here. The app form's add button opens the folder form through
			// click_later, the folder form's OK returns to the app form, and the third step
			// presses the app form's OK.
			step("FB_WEB_APP_FORM", form =>
			{
				text(field(form, "web_app_ctrl"), "name_text_box", "shop");
				text(field(form, "virtual_folder_ctrl"), "virtual_path_text_box", "/shop/");
				text(field(form, "virtual_folder_ctrl"), "physical_path_text_box", "/srv/shop/");
				click_later(form, field(form, "web_app_ctrl"), "add_button_Click");
			});
			step("FB_VIRTUAL_FOLDER_FORM", form =>
			{
				text(field(form, "virtual_folder_ctrl"), "virtual_path_text_box", "/shop/files/");
				text(field(form, "virtual_folder_ctrl"), "physical_path_text_box", "/srv/files/");
				click(form, "ok_button_Click");
			});
			step("FB_WEB_APP_FORM", form => click(form, "ok_button_Click"));

			// Returns only after all three dialogs have closed.
			click(ctrl, "add_button_Click");
			ctrl.get_ui(web_site);

			// An empty queue shows that every expected dialog appeared and was answered.
			Assert.Empty(steps);
			FB_WEB_APP app = Assert.Single(web_site.additional_web_apps);
			Assert.Equal("shop", app.name);
			Assert.Equal("/shop/", app.virtual_path);
			Assert.Equal("/srv/shop/", app.physical_path);
			Assert.Equal("/shop/files/", Assert.Single(app.additional_virtual_folders).virtual_path);
		}

		[Fact]
		public void Edited_web_app_replaces_the_old_one_and_keeps_what_was_not_changed()
		{
			FB_WEB_SITE web_site = new FB_WEB_SITE();
			web_site.additional_web_apps = new FB_WEB_APP[] { web_app("shop", "/shop/"), web_app("docs", "/docs/") };
			FB_WEB_SITE_CTRL ctrl = site_ctrl(web_site);
			((ListBox)field(ctrl, "additional_web_apps_list_box")).SelectedIndex = 0;
			step("FB_WEB_APP_FORM", form =>
			{
				text(field(form, "web_app_ctrl"), "name_text_box", "store");
				((CheckBox)field(field(form, "web_app_ctrl"), "enabled_check_box")).Checked = false;
				click(form, "ok_button_Click");
			});

			click(ctrl, "edit_button_Click");
			ctrl.get_ui(web_site);

			// Still two apps: the edited one takes the place of the first instead of being
			// appended.
			Assert.Equal(2, web_site.additional_web_apps.Length);
			FB_WEB_APP app = web_site.additional_web_apps[0];
			Assert.Equal("store", app.name);
			Assert.False(app.enabled);
			// Fields the edit did not touch keep the values web_app gave them.
			Assert.Equal(60000, app.idle_msecs);
			Assert.Equal("/srv/shop/", app.physical_path);
			Assert.Equal("docs", web_site.additional_web_apps[1].name);
		}

		[Fact]
		public void Removing_the_last_web_app_leaves_the_site_without_one()
		{
			FB_WEB_SITE web_site = new FB_WEB_SITE();
			web_site.additional_web_apps = new FB_WEB_APP[] { web_app("shop", "/shop/") };
			FB_WEB_SITE_CTRL ctrl = site_ctrl(web_site);
			((ListBox)field(ctrl, "additional_web_apps_list_box")).SelectedIndex = 0;

			// Delete opens no dialog, so no step is queued.
			click(ctrl, "delete_button_Click");
			ctrl.get_ui(web_site);

			// With no apps left the site holds null, not an empty array.
			Assert.Null(web_site.additional_web_apps);
		}

		[Fact]
		public void Accept_range_entered_in_the_range_form_is_applied_by_the_folder()
		{
			FB_VIRTUAL_FOLDER folder = new FB_VIRTUAL_FOLDER();
			FB_IP_FILTER_CTRL ctrl = new FB_IP_FILTER_CTRL();
			ctrl.set_ui(folder);
			step("FB_IP_RANGE_FORM", form =>
			{
				((FB_IP_RANGE_FORM)form).start_address_text_box.Text = "127.0.0.1";
				((FB_IP_RANGE_FORM)form).stop_address_text_box.Text = "127.0.0.9";
				click(form, "ok_button_Click");
			});

			click(ctrl, "add_accept_range_button_Click");
			ctrl.get_ui(folder);
			folder.init(null, null);

			FB_IP_RANGE range = Assert.Single(folder.ip_filter.accept_ranges);
			Assert.Equal("127.0.0.1", range.start_address);
			Assert.Equal("127.0.0.9", range.stop_address);
			Assert.True(folder.is_ip_address_allowed("127.0.0.5"));
			Assert.False(folder.is_ip_address_allowed("127.0.0.50"));
		}

		[Fact]
		public void Range_form_refuses_a_bad_start_address_and_stays_open_for_the_correction()
		{
			FB_VIRTUAL_FOLDER folder = new FB_VIRTUAL_FOLDER();
			FB_IP_FILTER_CTRL ctrl = new FB_IP_FILTER_CTRL();
			ctrl.set_ui(folder);
			step("FB_IP_RANGE_FORM", form =>
			{
				((FB_IP_RANGE_FORM)form).start_address_text_box.Text = "127.0.0.300";
				((FB_IP_RANGE_FORM)form).stop_address_text_box.Text = "127.0.0.9";
				// OK with the bad address raises a message box. click_later keeps the tick free so
				// the timer can close that box, after which the range form is still open and the
				// second step matches it.
				click_later(form, form, "ok_button_Click");
			});
			// The value stays -1 only if the correcting step never runs. The expected 1 shows the
			// single message came before the correction.
			int messages_before_correction = -1;
			step("FB_IP_RANGE_FORM", form =>
			{
				messages_before_correction = messages.Count;
				((FB_IP_RANGE_FORM)form).start_address_text_box.Text = "127.0.0.1";
				click(form, "ok_button_Click");
			});

			click(ctrl, "add_deny_range_button_Click");
			ctrl.get_ui(folder);

			Assert.Equal(1, messages_before_correction);
			Assert.StartsWith("Start Addreess:", Assert.Single(messages));
			Assert.Equal("127.0.0.1", Assert.Single(folder.ip_filter.deny_ranges).start_address);
		}

		[Fact]
		public void Address_form_refuses_a_name_and_cancel_adds_nothing()
		{
			FB_VIRTUAL_FOLDER folder = new FB_VIRTUAL_FOLDER();
			FB_IP_FILTER_CTRL ctrl = new FB_IP_FILTER_CTRL();
			ctrl.set_ui(folder);
			step("IP_ADDRESS_FORM", form =>
			{
				((IP_ADDRESS_FORM)form).address_text_box.Text = "localhost";
				click_later(form, form, "ok_button_Click");
			});
			// Cancel closes the address form without adding anything.
			step("IP_ADDRESS_FORM", form => click(form, "cancel_button_Click"));

			click(ctrl, "add_accept_address_button_Click");
			ctrl.get_ui(folder);

			Assert.Single(messages);
			// Nothing was added, so the folder never gets an IP filter.
			Assert.Null(folder.ip_filter);
		}

		[Fact]
		public void Server_control_values_are_written_back_to_the_HttpService_section()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Configuration><HttpService><server_port>8080</server_port><no_user_lookup>true</no_user_lookup>" +
				"<web_site><virtual_path>/</virtual_path><physical_path>web_site</physical_path></web_site></HttpService></Configuration>");
			XmlNode section = doc.DocumentElement.SelectSingleNode("HttpService");
			// The parsed config fills the control, so port 8080 must show up as text.
			HTTP_SERVER_CONFIG config = HTTP_SERVER_CONFIG.read_http_server_config(section);
			HTTP_SERVER_CTRL ctrl = new HTTP_SERVER_CTRL();
			ctrl.set_ui(config);
			Assert.Equal("8080", ((TextBox)field(ctrl, "port_number_text_box")).Text);

			text(ctrl, "port_number_text_box", "18431");
			text(ctrl, "server_name_text_box", "Fax Web");
			((ComboBox)field(ctrl, "log_level_combo_box")).SelectedItem = "VERBOSE";
			ctrl.get_ui(config);
			StringWriter sw = new StringWriter();
			using (XmlTextWriter xw = new XmlTextWriter(sw))
				FB_XML_SERIALIZER.serialize_to_xml(config, xw);
			// The serializer writes the whole config as one element, whose children replace the
			// section's content.
			XmlDocument serialized = new XmlDocument();
			serialized.LoadXml(sw.ToString());
			// RemoveAll empties the section. ImportNode is needed because nodes of another
			// XmlDocument cannot be appended directly.
			section.RemoveAll();
			foreach (XmlNode child in serialized.DocumentElement.ChildNodes)
				section.AppendChild(doc.ImportNode(child, true));

			HTTP_SERVER_CONFIG saved = HTTP_SERVER_CONFIG.read_http_server_config(doc.DocumentElement.SelectSingleNode("HttpService"));
			Assert.Equal(18431, saved.server_port);
			Assert.Equal("Fax Web", saved.server_name);
			Assert.Equal(FB_WEB_LOG_LEVEL.VERBOSE, saved.log_level);
			// no_user_lookup and the site's physical path were never edited; they must survive the
			// trip through the control and the serializer.
			Assert.True(saved.no_user_lookup);
			Assert.Equal("web_site", saved.web_site.physical_path);
		}
	}
}
