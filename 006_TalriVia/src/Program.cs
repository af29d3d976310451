/*
 * Packs configuration XML files into a zip archive with a Contents.xml table of contents and reads
 * them back. It also holds the setup program's entry point and its path, URL, host-name and
 * native-library helpers. In create mode, PORT_SERVER_BACKUP builds the Contents document in
 * memory, starting with backup details and Global.xml. Each added file gets a File entry carrying
 * its Type, and flush writes Contents.xml last and closes the archive. In read mode, get_contents
 * (or BackupVersion) must load Contents.xml before get_file_name can find any entry. Main either
 * runs the SQL login test or reads SetupMode from the config beside the executable and runs the
 * setup dialog.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TalriVia
{
    /// <summary>
    /// Owns the archive until Dispose or flush; after either, zip is null and any further add or
    /// read call throws.
    /// </summary>
    internal class PORT_SERVER_BACKUP : IDisposable
	{
        /// <summary>
        /// Stored by enum name as the File entry's Type attribute and matched by that name in
        /// get_file_name, so renaming a member stops archives written under the old name from being
        /// found.
        /// </summary>
        public enum FILE_TYPE { ConSrvXml, PortSrvXml, QueSrvXml, DbSrvXml, HttpProxXml, AppConfigXml, GlobalXml, RootRegistry, NewHttpProxXml };
        FHS_ZIP zip = null;
		bool     create;
		/// <summary>
		/// In create mode, the table of contents being built. In read mode, an empty document until
		/// get_contents replaces it with the archive's Contents.xml.
		/// </summary>
		XmlDocument contents_xml_doc = null;
        string       zip_archive_filename;

        public PORT_SERVER_BACKUP(string zip_archive_filename, bool create)
        {
            this.zip_archive_filename = zip_archive_filename;

            if (!create)
                zip = new FHS_ZIP(zip_archive_filename, FileMode.Open, FileAccess.Read);
            else
                zip = new FHS_ZIP(zip_archive_filename, FileMode.Create, FileAccess.ReadWrite);

            contents_xml_doc = new XmlDocument();

			// The assignment both stores create in the field and tests it. Create mode starts the
			// Contents root with date, backup version 6, file version and install folder, then
			// stores Global.xml as the first file.
			if (this.create = create)
			{
				contents_xml_doc.LoadXml("<Contents />");
				add_TOC_info("BackupDateTime", DateTime.Now.ToString());
				add_TOC_info("BackupVersion", 6.ToString());
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                add_TOC_info("FileVersion", fvi.FileVersion);
                string str = Program.get_install_dir();

                // The trailing backslash is dropped, so "C:\Prog\" is recorded as "C:\Prog".
                if (str.EndsWith("\\")) str = str.Substring(0, str.Length - 1);

                add_TOC_info("InstallDir", str);
                XmlDocument ctrl_xml_doc = new XmlDocument();
                ctrl_xml_doc.Load(LDR_UTIL.get_Global_xml_filename());
                add_xml_doc_and_TOC(ctrl_xml_doc, "Global.xml", FILE_TYPE.GlobalXml);
			}
		}

        /// <summary>
        /// A null document adds neither a TOC entry nor a zip entry. Otherwise the entry's text is
        /// the name under which the document is written to the zip, the same name get_file_content
        /// later opens.
        /// </summary>
        public void add_xml_doc_and_TOC(XmlDocument xml_doc, string filename, FILE_TYPE type)
        {
            if (xml_doc != null)
            {
                XmlNode element = add_TOC_info("File", filename);
                XmlDoc.AddAttribute(element, "Type", type.ToString());
                add_xml_doc(xml_doc, filename);
            }
        }

		/// <summary>
		/// Needs the Contents root, which exists in create mode or after get_contents; in read mode
		/// before that, DocumentElement is null.
		/// </summary>
		public XmlNode add_TOC_info(string name, string value)
		{
			return XmlDoc.AddElement(contents_xml_doc.DocumentElement, name, value);
		}

		public void add_xml_doc(XmlDocument xml_doc, string filename)
		{
            zip.copy_to_zip(filename, xml_doc, true);
		}

		/// <summary>
		/// Contents.xml goes in last so it lists every file added before it; afterwards the archive
		/// is closed and nothing more can be added.
		/// </summary>
		public void flush()
		{
            add_xml_doc(contents_xml_doc, "Contents.xml");
			Dispose();
		}

        /// <summary>
        /// The setter adds a Comment element to the TOC; the getter reads that element's text.
        /// </summary>
        public string Comment { get { return XmlDoc.GetElementText(contents_xml_doc.DocumentElement, "Comment"); } set { add_TOC_info("Comment", value); } }
        /// <summary>
        /// In read mode this loads Contents.xml on first use; 1 is passed as the default for
        /// archives without a BackupVersion element.
        /// </summary>
        public int BackupVersion { get { if (contents_xml_doc.DocumentElement == null) get_contents(); return XmlDoc.GetElementInt(contents_xml_doc.DocumentElement, "BackupVersion", 1); } }

        /// <summary>
        /// Returns the text, which is the archive entry name, of the File entry whose Type matches
        /// the enum name, or null if there is none; the Contents root must already be loaded.
        /// </summary>
        public string get_file_name(FILE_TYPE type) { XmlNode elem = contents_xml_doc.DocumentElement.SelectSingleNode("File[@Type='" + type.ToString() + "']"); return elem == null ? null : elem.InnerText; }
        /// <summary>
        /// The stream from the archive is disposed once the XML has been parsed.
        /// </summary>
        public XmlDocument get_file_content(string filename) { XmlDocument xml_doc = null; using (Stream stream = zip.copy_from_zip(filename)) { xml_doc = new XmlDocument(); xml_doc.Load(stream); } return xml_doc; }

        /// <summary>
        /// On failure it shows a message and returns false, and contents_xml_doc keeps its previous
        /// value because the assignment never happens.
        /// </summary>
        public bool get_contents()
        {
            bool       good = false;

            try
            {
                contents_xml_doc = get_file_content("Contents.xml");
                good = true;
            }
            catch (Exception e)
            {
                // An inner InvalidOperationException is reported as a file that is not a saved
                // configuration; any other error shows its message and full details.
                if (e.InnerException is InvalidOperationException)
                    MessageBox.Show("The file '" + zip_archive_filename + "' is not recognized as a saved configuration file.");
                else
                    MessageBox.Show(e.Message + "\r\n\r\n" + e.ToString());
            }
            return good;
        }

        /// <summary>
        /// A second call does nothing, since zip is set to null after the first.
        /// </summary>
        public void Dispose()
        {
			if (zip != null)
			{
				zip.Dispose();
				zip = null;
			}
		}
	}

	/// <summary>
	/// The setup program: its settings, the paths it works in, and its start.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Kept when the config has no SetupMode element.
		/// </summary>
		public static SETUP_MODE setup_mode = SETUP_MODE.LocalSDK;
		public static bool wizard_mode = false;
		public static bool patch_requested = false;
		public static bool update_port_server_MSIs_on_save = false;
		public static SetupWizard auto_wizard_form = null;
		public static Form app_form = null;
		/// <summary>
		/// The config sits beside the executable with an .xml extension, e.g. Setup.exe gives
		/// Setup.xml.
		/// </summary>
		public static string main_xml_cfg_name = Path.ChangeExtension(Application.ExecutablePath, ".xml");
		public static string url_to_open_on_exit = null;
		public static VOIPFAX_BROWSE browse_voipfax = null;

		[STAThread]
		static int Main(string[] args)
		{
			// The SQL login test run under a service account: it reads its arguments from the
			// file, and writes the result back into it for DatabaseProperties to read.
			if (args.Length == 2 && String.Equals(args[0], "/TESTSQL", StringComparison.OrdinalIgnoreCase))
			{
				new DatabaseProperties.SQL_TEST().external_test(args[1]);
				// Returns before visual styles are set or any window is created.
				return 0;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// The mode the program was installed in is kept in its own config.
			XmlDocument cfg = new XmlDocument();
			// A missing or malformed config throws here, before any window opens.
			cfg.Load(main_xml_cfg_name);
			// Parsing ignores case, so "localsdk" gives LocalSDK; an unknown name throws.
			string mode_str = XmlDoc.GetElementText(cfg.DocumentElement, "SetupMode");
			if (!String.IsNullOrEmpty(mode_str))
				setup_mode = (SETUP_MODE)Enum.Parse(typeof(SETUP_MODE), mode_str, true);

			using (SetupDialog dlg = new SetupDialog())
			{
				// While the dialog runs, app_form owns the error boxes from show_loader_log_error;
				// it is null again afterwards.
				app_form = dlg;
				Application.Run(dlg);
				app_form = null;
			}

			// Set during the run; Process.Start hands the URL to the system's default handler
			// after the dialog closes.
			if (!String.IsNullOrEmpty(url_to_open_on_exit))
				Process.Start(url_to_open_on_exit);
			return 0;
		}

		public static string get_product_name() { return "TalriVia Fax Setup"; }
		public static string get_action_product_name() { return "TalriVia fax service"; }

		// The folder of this program's assembly: its start folder when it runs on its own, and
		// still its folder when another program (a test runner) loads it.
		public static string get_install_dir() { return Path.GetDirectoryName(typeof(Program).Assembly.Location); }
		public static string get_port_server_install_dir() { return get_install_dir(); }
		public static string get_backup_dir() { return get_dir("Backup"); }
		public static string get_debug_dir() { return get_dir("Debug"); }
		/// <summary>
		/// CreateDirectory does nothing when the folder already exists, so callers always get an
		/// existing path.
		/// </summary>
		static string get_dir(string name)
		{
			string dir = Path.Combine(get_install_dir(), name);
			Directory.CreateDirectory(dir);
			return dir;
		}
		public static string get_HKLM_reg_root() { return @"SOFTWARE\TalriVia"; }
		public static string get_dns_compatible_machine_name() { return System.Net.Dns.GetHostName().ToLowerInvariant(); }

		/// <summary>
		/// The fax services: one loader per enabled configuration file in Global.xml, the service
		/// named after its file without the extension.
		/// </summary>
		public static IEnumerable<ACTIVE_SERVICE> get_ACTIVE_SERVICE_list()
		{
			GLOBAL_XML_CFG gcfg = new GLOBAL_XML_CFG();
			// Only an error with a nonzero number throws; null or zero lets the list be built.
			FB_ERROR fb_error = gcfg.read_global_cfg(LDR_UTIL.get_Global_xml_filename());
			if (fb_error != null && fb_error.error_number != 0)
				throw new ApplicationException(fb_error.error_message);

			List<ACTIVE_SERVICE> list = new List<ACTIVE_SERVICE>();
			foreach (string cfg_filename in gcfg.all_cfg_file_names)
			{
				ACTIVE_SERVICE svc = new ACTIVE_SERVICE();
				// E.g. "Fax1.xml" becomes service "Fax1"; two files with the same base name in
				// different folders give the same service name.
				svc.service_name = Path.GetFileNameWithoutExtension(cfg_filename);
				svc.loader_cfg_filename = cfg_filename;
				list.Add(svc);
			}
			return list;
		}

		/// <summary>
		/// The iterator is lazy, so Global.xml is read when enumeration starts, not when this is
		/// called.
		/// </summary>
		public static IEnumerable<string> get_service_list()
		{
			foreach (ACTIVE_SERVICE svc in get_ACTIVE_SERVICE_list())
				yield return svc.service_name;
		}

		/// <summary>
		/// The text is intro, a blank line, the loader's log error, then extra on a new line. An
		/// empty intro drops the blank line, and an empty extra adds nothing.
		/// </summary>
		public static void show_loader_log_error(string ldr_cfg, string intro, string extra)
		{
			string text = intro;
			if (!String.IsNullOrEmpty(text))
				text += "\r\n\r\n";
			text += LDR_UTIL.get_log_error(ldr_cfg);
			if (!String.IsNullOrEmpty(extra))
				text += "\r\n" + extra;
			MessageBox.Show(app_form, text, get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static string pw2(string str, bool encode) { return IPFS_CORE.pw2(str, encode); }
		public static bool parse_bool_str(string str, bool default_value) { return IPFS_CORE.parse_bool_str(str, default_value); }
		public static XmlNode xml_set_node_text(XmlNode node, string select, string value) { return IPFS_CORE.xml_set_node_text(node, select, value); }
		public static string get_attr_value(XmlNode node, string name) { return IPFS_CORE.xml_attr_str(node.Attributes, name); }
		public static void set_attr_value(XmlNode node, string name, string value) { XmlDoc.SetAttribute(node, name, value); }
		public static bool get_xml_bool(XmlNode node, string select, bool default_value) { return IPFS_CORE.xml_node_bool(node, select, default_value); }

		public static bool is_valid_url(string url)
		{
			Uri u;
			return Uri.TryCreate(url, UriKind.Absolute, out u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Gives 443 for https, 80 for http and -1 for any other scheme; new Uri throws on a
		/// relative or invalid URL.
		/// </summary>
		public static int default_port_from_url(string url)
		{
			string scheme = new Uri(url).Scheme;
			return scheme == Uri.UriSchemeHttps ? 443 : (scheme == Uri.UriSchemeHttp ? 80 : -1);
		}

		/// <summary>
		/// The names this computer answers to: localhost, its host names and its addresses.
		/// </summary>
		public static IEnumerable<string> get_local_host_list()
		{
			// Contains is case-sensitive, so a DNS name that differs from the machine name only in
			// case is still added.
			List<string> list = new List<string>();
			list.Add("localhost");
			list.Add(Environment.MachineName);
			string dns_name = System.Net.Dns.GetHostName();
			if (!list.Contains(dns_name))
				list.Add(dns_name);
			// Adds every unicast address of every interface as its ToString text, skipping exact
			// duplicates.
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
					if (!list.Contains(ua.Address.ToString()))
						list.Add(ua.Address.ToString());
			return list;
		}

		public static bool is_host_in_local_list(string url)
		{
			// Each name is compared to the URL's host ignoring case, so "LOCALHOST" matches.
			string host = new Uri(url).Host;
			foreach (string local_host in get_local_host_list())
				if (String.Compare(local_host, host, true) == 0)
					return true;
			return false;
		}

		/// <summary>
		/// Writes the config as FB_XML_DESERIALIZER reads it back, under the DOTFAX_NET_SERVER
		/// element of the Port Server file.
		/// </summary>
		public static XmlDocument serialize_DOTFAX_NET_SERVER_CONFIG(DOTFAX_COMMUNICATOR_SETTINGS cfg)
		{
			// The config is serialized to a string and parsed again. The children of its root are
			// then copied under a new DOTFAX_NET_SERVER root, so the serializer's root name is
			// replaced and its attributes are not carried over.
			StringWriter sw = new StringWriter();
			using (XmlTextWriter xw = new XmlTextWriter(sw))
				FB_XML_SERIALIZER.serialize_to_xml(cfg, xw);
			XmlDocument serialized = new XmlDocument();
			serialized.LoadXml(sw.ToString());

			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.AppendChild(doc.CreateElement("DOTFAX_NET_SERVER"));
			foreach (XmlNode child in serialized.DocumentElement.ChildNodes)
				root.AppendChild(doc.ImportNode(child, true));
			return doc;
		}

		/// <summary>
		/// Starts looking for VoIP fax gateways on the local network; false if the search can't run.
		/// </summary>
		public static bool start_voipfax_browse(IWin32Window owner)
		{
			try
			{
				// One browser is created and reused, while start runs on every call.
				if (browse_voipfax == null)
					browse_voipfax = new VOIPFAX_BROWSE();
				browse_voipfax.start();
				return true;
			}
			catch (Exception e)
			{
				// Any exception is shown to the owner window and turned into false.
				MessageBox.Show(owner, e.Message, get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		// Loads the engine by path; under Mono by libdl, as the rest of the code branches on
		// FB_PORTABLE.Mono_Runtime.
		[DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
		static extern IntPtr win32_LoadLibrary(string file_name);
		[DllImport("kernel32", EntryPoint = "FreeLibrary")]
		static extern bool win32_FreeLibrary(IntPtr module);
		[DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file_name, int flags);
		[DllImport("libdl.so.2")]
		static extern int dlclose(IntPtr handle);
		/// <summary>
		/// RTLD_NOW makes dlopen resolve all symbols at load time, so a missing symbol fails the
		/// load at once.
		/// </summary>
		const int RTLD_NOW = 2;

		/// <summary>
		/// Under Mono a library not found at the path given is looked for beside this program's
		/// assembly, where Mono's DllImport looks for it too.
		/// </summary>
		public static IntPtr LoadLibrary(string file_name)
		{
			// Only Mono on Unix takes the dlopen path; Windows, including Mono there, uses
			// LoadLibrary. A missing path falls back to the same file name in the install folder,
			// e.g. /opt/x/libeng.so becomes install dir plus libeng.so.
			if (FB_PORTABLE.Mono_Runtime != null && Environment.OSVersion.Platform == PlatformID.Unix)
			{
				if (!File.Exists(file_name))
					file_name = Path.Combine(get_install_dir(), Path.GetFileName(file_name));
				return dlopen(file_name, RTLD_NOW);
			}
			return win32_LoadLibrary(file_name);
		}

		/// <summary>
		/// The handle must come from LoadLibrary on the same platform branch; dlclose returns 0 on
		/// success, which maps to true.
		/// </summary>
		public static bool FreeLibrary(IntPtr module)
		{
			if (FB_PORTABLE.Mono_Runtime != null && Environment.OSVersion.Platform == PlatformID.Unix)
				return dlclose(module) == 0;
			return win32_FreeLibrary(module);
		}
	}
}
