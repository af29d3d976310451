using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The setup program's window (006) behind the licence, shared by the tab tests: the engine
	/// stand-in in a folder of the test, a timer that answers the dialogs the tabs open, and the
	/// licence parameters the test hands to SetupFaxHardware.
	/// </summary>
	public abstract class SetupTabsFixture : IDisposable
	{
		protected static readonly string bin = Path.GetDirectoryName(typeof(SetupDialog).Assembly.Location);
		protected readonly string dir;
		protected readonly List<string> messages = new List<string>();
		readonly Timer dialogs = new Timer();
		// Answers a modal dialog of the given type when it shows.
		protected readonly Dictionary<Type, Action<Form>> answers = new Dictionary<Type, Action<Form>>();
		// Message boxes answered Yes, by their text; the others are closed (No).
		protected readonly List<string> yes_to = new List<string>();
		// Every form the dialog timer saw, disposed at the end while its owner's font still lives:
		// Mono does not list a dialog shown with an owner among the owner's OwnedForms.
		readonly List<Form> shown = new List<Form>();
		// Global.xml beside the program, as it was before a test pointed it at its own files.
		string global_xml_saved;

		protected SetupTabsFixture(string dir_prefix)
		{
			dir = Path.Combine(Path.GetTempPath(), dir_prefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", Path.Combine(dir, "engine"));
			File.Copy(Path.Combine(bin, "006_TalriVia.xml"), Path.Combine(dir, "006_TalriVia.xml"));
			Program.main_xml_cfg_name = Path.Combine(dir, "006_TalriVia.xml");
			dialogs.Interval = 100;
			dialogs.Tick += answer_dialogs;
			dialogs.Start();
		}

		public void Dispose()
		{
			dialogs.Stop();
			for (int i = shown.Count - 1; i >= 0; i--)
				shown[i].Dispose();
			restore_global_xml();
			SetupFaxHardware.parse_license_params = DIRECT_CASFAX.call_parse_product_key;
			Program.setup_mode = SETUP_MODE.LocalSDK;
			Environment.SetEnvironmentVariable("CASFAX_DATA_DIR", null);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Points Global.xml, read from the program's folder, at configuration files of the test.
		/// </summary>
		protected void use_global_xml(params string[] files)
		{
			string global = Path.Combine(bin, "Global.xml");
			if (global_xml_saved == null)
				global_xml_saved = File.ReadAllText(global);
			File.WriteAllText(global, "<Global><ConfigurationFiles>"
				+ string.Concat(files.Select(f => "<File Enabled=\"1\">" + f + "</File>")) + "</ConfigurationFiles></Global>");
		}

		protected void restore_global_xml()
		{
			if (global_xml_saved != null)
				File.WriteAllText(Path.Combine(bin, "Global.xml"), global_xml_saved);
			global_xml_saved = null;
		}

		void answer_dialogs(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (!shown.Contains(form))
					shown.Add(form);
				Action<Form> answer;
				if (form.GetType().Name == "MessageBoxForm")
				{
					string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
					messages.Add(text);
					if (yes_to.Any(t => text.Contains(t)))
						form.DialogResult = DialogResult.Yes;
					else
						form.Close();
				}
				else if (form.Visible && answers.TryGetValue(form.GetType(), out answer))
				{
					answers.Remove(form.GetType());
					answer(form);
				}
			}
		}

		protected static object field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		protected static T control<T>(object owner, string name) where T : Control
		{
			return (T)field(owner, name);
		}

		protected static object call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		protected static void click(object o, string handler)
		{
			call(o, handler, o, EventArgs.Empty);
		}

		protected static void press(Form form, string button_text)
		{
			form.Controls.OfType<Button>().Single(b => b.Text == button_text).PerformClick();
		}

		/// <summary>
		/// The setup window on the engine stand-in, with the tabs a licence of these parameters
		/// shows.
		/// </summary>
		internal SetupDialog open(string license_params)
		{
			SetupFaxHardware.parse_license_params = (key, sb) => { sb.Append(license_params); return true; };
			SetupDialog dlg = new SetupDialog();
			dlg.Show();
			Application.DoEvents();
			call(dlg, "UpdateValidState", true);
			return dlg;
		}

		internal static string[] tab_texts(SetupDialog dlg)
		{
			return control<TabControl>(dlg, "CONFIG").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
		}

		internal static void select(SetupDialog dlg, string tab)
		{
			TabControl tabs = control<TabControl>(dlg, "CONFIG");
			tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Text == tab);
			Application.DoEvents();
		}

		/// <summary>
		/// The configuration the engine stand-in holds now.
		/// </summary>
		protected static XmlDocument engine_config()
		{
			using (SetupFaxHardware sfh = new SetupFaxHardware())
			{
				Assert.True(sfh.OpenConfig(null));
				XmlDocument xd = new XmlDocument();
				xd.LoadXml(sfh.DriversConfig.OuterXml);
				return xd;
			}
		}
	}
}
