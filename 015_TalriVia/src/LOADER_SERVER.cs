/*
 * Hosts a set of Win32 or .NET modules listed in an XML loader config and performs every load or
 * unload on the single thread that runs loader_server. Other threads hand work to that loop
 * through the shared m_active_lmi field: start_module_load or start_module_unload sets it and
 * signals m_load_or_unload_event, the loop runs the module's init_overlay, and it then signals
 * m_loaded_or_unloaded_event for wait_module_load_or_unload. load_loader_config has to fill the
 * module list first, and only after that do the id-based calls find anything. After each state
 * change the server and module status is rewritten into an XML log file next to the config, and
 * optionally into a registry value. Static members publish a callback table and derive the names
 * of cross-process events from a global config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace TalriVia
{
    /// <summary>
    /// The module list and per-module state are guarded by lock(this), and the two
    /// request/completion events serialise work. The loop runs on whichever thread calls
    /// loader_server, and on Windows that thread also pumps window messages.
    /// </summary>
    public class LOADER_SERVER
    {
        /// <summary>
        /// Only the first instance constructed is recorded in the static ldr_server, and later
        /// instances leave it unchanged. The shared-memory implementation is chosen by whether the
        /// Mono runtime is present.
        /// </summary>
        public LOADER_SERVER()
        {
            if (LOADER_SERVER.ldr_server == null)
                LOADER_SERVER.ldr_server = this;

            if (FB_PORTABLE.Mono_Runtime != null)
                this.m_shared_mem = new MONO_LOADER_SHARED_MEM();
            else
                this.m_shared_mem = new WIN32_LOADER_SHARED_MEM();
        }

        public delegate IntPtr CASExportFile(IntPtr input_tl);

        public delegate uint GetFBMsgType(uint error_code);

        /// <summary>
        /// The time zone id arrives as an ANSI (LPStr) string.
        /// </summary>
        public delegate long GET_CURRENT_FILETIME_FOR_TIMEZONE_CALLBACK([In, MarshalAs(UnmanagedType.LPStr)] string timezone_id_str);

        /// <summary>
        /// Sequential layout keeps the instance fields in declaration order: version first, then
        /// the three delegates. A static field takes no space in a struct's layout, so
        /// static_cas_export_file is not part of it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AUX_LOADER_FUNCTIONS
        {
            public int version;
            public GetFBMsgType get_fb_send_error_type;
            public CASExportFile cas_export_file;
            /// <summary>
            /// cas_export_file_implementation forwards every call to this static delegate, so
            /// cas_export_file does whatever is stored here at call time.
            /// </summary>
            public static CASExportFile static_cas_export_file;
            public GET_CURRENT_FILETIME_FOR_TIMEZONE_CALLBACK get_current_filetime_for_timezone;
        }
        /// <summary>
        /// Filled once by the static constructor, before any instance or static member of the class
        /// is used.
        /// </summary>
        internal static AUX_LOADER_FUNCTIONS aux_loader_functions;

        /// <summary>
        /// The Win32 call returns 0 or 1 for whichever handle was signalled, 2 (nCount) when window
        /// input is available, and WAIT_TIMEOUT (258) on timeout. The handles are passed through a
        /// by-ref struct that lays them out like an array.
        /// </summary>
        [DllImport("User32", SetLastError = true)]
        static extern int MsgWaitForMultipleObjectsEx(uint nCount, ref MY_HANDLE_ARRAY pHandles, uint dwMilliseconds, uint dwWakeMask, uint dwFlags);
        /// <summary>
        /// Together with MWMO_INPUTAVAILABLE, the wait returns for any queued input, including
        /// input that was already in the queue before the wait began.
        /// </summary>
        private const uint QS_ALLINPUT = 0xFF;
        private const uint MWMO_INPUTAVAILABLE = 4;
        /// <summary>
        /// Two consecutive IntPtr fields give the same memory shape as a two-element HANDLE array,
        /// which is what MsgWaitForMultipleObjectsEx expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MY_HANDLE_ARRAY
        {
            public IntPtr h0;
            public IntPtr h1;
        };

        /// <summary>
        /// Guards the process-wide synchronizer fields and the lazily computed event names.
        /// </summary>
        private static readonly object lock_obj = new object();
        /// <summary>
        /// The synchronizer module is loaded at most once per process and is shared by every
        /// LOADER_SERVER instance.
        /// </summary>
        private static DOTNET_LOADER_MODULE ldr_sync_module = null;
        private static LOADER_SYNCHRONIZE ldr_sync_api = null;

        static LOADER_SERVER()
        {
            aux_loader_functions.version = 3;
            // Each delegate is kept in a static field, so it stays reachable for as long as the
            // class is loaded.
            aux_loader_functions.get_fb_send_error_type = new GetFBMsgType(get_fb_send_error_type_implementation);
            aux_loader_functions.cas_export_file = new CASExportFile(cas_export_file_implementation);
            aux_loader_functions.get_current_filetime_for_timezone = new GET_CURRENT_FILETIME_FOR_TIMEZONE_CALLBACK(get_current_filetime_for_timezone);
        }
        private static uint get_fb_send_error_type_implementation(uint error_code)
        {
            return (uint)FB_MSG.get_send_error_type(error_code); // wrap enum
        }
        private static IntPtr cas_export_file_implementation(IntPtr input_tl)
        {
            return LOADER_SERVER.AUX_LOADER_FUNCTIONS.static_cas_export_file(input_tl);
        }
        /// <summary>
        /// A '*' in the id expands to " Standard Time", so "Pacific*" becomes "Pacific Standard
        /// Time". The current local time is converted to that zone and then marked as UTC so that
        /// ToFileTime does not shift it again. The FILETIME returned is therefore the zone's
        /// wall-clock time. An unknown id, a null argument or any other failure returns 0.
        /// </summary>
        private static long get_current_filetime_for_timezone([In, MarshalAs(UnmanagedType.LPStr)] string timezone_id_str)
        {
            try
            {
                timezone_id_str = timezone_id_str.Replace("*", " Standard Time");
                TimeZoneInfo tz_info = TimeZoneInfo.FindSystemTimeZoneById(timezone_id_str);
                DateTime tz_now = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, tz_info);
                return DateTime.SpecifyKind(tz_now, DateTimeKind.Utc).ToFileTime();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Used only for the optional pre-load libraries in loader_server, which are freed there in
        /// reverse order.
        /// </summary>
        [DllImport("kernel32")]
        static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Set while a load or unload request is pending or running, and reset by the server loop
        /// when it finishes. Its being set is what makes the start methods answer "Busy".
        /// </summary>
        ManualResetEvent m_load_or_unload_event = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so each completion releases one waiter in wait_module_load_or_unload.
        /// </summary>
        AutoResetEvent m_loaded_or_unloaded_event = new AutoResetEvent(false);
        /// <summary>
        /// Kept in config order. Module ids are looked up by a linear scan, and shutdown unloads
        /// modules from the end of the list backwards.
        /// </summary>
        List<LOADER_MODULE_INTERFACE> m_module_array = new List<LOADER_MODULE_INTERFACE>();
        /// <summary>
        /// Set once the loop is ready. It is also set when loader_server exits early, so a thread
        /// waiting on it is not left blocked.
        /// </summary>
        public ManualResetEvent m_startup_event = new ManualResetEvent(false);
        /// <summary>
        /// Ends the server loop. It also releases any thread blocked in wait_module_load_or_unload.
        /// </summary>
        public ManualResetEvent m_server_shutdown_event = new ManualResetEvent(false);
        private LOADER_SHARED_MEM m_shared_mem;
        public string ServiceName = String.Empty;
        public string ProductId = String.Empty;
        public DateTime eval_expiration_date = DateTime.MaxValue;
        /// <summary>
        /// The module of the current request. It is written under lock(this) by the start methods
        /// and read by the server loop after m_load_or_unload_event fires.
        /// </summary>
        private LOADER_MODULE_INTERFACE m_active_lmi;
        /// <summary>
        /// Together with m_unload_failed, this is emitted as a LoadFailed/UnloadFailed tag in the
        /// log.
        /// </summary>
        private bool m_load_failed = false;
        private bool m_unload_failed = false;
        /// <summary>
        /// Emitted as the Status tag. It is set through set_loader_state or when the evaluation
        /// period ends.
        /// </summary>
        private string m_fatal_status_str;
        private string m_last_error_str;
        internal LOADER_SERVER_STATE m_loader_state;
        /// <summary>
        /// Filled by load_loader_config from the ';'-separated LoadLibrary element. loader_server
        /// loads these libraries only if the config was read before it was called.
        /// </summary>
        private string[] m_pre_load_library_names;
        public string m_loader_log_file_name;
        /// <summary>
        /// A named, manual-reset event created by loader_server and set when the loop and the
        /// shutdown unload are done. Other processes can open it by name.
        /// </summary>
        public EventWaitHandle m_do_unload_event = null;
        public bool LoadAsApplication = false;

        /// <summary>
        /// Registry location for the numeric EXPORT_STATE, taken from the RegState element. The
        /// root key stays null when the config has no RegState, and then no registry write happens.
        /// </summary>
        public string reg_state_path;
        public string reg_state_value;
        public RegistryKey reg_state_root_key = null;

        /// <summary>
        /// Registers a new module from explicit file data and queues its load without waiting. It
        /// returns the new module id, or 0 when the loader is busy or an error occurs; on 0 it
        /// marks the server load as failed and rewrites the log.
        /// </summary>
        public int start_module_load(string file_name, string description, string cmd_line, string certificate, LOADER_FILE_TYPE lft, out bool load_was_started)
        {
            FILE_INFO fi;
            fi.file_name = file_name;
            fi.description = description;
            fi.cmd_line = cmd_line;
            fi.certificate = certificate;
            fi.lft = lft;

            int result = start_module_load(ref fi, null, out load_was_started);

            if (result == 0)
            {
                m_load_failed = true;
                update_loader_log();
            }
            return result;
        }

        /// <summary>
        /// Queues a reload of a module that is already in the list. Only lft is filled in
        /// FILE_INFO, because the other fields are used only when a new module is created. Locking
        /// this again inside the private overload is fine, because Monitor locks are reentrant.
        /// </summary>
        public int start_module_load(int module_id, out bool load_was_started)
        {
            lock (this)
            {
                LOADER_MODULE_INTERFACE lmi = get_lmi(module_id);
                if (lmi != null)
                {
                    FILE_INFO fi = new FILE_INFO();
                    fi.lft = lmi.m_loader_file_type;

                    int result = start_module_load(ref fi, lmi, out load_was_started);

                    if (result != 0)
                        return result;                
                }
                // Reached when the id is unknown or the request was not started, for example
                // because the loader is busy or the module is already Loaded.
                load_was_started = false;
                m_load_failed = true;
                update_loader_log();
            }
            return 0;
        }

        /// <summary>
        /// Returns the module id only when a load was actually queued. A busy loader, a module that
        /// is already Loaded, or an exception all give 0. The first WaitOne(0) is a lock-free busy
        /// test. The second test inside the lock catches another thread that queued a request in
        /// between.
        /// </summary>
        private int start_module_load(ref FILE_INFO fi, LOADER_MODULE_INTERFACE lmi, out bool load_was_started)
        {
            load_was_started = false;
            try
            {
                if (m_load_or_unload_event.WaitOne(0, false))
                {
                    m_last_error_str = "Busy";
                }
                else
                {
                    lock (this)
                    {
                        if (m_load_or_unload_event.WaitOne(0, false))
                        {
                            m_last_error_str = "Busy";
                            return 0;
                        }
                        // A module created here is appended to m_module_array before its state is
                        // checked, so it stays in the list even if no load is queued.
                        if (lmi == null)
                            lmi = add_new_module(ref fi);

                        if (lmi.m_state != LOADER_MODULE_STATE.Loaded)
                        {
                            lmi.m_state = LOADER_MODULE_STATE.Loading;
                            m_active_lmi = lmi;
                            // Clears any completion left over from an earlier request that nobody
                            // waited on. Without this, a waiter could wake immediately and read
                            // the module's old state.
                            m_loaded_or_unloaded_event.Reset();
                            // Wakes the server loop and, from this point, makes other start calls
                            // report "Busy".
                            m_load_or_unload_event.Set();
                            load_was_started = true;
                            return lmi.m_module_id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_last_error_str = ex.ToString();
            }
            return 0;
        }

        /// <summary>
        /// The blocking form: it queues the load and waits for the server loop to finish it.
        /// </summary>
        public int module_load(string file_name, string description, string cmd_line, string certificate, LOADER_FILE_TYPE lft)
        {
            return module_load(file_name, description, cmd_line, certificate, lft, null);
        }

        /// <summary>
        /// Reloads an existing module by id and blocks until done. It returns the id on success, or
        /// 0 (and sets the load-failed flag) if the id is unknown or the load did not end Loaded.
        /// </summary>
        public int module_load(int module_id)
        {
            LOADER_MODULE_INTERFACE lmi = get_lmi(module_id);
            int result = 0;
            if (lmi != null)
            {
                result = module_load(null, null, null, null, lmi.m_loader_file_type, lmi);
            }
            if (result == 0)
            {
                m_load_failed = true;
            }
            return result;
        }

        /// <summary>
        /// Success means the module's state reads Loaded after the completion event or the shutdown
        /// event fires. It returns the module id, or 0 otherwise.
        /// </summary>
        private int module_load(string file_name, string description, string cmd_line, string certificate, LOADER_FILE_TYPE lft, LOADER_MODULE_INTERFACE lmi)
        {
            bool load_was_started;
            FILE_INFO fi;
            fi.file_name = file_name;
            fi.description = description;
            fi.cmd_line = cmd_line;
            fi.certificate = certificate;
            fi.lft = lft;

            int module_id = start_module_load(ref fi, lmi, out load_was_started);

            if (module_id != 0)
            {
                if (!load_was_started || wait_module_load_or_unload(module_id, LOADER_MODULE_STATE.Loaded))
                    return module_id;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the module list from the config and then loads the modules one by one in config
        /// order. It stops at the first failure, and modules loaded before it stay loaded. The
        /// server state becomes Loaded if at least one module loaded. Exceptions are swallowed, so
        /// callers learn the outcome only from the log and state.
        /// </summary>
        public void module_load_all(string cfg_file_name, string common_cmd_line)
        {
            try
            {
                m_load_failed = false;
                load_loader_config(cfg_file_name, common_cmd_line);
                LOADER_MODULE_INTERFACE[] lmi_array;

                lock (this)
                    lmi_array = m_module_array.ToArray();

                bool load_done = false;
                foreach (LOADER_MODULE_INTERFACE lmi in lmi_array)
                {
                    // LOADER_FILE_TYPE.UNKNOWN has no effect here, because fi is consulted only
                    // when no existing module is passed in.
                    if (module_load(null, null, null, null, LOADER_FILE_TYPE.UNKNOWN, lmi) == 0)
                    {
                        break;
                    }
                    load_done = true;
                }
                if (load_done)
                    m_loader_state = LOADER_SERVER_STATE.Loaded;

                update_loader_log();
            }
            catch
            {}
        }

        /// <summary>
        /// Returns true whenever the id exists, even if the module was not Loaded and nothing was
        /// queued. It returns false if the loader is busy, the id is unknown, or an exception
        /// occurs. "/U" is appended unless the line already contains it in any case: "" becomes
        /// "/U" and "-q" becomes "-q /U".
        /// </summary>
        public bool start_module_unload(int module_id, string cmd_line, out bool unload_was_started)
        {
            unload_was_started = false;
            try
            {
                if (m_load_or_unload_event.WaitOne(0, false))
                {
                    m_last_error_str = "Busy";
                }
                else
                {
                    lock (this)
                    {
                        m_active_lmi = null;
                        LOADER_MODULE_INTERFACE lmi = get_lmi(module_id);
                        if (lmi != null)
                        {
                            if (lmi.m_state == LOADER_MODULE_STATE.Loaded)
                            {
                                if (cmd_line.IndexOf("/U", StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    if (cmd_line.Length > 0)
                                        cmd_line += " ";
                                    cmd_line += "/U";
                                }
                                // The server loop passes m_cmd_line to init_overlay, so the unload
                                // request travels to the module through this field.
                                lmi.m_cmd_line = cmd_line;
                                lmi.m_state = LOADER_MODULE_STATE.Unloading;
                                m_active_lmi = lmi;
                                m_loaded_or_unloaded_event.Reset();
                                m_load_or_unload_event.Set();
                                unload_was_started = true;
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_last_error_str = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// True if the unload completed or the module was not loaded. Any other outcome sets
        /// m_unload_failed.
        /// </summary>
        public bool module_unload(int module, string cmd_line)
        {
            bool unload_was_started;

            if (start_module_unload(module, cmd_line, out unload_was_started))
            {
                if (!unload_was_started || wait_module_load_or_unload(module, LOADER_MODULE_STATE.Unloaded))
                    return true;
            }
            m_unload_failed = true;
            return false;
        }

        /// <summary>
        /// Unloads in reverse list order, so modules loaded later go first. At the first failure it
        /// stops, puts the server state back to Loaded and rewrites the log. An empty list counts
        /// as success.
        /// </summary>
        public bool module_unload_all()
        {
            m_unload_failed = false;
            int[] module_id_array = get_module_id_array();
            if (module_id_array.Length > 0)
            {
                Array.Reverse(module_id_array);
                foreach (int module_id in module_id_array)
                {
                    if (!module_unload(module_id, ""))
                    {
                        m_loader_state = LOADER_SERVER_STATE.Loaded;
                        update_loader_log();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Waits with no timeout, and the result is judged only by the module's state afterwards.
        /// If shutdown fires first, a request that never ran reads as failed.
        /// </summary>
        private bool wait_module_load_or_unload(int module, LOADER_MODULE_STATE success_state)
        {
            WaitHandle[] wait_handle_array = {
                m_loaded_or_unloaded_event,
                m_server_shutdown_event
            };
            WaitHandle.WaitAny(wait_handle_array);

            return get_module_state(module) == success_state;
        }

        /// <summary>
        /// Sets the server state and status text together and publishes them at once.
        /// </summary>
        public void set_loader_state(LOADER_SERVER_STATE state, string status_txt)
        {
            m_loader_state = state;
            m_fatal_status_str = status_txt;
            update_loader_log();
        }

        /// <summary>
        /// Builds the ModuleInfo section for all modules, because module id 0 means all. The server
        /// state is mapped to EXPORT_STATE: Loaded becomes FailedLoad if any module carries a load
        /// or unload failure flag. States not listed stay NotLoaded. Any exception returns false.
        /// </summary>
        private bool update_loader_log()
        {
            try
            {
                XML_TEXT_TAGLIST module_info_tl = new XML_TEXT_TAGLIST(4 * 1024, null);
                module_info_tl.BeginSection("ModuleInfo");
                get_module_info(module_info_tl, 0);
                module_info_tl.EndSection();
                EXPORT_STATE export_state = EXPORT_STATE.NotLoaded;
                switch (m_loader_state)
                {
                case LOADER_SERVER_STATE.Loaded:
                    export_state = EXPORT_STATE.Loaded;
                    lock (this)
                    {
                        foreach (LOADER_MODULE_INTERFACE lmi in m_module_array)
                        {
                            if (lmi.m_module_load_failed || lmi.m_module_unload_failed)
                            {
                                export_state = EXPORT_STATE.FailedLoad;
                                break;
                            }
                        }
                    }
                    break;
                case LOADER_SERVER_STATE.Loading:       export_state = EXPORT_STATE.Loading; break;
                case LOADER_SERVER_STATE.Unloading:     export_state = EXPORT_STATE.Unloading; break;
                }
                return export_loader_log(module_info_tl, m_loader_log_file_name, export_state);
            }
            catch
            {}
            return false;
        }

        /// <summary>
        /// The numeric values are what reaches the registry, as a DWORD. Loading is 2, Unloading 3
        /// and Loaded 4 through implicit numbering.
        /// </summary>
        internal enum EXPORT_STATE {
            NotLoaded = 1,
            Loading,
            Unloading,
            Loaded,
            FailedLoad = 7
        };

        /// <summary>
        /// The registry write is best effort. If the subkey is missing, OpenSubKey returns null and
        /// the resulting exception is swallowed. The function returns true once the log file could
        /// be opened and locked, even if writing it then failed.
        /// </summary>
        internal bool export_loader_log(XML_TEXT_TAGLIST module_info_tl, string log_file_name, EXPORT_STATE export_state)
        {
            if (this.reg_state_root_key != null)
            {
                try
                {
                    using (RegistryKey key = this.reg_state_root_key.OpenSubKey(this.reg_state_path, true))
                    {
                        key.SetValue(this.reg_state_value, (int)export_state);
                    }
                }
                catch {}
            }

            try
            {
                FileStream info_f = open_and_lock_log_file(log_file_name, false);
                if (info_f != null)
                {
                    try
                    {
                        module_info_tl.WriteTo(info_f);
                        // The log is rewritten from offset 0. Truncating to the current position
                        // stops a shorter log from keeping the tail of a longer earlier one.
                        info_f.SetLength(info_f.Position);
                        info_f.Unlock(0, 1);
                    }
                    catch
                    {}
                    info_f.Close();
                    return true;
                }
            }
            catch
            {}
            return false;
        }

        /// <summary>
        /// Locks byte 0 as a cross-process guard around log reads and writes. If opening the file
        /// throws, it gives up at once and returns null. If the open succeeds but the lock is held
        /// elsewhere, it retries up to 20 times, sleeping 100 ms between tries (about 1.9 s), then
        /// closes the stream and returns null. On success the caller owns the stream and must
        /// unlock and close it.
        /// </summary>
        internal FileStream open_and_lock_log_file(string file_name, bool read_only)
        {
            FileStream info_f = null;
            int cnt = 0;
            do
            {
                try
                {
                    if (info_f == null)
                    {
                        if (read_only)
                            info_f = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.Read);
                        else
                            info_f = new FileStream(file_name, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                    info_f.Lock(0, 1);
                    return info_f;
                }
                catch
                {
                    if (info_f == null)
                        break;
                }
                if (++cnt >= 20)
                {
                    if (info_f == null)
                        break;
                    info_f.Close();
                    break;
                }
                Thread.Sleep(100);
            } while (true);

            return null;
        }

        /// <summary>
        /// Static, so the most recent config path given to any loader_server call is visible
        /// process-wide.
        /// </summary>
        public static string config_filename = null;

        /// <summary>
        /// Runs the server until shutdown or the end of the evaluation period: it creates the
        /// shared memory and the named unload event, writes the first log, then serves requests one
        /// at a time. After the loop it unloads whatever is still loaded and releases resources.
        /// The method blocks for the whole life of the server.
        /// </summary>
        public void loader_server(string loader_config_full_name, string name_if_service)
        {
            List<IntPtr> dll_list = null;
            config_filename = loader_config_full_name;
            // Libraries that fail to load are skipped silently. Successful handles are kept so
            // they can be freed at the end.
            if (m_pre_load_library_names != null)
            {
                foreach (string pre_load_library_name in m_pre_load_library_names)
                {
                    IntPtr dll_h = LoadLibrary(pre_load_library_name);
                    if (dll_h != IntPtr.Zero)
                    {
                        if (dll_list == null)
                            dll_list = new List<IntPtr>();
                        dll_list.Add(dll_h);
                    }
                }
            }
            try
            {
                LOADER_OBJ_NAMES obj_names = new LOADER_OBJ_NAMES(loader_config_full_name);
                WaitHandle[] wait_handle_array;
                MY_HANDLE_ARRAY my_handle_array;
                // Outside Mono, the native wait is used so that window messages are pumped while
                // waiting; Mono uses the managed WaitAny on the same two events.
                if (FB_PORTABLE.Mono_Runtime == null)
                {
                    wait_handle_array = null;
                    // The raw handles stay valid because both events are fields of this object and
                    // outlive the loop.
                    my_handle_array.h0 = m_load_or_unload_event.SafeWaitHandle.DangerousGetHandle();
                    my_handle_array.h1 = m_server_shutdown_event.SafeWaitHandle.DangerousGetHandle();
                }
                else
                {
                    wait_handle_array = new WaitHandle[]{
                        m_load_or_unload_event,
                        m_server_shutdown_event
                    };
                    my_handle_array = new MY_HANDLE_ARRAY(); // NOTE: this isn't used, only wait_handle_array is used
                }

                m_shared_mem.create(obj_names.shared_mem_name, name_if_service);

                bool created;
                // The ACL grants Everyone full control, so processes under other accounts can open
                // the event. It starts unsignalled.
                m_do_unload_event = new EventWaitHandle(false, EventResetMode.ManualReset, obj_names.unload_event_name, out created, get_Everyone_FullControl_security());

                // For example, "C:\cfg\app.xml" gives "C:\cfg\app.log.xml".
                m_loader_log_file_name = cvt_loader_cfg_name_to_log_name(loader_config_full_name);
                // The request loop runs only if the first log write succeeds. Otherwise control
                // goes straight to cleanup, and the startup event is still set further down.
                if (update_loader_log())
                {
                    m_startup_event.Set();
                    int ret;
                    do
                    {
                        try
                        {
                            if (FB_PORTABLE.Mono_Runtime == null)
                                ret = MsgWaitForMultipleObjectsEx(2, ref my_handle_array, 12 * 60 * 60 * 1000, QS_ALLINPUT, MWMO_INPUTAVAILABLE);
                            else                            
                                ret = WaitHandle.WaitAny(wait_handle_array, 12 * 60 * 60 * 1000, false);

                            // Any result other than 0 or 1 (input, timeout, failure) falls through
                            // to the expiration check and then to the continue below.
                            if (ret == 1) // signaled due to m_server_shutdown_event
                                break;

                            // Once the evaluation period ends, a Loading request is marked
                            // Unloaded so its waiter sees failure. Setting the shutdown event
                            // releases any waiters, and the break leads to the shutdown unload.
                            if (DateTime.Now >= eval_expiration_date)
                            {
                                try
                                {
                                    string module_path = Path.Combine(System.Windows.Forms.Application.StartupPath, "LoaderConsoleRes.dll");
                                    Assembly resources = Assembly.LoadFile(module_path);
                                    ResourceManager resource_manager = new ResourceManager("LoaderConsole_Strings", resources);
                                    m_fatal_status_str = FB_MSG.read_and_deserialize_msg(resource_manager, "EvaluationPeriodOver").brief_str;
                                }
                                catch
                                {
                                    m_fatal_status_str = "The evaluation period is over";
                                }

                                if (m_active_lmi != null && m_active_lmi.m_state == LOADER_MODULE_STATE.Loading)
                                {
                                    m_active_lmi.m_state = LOADER_MODULE_STATE.Unloaded;
                                }
                                m_server_shutdown_event.Set();
                                m_load_failed = true;
                                update_loader_log();
                                break;
                            }

                            // Pumps window messages and loops again without touching the request
                            // events, so no completion is signalled.
                            if (ret != 0) // runtime messages
                            {
                                if (FB_PORTABLE.Mono_Runtime == null)
                                    Application.DoEvents();
                                continue;
                            }
                            bool disable_module = false;

                            // A result of 0 means a request is pending, and m_active_lmi was set
                            // by a start method before the event was signalled. Output and failure
                            // flags are cleared so they describe only this request.
                            m_active_lmi.m_output.Length = 0;
                            m_active_lmi.m_module_load_failed = m_active_lmi.m_module_unload_failed = false;
                            if (m_active_lmi.m_state == LOADER_MODULE_STATE.Loading)
                            {
                                m_loader_state = LOADER_SERVER_STATE.Loading;
                                update_loader_log();

                                // If the library loaded but init_overlay did not report success,
                                // disable_module makes the code below free the library and mark
                                // the module Unloaded.
                                if (!m_active_lmi.load_library())
                                {
                                    m_active_lmi.m_state = LOADER_MODULE_STATE.Unloaded;
                                    m_active_lmi.m_module_load_failed = true;
                                }
                                else if (m_active_lmi.is_fb_err_successful_load(m_active_lmi.init_overlay(m_active_lmi.m_cmd_line)))
                                {
                                    m_active_lmi.m_state = LOADER_MODULE_STATE.Loaded;
                                }
                                else
                                {
                                    m_active_lmi.m_module_load_failed = true;
                                    disable_module = true;
                                }
                            }
                            else
                            {
                                m_loader_state = LOADER_SERVER_STATE.Unloading;
                                update_loader_log();
                                // The module's command line holds "/U" here. Success frees the
                                // library below, while failure leaves the module Loaded with its
                                // unload-failure flag set.
                                if (m_active_lmi.is_fb_err_successful_unload(m_active_lmi.init_overlay(m_active_lmi.m_cmd_line)))
                                {
                                    disable_module = true;
                                }
                                else
                                {
                                    m_active_lmi.m_state = LOADER_MODULE_STATE.Loaded;
                                    m_active_lmi.m_module_unload_failed = true;
                                }
                            }
                            if (disable_module)
                            {
                                m_active_lmi.free_library();
                                m_active_lmi.m_state = LOADER_MODULE_STATE.Unloaded;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text goes into the module's output through its display
                            // callback, and the module is then freed and marked Unloaded. The
                            // inner catch swallows anything thrown on the way, including when
                            // there is no active module.
                            try
                            {
                                lock (this)
                                {
                                    m_active_lmi.m_output.Length = 0;
                                    m_active_lmi.loader_module_display_proc(0, m_active_lmi.m_file_name + Environment.NewLine + "INTERNAL LOADER EXCEPTION:" + Environment.NewLine + ex.ToString(), 0);
                                    m_active_lmi.m_module_load_failed = true;
                                    m_active_lmi.free_library();
                                    m_active_lmi.m_state = LOADER_MODULE_STATE.Unloaded;
                                }
                            }
                            catch (Exception)
                            {}
                        }
                        update_loader_log();
                        // Busy is cleared before completion is signalled, so a waiter woken by the
                        // completion can queue its next request at once without being told "Busy".
                        m_load_or_unload_event.Reset();
                        m_loaded_or_unloaded_event.Set();
                    }
                    while (true);

                    // unload all modules in reverse order:
                    {
                        // Walks the list backwards and unloads every module still Loaded with
                        // "/U". A failed unload leaves that module as it is, and an exception in
                        // one module does not stop the others. The log is rewritten before and
                        // after each module.
                        for (int i = m_module_array.Count; --i >= 0; )
                        {
                            try
                            {
                                LOADER_MODULE_INTERFACE lmi = m_module_array[i];
                                if (lmi.m_state == LOADER_MODULE_STATE.Loaded)
                                {
                                    m_loader_state = LOADER_SERVER_STATE.Loading;
                                    lmi.m_output.Length = 0;
                                    lmi.m_state = LOADER_MODULE_STATE.Unloading;
                                    update_loader_log();
                                    if (lmi.is_fb_err_successful_unload(lmi.init_overlay("/U")))
                                    {
                                        lmi.free_library();
                                        lmi.m_state = LOADER_MODULE_STATE.Unloaded;
                                    }
                                }
                            }
                            catch
                            {}
                            update_loader_log();
                        }
                        // finally, "touch" the loader log, stating that the loader has unloaded:
                        m_loader_state = LOADER_SERVER_STATE.NotLoaded;
                        update_loader_log();

                        // After this, module ids no longer resolve, and the id-based calls return
                        // Unknown or 0.
                        m_module_array.Clear();
                    }
                }
                // Reached after a normal loop exit and also when the first log write failed. It
                // signals other processes that the loader is done.
                m_do_unload_event.Set();
            }
            catch (Exception)
            {}
            // Also reached after an exception, so anyone waiting for startup is always released.
            m_startup_event.Set();

            if (m_do_unload_event != null)
            {
                try
                {
                    m_do_unload_event.Close();
                }
                catch
                {}
                m_do_unload_event = null;
            }

            // The shared memory is closed on every exit path, and the pre-loaded libraries are
            // then freed in reverse load order.
            m_shared_mem.close();

            if (dll_list != null)
            {
                dll_list.Reverse(); // unload in reverse order
                foreach (IntPtr dll in dll_list)
                    FreeLibrary(dll);
            }
        }

        /// <summary>
        /// A linear scan that does not lock. Callers that hold lock(this) get a stable view of
        /// m_module_array.
        /// </summary>
        internal LOADER_MODULE_INTERFACE get_lmi(int module_id)
        {
            foreach (LOADER_MODULE_INTERFACE lmi in m_module_array)
            {
                if (lmi.m_module_id == module_id)
                    return lmi;
            }
            return null;
        }

        public bool load_loader_config(string cfg_file_name, string common_cmd_line)
        {
            return load_loader_config(cfg_file_name, common_cmd_line, new XmlDocument());
        }

        /// <summary>
        /// Clears m_last_error_str and then uses it as the stage flag: each later stage runs only
        /// while it is still empty. The XML resolver is set to null, so external references are not
        /// fetched. It returns true only when every Module entry was added, and any exception ends
        /// in false with the exception text as the error.
        /// </summary>
        public bool load_loader_config(string cfg_file_name, string common_cmd_line, XmlDocument xml_doc)
        {
            FILE_INFO fi = new FILE_INFO();
            
            try
            {
                m_last_error_str = "";
                if (xml_doc == null)
                    xml_doc = new XmlDocument();
                xml_doc.XmlResolver = null;
                xml_doc.Load(cfg_file_name);
                XmlNode loader_node = xml_doc.DocumentElement.SelectSingleNode("Loader");
                if (loader_node == null)
                {
                    m_last_error_str = "No 'Loader' section in XML";
                }
                else
                {
                    XmlNode node_reg_state = loader_node.SelectSingleNode("RegState");
                    if (node_reg_state != null)
                    {
                        XmlAttributeCollection cfg = node_reg_state.Attributes;
                        this.reg_state_path = cfg["Path"].Value;
                        this.reg_state_value = cfg["Value"].Value;
                        // The prefix plus the path separator is cut off. "HKEY_LOCAL_MACHINE" is
                        // 18 characters, so Substring(19) turns "HKEY_LOCAL_MACHINE\SOFTWARE\X"
                        // into "SOFTWARE\X". "HKEY_CURRENT_USER" is 17 characters, hence 18 below.
                        // Any other path is used unchanged under LocalMachine. A missing Path or
                        // Value attribute throws and makes the whole config load fail.
                        if (this.reg_state_path.StartsWith("HKEY_LOCAL_MACHINE"))
                        {
                            this.reg_state_root_key = Registry.LocalMachine;
                            this.reg_state_path = this.reg_state_path.Substring(19);
                        }
                        else if (this.reg_state_path.StartsWith("HKEY_CURRENT_USER"))
                        {
                            this.reg_state_root_key = Registry.CurrentUser;
                            this.reg_state_path = this.reg_state_path.Substring(18);
                        }
                        else
                        {
                            this.reg_state_root_key = Registry.LocalMachine;
                        }
                    }

                    // Module and synchronizer names without a slash or backslash are resolved
                    // against this directory.
                    string base_dir = Path.GetDirectoryName(cfg_file_name);

                    string serviceName = Utils.GetElementText(loader_node, "ServiceName");
                    // Without a ServiceName element, the config file name is used: "app.xml" gives
                    // "app".
                    this.ServiceName = (serviceName == null) ? Path.GetFileNameWithoutExtension(cfg_file_name) : serviceName;

                    // Any failure reading the product settings is stored as the error, which skips
                    // every later stage. The expiration date is parsed with DateTime.Parse, so it
                    // follows the current culture's formats.
                    try
                    {
                        this.ProductId = Utils.GetElementText(loader_node, "ProductId");
                        ProductCode pcode = new ProductCode(this.ProductId);
                        XmlNode pnode = pcode.GetProductSettings();

                        if (Utils.GetElementText(pnode, "ExpirationType") == "Timeout")
                        {
                            this.eval_expiration_date = DateTime.Parse(Utils.GetElementText(pnode, "Expiration"));
                        }
                    }
                    catch (Exception e)
                    {
                        m_last_error_str = e.Message;
                    }
                    if (m_last_error_str == "")
                    {
                        string synchronizer = Utils.GetElementText(loader_node, "Synchronizer");
                        if (synchronizer != null && !LOADER_CLIENT.IgnoreSync)
                        {
                            synchronizer = synchronizer.Trim();
                            if (synchronizer.Length > 0)
                            {
                                // A synchronizer that failed to load is not retried by later
                                // calls, because ldr_sync_module is already set while ldr_sync_api
                                // stays null. Those later calls skip synchronization.
                                lock (lock_obj)
                                {
                                    if (ldr_sync_module == null)
                                    {
                                        ldr_sync_module = new DOTNET_LOADER_MODULE("LOADER_SYNCHRONIZE", "synchronize");

                                        if (!file_name_includes_path(synchronizer))
                                            synchronizer = Path.Combine(base_dir, synchronizer);

                                        if (!ldr_sync_module.load(synchronizer))
                                        {
                                            m_last_error_str = "Failed to load Synchronizer module: " + ldr_sync_module.last_error_str;
                                        }
                                        else
                                        {
                                            ldr_sync_api = (LOADER_SYNCHRONIZE)ldr_sync_module.init_overlay_obj;
                                        }
                                    }
                                    if (ldr_sync_api != null)
                                    {
                                        bool sync_config_changes;
                                        // The synchronizer may edit xml_doc in memory. When it
                                        // reports changes, the edited document is written back
                                        // over the config file, indented by two spaces.
                                        if (!ldr_sync_api.synchronize(xml_doc, loader_node, cfg_file_name, this.ProductId, out sync_config_changes))
                                        {
                                            m_last_error_str = "Failed to call Synchronizer module: " + ldr_sync_api.last_error_str;
                                        }
                                        else if (sync_config_changes)
                                        {
                                            // Retries only while opening fails: up to 30 attempts
                                            // 100 ms apart. Once the file is open, a write error
                                            // ends the loop without retrying, and the stream is
                                            // closed below either way.
                                            FileStream config_f = null;
                                            
                                            int cnt = 0;
                                            do
                                            {
                                                try
                                                {    // open with same file-sharing as config loader;
                                                    // anyone else already writing, which we would respect
                                                    config_f = new FileStream(cfg_file_name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                                                    XmlTextWriter w = new XmlTextWriter(config_f, null);
                                                    w.Formatting = Formatting.Indented;
                                                    w.Indentation = 2;
                                                    xml_doc.WriteTo(w);
                                                    w.Flush();
                                                    // Truncation stops a shorter rewritten document from
                                                    // keeping trailing bytes of the old file.
                                                    config_f.SetLength(config_f.Position);
                                                    break;  // all done, written
                                                }
                                                catch
                                                {
                                                    if (config_f != null)
                                                        break;
                                                }
                                                if (++cnt >= 30)
                                                {
                                                    break;  // give up after 3 seconds and just ignore any changes
                                                }
                                                Thread.Sleep(100);
                                            } while (true);
                                            if (config_f != null)
                                            {
                                                config_f.Close();
                                            }
                                        }
                                    }
                                } // end of Synchronizer stuff
                            }
                        }
                        if (m_last_error_str == "")
                        {
                            XmlNodeList module_node_list = loader_node.SelectNodes("Module");
                            if (module_node_list.Count == 0) {
                                m_last_error_str = "No 'Module' sections specified in 'Loader' section";
                            } else {
                                // Only the exact text "1" enables LoadAsApplication.
                                LoadAsApplication = Utils.GetElementText(loader_node, "LoadAsApplication") == "1";
                                string load_library_list = Utils.GetElementText(loader_node, "LoadLibrary");
                                // For example, "a.dll;b.dll" gives two names; an empty or missing
                                // element gives null, meaning nothing is pre-loaded.
                                this.m_pre_load_library_names = !string.IsNullOrEmpty(load_library_list) ? load_library_list.Split(';') : null;
                                bool load_success = true;
                                lock (this)
                                {
                                    // The old list is dropped under the lock. A Module without a
                                    // FileName stops the scan with false, but modules added before
                                    // it stay in the list.
                                    m_module_array.Clear();
                                    foreach (XmlNode module_node in module_node_list)
                                    {
                                        if (string.IsNullOrEmpty(fi.file_name = Utils.GetElementText(module_node, "FileName"))) {
                                            m_last_error_str = "No 'FileName' specified in 'Module' section";
                                            load_success = false;
                                            break;
                                        }
                                        // The common command line is appended after one space.
                                        // FileName "mod.dll -x" with common "-v" gives file
                                        // "mod.dll" and command line "-x -v".
                                        fi.file_name = split_args(fi.file_name, out fi.cmd_line);
                                        if (fi.cmd_line.Length > 0 && common_cmd_line.Length > 0)
                                            fi.cmd_line += ' ';
                                        fi.cmd_line += common_cmd_line;

                                        if (!file_name_includes_path(fi.file_name))
                                            fi.file_name = Path.Combine(base_dir, fi.file_name);

                                        if (string.IsNullOrEmpty(fi.description = Utils.GetElementText(module_node, "Description"))) {
                                            fi.description = Path.GetFileName(fi.file_name);
                                        }
                                        if (null == (fi.certificate = Utils.GetElementText(module_node, "Certificate"))) {
                                            fi.certificate = String.Empty;
                                        }
                                        // With UNKNOWN, get_lmi reads the file's PE header to
                                        // choose a .NET or Win32 wrapper.
                                        fi.lft = LOADER_FILE_TYPE.UNKNOWN; // decide on the fly

                                        add_new_module(ref fi);
                                    }
                                }
                                return load_success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_last_error_str = e.ToString();
            }
            return false; // error in XML file format, etc.
        }

        /// <summary>
        /// Separates a file name from trailing arguments. "\"C:\My Dir\m.dll\" -a" gives "C:\My
        /// Dir\m.dll" with args "-a". An unquoted string splits at its first space unless the whole
        /// string names an existing file. A quote with no closing quote leaves the string whole,
        /// quote included, with empty args.
        /// </summary>
        public static string split_args(string filename, out string args)
        {
            filename = filename.Trim();
            args = "";
            if (filename.StartsWith("\""))
            {
                int i = filename.Substring(1).IndexOf((char)'\"');
                if (i != -1)
                {
                    args = filename.Substring(i + 2).Trim();
                    filename = filename.Substring(1, i);
                }
            }
            else
            {
                int i = filename.IndexOf((char)' ');
                if (i != -1 && !File.Exists(filename))
                {
                    args = filename.Substring(i + 1);
                    filename = filename.Substring(0, i);
                }
            }
            return filename;
        }

        static char[] path_chars = new char[2] { '\\', '/' };

        /// <summary>
        /// Any slash or backslash counts as a path, so "sub\m.dll" is not combined with the config
        /// directory and is resolved against the current directory when opened.
        /// </summary>
        internal static bool file_name_includes_path(string file_name)
        {
            return file_name.IndexOfAny(path_chars) != -1;
        }

        /// <summary>
        /// Does not lock itself; both callers in this class call it inside lock(this).
        /// </summary>
        internal LOADER_MODULE_INTERFACE add_new_module(ref FILE_INFO fi)
        {
            LOADER_MODULE_INTERFACE lmi = get_lmi(ref fi, new MODULE_CERTIFICATE_INFO(fi.certificate, this.ProductId), loader_server_display_proc);
            m_module_array.Add(lmi);
            return lmi;
        }

        internal struct FILE_INFO
        {
            public string file_name;
            public string description;
            public string cmd_line;
            public string certificate;
            public LOADER_FILE_TYPE lft;
        }

        /// <summary>
        /// Because fi is passed by ref, the detected file type is written back to the caller's
        /// FILE_INFO. Every type other than DOTNET gets the Win32 wrapper. If the PE check fails to
        /// read the file, its exception reaches the caller.
        /// </summary>
        internal static LOADER_MODULE_INTERFACE get_lmi(ref FILE_INFO fi, MODULE_CERTIFICATE_INFO cert_info, ServerOutputDelegate server_output_delegate)
        {
            if (fi.lft == LOADER_FILE_TYPE.UNKNOWN)
                fi.lft = is_clr_module(fi.file_name) ? LOADER_FILE_TYPE.DOTNET : LOADER_FILE_TYPE.WIN32;
            if (fi.lft != LOADER_FILE_TYPE.DOTNET)
                return new LOADER_WIN32(fi.file_name, fi.description, fi.cmd_line, cert_info, server_output_delegate);
            else
                return new LOADER_DOTNET(fi.file_name, fi.description, fi.cmd_line, cert_info, server_output_delegate);
        }

        /// <summary>
        /// For message type 13, param is stored in m_percent and nothing is appended to the output.
        /// The log is rewritten when the module's output was empty before this call, or when the
        /// value is a positive multiple of 5, for example 35 but not 37. Other text only
        /// accumulates until the next rewrite.
        /// </summary>
        private void loader_server_display_proc(LOADER_MODULE_INTERFACE lmi, uint message_type, string message, uint param)
        {
            lock (this)
            {
                int old_output_length = lmi.m_output.Length;
                if (message_type == 13)
                {
                    int perc;
                    lmi.m_percent = perc = (int)param;
                    if (perc > 0 && (lmi.m_percent % 5) == 0)
                        old_output_length = 0; // reduce number of output writes
                }
                else
                {
                    lmi.m_output.Append(message);
                }
                if (old_output_length == 0)
                    update_loader_log();
            }
        }

        /// <summary>
        /// Lets a reader fetch only new text by passing the length it has already seen. An index
        /// equal to or greater than the current length yields an empty string, as does an unknown
        /// id.
        /// </summary>
        public string get_module_output(int module_id, int starting_index)
        {
            lock (this)
            {
                LOADER_MODULE_INTERFACE lmi = get_lmi(module_id);
                if (lmi != null && lmi.m_output.Length >= starting_index)
                    return lmi.m_output.ToString().Substring(starting_index);
            }
            return string.Empty;
        }

        public string get_module_output(int module_id)
        {
            return get_module_output(module_id, 0);
        }

        /// <summary>
        /// Unknown is returned for ids not in the list, including after shutdown has cleared it.
        /// </summary>
        public LOADER_MODULE_STATE get_module_state(int module_id)
        {
            lock (this)
            {
                LOADER_MODULE_INTERFACE lmi = get_lmi(module_id);
                if (lmi != null)
                    return lmi.m_state;
            }
            return LOADER_MODULE_STATE.Unknown;
        }

        /// <summary>
        /// Server-wide tags come first. Then either every module (id 0) or only the requested one
        /// adds its own tags, and an unknown id adds none. Without an enumerator the do-while body
        /// runs exactly once.
        /// </summary>
        public void get_module_info(XML_TEXT_TAGLIST tl, int module_id)
        {
            tl.AddTag("State", m_loader_state.ToString());
            if (m_fatal_status_str != null)
                tl.AddTag("Status", m_fatal_status_str);
            if (m_load_failed)
                tl.AddTag("LoadFailed", "1");
            if (m_unload_failed)
                tl.AddTag("UnloadFailed", "1");

            lock (this)
            {
                IEnumerator<LOADER_MODULE_INTERFACE> e = (module_id == 0) ? (IEnumerator<LOADER_MODULE_INTERFACE>)m_module_array.GetEnumerator() : null;
                do
                {
                    LOADER_MODULE_INTERFACE lmi;
                    if (e != null)
                    {
                        if (!e.MoveNext())
                            break;
                        lmi = e.Current;
                    }
                    else
                    {
                        lmi = get_lmi(module_id);
                        if (lmi == null)
                            break;
                    }
                    lmi.add_info_to_tl(tl);
                } while (e != null);
            }
        }

        /// <summary>
        /// Returns a snapshot in list order, so later list changes do not affect the array the
        /// caller iterates.
        /// </summary>
        public int[] get_module_id_array()
        {
            lock (this)
            {
                int[] ary = new int[m_module_array.Count];
                int i = 0;
                foreach (LOADER_MODULE_INTERFACE lmi in m_module_array)
                {
                    ary[i++] = lmi.m_module_id;
                }
                return ary;
            }
        }

        public static string cvt_loader_cfg_name_to_log_name(string loader_config_filename)
        {
            return Path.ChangeExtension(loader_config_filename, ".log.xml");
        }

        public string last_error_str {
            get { return m_last_error_str; }
        }
        /// <summary>
        /// Wraps the given assembly as a .NET loader module and returns null if load_exe fails.
        /// </summary>
        public object get_exe_loader_callback(Assembly calling_assembly)
        {
            DOTNET_LOADER_MODULE dtl = new DOTNET_LOADER_MODULE();
            if (!dtl.load_exe(calling_assembly))
                return null;
            return dtl;
        }

        public static LOADER_SERVER ldr_server = null;

        public string fatal_error_str
        {
            get
            {
                return m_fatal_status_str;
            }
        }
        /// <summary>
        /// Events that do not exist, or that cannot be opened, are silently skipped.
        /// </summary>
        public static void signal_ldr_app_action_events()
        {
            set_named_event(ldr_console_action_event_name);
            set_named_event(ldr_monitor_action_event_name);
        }
        public static void signal_ldr_monitor_freeze_event()
        {
            set_named_event(ldr_monitor_freeze_event_name);
        }

        /// <summary>
        /// The existence of the named event is used as the running check; it is opened with
        /// ReadPermissions only.
        /// </summary>
        public static bool is_ldr_console_running()
        {
            return event_exists(ldr_console_action_event_name);
        }
        public static bool is_ldr_monitor_running()
        {
            return event_exists(ldr_monitor_action_event_name);
        }

        /// <summary>
        /// Any failure to open, whether the event does not exist or access is denied, counts as not
        /// existing.
        /// </summary>
        internal static bool event_exists(string event_name)
        {
            try
            {
                EventWaitHandle h = EventWaitHandle.OpenExisting(event_name, EventWaitHandleRights.ReadPermissions);
                h.Close();
                return true;
            }
            catch
            {}
            return false;
        }

        private static EventWaitHandleSecurity get_Everyone_FullControl_security()
        {
            EventWaitHandleSecurity handle_security = new EventWaitHandleSecurity();
            handle_security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow));
            return handle_security;
        }

        /// <summary>
        /// Modify access is what Set needs. Every failure is ignored, and the handle is closed
        /// whenever it was opened.
        /// </summary>
        internal static void set_named_event(string event_name)
        {
            EventWaitHandle h = null;
            try
            {
                h = EventWaitHandle.OpenExisting(event_name, EventWaitHandleRights.Modify | EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.Synchronize);
                h.Set();
            }
            catch
            {}
            if (h != null)
            {
                try
                {
                    h.Close();
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Computed once under lock_obj by establish_ldr_action_event_names, which fills all four
        /// names in one go.
        /// </summary>
        static string established_ldr_console_action_event_name = null;
        static string established_ldr_console_splash_event_name = null;
        public static string ldr_console_action_event_name
        {
            get
            {
                lock(lock_obj)
                {
                    if ( established_ldr_console_action_event_name == null )
                    {
                        establish_ldr_action_event_names(null);
                    }
                }
                return established_ldr_console_action_event_name;
            }
        }
        /// <summary>
        /// The override path matters only on the first call that computes the names. Later calls
        /// return the cached names whatever path they pass.
        /// </summary>
        public static string get_ldr_console_splash_event_name(string global_xml_full_name)
        {
            lock(lock_obj)
            {
                if ( established_ldr_console_splash_event_name == null )
                {
                    establish_ldr_action_event_names(global_xml_full_name);
                }
            }
            return established_ldr_console_splash_event_name;
        }

        static string established_ldr_monitor_action_event_name = null;
        static string established_ldr_monitor_freeze_event_name = null;
        public static string ldr_monitor_action_event_name
        {
            get
            {
                lock(lock_obj)
                {
                    if ( established_ldr_monitor_action_event_name == null )
                    {
                        establish_ldr_action_event_names(null);
                    }
                }
                return established_ldr_monitor_action_event_name;
            }
        }
        public static string ldr_monitor_freeze_event_name
        {
            get
            {
                lock(lock_obj)
                {
                    if ( established_ldr_monitor_freeze_event_name == null )
                    {
                        establish_ldr_action_event_names(null);
                    }
                }
                return established_ldr_monitor_freeze_event_name;
            }
        }
        /// <summary>
        /// Event names come from the EventName elements of the global config, prefixed with
        /// "FBLDR", or from fixed defaults. All names get the Global\ prefix, which places them in
        /// the machine-wide kernel namespace shared across sessions. For example, a console
        /// EventName of "X" gives "Global\FBLDRX" and the splash name "Global\FBLDRXSPLASH"; the
        /// default monitor freeze name is "Global\FBLDRMONACTFREEZE".
        /// </summary>
        static void establish_ldr_action_event_names(string full_name_override)
        {
            System.Xml.XmlDocument global_xml_doc;
            GLOBAL_XML_CFG ldr_glo_cfg = new GLOBAL_XML_CFG();
            FB_ERROR load_err_str;
            if ( (load_err_str = ldr_glo_cfg.read_global_cfg(full_name_override, out global_xml_doc)) == null)
            {
                // get event name if one is specified
                string elem;
                if (!String.IsNullOrEmpty( elem = Utils.GetElementText(global_xml_doc.DocumentElement,
                        "LoaderConsole/EventName") ))
                {
                    established_ldr_console_action_event_name = "FBLDR" + elem;
                }
                if (!String.IsNullOrEmpty( elem = Utils.GetElementText(global_xml_doc.DocumentElement,
                        "LoaderMonitor/EventName") ))
                {
                    established_ldr_monitor_action_event_name = "FBLDR" + elem;
                }
            }
            string prefix = "";
            prefix = @"Global\";
            if (String.IsNullOrEmpty( established_ldr_console_action_event_name))
            {
                established_ldr_console_action_event_name = "FBLDRCONACT";
            }
            established_ldr_console_action_event_name = prefix + established_ldr_console_action_event_name;
            established_ldr_console_splash_event_name = established_ldr_console_action_event_name + "SPLASH";
            if (String.IsNullOrEmpty( established_ldr_monitor_action_event_name))
            {
                established_ldr_monitor_action_event_name = "FBLDRMONACT";
            }
            established_ldr_monitor_action_event_name = prefix + established_ldr_monitor_action_event_name;
            established_ldr_monitor_freeze_event_name = established_ldr_monitor_action_event_name + "FREEZE";
        }

        /// <summary>
        /// Reads the PE header to decide whether the file is a .NET image. A missing file, a
        /// truncated file or a wrong offset throws to the caller. Files without the PE signature
        /// report false.
        /// </summary>
        private static bool is_clr_module(string file_name)
        {
            bool is_clr = false;
            using (Stream r = new FileStream(file_name, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(r))
                {
                    r.Position = 0x3C; // code at IMAGE_DOS_HEADER.e_lfanew
                    r.Position = br.ReadUInt32();
                    uint hdr_sig = br.ReadUInt32();
                    const uint PE_SIGNATURE = 0x00004550;
                    if (hdr_sig == PE_SIGNATURE)
                    {
                        // The 20-byte file header follows the 4-byte signature, so this lands on
                        // the optional header's magic.
                        r.Position += 20; // NT_Header.Optional_Header
                        ushort oh_pos = (ushort)r.Position;
                        ushort oh_sig = br.ReadUInt16();

                        const uint IMAGE_NT_OPTIONAL_HDR64_MAGIC = 0x020B;
                        // continuing on, PE_COM_DESCRIPTOR table is at IMAGE_DATA_DIRECTORY index 14
                        ushort ibdd_of_com = (oh_sig == IMAGE_NT_OPTIONAL_HDR64_MAGIC) ? (ushort)(7*16) : (ushort)(6*16);

                        r.Position = oh_pos + ibdd_of_com + 7*16; // Optional_Header.DataDirectory(14)
                        // This reads the first 32-bit field of directory entry 14, and any
                        // non-zero value marks the file as a CLR module.
                        uint id_com_size = br.ReadUInt32();
                        if ( id_com_size != 0 )
                        {
                            is_clr = true;
                        }
                    }
                }
            }
            return is_clr;
        }
    }
}
