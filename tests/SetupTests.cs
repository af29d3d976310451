/*
 * Drives the setup dialog, SetupFaxHardware, UpdateLicense and the backup readers against a
 * private copy of the configuration. The constructor makes a temp folder and copies
 * 006_TalriVia.xml into it. It points Program.main_xml_cfg_name at that copy and CASFAX_DATA_DIR
 * at an engine subfolder, so whatever a test saves lands only there. A 100 ms Windows Forms timer
 * polls the open forms, records each message box's text in messages and closes it, so a modal box
 * raised inside a click never blocks the test. Assertions then read the dialog state, the recorded
 * messages, or the engine again through a fresh SetupFaxHardware in engine_csid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The setup program (006) on the fax engine stand-in: its window without a licence, the
	/// refused key, save and restore, OK and Cancel, and the fax services of the Diagnostics tab.
	/// </summary>
	public class SetupTests : IDisposable
	{
		/// <summary>
		/// Folder of the assembly that holds SetupDialog; the configuration copied in the
		/// constructor is taken from there.
		/// </summary>
		static readonly string bin = Path.GetDirectoryName(typeof(SetupDialog).Assembly.Location);
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens. xUnit builds a new instance for each
		/// test, so every test gets a folder of its own, which Dispose removes.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "setup_" + Guid.NewGuid().ToString("N"));
		readonly List<string> messages = new List<string>();
		/// <summary>
		/// Resolves to System.Windows.Forms.Timer, so Tick runs on the UI thread and only while
		/// messages are pumped: during Application.DoEvents or the modal loop of a dialog or
		/// message box.
		/// </summary>
		readonly Timer dialogs = new Timer();

		public SetupTests()
		{
			Directory.CreateDirectory(dir);
			// Set before any SetupDialog or SetupFaxHardware is built, because the engine's files
			// are expected under dir/engine; the write-failure test blocks engine/config.xml
			// there.
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", Path.Combine(dir, "engine"));
			File.Copy(Path.Combine(bin, "006_TalriVia.xml"), Path.Combine(dir, "006_TalriVia.xml"));
			// Without this the dialog would use the configuration beside the binaries, and tests
			// would change that file.
			Program.main_xml_cfg_name = Path.Combine(dir, "006_TalriVia.xml");
			dialogs.Interval = 100;
			dialogs.Tick += answer_message_boxes;
			dialogs.Start();
		}

		// Every form the dialog timer saw, disposed at the end while its owner's font still lives:
		// Mono does not list a dialog shown with an owner among the owner's OwnedForms.
		readonly System.Collections.Generic.List<Form> shown = new System.Collections.Generic.List<Form>();

		public void Dispose()
		{
			dialogs.Stop();
			// Disposed newest first, so a dialog goes before the form it was shown over.
			for (int i = shown.Count - 1; i >= 0; i--)
				shown[i].Dispose();
			// Passing null removes the variable, so it does not carry over into other test classes
			// run in the same process.
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", null);
			Directory.Delete(dir, true);
		}

		// Message boxes are read and answered No (closed), as a user declining would.
		void answer_message_boxes(object sender, EventArgs e)
		{
			// ToArray takes a snapshot: Close removes the form from OpenForms, and changing that
			// collection while it is being enumerated would throw.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (!shown.Contains(form))
					shown.Add(form);
				// Matched by type name and read through the private field msgbox_text by
				// reflection, because the message box form's type is not referenced directly.
				if (form.GetType().Name == "MessageBoxForm")
				{
					messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
					form.Close();
				}
			}
		}

		static T control<T>(Control parent, string name) where T : Control
		{
			// Controls.Find with true also searches nested containers. When no control has the
			// name, indexing the empty array throws and the test fails at that point.
			return (T)parent.Controls.Find(name, true)[0];
		}

		static string engine_csid()
		{
			// A fresh instance, opened after the dialog is disposed, shows what the dialog left in
			// the engine rather than what it held in memory.
			using (SetupFaxHardware sfh = new SetupFaxHardware())
			{
				Assert.True(sfh.OpenConfig(null));
				return sfh.GetRegistryStrValue(sfh.GetDriverNode("IcanFax"), "csid");
			}
		}

		[Fact]
		public void Window_opens_on_the_engine_with_Licensing_and_Diagnostics_and_Cancel_keeps_the_configuration()
		{
			using (SetupDialog dlg = new SetupDialog())
			{
				dlg.Show();
				Application.DoEvents();
				TabControl tabs = control<TabControl>(dlg, "CONFIG");
				Assert.Equal(new[] { "Licensing", "Diagnostics" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

				// The change is made only in the dialog's SetupFaxHardware. Cancel must drop it,
				// so the engine still reports the empty csid of the copied configuration.
				dlg.SFH.SetRegistryStrValue(dlg.SFH.GetDriverNode("IcanFax"), "csid", "CHANGED");
				control<Button>(dlg, "BUTTON_CANCEL").PerformClick();
				Application.DoEvents();
				Assert.False(dlg.Visible);
			}
			Assert.Equal(string.Empty, engine_csid());
		}

		[Fact]
		public void OK_writes_the_configuration_to_the_engine()
		{
			using (SetupDialog dlg = new SetupDialog())
			{
				dlg.Show();
				Application.DoEvents();
				dlg.SFH.SetRegistryStrValue(dlg.SFH.GetDriverNode("IcanFax"), "csid", "+1 555 0100");
				control<Button>(dlg, "BUTTON_OK").PerformClick();
				Application.DoEvents();
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			// The confirmation box appears during the OK click. The timer records and closes it,
			// which lets PerformClick return.
			Assert.Contains(messages, m => m.Contains("The configuration has been saved"));
			Assert.Equal("+1 555 0100", engine_csid());
		}

		[Fact]
		public void OK_stays_open_when_the_engine_cannot_write_the_configuration()
		{
			using (SetupDialog dlg = new SetupDialog())
			{
				dlg.Show();
				Application.DoEvents();
				// A folder where the engine writes its configuration file.
				Directory.CreateDirectory(Path.Combine(dir, "engine", "config.xml"));
				// With a directory occupying the file's path the save cannot succeed, so OK must
				// report the failure and keep the dialog open.
				control<Button>(dlg, "BUTTON_OK").PerformClick();
				Application.DoEvents();
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
				Assert.True(dlg.Visible);
			}
			Assert.Contains(messages, m => m.Contains("Cannot write the configuration"));
			Assert.DoesNotContain(messages, m => m.Contains("The configuration has been saved"));
		}

		[Fact]
		public void The_engine_refuses_a_new_license_key()
		{
			using (SetupFaxHardware sfh = new SetupFaxHardware())
			using (UpdateLicense ul = new UpdateLicense(sfh))
			{
				Assert.True(sfh.OpenConfig(null));
				// The OK button state is read right after the text is set, and the engine then
				// checks the same key directly.
				ul.LICENSE_KEY.Text = "ABCDEF-GHIJKL-123456-789012";
				Assert.False(control<Button>(ul, "BUTTON_OK").Enabled);
				Assert.False(sfh.ValidateLicenseKey(ul.LICENSE_KEY.Text));
				// A refused key leaves no licensed IP fax ports.
				Assert.Equal(0, sfh.LicensedIPFaxPortCount);
			}
		}

		[Fact]
		public void A_saved_configuration_restores_without_its_license_key()
		{
			string saved = Path.Combine(dir, "SDKConfig.xml");
			using (SetupFaxHardware sfh = new SetupFaxHardware())
			{
				Assert.True(sfh.OpenConfig(null));
				sfh.SetRegistryStrValue(sfh.GetDriverNode("IcanFax"), "csid", "SAVED");
				// Only csid is changed before saving, so the restore below can be judged by it.
				sfh.SaveConfig(saved);
			}

			XmlDocument xd = new XmlDocument();
			xd.Load(saved);
			// The backup version written by SaveConfig matches the 6 passed to RELOAD_CONFIGS
			// below.
			Assert.Equal("6", xd.DocumentElement.GetAttribute("BackupVersion"));
			// The product key is empty in the saved file, which is why only csid is expected back.
			Assert.Equal(string.Empty, SetupFaxHardware.GetRegValue(xd.DocumentElement, "product key"));

			RELOAD_CONFIGS rc = new RELOAD_CONFIGS(6);
			rc.registry_xml_doc = xd;
			using (SetupFaxHardware sfh = new SetupFaxHardware())
			{
				Assert.True(sfh.OpenConfig(rc));
				// The csid comes back as SAVED from the document handed over in rc.
				Assert.Equal("SAVED", sfh.GetRegistryStrValue(sfh.GetDriverNode("IcanFax"), "csid"));
			}
		}

		[Fact]
		public void A_Port_Server_backup_zip_reads_back_and_another_file_is_refused()
		{
			string zip = Path.Combine(dir, "PortServerConfig.zip");
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Configuration><IPFS><PortServer><PortServerName>PS1</PortServerName></PortServer></IPFS></Configuration>");
			using (PORT_SERVER_BACKUP backup = new PORT_SERVER_BACKUP(zip, true))
			{
				backup.Comment = "before the upgrade";
				// The document is stored as PortServer.xml and listed in the table of contents as
				// PortSrvXml. flush writes the zip before Dispose closes it.
				backup.add_xml_doc_and_TOC(doc, "PortServer.xml", PORT_SERVER_BACKUP.FILE_TYPE.PortSrvXml);
				backup.flush();
			}

			// read_backup returns a RELOAD_CONFIGS holding the stored Port Server document, a
			// global document that carries ConfigurationFiles, and version 6.
			RELOAD_CONFIGS rc = PortServerImportDialog.read_backup(zip);
			Assert.Equal(6, rc.original_config_backup_version);
			Assert.Equal("PS1", rc.port_server_ps_xml_doc.SelectSingleNode("//PortServerName").InnerText);
			Assert.NotNull(rc.global_xml_doc.SelectSingleNode("/Global/ConfigurationFiles"));

			string other = Path.Combine(dir, "other.zip");
			File.WriteAllText(other, "not a zip");
			// A file that is not a zip yields null plus a message box, which the timer records.
			Assert.Null(PortServerImportDialog.read_backup(other));
			Assert.Contains(messages, m => m.Contains("is not recognized as a saved configuration file"));
		}

		[Fact]
		public void Diagnostics_lists_the_fax_service_and_its_start_is_refused_without_a_licence()
		{
			// Single throws unless exactly one active service is listed, so a second fax service
			// fails the test here.
			ACTIVE_SERVICE svc = Program.get_ACTIVE_SERVICE_list().Single();
			Assert.Equal("017_TalriVia", svc.service_name);

			using (SetupDialog dlg = new SetupDialog())
			{
				dlg.Show();
				TabControl tabs = control<TabControl>(dlg, "CONFIG");
				// Index 1 is the Diagnostics page, which comes after Licensing as the first test
				// checks.
				tabs.SelectedIndex = 1;
				Application.DoEvents();
				ListView list = control<ListView>(dlg, "ServicesListView");
				// For the first item, column 0 holds its name and column 2 its state.
				Assert.Equal(new[] { "TalriVia", "Stopped" }, new[] { list.Items[0].SubItems[0].Text, list.Items[0].SubItems[2].Text });

				// Without a licensed product id the loader refuses to run: after the start the
				// service is stopped again, and the loader's log says why.
				SVC_LDR_GUI.do_start_stop(new[] { svc }, true);
				// ServiceController asks the service manager for the state by service name.
				using (ServiceController sc = new ServiceController(svc.service_name))
					Assert.Equal(ServiceControllerStatus.Stopped, sc.Status);
				// The log sits beside the loader configuration. Path.ChangeExtension swaps the
				// last extension, so loader.cfg would give loader.log.xml.
				Assert.Contains("refused", File.ReadAllText(Path.ChangeExtension(svc.loader_cfg_filename, ".log.xml")));
			}
		}
	}
}
