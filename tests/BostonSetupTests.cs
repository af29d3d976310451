using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// 001 Bos_Man Setup: the settings file, the Install error path and the registry rewrite after a
	/// board was found. The form saves its settings to &lt;exe&gt;.xml on every close; in this
	/// process that is beside the test runner, so each test starts and ends without that file.
	/// </summary>
	public class BostonSetupTests : IDisposable
	{
		static readonly string settings_path = Path.ChangeExtension(Application.ExecutablePath, ".xml");

		public BostonSetupTests()
		{
			File.Delete(settings_path);
		}

		public void Dispose()
		{
			File.Delete(settings_path);
		}

		static T find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Closes each message box the form opens (they are modal), keeping their titles.
		/// </summary>
		internal static System.Windows.Forms.Timer close_message_boxes(Form form, List<string> titles)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form open_form in Application.OpenForms)
				{
					if (open_form != form)
					{
						titles.Add(open_form.Text);
						open_form.Close();
						break;
					}
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void Settings_are_saved_to_exe_xml_on_close_and_restored_at_next_start()
		{
			using (BOS_MAN_SETUP_FORM form = new BOS_MAN_SETUP_FORM())
			{
				form.Show();
				form.Location = new Point(40, 30);
				form.Size = new Size(700, 500);
				find<CheckBox>(form, "install_boston_msi_check_box").Checked = false;
				find<CheckBox>(form, "verbose_output_check_box").Checked = true;
				find<CheckBox>(form, "xml_output_check_box").Checked = true;
				find<TextBox>(form, "boston_msi_path_text_box").Text = "/opt/pkg/Boston.msi";
				find<TextBox>(form, "boston_path_text_box").Text = "/opt/Boston";
				form.Close();
			}

			Assert.Contains("<boston_path>/opt/Boston</boston_path>", File.ReadAllText(settings_path));

			using (BOS_MAN_SETUP_FORM form = new BOS_MAN_SETUP_FORM())
			{
				form.Show();
				Assert.Equal(new Point(40, 30), form.Location);
				Assert.Equal(new Size(700, 500), form.Size);
				Assert.False(find<CheckBox>(form, "install_boston_msi_check_box").Checked);
				Assert.True(find<CheckBox>(form, "verbose_output_check_box").Checked);
				Assert.True(find<CheckBox>(form, "xml_output_check_box").Checked);
				Assert.Equal("/opt/pkg/Boston.msi", find<TextBox>(form, "boston_msi_path_text_box").Text);
				Assert.Equal("/opt/Boston", find<TextBox>(form, "boston_path_text_box").Text);
				form.Close();
			}
		}

		[Fact]
		public void Install_with_msi_checked_reports_the_missing_windows_installer()
		{
			// The install deletes the Boston folder first, so it points at a folder of this test.
			string boston_path = Path.Combine(Path.GetTempPath(), "bos_install_" + Guid.NewGuid().ToString("N"));
			List<string> titles = new List<string>();

			using (BOS_MAN_SETUP_FORM form = new BOS_MAN_SETUP_FORM())
			{
				form.Show();
				find<CheckBox>(form, "install_boston_msi_check_box").Checked = true;
				find<TextBox>(form, "boston_path_text_box").Text = boston_path;
				Button install_button = find<Button>(form, "do_it_all_button");
				System.Windows.Forms.Timer timer = close_message_boxes(form, titles);

				install_button.PerformClick();
				DateTime give_up = DateTime.Now.AddSeconds(30);
				while (!install_button.Enabled && DateTime.Now < give_up)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				timer.Stop();

				string output = find<RichTextBox>(form, "output_text_box").Text;
				Assert.Equal(new string[] { "Error" }, titles.ToArray());
				Assert.Contains("DllNotFoundException: msi", output);
				Assert.EndsWith("Done\n", output);
				form.Close();
			}
		}

		[Fact]
		public void Found_board_rewrites_bos_man_icanfax_and_wloader_keys()
		{
			// Mono reads MONO_REGISTRY_PATH when an application domain first uses the registry, so
			// the form runs in a new domain that sees a registry in a temporary folder.
			string registry_path = Path.Combine(Path.GetTempPath(), "bos_registry_" + Guid.NewGuid().ToString("N"));
			string saved_registry_path = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			AppDomain domain = null;
			Dictionary<string, string> keys;

			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry_path);
			try
			{
				domain = AppDomain.CreateDomain("BostonRegistry", null, AppDomain.CurrentDomain.SetupInformation);
				DONE_CALLBACK_RUN run = (DONE_CALLBACK_RUN)domain.CreateInstanceAndUnwrap(typeof(DONE_CALLBACK_RUN).Assembly.FullName, typeof(DONE_CALLBACK_RUN).FullName);
				keys = run.run();
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", saved_registry_path);
				if (domain != null)
					AppDomain.Unload(domain);
			}
			Assert.True(Directory.Exists(Path.Combine(registry_path, "LocalMachine")));
			Directory.Delete(registry_path, true);

			Assert.Equal("Good Bos_man Install", keys["message box"]);
			Assert.Equal("BOS_02_002,BOS_02_003", keys[@"BOS_MAN\"]);
			Assert.Equal("+1 555 0100", keys[@"BOS_MAN\csid"]);
			Assert.Equal("/opt/Boston", keys[@"BOS_MAN\boston_path"]);
			Assert.Equal("2", keys[@"BOS_MAN\BOS_02_003\module_number"]);
			Assert.Equal("3", keys[@"BOS_MAN\BOS_02_003\channel_number"]);
			// The stale BOS channel is gone, the serial one stays, the found ones are new.
			Assert.Equal("BOS_02_002,BOS_02_003,SER_01", keys[@"ICANFAX\"]);
			Assert.Equal("BOS_MAN", keys[@"ICANFAX\fax_driver_name"]);
			Assert.Equal("FAX_IN, FAX_OUT", keys[@"ICANFAX\BOS_02_002\Mode"]);
			Assert.Equal("SER", keys[@"ICANFAX\SER_01\fax_driver_name"]);
			Assert.Equal("queues", keys[@"ICANFAX\Queues_Path"]);
			Assert.Equal("5", keys[@"ICANFAX\failed_send_retry_attempts"]);
			// LOAD1 held only another dll: Convert and the Boston driver join it, Icanfax gets LOAD2.
			Assert.Equal("LOAD1,LOAD2", keys[@"WLOADER\"]);
			Assert.Equal("CONVERT.DLL", keys[@"WLOADER\LOAD1\Convert"]);
			Assert.Equal("BOS_MAN.DLL", keys[@"WLOADER\LOAD1\Brooktrout Boston Driver"]);
			Assert.Equal("OTHER.DLL", keys[@"WLOADER\LOAD1\Other"]);
			Assert.Equal("ICF_MAIN.DLL", keys[@"WLOADER\LOAD2\Icanfax"]);
		}
	}

	/// <summary>
	/// Runs in the domain with the moved registry: seeds earlier keys, hands the form's done path
	/// the results of a found module 2 with two channels, and reads the keys back.
	/// </summary>
	public class DONE_CALLBACK_RUN : MarshalByRefObject
	{
		public Dictionary<string, string> run()
		{
			RegistryKey talrivia_key = Registry.LocalMachine.CreateSubKey(@"Software\TalriVia");
			talrivia_key.CreateSubKey(@"BOS_MAN\BOS_99_001").Close();
			talrivia_key.CreateSubKey(@"ICANFAX\BOS_99_001").Close();
			RegistryKey key = talrivia_key.CreateSubKey(@"ICANFAX\SER_01");
			key.SetValue("fax_driver_name", "SER");
			key.Close();
			key = talrivia_key.CreateSubKey(@"WLOADER\LOAD1");
			key.SetValue("Other", "OTHER.DLL");
			key.Close();
			talrivia_key.Close();

			BOS_MAN_MODULE_INFO module_info = new BOS_MAN_MODULE_INFO(2);
			module_info.config_spec_array = new BOS_MAN_CONFIG_SPEC[0];
			module_info.dsp_array = new BOS_MAN_DSP_INFO[0];
			module_info.channel_array = new BOS_MAN_CHANNEL_INFO[] { new BOS_MAN_CHANNEL_INFO(2, 2), new BOS_MAN_CHANNEL_INFO(2, 3) };
			BOS_MAN_DEVICE_DETECT_RESULTS results = new BOS_MAN_DEVICE_DETECT_RESULTS();
			results.detected_module_array = new BOS_MAN_MODULE_INFO[] { module_info };
			results.detected_channel_array = module_info.channel_array;
			BOS_MAN_DEVICE_SETUP device_setup = new BOS_MAN_DEVICE_SETUP(false, "", "/opt/Boston");
			device_setup.detect_results = results;
			device_setup.fb_error = null;

			List<string> titles = new List<string>();
			using (BOS_MAN_SETUP_FORM form = new BOS_MAN_SETUP_FORM())
			{
				form.Controls.Find("csid_text_box", true)[0].Text = " +1 555 0100 ";
				form.Controls.Find("retry_count_text_box", true)[0].Text = "5";
				form.Controls.Find("boston_path_text_box", true)[0].Text = "/opt/Boston";
				Type form_type = typeof(BOS_MAN_SETUP_FORM);
				BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				FieldInfo run_state = form_type.GetField("run_state", flags);
				form_type.GetField("bos_man_device_setup", flags).SetValue(form, device_setup);
				run_state.SetValue(form, Enum.Parse(run_state.FieldType, "RUNNING"));
				System.Windows.Forms.Timer timer = BostonSetupTests.close_message_boxes(form, titles);
				form_type.GetMethod("done_callback", flags).Invoke(form, null);
				timer.Stop();
			}

			Dictionary<string, string> keys = new Dictionary<string, string>();
			keys["message box"] = string.Join(",", titles.ToArray());
			read_key(Registry.LocalMachine.OpenSubKey(@"Software\TalriVia"), string.Empty, keys);
			return keys;
		}

		/// <summary>
		/// Collects "path\value name" = value and "path\" = sorted subkey names.
		/// </summary>
		static void read_key(RegistryKey key, string path, Dictionary<string, string> keys)
		{
			foreach (string value_name in key.GetValueNames())
				keys[path + value_name] = key.GetValue(value_name).ToString();
			string[] subkey_names = key.GetSubKeyNames();
			Array.Sort(subkey_names, StringComparer.OrdinalIgnoreCase);
			keys[path] = string.Join(",", subkey_names).ToUpper();
			foreach (string subkey_name in subkey_names)
				read_key(key.OpenSubKey(subkey_name), path + subkey_name.ToUpper() + "\\", keys);
		}
	}
}
