/*
 * Tests the service loader both in process and as a child process. In-process tests use
 * with_server to run LOADER_SERVER.loader_server on its own thread, wait for m_startup_event, call
 * module_load and module_unload, and read the XML log whose path cvt_loader_cfg_name_to_log_name
 * derives from the config path. Process tests start the loader executable under mono against a
 * copy of the shipped config. The synchronizer test fills a registry under its own
 * MONO_REGISTRY_PATH in a second application domain and gets the rebuilt config back as XML text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// The service loader (015, 017, 019). The shipped product id is refused by the licence
	/// check, so modules are loaded through LOADER_SERVER's own module-load calls behind it.
	/// </summary>
	public class LoaderTests
	{
		/// <summary>
		/// CodeBase is a file URI, and Uri.LocalPath turns it into a path whose folder holds the
		/// loader and module assemblies.
		/// </summary>
		static readonly string bin_dir = Path.GetDirectoryName(new Uri(typeof(LOADER_SERVER).Assembly.CodeBase).LocalPath);

		static string new_temp_dir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "LoaderTests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Writes a loader config whose HttpService section listens on a free port.
		/// </summary>
		static string write_http_service_config(string dir, out int port)
		{
			// Binding to port 0 lets the OS pick a free port, which is read and released for the
			// HTTP service to take.
			Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			port = ((IPEndPoint)probe.LocalEndPoint).Port;
			probe.Close();
			string cfg_file = Path.Combine(dir, "Loader.xml");
			// All paths in the config lie inside dir, so the module's temp files, logs and web
			// site stay in this test's folder.
			File.WriteAllText(cfg_file,
				"<Configuration><Loader><LoadAsApplication>1</LoadAsApplication></Loader>" +
				"<HttpService><server_port>" + port + "</server_port><no_user_lookup>true</no_user_lookup>" +
				"<start_server_on_signal>-1</start_server_on_signal><temp_path>" + Path.Combine(dir, "temp") + "</temp_path>" +
				"<web_site><virtual_path>/</virtual_path><physical_path>" + dir + "</physical_path></web_site></HttpService>" +
				"<EventLogService><LogPath>" + Path.Combine(dir, "logs") + "</LogPath></EventLogService></Configuration>");
			return cfg_file;
		}

		static XmlElement read_log(string cfg_file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(LOADER_SERVER.cvt_loader_cfg_name_to_log_name(cfg_file));
			return doc.DocumentElement;
		}

		/// <summary>
		/// Runs the server loop of a LOADER_SERVER for cfg_file while test_body runs, then shuts it down.
		/// </summary>
		static void with_server(string cfg_file, Action<LOADER_SERVER> test_body)
		{
			string cwd = Environment.CurrentDirectory;  // loading a module moves it to the module's folder
			LOADER_SERVER svr = new LOADER_SERVER();
			// loader_server blocks until shutdown, so it runs on its own thread. The test waits
			// for m_startup_event before calling into svr.
			Thread server_thread = new Thread(() => svr.loader_server(cfg_file, ""));
			server_thread.Start();
			svr.m_startup_event.WaitOne();
			try
			{
				test_body(svr);
			}
			finally
			{
				// Setting the shutdown event ends loader_server. Join waits for it, so the final
				// log state is written before the caller reads it, and the working directory is
				// then put back.
				svr.m_server_shutdown_event.Set();
				server_thread.Join();
				Environment.CurrentDirectory = cwd;
			}
		}

		[Fact]
		public void Module_loads_and_unloads_and_the_log_follows()
		{
			int port;
			string cfg_file = write_http_service_config(new_temp_dir(), out port);
			with_server(cfg_file, svr =>
			{
				// A nonzero id means the module loaded. The log then shows it as Loaded, with
				// output that includes the port from the config.
				int id = svr.module_load(Path.Combine(bin_dir, "HttpService.dll"), "HTTP service", "", "", LOADER_FILE_TYPE.UNKNOWN);
				Assert.NotEqual(0, id);
				XmlNode module = read_log(cfg_file).SelectSingleNode("Module");
				Assert.Equal("Loaded", module["State"].InnerText);
				Assert.Contains(":" + port, module["Output"].InnerText);

				// Unloading by the same id changes the logged state to Unloaded while the server
				// runs. After shutdown, the top-level State is NotLoaded.
				Assert.True(svr.module_unload(id, ""));
				Assert.Equal("Unloaded", read_log(cfg_file).SelectSingleNode("Module/State").InnerText);
			});
			Assert.Equal("NotLoaded", read_log(cfg_file)["State"].InnerText);
		}

		[Fact]
		public void Module_whose_init_overlay_returns_an_error_is_not_loaded()
		{
			// with no config file HttpService's init_overlay returns CONFIG_FILE_FAILURE
			string cfg_file = Path.Combine(new_temp_dir(), "Loader.xml");
			with_server(cfg_file, svr =>
			{
				// On failure module_load returns 0, and the log still records the module, with
				// LoadFailed 1 and the error code written as 0x followed by eight hex digits.
				Assert.Equal(0, svr.module_load(Path.Combine(bin_dir, "HttpService.dll"), "HTTP service", "", "", LOADER_FILE_TYPE.UNKNOWN));
				XmlNode module = read_log(cfg_file).SelectSingleNode("Module");
				Assert.Equal("Unloaded", module["State"].InnerText);
				Assert.Equal("1", module["LoadFailed"].InnerText);
				Assert.Contains("0x" + ((uint)HTTP_SERVICE_MSG_CLASS.CONFIG_FILE_FAILURE).ToString("X8"), module["Output"].InnerText);
			});
		}

		/// <summary>
		/// Runs 017_TalriVia.exe with the shipped config copied to a new folder, which it returns.
		/// </summary>
		static string run_loader_from_main(string args)
		{
			// Only the config is copied. The executable runs from bin_dir, while /CFGPATH points
			// it at this folder for its config and log.
			string dir = new_temp_dir();
			File.Copy(Path.Combine(bin_dir, "017_TalriVia.xml"), Path.Combine(dir, "017_TalriVia.xml"));
			// args is placed directly before the quoted /CFGPATH, so callers end it with a space,
			// as in "/U ".
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin_dir, "017_TalriVia.exe") + "\" " + args + "\"/CFGPATH=" + dir + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process loader = Process.Start(psi))
			{
				// Standard output is read to its end before waiting, so a full pipe cannot block
				// the child during the 60 s wait.
				loader.StandardOutput.ReadToEnd();
				Assert.True(loader.WaitForExit(60000));
			}
			return dir;
		}

		[Fact]
		public void Loader_started_from_Main_with_the_shipped_config_refuses_the_product_id()
		{
			string dir = run_loader_from_main("");

			// The log sits at the name derived from the copied config, and the lack of a Module
			// element means no module was tried.
			XmlElement info = read_log(Path.Combine(dir, "017_TalriVia.xml"));
			Assert.Equal("NotLoaded", info["State"].InnerText);
			Assert.Contains("Product id", info["Status"].InnerText);
			Assert.Null(info["Module"]);
		}

		[Fact]
		public void Loader_started_from_Main_with_U_and_no_instance_running_loads_nothing()
		{
			string dir = run_loader_from_main("/U ");

			// /U only stops a running loader; with none running no load is tried and no log written
			Assert.False(File.Exists(LOADER_SERVER.cvt_loader_cfg_name_to_log_name(Path.Combine(dir, "017_TalriVia.xml"))));
		}

		/// <summary>
		/// Fills HKLM\SOFTWARE\TalriVia\WLoader and calls the Synchronizer as load_loader_config does.
		/// It runs in its own application domain: Mono reads MONO_REGISTRY_PATH once per domain.
		/// </summary>
		public class SYNCHRONIZER_RUN : MarshalByRefObject
		{
			/// <summary>
			/// load_values holds name and value pairs, one pair per LoadN subkey. With i = 0 the
			/// pair goes to Load1, and with i = 2 it goes to Load2.
			/// </summary>
			public string run(string cfg_xml, string cfg_file, string[] load_values, out bool sync_config_changes, out string error)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TalriVia\WLoader"))
				{
					key.SetValue("Service", 1);
					for (int i = 0; i < load_values.Length; i += 2)
						using (RegistryKey load_key = key.CreateSubKey("Load" + (i / 2 + 1)))
							load_key.SetValue(load_values[i], load_values[i + 1]);
				}

				XmlDocument xml_doc = new XmlDocument();
				xml_doc.LoadXml(cfg_xml);
				XmlNode loader_node = xml_doc.DocumentElement.SelectSingleNode("Loader");
				// The synchronizer comes from 019_TalriVia.dll in this domain's base folder. If
				// that load fails, the error text is returned with null XML.
				DOTNET_LOADER_MODULE ldr_sync_module = new DOTNET_LOADER_MODULE("LOADER_SYNCHRONIZE", "synchronize");
				sync_config_changes = false;
				if (!ldr_sync_module.load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "019_TalriVia.dll")))
				{
					error = ldr_sync_module.last_error_str;
					return null;
				}
				LOADER_SYNCHRONIZE ldr_sync_api = (LOADER_SYNCHRONIZE)ldr_sync_module.init_overlay_obj;
				// synchronize edits xml_doc in place, and its OuterXml is returned even when it
				// fails, with error set.
				error = ldr_sync_api.synchronize(xml_doc, loader_node, cfg_file, "TEST-ID", out sync_config_changes) ? null : ldr_sync_api.last_error_str;
				return xml_doc.OuterXml;
			}
		}

		[Fact]
		public void Synchronizer_rebuilds_the_module_list_from_the_registry_except_DoNotSynchronize()
		{
			string dir = new_temp_dir();
			string reg_dir = Path.Combine(dir, "registry");
			string old_reg_path = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			// Old.dll is not in the registry list and must go. Kept.dll has DoNotSynchronize and
			// must stay.
			string cfg_xml =
				"<Configuration><Loader><LoadAsApplication>1</LoadAsApplication>" +
				"<Module><FileName>Old.dll</FileName></Module>" +
				"<Module><FileName>Kept.dll</FileName><DoNotSynchronize>1</DoNotSynchronize></Module>" +
				"</Loader></Configuration>";
			// Extra must end up after HttpService.dll and Extra2 after Extra. Stray follows
			// Gone.dll, which is not in the list, and is kept at the end.
			string follow_cfg_xml =
				"<Configuration><Loader><LoadAsApplication>0</LoadAsApplication>" +
				"<Module><FileName>HttpService.dll</FileName></Module>" +
				"<Module><FileName>DOTFAX_PLUGIN.dll /X</FileName></Module>" +
				"<Module><FileName>Extra.dll</FileName><SynchronizeAfter>HttpService.dll</SynchronizeAfter></Module>" +
				"<Module><FileName>Extra2.dll</FileName><SynchronizeAfter>Extra.dll</SynchronizeAfter></Module>" +
				"<Module><FileName>Stray.dll</FileName><SynchronizeAfter>Gone.dll</SynchronizeAfter></Module>" +
				"</Loader></Configuration>";
			string result_xml, error, follow_xml, follow_error;
			bool sync_config_changes, follow_config_changes;

			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", reg_dir);
			AppDomainSetup setup = new AppDomainSetup();
			// bin_dir, so run finds 019_TalriVia.dll through BaseDirectory.
			setup.ApplicationBase = bin_dir;
			AppDomain domain = AppDomain.CreateDomain("LoaderTests.Synchronizer", null, setup);
			try
			{
				SYNCHRONIZER_RUN sync_run = (SYNCHRONIZER_RUN)domain.CreateInstanceAndUnwrap(typeof(SYNCHRONIZER_RUN).Assembly.FullName, typeof(SYNCHRONIZER_RUN).FullName);
				// Both runs share the domain and its registry, and each writes the same Load1 and
				// Load2 pairs.
				result_xml = sync_run.run(cfg_xml, Path.Combine(dir, "Loader.xml"),
					new string[] { "HTTP service", "HttpService.dll", "DotFax plug-in", "DOTFAX_PLUGIN.dll /X" },
					out sync_config_changes, out error);
				// a module following a module that is itself moved, or one that is gone, is kept
				follow_xml = sync_run.run(follow_cfg_xml, Path.Combine(dir, "Loader.xml"),
					new string[] { "HTTP service", "HttpService.dll", "DotFax plug-in", "DOTFAX_PLUGIN.dll /X" },
					out follow_config_changes, out follow_error);
			}
			finally
			{
				AppDomain.Unload(domain);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", old_reg_path);
			}

			Assert.Null(error);
			// Load2 must exist as a folder, which shows that both pairs were written.
			Assert.True(Directory.Exists(Path.Combine(reg_dir, "LocalMachine/software/talrivia/wloader/load2")));
			Assert.True(sync_config_changes);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(result_xml);
			XmlNode loader_node = doc.DocumentElement["Loader"];
			// The result has LoadAsApplication 0, changed from the 1 in cfg_xml.
			Assert.Equal("0", loader_node["LoadAsApplication"].InnerText);
			XmlNodeList modules = loader_node.SelectNodes("Module");
			// Three modules: the two registry entries, with Kept.dll between them, and Old.dll
			// gone.
			Assert.Equal(3, modules.Count);
			Assert.Equal("HttpService.dll", modules[0]["FileName"].InnerText);
			Assert.Equal("HTTP service", modules[0]["Description"].InnerText);
			// The added module gets a Certificate that checks out against the same id that was
			// passed to synchronize.
			Assert.True(new MODULE_CERTIFICATE_INFO(modules[0]["Certificate"].InnerText, "TEST-ID").check_certificate("HttpService.dll"));
			Assert.Equal("Kept.dll", modules[1]["FileName"].InnerText);
			Assert.Equal("DOTFAX_PLUGIN.dll /X", modules[2]["FileName"].InnerText);

			Assert.Null(follow_error);
			Assert.True(follow_config_changes);
			doc.LoadXml(follow_xml);
			Assert.Equal(new string[] { "HttpService.dll", "Extra.dll", "Extra2.dll", "DOTFAX_PLUGIN.dll /X", "Stray.dll" },
				doc.DocumentElement["Loader"].SelectNodes("Module/FileName").Cast<XmlNode>().Select(file_name => file_name.InnerText));
		}
	}
}
