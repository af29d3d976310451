/*
 * Loads and tracks .NET modules for a loader server and lets other code query or control that
 * server. MODULE_CERTIFICATE_INFO checks a module file against a CRC-based certificate.
 * LOADER_CLIENT reads the server's log file, probes and signals its named unload event and starts
 * its executable. LOADER_MODULE_INTERFACE and LOADER_DOTNET wrap one module, whose entry method
 * DOTNET_LOADER_MODULE finds by reflection. LOADER_INTERFACE gives modules static calls for
 * output, for loading nested modules and for a shared registry of named methods. A module must
 * pass load_library before init_overlay is called, and free_library ends its life.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;


namespace TalriVia
{
    /// <summary>
    /// Pairs an expected certificate string with the product id it was computed for; the
    /// one-argument constructor sets no expected certificate.
    /// </summary>
    public class MODULE_CERTIFICATE_INFO
    {
        public string m_certificate;
        public string m_product_id;

        public MODULE_CERTIFICATE_INFO(string product_id)
        {
            m_certificate = "";
            m_product_id = product_id;
        }

        public MODULE_CERTIFICATE_INFO(string certificate, string product_id)
        {
            m_certificate = certificate;
            m_product_id = product_id;
        }

        /// <summary>
        /// True only when the computed hex string equals m_certificate exactly, case included; any
        /// exception while computing it gives false.
        /// </summary>
        public bool check_certificate(string file_name)
        {
            try
            {
                return (get_certificate_as_string(file_name) == m_certificate);
            }
            catch
            {
            }
            return false;
        }

        public UInt32 get_certificate(string file_name)
        {
            // Only the file-name part is used, upper-cased invariantly, so 'dir\mod.dll' and
            // 'MOD.DLL' give the same key; the product id is appended unchanged, so its case
            // matters.
            string unique_key =
                  Path.GetFileName(file_name).ToUpperInvariant()
                + m_product_id;

            // The key is hashed as UTF-8 bytes, and the CRC is XORed with a fixed mask before it
            // is returned.
            return Utils.calc_crc(Encoding.UTF8.GetBytes(unique_key)) ^ 0xB40BBE37;
        }

        public string get_certificate_as_string(string file_name)
        {
            // X8 gives eight uppercase hex digits, so 0x1A2B becomes '00001A2B'; a stored
            // certificate in lowercase never matches.
            return get_certificate(file_name).ToString("X8");
        }
    } // end public class MODULE_CERTIFICATE_INFO


    /* This class can be used by 'unmanaged' code to start, stop, get the module list, etc. of LOADER_SERVER */
    public class LOADER_CLIENT
    {
        static public bool IgnoreSync = false;

        // Variables
        LOADER_OBJ_NAMES m_names;
        /// <summary>
        /// Used only for its helpers: locking and exporting the log file, loading the config and
        /// building module info when the server's own log can't be used.
        /// </summary>
        LOADER_SERVER m_ldr_utils = new LOADER_SERVER();

        // Constructors
        public LOADER_CLIENT(string loader_config_full_name)
        {
            // Every log, event and shared-memory name this client uses comes from m_names, which
            // is built from the config path.
            m_names = new LOADER_OBJ_NAMES(loader_config_full_name);
        }

        // Functions
        public System.Xml.XmlDocument get_server_module_info()
        {
            // Uses the log file that the server writes when it can. If that log can't be opened or
            // parsed, or is judged stale, module info is built locally from the config file.
            XmlDocument doc = null;
            FileStream locked_FS = null;
            bool in_memory = false;

            try
            {
                // A null return means the log could not be opened; doc then stays null and the
                // fallback below builds the result.
                if ((locked_FS = m_ldr_utils.open_and_lock_log_file(m_names.loader_log_full_name, true)) != null)
                {
                    doc = new XmlDocument();
                    XmlTextReader reader = new XmlTextReader(locked_FS);
                    // A null resolver stops the reader from fetching external DTDs or entities
                    // while it parses the log.
                    reader.XmlResolver = null;
                    doc.Load(reader);

                    // Moved these three in from the end of the function.
                    locked_FS.Unlock(0, 1);
                    // Unlocking and closing right after the parse frees the log for the server to
                    // write again; nulling the stream keeps the catch from closing it a second
                    // time.
                    locked_FS.Close();
                    locked_FS = null;

                    // When the server is not in memory, a log whose State is anything but
                    // NotLoaded is discarded. in_memory is only set on this path, so if the log
                    // could not be read, the fallback reports NotLoaded.
                    if (!(in_memory = this.is_server_in_memory()) && cvt_server_state_str_to_enum(Utils.GetElementText(doc.DocumentElement, "State")) != LOADER_SERVER_STATE.NotLoaded) // dec 10 2009
                    {
                        doc = null;
                    }
                }
            }
            catch
            {
                // On a parse error or any other failure, the stream is closed if it is still open
                // and the fallback below is used.
                if (locked_FS != null)
                {
                    locked_FS.Close();
                }
                doc = null;
            }

            if (doc == null)
            {
                // use m_loader_state so that display_final_status() can
                // use this state to display the appropriate message.
                m_ldr_utils.load_loader_config(m_names.loader_config_full_name, "");
                // Fallback: the config is reloaded, and the local LOADER_SERVER writes its module
                // info into a ModuleInfo section. The state comes from in_memory, so the document
                // has the same root and tags as the server's own log.
                XML_TEXT_TAGLIST tl = new XML_TEXT_TAGLIST((Encoding)null);

                tl.BeginSection("ModuleInfo");
                m_ldr_utils.m_loader_state = in_memory ? LOADER_SERVER_STATE.Loaded : LOADER_SERVER_STATE.NotLoaded;
                m_ldr_utils.get_module_info(tl, 0);
                tl.EndSection();

                doc = tl.GetXmlDocument();
            }
            return doc;
        } // end public XmlDocument get_server_module_info()


        /// <summary>
        /// Parses case-insensitively, so 'loaded' matches Loaded; null, empty or unknown text gives
        /// NotLoaded instead of throwing.
        /// </summary>
        public LOADER_SERVER_STATE cvt_server_state_str_to_enum(string ldr_server_state_str) 
        {
            try 
            {
                return (LOADER_SERVER_STATE)Enum.Parse(typeof(LOADER_SERVER_STATE), ldr_server_state_str, true);
            }
            catch 
            {
                return LOADER_SERVER_STATE.NotLoaded;
            }
        }

        /// <summary>
        /// Same as the server-state version, except that unknown or null text gives Unknown.
        /// </summary>
        public LOADER_MODULE_STATE cvt_module_state_str_to_enum(string ldr_module_state_str) 
        {
            try 
            {
                return (LOADER_MODULE_STATE)Enum.Parse(typeof(LOADER_MODULE_STATE), ldr_module_state_str, true);
            } 
            catch 
            {
                return LOADER_MODULE_STATE.Unknown;
            }
        }


        /// <summary>
        /// Starts from whether the unload event exists and then reads the module info. The
        /// document's State text replaces that start only when the server is in memory, so a server
        /// that is not in memory always reports NotLoaded.
        /// </summary>
        static public LOADER_SERVER_STATE get_load_state(string loader_config_full_name, out bool is_in_memory, out XmlNode module_node_of_first_error)
        {
            LOADER_CLIENT  client = new LOADER_CLIENT(loader_config_full_name);
            LOADER_SERVER_STATE state;
            XmlDocument    doc; 
            XmlNode        server_node;
            // The event check sets state to Loaded or NotLoaded, and is_in_memory is true exactly
            // when it is Loaded.
            is_in_memory = (LOADER_SERVER_STATE)(state = client.is_server_in_memory() ? LOADER_SERVER_STATE.Loaded : LOADER_SERVER_STATE.NotLoaded) == LOADER_SERVER_STATE.Loaded;
            module_node_of_first_error = null;
            if ((doc = client.get_server_module_info()) != null)
            {
                server_node = doc.DocumentElement;
                // The first failing module is only looked up when the root itself carries
                // LoadFailed 1.
                if (Utils.GetElementText(server_node, "LoadFailed") == "1")
                {
                    // XPath picks the first direct Module child whose LoadFailed element is '1',
                    // or null if there is none.
                    module_node_of_first_error = server_node.SelectSingleNode("Module[LoadFailed='1']");
                }
                if (is_in_memory == true) 
                {
                    state = client.cvt_server_state_str_to_enum(Utils.GetElementText(server_node, "State"));
                }
            }
            return state;
        }

        public string get_name_if_loaded_as_service()
        {
            LOADER_SHARED_MEM mem;

            // Under Mono the stub reader is chosen, so this always returns null there; otherwise
            // it is the shared-memory text, or null on any failure.
            if (FB_PORTABLE.Mono_Runtime != null)
            {
                mem = new MONO_LOADER_SHARED_MEM();
            }
            else
            {
                mem = new WIN32_LOADER_SHARED_MEM();
            }
            return mem.read(m_names.shared_mem_name);
        }

        public bool is_server_in_memory()
        {
            // The server counts as running while its unload event exists in the Global kernel
            // namespace, which is visible across sessions.
            return LOADER_SERVER.event_exists("Global\\" + m_names.unload_event_name);
        }

        public void signal_server_to_unload()
        {
            // The name goes to set_named_event as it is, without the Global\ prefix that
            // is_server_in_memory adds.
            LOADER_SERVER.set_named_event( m_names.unload_event_name );
        }

        public String load_server_exe(String load_cmd_line)
        {
            {
                // null means the launch call succeeded; otherwise this holds an error text, and
                // exceptions become their ToString().
                String status = null;

                try
                {
                    // The old log is deleted before launching so a later read does not pick up
                    // output from an earlier run; a failed delete is ignored.
                    try { System.IO.File.Delete(m_names.loader_log_full_name); }
                    catch { }
                    return launch_server_exe(load_cmd_line);
                }
                catch (Exception e)
                {
                    status = e.ToString();
                }

                return status;
            }
        }

        public String unload_server_exe(string unload_cmd_line)
        {
            {
                String status = null;

                try
                {
                    // Appends /U unless the line already holds it in any case: '' becomes '/U' and
                    // 'x' becomes 'x /U'. A null line throws here, and the exception text is
                    // returned.
                    if (unload_cmd_line.IndexOf("/U",StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        if (unload_cmd_line.Length > 0)
                        {
                            unload_cmd_line += " ";
                        }
                        unload_cmd_line += "/U";
                    }
                    return launch_server_exe(unload_cmd_line);
                }
                catch (Exception e)
                {
                    status = e.ToString();
                }
                return status;
            }
        }

        string launch_server_exe(string cmd_line)
        {
            string status = null;

            try
            {
                // The executable path is the config path with its extension replaced, so
                // 'dir\loader.xml' becomes 'dir\loader.exe'.
                string exe_path = Path.ChangeExtension(m_names.loader_config_full_name, ".exe");

                if (!File.Exists(exe_path))
                {
                    status = "File not found: '" + exe_path + "'";
                }
                else
                {
                    System.Diagnostics.ProcessStartInfo proc_info = new System.Diagnostics.ProcessStartInfo(exe_path, cmd_line);
                    // Shell execute starts the process, and the call returns once it has started,
                    // without waiting for it.
                    proc_info.UseShellExecute = true;
                    System.Diagnostics.Process.Start(proc_info);
                }
            }
            catch (Exception e)
            {
                status = e.ToString();
            }

            // null only says the process was started; it says nothing about whether the server
            // then loaded its modules.
            return status;
        } // end string launch_server_exe()

        public void save_fatal_error_to_log(string error_str)
        {
            try
            { 
                // Writes a small log with State NotLoaded and the error as Status, which are the
                // tags get_server_module_info and get_load_state read; any failure is swallowed.
                XML_TEXT_TAGLIST tl = new XML_TEXT_TAGLIST(2048, (Encoding)null);

                tl.BeginSection("ModuleInfo");
                    tl.AddTag("State", LOADER_SERVER_STATE.NotLoaded.ToString());
                    tl.AddTag("Status", error_str);
                tl.EndSection();

                m_ldr_utils.export_loader_log(tl, m_names.loader_log_full_name, LOADER_SERVER.EXPORT_STATE.NotLoaded);
            }
            catch
            {
            }
        }

    } // end public class LOADER_CLIENT {



    /// <summary>
    /// Base for one loadable module. The constructor checks the file and its certificate and sets
    /// the starting state, and subclasses supply load, init_overlay and free. m_output collects the
    /// text that callers forward or that add_info_to_tl reports.
    /// </summary>
    abstract class LOADER_MODULE_INTERFACE
    {
        // Variables
      static int m_next_module_id = 0;
      /// <summary>
      /// Ids come from one static counter shared by every instance and incremented atomically, so
      /// the first module gets 1 and each later one gets the next value.
      /// </summary>
      public   int m_module_id;

      public string  m_file_name;
      public string  m_description;
      public string  m_cmd_line;
      public string  m_version_str;
      public LOADER_FILE_TYPE   m_loader_file_type;
        
      /// <summary>
      /// Collects this module's messages; LOADER_INTERFACE forwards the text and then sets Length
      /// to 0 so it is not sent twice.
      /// </summary>
      public StringBuilder             m_output;
      public LOADER_MODULE_STATE       m_state;
      /// <summary>
      /// -1 means no progress is known, and add_info_to_tl then leaves out the Percent tag.
      /// </summary>
      public int                       m_percent;
      public bool                      m_module_load_failed;
      public bool                      m_module_unload_failed;
      public ServerOutputDelegate    m_server_output_delegate;
      public MODULE_CERTIFICATE_INFO m_cert_info;

        // Functions
         abstract public bool load_library();
         abstract public void free_library();
         abstract public FB_ERROR init_overlay(string cmd_line);

         public LOADER_MODULE_INTERFACE( 
            string  file_name,
            string  description,
            string  cmd_line,
            MODULE_CERTIFICATE_INFO cert_info,
          LOADER_FILE_TYPE   loader_file_type,
            ServerOutputDelegate server_output_delegate)
		 {
			m_file_name     = file_name;
            m_description   = description;
			m_cmd_line      = cmd_line;
            m_version_str   = String.Empty;
		    m_loader_file_type = loader_file_type;
		    m_output  = new StringBuilder(512);

            m_module_load_failed   = false;
              m_module_unload_failed = false;
              m_server_output_delegate = server_output_delegate;
              m_percent = -1;

              m_cert_info = cert_info;
              m_module_id = Interlocked.Increment(ref m_next_module_id);

              // A missing file, or a failed certificate check, leaves the state Unknown with
              // m_module_load_failed set. Only a file that passes both checks starts as Unloaded
              // and gets a version string. A null cert_info skips the certificate check.
              if (File.Exists(file_name) == false)
              {
                    m_output.AppendFormat("File not found: '{0}'", file_name);
                    m_state = LOADER_MODULE_STATE.Unknown;
                    m_module_load_failed = true;
              }
              else if (cert_info != null && cert_info.check_certificate(file_name) == false)
              {
                    // The message shows the configured certificate, or a placeholder when none was
                    // given.
                    string certificate = cert_info.m_certificate.Length > 0 ? cert_info.m_certificate : "The certificate is missing";
                    m_output.AppendFormat("Invalid certificate for: '{0}'" + Environment.NewLine + Environment.NewLine + "Certificate: {1}", file_name, certificate);
                    m_state = LOADER_MODULE_STATE.Unknown;
                    m_module_load_failed = true;
              }
              else
              {
                    m_state = LOADER_MODULE_STATE.Unloaded;
                    try
                    {
                        // A failure to read the version info is ignored, and m_version_str then
                        // stays empty.
                        m_version_str = System.Diagnostics.FileVersionInfo.GetVersionInfo(file_name).FileVersion;
                    }
                    catch
                    {
                    }
              }
		 }

        public void loader_module_display_proc(
                UInt32  message_type,
                string  message,
                UInt32  param)
        {
            // Sends module output on to the server's delegate, tagged with this module; a null
            // delegate throws here.
            m_server_output_delegate(this, message_type, message, param);
        }

          public void add_info_to_tl(
            XML_TEXT_TAGLIST  tl 
            )
        {
            // Writes one Module section, the element that get_load_state's XPath searches;
            // Percent, LoadFailed and UnloadFailed appear only when they apply.
            tl.BeginSection("Module");
                tl.AddTag("ModuleId", m_module_id);
                tl.AddTag("FileName", m_file_name);
                tl.AddTag("Description", m_description);
                tl.AddTag("Version", m_version_str);
                tl.AddTag("State", m_state.ToString());
                if (m_percent != -1)
                {
                    tl.AddTag("Percent", m_percent);
                }
                if (m_module_load_failed)
                {
                    tl.AddTag("LoadFailed", "1");
                }
                if (m_module_unload_failed)
                {
                    tl.AddTag("UnloadFailed", "1");
                }
                tl.AddTag("Output", m_output.ToString());
            tl.EndSection();
        }

        public bool is_fb_err_successful_load ( FB_ERROR  fb_err )
        {
            if (fb_err == null)
            {
                return false;
            }

            // Only the low byte counts as the severity: 0x00001203 gives 3. Severities 0 and 3
            // mean a successful load, and a null error is a failure.
            UInt32 err_severity = fb_err.error_number & 255;

            return ((err_severity == 0) || 
                    (err_severity == 3)); 
        }

        public bool is_fb_err_successful_unload ( FB_ERROR  fb_err )
        {
            if (fb_err == null)
            {
                return false;
            }

            UInt32 err_severity = fb_err.error_number & 255;

            // For an unload, low bytes 1, 2 and 3 succeed and 0 does not; so error_number 0 passes
            // a load but fails an unload.
            return ((err_severity == 1) || 
                    (err_severity == 2) || 
                    (err_severity == 3)); 
        }


        protected string format_invocation_exception_error(Exception e)
        {
            // Puts the failing method, source, message and stack into one line for m_output or for
            // a rethrown exception.
            return e.TargetSite + ": " + e.Source + ", " + e.Message + " [Stack trace:" + e.StackTrace + "]";
        }

    } // end internal class LOADER_MODULE_INTERFACE




    /// <summary>
    /// Module type for .NET assemblies. It delegates to a DOTNET_LOADER_MODULE that load_library
    /// creates and free_library drops.
    /// </summary>
    class LOADER_DOTNET: LOADER_MODULE_INTERFACE
    {
        DOTNET_LOADER_MODULE m_lm;

        // constructor
        public LOADER_DOTNET( 
          string file_name,
          string description,
          string cmd_line,
          MODULE_CERTIFICATE_INFO cert_info,
          ServerOutputDelegate server_output_delegate)
         : base(file_name, description, cmd_line, cert_info, LOADER_FILE_TYPE.DOTNET, server_output_delegate)
        {
              m_lm =  null;

        }

        // constructor
        public LOADER_DOTNET(
          string file_name,
          string cmd_line,
          MODULE_CERTIFICATE_INFO cert_info,
          ServerOutputDelegate server_output_delegate)
         : base(file_name, string.Empty, cmd_line, cert_info, LOADER_FILE_TYPE.DOTNET, server_output_delegate)
        {
              m_lm =  null;

        }

        override public bool load_library()
        {
            try
            {

                m_lm = new DOTNET_LOADER_MODULE();

                // Sets the process-wide current directory to the module's folder before loading;
                // it is not restored afterwards, so later relative paths anywhere in the process
                // resolve from there.
                System.IO.Directory.SetCurrentDirectory(
                   System.IO.Path.GetDirectoryName(m_file_name));

                // A false result with no LoadException means the assembly loaded but its entry
                // class or method was not found, and last_error_str explains why. If LoadFrom
                // itself threw, that exception is rethrown so the catches below format it.
                if (m_lm.load(m_file_name) == true)
                {
                    return true;
                }

                if (m_lm.LoadException == null)
                {
                    m_output.Append(m_lm.last_error_str);
                    return false;
                }

                throw (m_lm.LoadException);
            }
            catch (ReflectionTypeLoadException RTLe)
            {
                // For type-load failures, every inner loader exception's message is appended one
                // after another.
                foreach (Exception exep_Sub in RTLe.LoaderExceptions)
                {
                    m_output.Append(("LoaderException: " + exep_Sub.Message.ToString()));
                }
            }
            catch (Exception e)
            {
                m_output.Append(e.Message);
            }
            return false;
        }

        override public void free_library()
        {
            // Does nothing when nothing is loaded, so repeated calls after the first have no
            // effect.
            if (m_lm != null)
             { 
               m_lm.unload();
                 m_lm =  null;
             }
        }

        override public FB_ERROR init_overlay(string cmd_line)
        {
            // Needs a successful load_library first: with m_lm null, the NullReferenceException
            // lands in the general catch and a dummy error is returned.
            FB_ERROR   fb_err;

            try
            {
                // Both delegates are set before the call so the module can send output during
                // init_overlay through LOADER_INTERFACE.loader_output.
                m_lm.server_output_delegate = m_server_output_delegate;

                    m_lm.module_output_delegate = new ModuleOutputDelegate(loader_module_display_proc);

                    // The entry method gets this DOTNET_LOADER_MODULE and the command line;
                    // modules pass that object back as 'lm' in their LOADER_INTERFACE calls.
                    fb_err = (FB_ERROR)
                        m_lm.init_overlay_method.Invoke(
                            m_lm.init_overlay_obj, new Object[2] { m_lm, cmd_line }
                            );
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the module comes back as a plain Exception that holds
                // its site, source, message and stack. Callers in LOADER_INTERFACE catch it.
                throw new Exception(format_invocation_exception_error(e.InnerException));
            }
            catch (Exception e)
            {
                m_output.Append(e.ToString());
                // Other failures are written to m_output, and an FB_ERROR built from the dummy
                // maximum values is returned in place of the module's result.
                return new FB_ERROR(DUMMY_UINT_ENUM.DUMMY_UINT_ENUM_MAX, DUMMY_UINT_ENUM.DUMMY_UINT_ENUM_MAX);
            }

            return fb_err;
        } // end FB_ERROR init_overlay( string cmd_line )

        public void update_service_state(uint handle, uint service_state)
        {
        }
    } // end internal class LOADER_DOTNET : LOADER_MODULE_INTERFACE



    //
    // Description: Functions that can be called by managed code to send output messages and
    //              to load and unload modules.
    //
    public class LOADER_INTERFACE
    {
        /// <summary>
        /// The registry is two parallel arrays, where name i belongs to interface i. Each add or
        /// remove swaps in new arrays instead of changing them in place.
        /// </summary>
        static String[] method_name_array = new String[0];
        static MODULE_INTERFACE[] method_info_array = new MODULE_INTERFACE[0];
        /// <summary>
        /// Holds only the interfaces that have a path comparer, in registration order. It is also
        /// the lock object for every read and write of the registry.
        /// </summary>
        static System.Collections.Generic.LinkedList<MODULE_INTERFACE> pather_compare_list = new System.Collections.Generic.LinkedList<MODULE_INTERFACE>();

        public static void loader_output(
            object lm, 		//Really a DOTNET_LOADER_MODULE
            UInt32 message_type,
            String message,
            UInt32 param
            )
        {
            ((DOTNET_LOADER_MODULE)lm).module_output_delegate(
                message_type,
                message,
                param
                );
        }

        //Alternate form
        public static void loader_output(
            object lm, 		//Really a DOTNET_LOADER_MODULE
            UInt32  message_type,
            FB_ERROR fb_err,
            UInt32 param
            )
        {
            // Builds the text from the error message, then the detailed message if it has one.
            // Numbers other than 0 and 1 add a blank line and the hex value, such as 0x00000005. A
            // null error sends an empty message.
            StringBuilder message = new StringBuilder();

            if (fb_err != null)
            {
                message.AppendLine(fb_err.error_message);

                if (!String.IsNullOrEmpty(fb_err.detailed_error_message))
                {
                    message.AppendLine(fb_err.detailed_error_message);
                }

                if (fb_err.error_number != 0 &&
                    fb_err.error_number != 1)
                {
                    message.AppendLine();
                    message.Append("0x");
                    message.AppendLine(fb_err.error_number.ToString("X8"));
                }
            }
            loader_output(lm , message_type, message.ToString(), param);
        }

        //
        // Description: Functions that can be called by managed code to register and 
        //              unregister a function - using the LOADER_API interface calls.
        //
        public static UInt32 register_module_interface(
            object lm, //DOTNET_LOADER_MODULE
            String method_name
            )
        {
            // Registers with no comparer and no flags, so the method can be found by name but
            // never by path.
            return register_module_interface(lm , null, 0, method_name);
        }
        public static UInt32 register_module_interface(
            object lm, //DOTNET_LOADER_MODULE
            MODULE_INTERFACE.PATH_COMPARER path_comparer, 
            MODULE_INTERFACE.API_FLAGS api_flags, 
            String method_name
            )
        {
            MethodInfo method_info;
            // Result codes: 1 when the calling module's entry class has no public method of that
            // name, 2 when the name is already registered, 0 on success.
            UInt32 err = 0;

            method_info = ((DOTNET_LOADER_MODULE)lm).get_init_overlay_MethodInfo(method_name);
            if (method_info == null)
            {
                err = 1;
            }
            else
            {
                lock (pather_compare_list)
                {
                    if (Array.IndexOf(method_name_array, method_name) >= 0)
                    {
                        err = 2;
                    }
                    else
                    {
                        // The target is the calling module's entry object, so call() later invokes
                        // the method on that same instance.
                        add(
                            method_name,
                            new MODULE_INTERFACE(((DOTNET_LOADER_MODULE)lm).init_overlay_obj, method_info, path_comparer, api_flags, method_name)
                        );
                    }
                }
            }
            return err;
        }
        public static UInt32 unregister_module_interface(
            object lm, //DOTNET_LOADER_MODULE
            String method_name
            )
        {
            UInt32 err;

            lock (pather_compare_list)
            {
                // 0 when the name was registered and is now removed, 2 when it was not registered.
                err = (uint)(remove(method_name) ? 0 : 2);
            }

            return err;
        }
        //
        // Description: Functions that can be called by managed code to get and call a 
        //              registered function - using the LOADER_API interface calls.
        //
        public static MODULE_INTERFACE get_module_interface(
            String target_name
            )
        {
            Int32 index;
            MODULE_INTERFACE mi;

            lock (pather_compare_list)
            {
                index = Array.IndexOf(method_name_array, target_name);
                // A name that is not registered gives null.
                mi = index >= 0 ? method_info_array[index] : null;
            }

            return mi;
        }
        public static MODULE_INTERFACE get_module_interface_by_path(
            String target_path,
            MODULE_INTERFACE.API_FLAGS api_flags
            )
        {
            System.Collections.Generic.LinkedListNode<MODULE_INTERFACE> node;
            MODULE_INTERFACE mi;

            lock (pather_compare_list)
            {
                for (node = pather_compare_list.First; node != null; node = node.Next)
                {
                    mi = node.Value;
                    // The first interface, in registration order, wins if its flags share a bit
                    // with api_flags and its comparer accepts the path; for example,
                    // HTTP_GET|HTTP_POST matches a request for HTTP_POST. The comparer runs while
                    // the registry lock is held.
                    if ((mi.m_api_flags & api_flags) != 0 && mi.m_path_comparer(target_path))
                    {
                        return mi;
                    }
                }
            }
            return null;
        }
        public static Object call_module_interface(
            String method_name,
            Object input
            )
        {
            MODULE_INTERFACE mi = get_module_interface(method_name);

            if (mi != null)
            {
                // The call runs outside the lock. A null result can mean the name is not
                // registered, the call failed (see last_error_str), or the method returned null.
                return mi.call(input);
            }
            return null;
        }
        public static String[] get_module_interface_list()
        {
            String[] result;

            lock (pather_compare_list)
            {
                // A copy is returned so callers can't change the registry array.
                result = new System.Collections.Generic.List<String>(method_name_array).ToArray();
            }

            return result;
        }

		
		/// <summary>
		/// Copies the two arrays into lists for one edit and back into new arrays; add and remove
		/// use it while their callers hold the registry lock.
		/// </summary>
		private struct ARRAYS_TO_LISTS
		{
            public System.Collections.Generic.List<String> method_list;
            public System.Collections.Generic.List<MODULE_INTERFACE> mi_list;

			public ARRAYS_TO_LISTS(
				String[] method_array,
				MODULE_INTERFACE[] mi_array
				)
			{
                method_list = new System.Collections.Generic.List<string>(method_array);
                mi_list = new System.Collections.Generic.List<MODULE_INTERFACE>(mi_array);
			}
		
			public void lists_to_arrays(
				out String[] method_array,
				out MODULE_INTERFACE[] mi_array
				)
			{
                method_array = method_list.ToArray();
                mi_array = mi_list.ToArray();
			}
        } // end private struct ARRAYS_TO_LISTS

        private static void add(String method_name, MODULE_INTERFACE mi)
        {
            // The name and interface are appended at the same index, which keeps the arrays
            // parallel.
            ARRAYS_TO_LISTS atl = new ARRAYS_TO_LISTS(method_name_array, method_info_array);
            atl.method_list.Add(method_name);
            atl.mi_list.Add(mi);
            atl.lists_to_arrays(out method_name_array, out method_info_array);

            if (mi.m_path_comparer != null)
            {
                // The interface's own stored node is linked in, so remove can unlink it directly
                // without a search.
                pather_compare_list.AddLast(mi.node);
            }

        }

        private static Boolean remove(String method_name)
        {
            // Only the first entry with the name is found; registration refuses duplicates, so
            // there is at most one.
            Int32 index = Array.IndexOf(method_name_array, method_name);

            if (index >= 0)
            {
                MODULE_INTERFACE mi = method_info_array[index];

                if (mi.m_path_comparer != null)
                {
                    pather_compare_list.Remove(mi.node);
                }

                ARRAYS_TO_LISTS atl = new ARRAYS_TO_LISTS(method_name_array, method_info_array);
                atl.method_list.RemoveAt(index);
                atl.mi_list.RemoveAt(index);
                atl.lists_to_arrays(out method_name_array, out method_info_array);

                return true;
            }

            return false;
        }

        //
        // Description: Functions that can be called by managed code to load and unload
        //              libraries - using the LOADER_API interface calls.
        //
        public static Object load_library(
                object lm, //DOTNET_LOADER_MODULE
                string file_name,
                string cmd_line
                )
        {
            // these loader_output call are a valid approach

            if (!LOADER_SERVER.file_name_includes_path(file_name))
            {
                // A bare file name is taken relative to the calling module's folder, the
                // module_path set when that module loaded.
                file_name = Path.Combine(((DOTNET_LOADER_MODULE)lm).module_path, file_name);
            }

            LOADER_SERVER.FILE_INFO f_info;

            f_info.file_name             = file_name;
            f_info.cmd_line              = cmd_line;
            // The file name also serves as the description; no certificate and type UNKNOWN go to
            // get_lmi.
            f_info.description           = file_name;
            f_info.certificate           = string.Empty;
            f_info.lft                   = LOADER_FILE_TYPE.UNKNOWN;

            LOADER_MODULE_INTERFACE     lmi =
                LOADER_SERVER.get_lmi(
                            ref f_info,
                            null,
                            ((DOTNET_LOADER_MODULE)lm).server_output_delegate
                            );

            // On a load failure, the module's output goes to the caller's output and null is
            // returned.
            if (lmi.load_library() == false)
            {
                loader_output(
                    lm, //DOTNET_LOADER_MODULE
                    0,
                    lmi.m_output.ToString(),
                    0
                    );
                // Setting Length to 0 empties m_output so the same text is not forwarded again
                // later.
                lmi.m_output.Length = 0;
            }
            else
            {
                try
                {
                    FB_ERROR    fb_err;

                    fb_err = lmi.init_overlay(cmd_line);

                    loader_output(
                        lm, //DOTNET_LOADER_MODULE
                        0,
                        lmi.m_output.ToString(),
                        0
                        );
                    lmi.m_output.Length = 0;


                    // The module object is returned only for a successful-load code. Otherwise, or
                    // when init_overlay throws, the library is freed and null is returned after
                    // the caller has got the output.
                    if (lmi.is_fb_err_successful_load(fb_err))
                    {
                        return lmi;
                    }
                }
                catch (Exception e)
                {
                    loader_output(
                        lm, //DOTNET_LOADER_MODULE
                        0,
                        e.Message,
                        0
                        );
                }

                lmi.free_library();
            }
            return null;
        } // end public static object load_library(...)

        public static bool free_library(
                object lm, //DOTNET_LOADER_MODULE
                object ldr,
                string cmd_line
                )
        {
            // 'lm' is the calling module - eg. proc_sched_thr, proc_mgr_thr, etc.

            try
            {
                // Appends /U as unload_server_exe does, so 'x' becomes 'x /U'; a null cmd_line
                // throws, and the catch reports it.
                if (cmd_line.IndexOf("/U", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (cmd_line.Length > 0)
                    {
                        cmd_line += " ";
                    }
                    cmd_line += "/U";
                }

                // An unload is another init_overlay call that carries /U; the module's output is
                // forwarded, but m_output is not cleared here.
                FB_ERROR fb_err = ((LOADER_MODULE_INTERFACE)ldr).init_overlay(cmd_line);

                loader_output(
                    lm, //DOTNET_LOADER_MODULE
                    0,
                    ((LOADER_MODULE_INTERFACE)ldr).m_output.ToString(),
                    0
                    );

                // An unsuccessful unload code returns false and keeps the library loaded. After an
                // exception, the message is reported and the library is still freed, returning
                // true.
                if (((LOADER_MODULE_INTERFACE)ldr).is_fb_err_successful_unload(fb_err) == false)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                loader_output(
                    lm, //DOTNET_LOADER_MODULE
                    0,
                    e.Message,
                    0
                    );
            }

            ((LOADER_MODULE_INTERFACE)ldr).free_library();
            return true;
        }


		public static string get_module_signon_message( Enum msg_class, Enum msg_number )
        {
			string message_str;
            Object[] value_array;
			FileVersionInfo fv_info;
            Int32 ii;

            try
            {
                // The version parts come from the assembly that called this method, so each module
                // signs on with its own version; any failure gives 0.0.0.0.
                fv_info = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetCallingAssembly().Location);
                value_array = new Object[4] { fv_info.FileMajorPart, 
                                            fv_info.FileMinorPart, 
                                            fv_info.FileBuildPart, 
                                            fv_info.FilePrivatePart };
            }
            catch
            {
                value_array = new Object[4] { 0, 0, 0, 0};
            }

			try
			{
				message_str = FB_MSG.get_brief_msg_string(msg_class, msg_number);
                // Placeholders %1!u! to %4!u! become {0:d} to {3:d} for String.Format, so
                // 'v%1!u!.%2!u!' with version 2.5 gives 'v2.5'. The rewrite runs only when %1!u!
                // is present.
                if (message_str.Contains("%1!u!"))
                {
                    for (ii = 1; ii <= 4; ++ii)
                    {
                        message_str = message_str.Replace("%" + ii + "!u!", "{" + (ii - 1) + ":d}");
                    }
                }

                message_str = String.Format(message_str, value_array);          
            }
			catch
			{
				// A failed lookup or format leaves an empty sign-on line, and the generic
				// FBMSG_PRESS_CTRL_C line is still appended below.
				message_str = "";
			}
			try
			{
				message_str += Environment.NewLine +
							   FB_MSG.get_brief_msg_string( 
										GENERIC_MSG_CLASS.FBMSG_GENERIC_CLASS,
										GENERIC_MSG_NUM.FBMSG_PRESS_CTRL_C ) + Environment.NewLine;
			}
			catch
			{
			}
            return message_str;
        }


    } // end public class LOADER_INTERFACE


    
    /// <summary>
    /// One registered module method: its target object and MethodInfo, called with a single
    /// argument. It also holds an optional path comparer and HTTP method flags, which
    /// get_module_interface_by_path uses.
    /// </summary>
    public class MODULE_INTERFACE
    {

        /// <summary>
        /// Bit flags, so one interface can accept several methods at once: HTTP_GET | HTTP_POST is
        /// 3.
        /// </summary>
        [Flags]
        public enum API_FLAGS : uint
        {
            HTTP_GET         = 1,
            HTTP_POST        = 2,
            HTTP_OPTIONS     = 4,
            HTTP_PUT         = 8,
            HTTP_DELETE      = 0x10,
            HTTP_HEAD        = 0x20
        }

        public delegate bool PATH_COMPARER(String path);

        public PATH_COMPARER m_path_comparer;
        public String m_method_name;
        public API_FLAGS m_api_flags;

        private Object m_constructor_obj;
        private MethodInfo m_method_info;
        private String m_last_error_str;

        /// <summary>
        /// The node is made once in the constructor so the registry can link and unlink this object
        /// in its path list without searching.
        /// </summary>
        public System.Collections.Generic.LinkedListNode<MODULE_INTERFACE> node;

        public MODULE_INTERFACE(
            Object constructor_obj,
            MethodInfo method_info,
            PATH_COMPARER path_comparer,
            API_FLAGS api_flags,
            String method_name
            )
        {
            m_constructor_obj = constructor_obj;
            m_method_info = method_info;
            m_path_comparer = path_comparer;
            m_api_flags = api_flags;
            m_method_name = method_name;
            m_last_error_str = String.Empty;
            node = new System.Collections.Generic.LinkedListNode<MODULE_INTERFACE>(this);
        }

        public Object call(Object input)
        {
            try
            {
                // The method gets exactly one argument; a method with a different parameter count
                // fails here and null is returned.
                return m_method_info.Invoke(m_constructor_obj, new Object[1] { input });
            }
            catch (TargetInvocationException e)
            {
                Exception ie = e.InnerException;
                // Failures do not propagate: the text is kept for last_error_str and null is
                // returned. A later successful call does not clear that text.
                m_last_error_str = ie.TargetSite + ": " + ie.Source + ", " + ie.Message;
            }
            catch (Exception e)
            {
                m_last_error_str = e.Message;
            }

            return null;
        }

        public String last_error_str
        {
            get
            {
                return m_last_error_str;
            }
        }

    }


    //
    // Description: Functions that can be called by managed code to send output messages and
    //              to load and unload modules.
    //
    internal class DOTNET_LOADER_MODULE
    {
        //Variables
        public System.Exception   LoadException;

        /// <summary>
        /// The entry class is the first class whose upper-cased name contains this text. The
        /// default constructor looks for INIT_OVERLAY with the entry method init_overlay.
        /// </summary>
        string main_class_str;
        string main_entry_point_str;

        public System.Reflection.Assembly   assembly;
        public System.Type init_overlay_class;
        public object      init_overlay_obj;
        public MethodInfo  init_overlay_method;

        public ModuleOutputDelegate module_output_delegate;
        public ServerOutputDelegate server_output_delegate;

        public string       module_path;
        public string       last_error_str;

        //Constructors
        public DOTNET_LOADER_MODULE()
        {
            // Puts the reflection fields into their empty state before use.
            unload();

            main_class_str = "INIT_OVERLAY";
            main_entry_point_str = "init_overlay";
        }

        public DOTNET_LOADER_MODULE(string main_class,
        string main_entry_point)
        {
            unload();

            // Upper-cased to match the upper-cased type names searched in load_with_assembly_set;
            // the method name keeps its case and is matched exactly.
            main_class_str = main_class.ToUpper();
            main_entry_point_str = main_entry_point;
        }

        //
        // Functions
        //
        public bool load(string file_name)
        {
            try
            {
                // If LoadFrom fails, the exception is kept in LoadException for LOADER_DOTNET to
                // rethrow. Only the module named after the assembly plus .dll is searched, so
                // assembly 'Foo' must have a module 'Foo.dll'.
                assembly = System.Reflection.Assembly.LoadFrom(file_name);
                return load_with_assembly_set(file_name, assembly.GetName().Name + ".dll");
            }
            catch (Exception exep)
            {
                LoadException = exep;
                last_error_str = exep.Message;
            }
            return false;
        }

        internal bool load_exe(System.Reflection.Assembly calling_assembly)
        {
            try
            {
                assembly = calling_assembly;
                // For an executable, the main module is looked up as the name plus .exe; failures
                // here only set last_error_str.
                return load_with_assembly_set(calling_assembly.Location, assembly.GetName().Name + ".exe");
            }
            catch (Exception exep)
            {
                last_error_str = exep.Message;
            }
            return false;
        }



        private bool load_with_assembly_set(string file_name, string module_name)
        {
            System.Reflection.Module mm;
            Type[] aa;
            bool done_flag;
            System.IO.FileInfo      f_info;
            ConstructorInfo         mi;

            // GetModule returns null when no module in the assembly has that file name, such as
            // when the file was renamed.
            mm = assembly.GetModule(module_name);
            if (mm == null)
            {
                last_error_str = "Can't locate module '" + module_name + "' in assembly";
            }
            else
            {
                // Iterate through types and search for main class
                aa = mm.GetTypes();
                done_flag = false;
                // Only the first class that matches is tried, because the break ends the search
                // whatever the outcome.
                foreach (Type a in aa)
                {
                    if (a.IsClass && a.Name.ToUpper().IndexOf(main_class_str) != -1)
                    {
                        try
                        {
                            // The class needs a public parameterless constructor; its instance
                            // becomes the target of the entry method and of the module's
                            // registered interfaces.
                            mi = a.GetConstructor(Type.EmptyTypes);
                            if (mi != null)
                            {
                                init_overlay_obj = mi.Invoke(null);
                                if (init_overlay_obj != null)
                                {
                                    init_overlay_class = a;
                                    init_overlay_method = 
                                        get_init_overlay_MethodInfo(main_entry_point_str);

                                    if (init_overlay_method != null)
                                    {
                                        f_info = new System.IO.FileInfo(file_name);

                                        // module_path is the folder of the loaded file;
                                        // LOADER_INTERFACE.load_library resolves bare file names
                                        // against it.
                                        module_path = f_info.Directory.FullName;

                                        return true;
                                    }

                                    last_error_str = "Could not locate " + main_entry_point_str + "() method";
                                }
                                else
                                {
                                    last_error_str = "Could not init " + main_class_str + " constructor";
                                }
                            }
                            else
                            {
                                last_error_str = "Could not locate " + main_class_str + " constructor";
                            }
                            done_flag = true;
                        }
                        catch (Exception exep)
                        {
                            last_error_str = exep.ToString();
                        }
                        break;
                    }
                }
                if (done_flag == false)
                {
                    last_error_str = "Could not locate class containing '" + main_class_str + "' in " + module_name;
                }
            }

            // Every failure path clears the reflection fields so a half-found entry is not left
            // behind.
            unload();
            return false;
        }

        public void unload()
        {
            init_overlay_method = null;
            init_overlay_class = null;
            init_overlay_obj = null;
            assembly = null;
        }

        public System.Reflection.MethodInfo get_init_overlay_MethodInfo(string method_name)
        {
            // Finds public methods only, and throws when init_overlay_class is null, that is,
            // before a successful load or after unload.
            return init_overlay_class.GetMethod(method_name);
        }
    }
}
