/*
 * Starts, runs and stops a module loader, either as a plain application or as a Windows service,
 * using an XML config found beside the executable or at a path given on the command line. Main
 * first asks LOADER_CLIENT whether a loader is already running; if one is, it can only ask that
 * instance to unload. Otherwise it reads the Loader settings and then either loads directly, asks
 * the service control manager to start the service, or runs as the service itself. start_load runs
 * a background thread hosting loader_server, then a command thread that loads modules, waits for
 * the unload event and calls start_unload; all of this shares static state.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;

namespace TalriVia
{
  /// <summary>
  /// Service host; OnStart, OnStop and OnShutdown route into the same static start_load and
  /// start_unload that the application path uses.
  /// </summary>
  [global::System.ComponentModel.DesignerCategory("Code")]
  public class SERVICE_LOADER : ServiceBase
  {
    /// <summary>
    /// Holds designer components; they are disposed in Dispose.
    /// </summary>
    private Container components = null;
    public SERVICE_LOADER()
    {
      this.InitializeComponent();

      // CanShutdown must be true for OnShutdown to be called at system shutdown; both stop paths
      // lead to start_unload.
      this.CanShutdown = this.CanStop = true;
    }

    /// <summary>
    /// When Mono_Runtime is non-null the path comes from the executing assembly, otherwise from
    /// Windows Forms; it is used to derive the config, debug file and notification DLL locations.
    /// </summary>
    private static string get_executable_path()
    {
      if (FB_PORTABLE.Mono_Runtime != null)
        return System.Reflection.Assembly.GetExecutingAssembly().Location;

      return System.Windows.Forms.Application.ExecutablePath;
    }

    /// <summary>
    /// Pumps pending window messages only when not on Mono, so UI events can be processed during
    /// long waits.
    /// </summary>
    private static void do_events()
    {
      if (FB_PORTABLE.Mono_Runtime == null)
        System.Windows.Forms.Application.DoEvents();
    }

    /// <summary>
    /// The main entry point for the process
    /// </summary>
    private static void Main(string[] args)
    {
      // Set by /U or -U; requests unloading of a running instance instead of loading.
      bool ServiceControllerUnload = false;

      dbg_out("Enter Main");
      // Default config is the executable path with its extension replaced, e.g. C:\app\ldr.exe
      // uses C:\app\ldr.xml.
      loader_config_file = Path.ChangeExtension (get_executable_path (), ".xml");

      // Look for config path information: /CFGPATH= or /SUBPATH=
      foreach (string cmdarg in args)
      {
        // A lone character is skipped; an argument needs a prefix plus at least one more
        // character.
        if (cmdarg.Length >= 2)
        {
          switch (cmdarg [0])
          {
            case '-':
            case '/':
              // Each CFGPATH or SUBPATH replaces loader_config_file, so the last one wins. E.g.
              // /CFGPATH=D:\cfg gives D:\cfg\ldr.xml, and /SUBPATH=cfg gives the startup folder
              // plus cfg\ldr.xml.
              string arg = cmdarg.Substring(1);

              if (arg.Equals("U", StringComparison.OrdinalIgnoreCase))
                ServiceControllerUnload = true;
              else
              if (arg.StartsWith ("CFGPATH=", StringComparison.OrdinalIgnoreCase))
                loader_config_file = Path.Combine (arg.Substring ("CFGPATH=".Length),
                                                    get_program_name_only_with_xml_extension ());
              else
              if (arg.StartsWith ("SUBPATH=", StringComparison.OrdinalIgnoreCase))
                loader_config_file = Path.Combine (Path.Combine(System.Windows.Forms.Application.StartupPath, arg.Substring ("SUBPATH=".Length)),
                                                   get_program_name_only_with_xml_extension ());
              break;
          }
        }
      }
      dbg_out(loader_config_file);

      LOADER_CLIENT ldr_clt = new LOADER_CLIENT (loader_config_file);

      try
      {
        // null means no instance is running, an empty string means one runs as an application, and
        // any other value is its service name.
        string name_if_loaded_as_service = ldr_clt.get_name_if_loaded_as_service ();
        if (name_if_loaded_as_service != null)
        {
          dbg_out("Already loaded");

          // Without /U, a second launch while loaded only logs.
          if (ServiceControllerUnload)
          {
            if (name_if_loaded_as_service == "")
            {
              dbg_out("Unload as application");
              ldr_clt.signal_server_to_unload ();
            }
            else
            {
              dbg_out("Get service config");
              using (ServiceController svr = new ServiceController (name_if_loaded_as_service))
              {
                dbg_out("Stop service '" + name_if_loaded_as_service + "'");
                // Stopping through the service controller makes the running service receive
                // OnStop, which leads to start_unload.
                svr.Stop ();
              }
            }
          }
        }
        else if (! ServiceControllerUnload)
        {
          // Reached only when nothing is loaded and /U was not given; /U with nothing loaded just
          // falls through to the end of Main.
          dbg_out("Get xml config");
          // Load the config and look for any LoaderNotification information
          XmlDocument xdoc = new XmlDocument ();
          // The document is read below even when this returns false, so notification settings can
          // still report the load failure.
          bool ldr_cfg_ok = ldr_svr.load_loader_config (loader_config_file, "", xdoc);

          // Errors while reading these optional settings are swallowed so that a malformed Loader
          // section cannot stop startup.
          try
          {
            XmlNode xnode;
            XmlNode n1 = xdoc.DocumentElement;
            if (n1 != null)
            {
              XmlNode n2 = n1.SelectSingleNode ("Loader");
              if (n2 != null)
              {
                xnode = n2.SelectSingleNode ("DebugFile");
                // Only the exact text 1 enables file logging; it affects dbg_out calls from here
                // on.
                if (xnode != null  &&  xnode.InnerText == "1")
                  write_to_dbg_file = true;

                if ((xnode = n2.SelectSingleNode ("NotificationDll")) != null)
                {
                  notification_dll = xnode.InnerText.Trim ();
                  if (notification_dll != string.Empty)
                    dbg_out("NotificationDll=" + notification_dll);
                }

                if ((xnode = n2.SelectSingleNode ("NotificationArgs")) != null)
                {
                  notification_args = xnode.InnerText.Trim ();
                  if (notification_args != string.Empty)
                    dbg_out("NotificationArgs=" + notification_args);
                }

                XmlNode xSK = n2.SelectSingleNode ("StackKb");  // this will work on handling old CFG file which may not have StackKb in ldr
                // The value is multiplied by 1024 and later used as the background thread's
                // maximum stack size, e.g. 512 gives 524288. A failed TryParse leaves 0, which the
                // Thread constructor treats as the default size.
                if (xSK != null  &&  int.TryParse (xSK.InnerText, out main_thread_stack_kb))
                  main_thread_stack_kb *= 1024;
              }
            }
          }
          catch
          { }

          if (! ldr_cfg_ok)
          {
            // The failure text comes from ldr_svr after load_loader_config returned false.
            ldr_clt.save_fatal_error_to_log (ldr_svr.last_error_str);
            run_notification_dll(NOTIFICATION_STATE.LoadFailure);
          }
          else
          {
            // Must be set before any SERVICE_LOADER is constructed, because InitializeComponent
            // copies it into ServiceName.
            loader_name_if_service = ldr_svr.LoadAsApplication ? "" : ldr_svr.ServiceName;
            if (loader_name_if_service == "")
            {
              dbg_out("Load as application");
              do_events ();

              // Main returns after start_load, while the foreground loader threads keep the
              // process alive.
              start_load (args);
            }
            else
            {
              dbg_out("Get service config");
              // On Mono/Unix, ServiceController is not used, so run the service directly.
              if (FB_PORTABLE.Mono_Runtime != null)
                ServiceBase.Run (new ServiceBase[] { new SERVICE_LOADER () });
              else
              {
                ServiceController svr = new ServiceController (loader_name_if_service);
                // A StartPending status is taken to mean the service control manager launched this
                // process, so it must call ServiceBase.Run. Any other status makes it ask the
                // manager to start the service with the same arguments and then return.
                if (svr.Status != System.ServiceProcess.ServiceControllerStatus.StartPending)
                {
                  dbg_out("Start service '" + loader_name_if_service + "'");
                  do_events();
                  svr.Start (args);
                }
                else
                  ServiceBase.Run (new ServiceBase[] { new SERVICE_LOADER () });
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception in this decision logic goes to the client log instead of escaping Main.
        ldr_clt.save_fatal_error_to_log (ex.ToString ());
      }
      dbg_out("Leave Main");
    }

    /// <summary>
    /// E.g. C:\app\ldr.exe gives ldr.xml, so a config in another folder keeps the executable's
    /// name.
    /// </summary>
    private static string get_program_name_only_with_xml_extension()
    {
      string exe_pth = get_executable_path();
      return System.IO.Path.ChangeExtension(System.IO.Path.GetFileName (exe_pth), ".xml");
    }

    /// <summary>
    /// Lazily filled caches of the log prefix and debug file path, guarded by dbg_out_lock_obj.
    /// </summary>
    private static string dbg_name = null;
    private static string dbg_file_name = null;
    private static object dbg_out_lock_obj = new object();
    /// <summary>
    /// Callable from several threads; the lock serialises writes to trace, console and file. Each
    /// message is prefixed with the executable name and goes to Trace on Windows or to standard
    /// output on Mono.
    /// </summary>
    public static void dbg_out(string message)
    {
      lock (dbg_out_lock_obj)
      {
        if (dbg_name == null)
          dbg_name = Path.GetFileNameWithoutExtension (get_executable_path ());

        if (FB_PORTABLE.Mono_Runtime == null)
          Trace.WriteLine (dbg_name + ": " + message);
        else
          Console.Out.WriteLine (dbg_name + ": " + message);

        // Appends a timestamped line to a .dbg.txt file beside the executable; any file error is
        // ignored so logging never throws.
        if (write_to_dbg_file)
        {
          StreamWriter ofile = null;

          try
          {
            if (dbg_file_name == null)
              dbg_file_name = Path.ChangeExtension (get_executable_path (), ".dbg.txt");
            ofile = new StreamWriter (dbg_file_name, true);
            ofile.WriteLine (DateTime.Now.ToString () + ": " + message);
          }
          catch
          { }

          if (ofile != null)
            ofile.Close ();
        }
      }
    }

    // ----------------------------------------------------------------------------------------
    private static bool tested_only_so_nothing_was_loaded = false;
    /// <summary>
    /// Set by OnStop so that start_unload can tell whether the service control manager started the
    /// stop.
    /// </summary>
    private static bool OnStop_called = false;
    /// <summary>
    /// Makes repeat calls to start_unload return true immediately once a full unload has completed.
    /// </summary>
    private static bool start_unload_successfully_called = false;
    /// <summary>
    /// Set at the end of the command thread; the SessionEnding handler polls it.
    /// </summary>
    private static bool have_exit_loader_command_thread = false;
    /// <summary>
    /// Tells the command thread to signal the monitor freeze event and pause before it exits.
    /// </summary>
    private static bool shutting_down_via_session_ending = false;
    /// <summary>
    /// The background thread is joined in start_unload after the shutdown event is set.
    /// </summary>
    private static Thread background_thread = null;
    private static Thread command_thread = null;

    /// <summary>
    /// Shared between Main, OnStart and the background thread, which passes it to loader_server.
    /// </summary>
    private static string loader_config_file = null;
    /// <summary>
    /// Empty string in application mode, otherwise the service name; also passed to loader_server.
    /// </summary>
    private static string loader_name_if_service = null;
    private static bool write_to_dbg_file = false;

    // load config file here because the state information needed by
    // the service control manager to check OnStatus is here
    internal static LOADER_SERVER ldr_svr = new TalriVia.LOADER_SERVER ();  // must be accessible by LOADER_BACKGROUND_THREAD

    // notification
    internal static string notification_dll = string.Empty;
    internal static string notification_args = string.Empty;
    /// <summary>
    /// Does nothing when notification_dll is empty. A name with no slash or backslash is looked for
    /// beside the executable first, and is used as given if not found there. Run on
    /// TalriVia.LoaderNotification gets the NotificationArgs text as one element, if any, then
    /// /state= and the enum number, e.g. LoadFailure gives /state=2. Any failure is only logged.
    /// </summary>
    internal static void run_notification_dll(NOTIFICATION_STATE ns)
    {
      if (notification_dll.Length > 0)
      {
        try
        {
          string dll_path = notification_dll;
          if (dll_path.IndexOfAny(new char[] { '/', '\\' }) == -1)
          {
            // not full path, assume it is relative to location of app
            string possible_dll = Path.Combine(Path.GetDirectoryName(SERVICE_LOADER.get_executable_path()), dll_path);
            if (File.Exists(possible_dll))
              dll_path = possible_dll;
          }

          Assembly assy = Assembly.LoadFrom(dll_path);

          object ln = assy.CreateInstance("TalriVia.LoaderNotification");
          MethodInfo miRun = ln.GetType().GetMethod("Run");

          if (miRun == null)
            throw new Exception("'Run' method not found");

          List<string> args_to_run_dll = new List<string>();
          if (notification_args.Length > 0)
            args_to_run_dll.Add(notification_args);

          args_to_run_dll.Add("/state=" + ((int)ns).ToString());

          string[] args_to_run_dll_array = args_to_run_dll.ToArray();
          dbg_out("Call notification dll Run(): " + string.Join(" ", args_to_run_dll_array));
          miRun.Invoke(ln, new object[] { args_to_run_dll_array });
        }
        catch (Exception e)
        {
          dbg_out("Failure to launch notification dll: " + e.Message);
        }
      }
    }

    /// <summary>
    /// Runs from the constructor, so ServiceName takes whatever loader_name_if_service holds at
    /// construction.
    /// </summary>
    private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = loader_name_if_service;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing" />
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
      {
         this.components.Dispose();
      }
			base.Dispose (disposing);
		}

		/// <summary>
		/// Starts loading when the service is started.
		/// </summary>
		/// <param name="cmdargs" />
		protected override void OnStart(string[] cmdargs)
		{
      string[] args = cmdargs;

      // When no start arguments are given, they are read from the registry.
      if (args.Length == 0)
        args = ReadArguments ();

      // With no usable arguments, loading starts with the current config path.
      if (args.Length == 0  ||  String.IsNullOrEmpty (args [0]))
      {
        start_load (args);
        return;
      }

      // A first argument containing TEST, in any case, skips loading; OnStop then skips unloading
      // as well.
      if (args [0].ToUpper ().Contains ("TEST"))
      {
        // Useful for testing OnStop timing
        tested_only_so_nothing_was_loaded = true;
        return;
      }

      try
      {
        // Look for additional arguments
        foreach (string arg in args)
        {
          // E.g. /DELAY=5 splits into DELAY and 5, and CFGPATH=D:\cfg into CFGPATH and D:\cfg;
          // unknown names are ignored. CFGPATH or SUBPATH without a value throws, and the catch
          // below reports it as an invalid argument.
          string[] items = arg.TrimStart (new char[] { '/', '-' }).Split('=');
          switch (items[0].ToUpper())
          {
            case "DELAY":
              int NumOfSecondsToDelay = 0;
              if (items.Length == 2)
                Int32.TryParse(items[1], out NumOfSecondsToDelay);

              // Waits one second per count while pumping messages; a missing or non-numeric value
              // leaves 0 and skips the wait.
              while (NumOfSecondsToDelay > 0)
              {
                do_events();
                Thread.Sleep(1000);
                NumOfSecondsToDelay--;
              }
              break;

            case "CFGPATH":
              loader_config_file = Path.Combine(items[1], get_program_name_only_with_xml_extension());
              break;

            case "SUBPATH":
              loader_config_file = Path.Combine(Path.Combine(System.Windows.Forms.Application.StartupPath, items[1]),
                                                get_program_name_only_with_xml_extension());
               break;
          }
        }

        start_load(args);
      }
      catch (Exception run_error)
      {
        // Records NotLoaded with the message, notifies LoadFailure and rethrows so that the
        // service start fails.
        string s = "An argument specified on the service start is invalid: " + run_error.Message;
        SERVICE_LOADER.ldr_svr.set_loader_state(LOADER_SERVER_STATE.NotLoaded, s);
        SERVICE_LOADER.run_notification_dll(NOTIFICATION_STATE.LoadFailure);
        throw new ArgumentException(s);
      }
    }

    protected override void OnStop()
		{
      // Recorded before unloading so that start_unload does not ask the service controller to stop
      // the service again.
      OnStop_called = true;
		  if (! tested_only_so_nothing_was_loaded)
        start_unload ();
		}

    /// <summary>
    /// Reads the Arguments value under the service's Parameters key in HKLM and splits it on
    /// semicolons, dropping empty parts; e.g. "/DELAY=5;;/SUBPATH=cfg" gives two arguments. On
    /// Mono, or when the key or value is missing or unreadable, it returns an empty array, never
    /// null.
    /// </summary>
    private string[] ReadArguments ()
    {
      string[] mArgs = null;

      string subkey;
      if (FB_PORTABLE.Mono_Runtime == null)
      {
        subkey = String.Format (@"System\CurrentControlSet\Services\{0}\Parameters", ServiceName);
        try
        {
          using (RegistryKey ServiceKey = Registry.LocalMachine.OpenSubKey (subkey, false))
            if (ServiceKey != null)
                {
                  string line = (string)ServiceKey.GetValue ("Arguments");
                  if (line != null)
                    mArgs = line.Split (new char [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
        }
        catch
        {}
      }
      else
        subkey = "N/A";

      if (mArgs == null)
      {
        Trace.WriteLine ("No Arguments found at " + subkey);

        mArgs = new string [0];
      }

      return mArgs;
    }

    /// <summary>
    /// Treated exactly like a stop request.
    /// </summary>
    protected override void OnShutdown()
    {
      OnStop ();
    }

    /////////////////////////////////////////////////////////////////////////
    // Threading
    private static void start_load (string [] args)
    {
      dbg_out("Enter start_load");
      try
      {
        // The command thread starts only after the background thread has signalled
        // m_startup_event.
        background_thread = new Thread(loader_background_thread, main_thread_stack_kb);
        background_thread.Start();
        ldr_svr.m_startup_event.WaitOne ();

        command_thread = new Thread(new ThreadStart(loader_command_thread), 128 * 1024);
        command_thread.Start();
      }
      catch (Exception run_exception)
      { 
        // A failure to create or start either thread is recorded as NotLoaded and reported as
        // LoadFailure.
        ldr_svr.set_loader_state(LOADER_SERVER_STATE.NotLoaded, run_exception.ToString());
        run_notification_dll(NOTIFICATION_STATE.LoadFailure);
      }
      dbg_out("Exit start_load");
    }

    /// <summary>
    /// Returns true when modules were unloaded now or by an earlier call, and false when
    /// module_unload_all reports failure or an exception occurs. The Unloaded notification is sent
    /// before unloading is tried, so a failed unload reports both Unloaded and UnloadFailure.
    /// </summary>
    private static bool start_unload()
    {
      dbg_out("Enter start_unload");
      bool result = false; // assume fail to show unload all did not work right

      try
      {
        if (start_unload_successfully_called)
          result = true;
        else
        {
          run_notification_dll(NOTIFICATION_STATE.Unloaded);

          LOADER_SERVER.signal_ldr_app_action_events();
          dbg_out("Call module_unload_all()");
          if (ldr_svr.module_unload_all())
          {
            LOADER_SERVER.signal_ldr_app_action_events();
            start_unload_successfully_called = true;

            dbg_out("Unload all succeeded");
            // Sets the shutdown event before Join, which then waits for loader_background_thread
            // to return.
            ldr_svr.m_server_shutdown_event.Set ();
            background_thread.Join();

            LOADER_SERVER.signal_ldr_app_action_events();

            // In service mode without OnStop, the unload came from inside, so the service is asked
            // to stop through the manager; errors from that request are ignored.
            if (! ldr_svr.LoadAsApplication  &&  ! OnStop_called)
            {
              try
              {
                // we got here because the service went down in someway other than did we (SCM)
                ServiceController SC = new ServiceController(ldr_svr.ServiceName);
                SC.Stop();
              }
              catch
              {}
            }

            result = true;
          }
          else
          {
            LOADER_SERVER.signal_ldr_app_action_events();
            dbg_out("Unable to unload all");
            run_notification_dll(NOTIFICATION_STATE.UnloadFailure);
          }
        }
      }
      catch (Exception run_exception)
      { 
        ldr_svr.set_loader_state(LOADER_SERVER_STATE.NotLoaded, run_exception.ToString());
        run_notification_dll(NOTIFICATION_STATE.UnloadFailure);
      }
      dbg_out("Exit start_unload");
      return result;
    }

    /// <summary>
    /// Runs loader_server for the loader's whole life. On an exception it sets the unload event, if
    /// one exists, so a waiting command thread can continue, sets the shutdown event, marks the
    /// state NotLoaded and reports LoadFailure.
    /// </summary>
    private static void loader_background_thread()
    {
      try
      {
        ldr_svr.loader_server(loader_config_file, loader_name_if_service);
        dbg_out("Exit loader thread");
      }
      catch (Exception e)
      {
        dbg_out(e.ToString ());
        if (ldr_svr.m_do_unload_event != null)
          ldr_svr.m_do_unload_event.Set ();

        ldr_svr.m_server_shutdown_event.Set ();
        ldr_svr.set_loader_state(LOADER_SERVER_STATE.NotLoaded, e.ToString());
        run_notification_dll(NOTIFICATION_STATE.LoadFailure);
      }
    }

    /// <summary>
    /// Loads modules in get_module_id_array order and stops at the first for which module_load
    /// returns 0. With modules 1, 2, 3 where 2 fails, Loaded state is still set with a LoadFailure
    /// notification and the thread waits. If module 1 fails or there are no modules, it skips the
    /// wait and unloads at once.
    /// </summary>
    private static void loader_command_thread()
    {
      try
      {
        // load the modules
        bool load_event_signaled = false;
        bool some_module_failed_load = false;

        foreach (int module_id in ldr_svr.get_module_id_array())
        {
          if (ldr_svr.module_load(module_id) == 0)
          {
            some_module_failed_load = true;

            XML_TEXT_TAGLIST txt = new XML_TEXT_TAGLIST();
            ldr_svr.get_module_info(txt, module_id);
            dbg_out("Failed load, " + txt.GetText());
            break;
          }

          if (load_event_signaled == false)
          {
            load_event_signaled = true;
            LOADER_SERVER.signal_ldr_app_action_events();
          }
        }

        if (load_event_signaled == true)
        {
          dbg_out("Loaded and waiting");
          ldr_svr.set_loader_state(LOADER_SERVER_STATE.Loaded, null);
          LOADER_SERVER.signal_ldr_app_action_events();
          run_notification_dll(some_module_failed_load ? NOTIFICATION_STATE.LoadFailure : NOTIFICATION_STATE.Loaded);

          // Only application mode asks the user at logoff or shutdown, and only once loading has
          // reached this point.
          if (ldr_svr.LoadAsApplication)
            Microsoft.Win32.SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

          // Blocks until the unload event is set, e.g. by the SessionEnding handler or by the
          // background thread on failure.
          ldr_svr.m_do_unload_event.WaitOne ();  // wait to shutdown
        }

        start_unload();
      }
      catch (Exception e)
      {
        // Sets the shutdown event first so that start_unload's Join on the background thread can
        // finish.
        ldr_svr.m_server_shutdown_event.Set ();
        start_unload();
        ldr_svr.set_loader_state(LOADER_SERVER_STATE.NotLoaded, e.ToString());  // must come after since it will call Set
      }

      dbg_out("Exit command thread");

      // After a session-ending unload, signals the monitor freeze event and waits one second
      // before reporting exit.
      if (shutting_down_via_session_ending)
      {
        LOADER_SERVER.signal_ldr_monitor_freeze_event();
        System.Threading.Thread.Sleep(1000);
      }

      // Releases the SessionEnding handler's wait loop.
      have_exit_loader_command_thread = true;
    }

    /// <summary>
    /// Asks the user with No as the default, and any answer but Yes cancels the logoff or shutdown.
    /// On Yes it sets the unload event, then polls every 250 ms while pumping messages until the
    /// command thread has finished, so the session does not end mid-unload.
    /// </summary>
    private static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
    {
      string service_name = Path.GetFileNameWithoutExtension(get_executable_path());
      string why = (e.Reason == SessionEndReasons.Logoff) ? "log off" : "shutdown this computer";
      if (System.Windows.Forms.MessageBox.Show(null, "If you " + why + " now " + service_name +
                                               " will be unloaded.\r\n\r\nContinue to " + why + "?",
                                               service_name,
                                               System.Windows.Forms.MessageBoxButtons.YesNo,
                                               System.Windows.Forms.MessageBoxIcon.Exclamation,
                                               System.Windows.Forms.MessageBoxDefaultButton.Button2) !=
          System.Windows.Forms.DialogResult.Yes)
      {
        e.Cancel = true;
        return;
      }

      shutting_down_via_session_ending = true;
      ldr_svr.m_do_unload_event.Set();
      while (have_exit_loader_command_thread == false)
      {
        System.Threading.Thread.Sleep(250);
        do_events();
      }
    }

    /// <summary>
    /// Holds the StackKb setting after multiplication by 1024; 0 means the default stack size for
    /// the background thread.
    /// </summary>
    internal static int main_thread_stack_kb = 0;
	}

  /// <summary>
  /// Passed to the notification Run method as its numeric value: Loaded 0, Unloaded 1, LoadFailure
  /// 2, UnloadFailure 3.
  /// </summary>
  internal enum NOTIFICATION_STATE
  {
    Loaded,
    Unloaded,
    LoadFailure,
    UnloadFailure
  }
}
