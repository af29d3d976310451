/*
 * Runs the plug-in through the loader server inside a fresh application domain whose registry
 * lives in a per-test temporary folder, then checks the Icanfax port keys, the loader log and a
 * fax round trip. with_plugin_run points MONO_REGISTRY_PATH at that folder before creating the
 * domain, and PLUGIN_RUN.start seeds the registry and starts the server loop thread. The test body
 * then loads and unloads the module, or drives the native fax server through its exports.
 * Afterwards PLUGIN_RUN.stop ends the loop, the domain is unloaded and the variable is put back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The DotFax plug-in module (004 DOTFAX_PLUGIN.dll), loaded through LOADER_SERVER's own
	/// module-load call behind the licence check. The native fax server that takes its ports is the
	/// plugin_fax_w32.dll stand-in, its net peer the DotFax net server stand-in at the URL of the
	/// shipped loader config's &lt;IPFS&gt; section, which the net client finds through bin/Global.xml.
	/// Each run is in its own application domain: Mono reads MONO_REGISTRY_PATH once per domain.
	/// </summary>
	public class DotFaxPluginTests
	{
		/// <summary>
		/// Deriving from MarshalByRefObject lets the test reach this object by proxy, so every
		/// registry access and native call it makes happens inside the new domain.
		/// </summary>
		public class PLUGIN_RUN : MarshalByRefObject
		{
			[DllImport("plugin_fax_w32.dll")]
			static extern int fax_server_is_registered(string device_name);
			[DllImport("plugin_fax_w32.dll")]
			static extern uint fax_server_open_devices();
			[DllImport("plugin_fax_w32.dll")]
			static extern void fax_server_close_devices();
			[DllImport("plugin_fax_w32.dll")]
			static extern uint fax_server_send(string device_name, string dial_number, string local_csid, byte[] page, uint length, uint page_line_count, uint timeout_ms);
			[DllImport("plugin_fax_w32.dll")]
			static extern int fax_server_receive(string device_name, byte[] buffer, int size, uint timeout_ms);

			/// <summary>
			/// svr and server_thread are set in start and used by load, unload and stop, so start
			/// must come first; cwd lets stop restore the current directory whatever the server run
			/// leaves behind.
			/// </summary>
			LOADER_SERVER svr;
			Thread server_thread;
			string cwd;

			public void start(string cfg_file, uint send_port_count, uint receive_port_count)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TalriVia\dotfax_plugin"))
				{
					key.SetValue("send_port_count", send_port_count);
					key.SetValue("receive_port_count", receive_port_count);
					key.SetValue("debug_show_output", "FILE");
					key.SetValue("debug_show_file_path", Path.GetDirectoryName(cfg_file));
				}
				// Seeds a DFPI_0009 port key and another driver's BOARD_0001 key; after load the
				// tests expect the first gone and the second kept.
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TalriVia\Icanfax\DFPI_0009"))
					key.SetValue("fax_driver_name", "PLUGIN_FAX_W32");
				Registry.LocalMachine.CreateSubKey(@"Software\TalriVia\Icanfax\BOARD_0001").Close();

				cwd = Environment.CurrentDirectory;
				svr = new LOADER_SERVER();
				// The server loop gets its own thread, and WaitOne blocks until m_startup_event is
				// set, so module_load is never called before the server is up.
				server_thread = new Thread(() => svr.loader_server(cfg_file, ""));
				server_thread.Start();
				svr.m_startup_event.WaitOne();
			}

			public int load()
			{
				// Returns the module id; the tests treat 0 as a failed load.
				return svr.module_load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DOTFAX_PLUGIN.dll"), "DotFax plug-in", "", "", LOADER_FILE_TYPE.UNKNOWN);
			}

			public bool unload(int id)
			{
				return svr.module_unload(id, "");
			}

			public void stop()
			{
				// Signals the shutdown event, then joins so the loop has finished before the
				// directory is restored and the domain unloaded.
				svr.m_server_shutdown_event.Set();
				server_thread.Join();
				Environment.CurrentDirectory = cwd;
			}

			/// <summary>
			/// The Icanfax port keys as "name=mode", and whether the fax server has each registered.
			/// </summary>
			public string ports()
			{
				string ports = "";
				using (RegistryKey icanfax = Registry.LocalMachine.OpenSubKey(@"Software\TalriVia\Icanfax"))
				{
					// Names are sorted case-insensitively and upper-cased below, so the result is
					// a fixed string such as "BOARD_0001=;DFPI_0001=fax_out registered;".
					string[] names = icanfax.GetSubKeyNames();
					Array.Sort(names, StringComparer.OrdinalIgnoreCase);
					foreach (string name in names)
					{
						using (RegistryKey key = icanfax.OpenSubKey(name))
							ports += name.ToUpper() + "=" + key.GetValue("mode", "") + (fax_server_is_registered(name) != 0 ? " registered" : "") + ";";
					}
				}
				return ports;
			}

			/// <summary>
			/// The fax server opens its ports, answers on receive_port while it sends page from
			/// send_port; the send's error code and the bytes received come back.
			/// </summary>
			public void send_and_receive(string send_port, string receive_port, byte[] page, out uint send_error, out byte[] received)
			{
				// The buffer is twice the page so a longer delivery still fits; count stays -1
				// unless the receive returns, and Math.Max turns any negative count into an empty
				// array.
				byte[] buffer = new byte[page.Length * 2];
				int count = -1;

				Assert.Equal(0u, fax_server_open_devices());
				try
				{
					// Receiving runs on its own thread because the send blocks until the transfer
					// ends; both calls wait up to 60000 ms.
					Thread receive_thread = new Thread(() => count = fax_server_receive(receive_port, buffer, buffer.Length, 60000));
					receive_thread.Start();
					// 200 is the page's line count, matching the 200 lines the fax test builds.
					send_error = fax_server_send(send_port, "5550100", "TALRIVIA", page, (uint)page.Length, 200, 60000);
					receive_thread.Join();
				}
				finally
				{
					fax_server_close_devices();
				}
				received = new byte[Math.Max(count, 0)];
				Array.Copy(buffer, received, received.Length);
			}
		}

		static string new_temp_dir()
		{
			// A new GUID-named folder per test keeps registries and logs of separate runs apart.
			string dir = Path.Combine(Path.GetTempPath(), "DotFaxPluginTests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static XmlElement read_log(string cfg_file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(LOADER_SERVER.cvt_loader_cfg_name_to_log_name(cfg_file));
			return doc.DocumentElement;
		}

		/// <summary>
		/// Runs body with a PLUGIN_RUN in a new domain whose registry is in dir, the loader server
		/// loop running.
		/// </summary>
		static void with_plugin_run(string dir, uint send_port_count, uint receive_port_count, Action<PLUGIN_RUN> body)
		{
			string old_reg_path = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			// Set before CreateDomain, since the new domain reads this path when it first uses the
			// registry.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
			AppDomainSetup setup = new AppDomainSetup();
			// The application base is the test assembly's folder, where load looks for
			// DOTFAX_PLUGIN.dll through BaseDirectory.
			setup.ApplicationBase = Path.GetDirectoryName(typeof(DotFaxPluginTests).Assembly.Location);
			AppDomain domain = AppDomain.CreateDomain("DotFaxPluginTests", null, setup);
			try
			{
				PLUGIN_RUN run = (PLUGIN_RUN)domain.CreateInstanceAndUnwrap(typeof(PLUGIN_RUN).Assembly.FullName, typeof(PLUGIN_RUN).FullName);
				run.start(Path.Combine(dir, "Loader.xml"), send_port_count, receive_port_count);
				try
				{
					body(run);
				}
				finally
				{
					run.stop();
				}
			}
			finally
			{
				AppDomain.Unload(domain);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", old_reg_path);
			}
		}

		[Fact]
		public void Load_writes_and_registers_the_DFPI_ports_and_unload_removes_them()
		{
			string dir = new_temp_dir();
			using (new DOTFAX_NET_SERVER(8090))
			{
				with_plugin_run(dir, 1, 2, run =>
				{
					int id = run.load();
					Assert.NotEqual(0, id);
					Assert.Equal("Loaded", read_log(Path.Combine(dir, "Loader.xml")).SelectSingleNode("Module/State").InnerText);
					// the stale DFPI_ key goes, another driver's port stays
					Assert.Equal("BOARD_0001=;DFPI_0001=fax_out registered;DFPI_0002=fax_in registered;DFPI_0003=fax_in registered;", run.ports());

					Assert.True(run.unload(id));
					Assert.Equal("BOARD_0001=;", run.ports());
				});
			}
		}

		[Fact]
		public void Load_without_port_counts_fails_and_leaves_no_ports()
		{
			string dir = new_temp_dir();
			with_plugin_run(dir, 0, 0, run =>
			{
				// With both port counts 0 the load returns 0, and the log's Module element records
				// the failure and its reason.
				Assert.Equal(0, run.load());
				XmlNode module = read_log(Path.Combine(dir, "Loader.xml")).SelectSingleNode("Module");
				Assert.Equal("1", module["LoadFailed"].InnerText);
				Assert.Contains("No port counts specified", module["Output"].InnerText);
				Assert.Equal("BOARD_0001=;", run.ports());
			});
		}

		[Fact]
		public void Fax_sent_on_a_DFPI_port_reaches_the_net_server_which_delivers_it_to_another_port()
		{
			// Each line is 150 bytes, so the page is 200 × 150 = 30000 bytes; 0x00 then 0x08, read
			// low bit first, give eleven zero bits and a one before 148 data bytes that vary with
			// the line.
			MemoryStream page = new MemoryStream();
			for (int line = 0; line < 200; line++)
			{
				page.WriteByte(0x00);
				page.WriteByte(0x08);
				for (int i = 0; i < 148; i++)
					page.WriteByte((byte)(0x5A ^ (line & 0x33)));
			}

			string dir = new_temp_dir();
			using (DOTFAX_NET_SERVER server = new DOTFAX_NET_SERVER(8090))
			{
				with_plugin_run(dir, 1, 1, run =>
				{
					int id = run.load();
					Assert.NotEqual(0, id);
					uint send_error;
					byte[] received;
					// With one send and one receive port, DFPI_0001 is the sending port and
					// DFPI_0002 the receiving one.
					run.send_and_receive("DFPI_0001", "DFPI_0002", page.ToArray(), out send_error, out received);
					Assert.True(run.unload(id));

					Assert.Equal(0u, send_error);
					// The first fax the net server took must carry the dial number, csid and page
					// unchanged, and the receiving port must get the same bytes back.
					DOTFAX_NET_SERVER.FAX fax = server.taken_faxes[0];
					Assert.Equal("5550100", fax.dial_number);
					Assert.Equal("TALRIVIA", fax.csid);
					Assert.Equal(page.ToArray(), fax.pages[0]);
					Assert.Equal(page.ToArray(), received);
				});
			}
		}
	}
}
