/*
 * Manages one native DLL through the LoaderWin32.dll helper. load gets a module handle, hands the
 * DLL the shared auxiliary function table if it exports set_aux_loader_functions, and resolves its
 * init_overlay entry. Native code reports back through display_proc_called_from_win32. That method
 * either forwards output or, for message type 666, loads the .NET module named in the message and
 * keeps it in appendix_modules. unload releases the DLL and then frees those appended modules.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TalriVia
{
  internal class WIN32_LOADER_MODULE
  {
    /// <summary>
    /// IntPtr.Zero means nothing is loaded; load and unload both test this.
    /// </summary>
    public IntPtr module_handle;
    public IntPtr init_overlay;
    public string last_error_str;
    public ModuleOutputDelegate module_output_delegate;
    /// <summary>
    /// Created on the first type-666 message; null until then.
    /// </summary>
    public List<LOADER_DOTNET> appendix_modules;
    LOADER_WIN32 lw32;

    /// <summary>
    /// Matches the optional native export that takes the auxiliary table by reference.
    /// </summary>
    private delegate uint SetAuxLoaderFunctions(ref LOADER_SERVER.AUX_LOADER_FUNCTIONS alf);
    
    [DllImport("kernel32.dll")]
    private static extern IntPtr GetProcAddress(IntPtr instance,
                                                string proc_name);
    
    public WIN32_LOADER_MODULE(LOADER_WIN32 lw32)
    {
      this.lw32 = lw32;
      module_handle = IntPtr.Zero;
      init_overlay = IntPtr.Zero;
    }

    public bool load(string file_name)
    {
      uint errNum;
      string buf;

      try
      {
        // The helper writes the new handle through the ref argument; a nonzero return is an error
        // code.
        errNum = WIN32_MODULE.load_win32_overlay(file_name, ref module_handle);
        if (errNum != 0)
        {
          buf = "";
          try
          {
            // If the message lookup fails, the text keeps only the hex code; errNum 31 shows as
            // 0000001F.
            buf = ", " + FB_MSG.get_brief_msg_string(Convert.ToUInt32(errNum));
          }
          catch { }
          throw new Exception("load_win32_overlay error, "
                              + errNum.ToString("X8") + buf);
        }
      }
      catch (Exception e)
      {
        last_error_str = e.Message;
        try
        {
          // The helper's listing of the DLL's imports, up to 8192 characters, is appended to the
          // error text.
          StringBuilder sb = new StringBuilder(8192);
          WIN32_MODULE.get_module_imports(file_name, sb, sb.Capacity);
          last_error_str += sb.ToString();
        }
        catch { }
        return false;
      }

      if (module_handle != IntPtr.Zero)
      {
        try
        {
          IntPtr ptr_setloaderfunctions
                = GetProcAddress(module_handle, "set_aux_loader_functions");
          // The export is optional, and any exception while calling it is ignored.
          if (ptr_setloaderfunctions != IntPtr.Zero)
          {
            SetAuxLoaderFunctions setloaderfunctions
              = (SetAuxLoaderFunctions)Marshal.GetDelegateForFunctionPointer(
                                ptr_setloaderfunctions,
                                typeof(SetAuxLoaderFunctions));
            // Passed by ref, so the DLL receives the address of the static field itself.
            setloaderfunctions(ref LOADER_SERVER.aux_loader_functions);
          }
        }
        catch { }
        
        try
        {
          init_overlay = GetProcAddress(module_handle, "init_overlay");
          if (init_overlay != IntPtr.Zero)
            return true;
          last_error_str = "Could not locate init_overlay() method";
        }
        catch (Exception e)
        {
          last_error_str = e.Message;
        }
      }

      // Every path that does not return true unloads, so a handle without init_overlay is not
      // kept.
      unload();
      
      return false;
    }

    public void unload()
    {
      // With no handle this does nothing; appended modules are freed only while a handle is held.
      if (module_handle != IntPtr.Zero)
      {
        WIN32_MODULE.unload_win32_overlay(module_handle);
        module_handle = IntPtr.Zero;
        if (appendix_modules != null)
        {
          foreach (LOADER_DOTNET ldn in appendix_modules)
            LOADER_INTERFACE.free_library(get_DNLM_for_appendix_load(),
                                          ldn, "");
        }
      }
    }

    public uint display_proc_called_from_win32(int app_data,
                                               uint message_type,
                                               string message,
                                               uint param)
    {
      uint ret_val = 0;

      // Type 666 is a request rather than output: the message names a library to load. The method
      // returns uint.MaxValue if that load fails and 0 otherwise.
      if (message_type == 666)
      {
        LOADER_DOTNET ldn = (LOADER_DOTNET)LOADER_INTERFACE.load_library(
                                      get_DNLM_for_appendix_load(),
                                      message,
                                      "");
        if (ldn == null)
        {
          ret_val = uint.MaxValue;
        }
        else
        {
          if (appendix_modules == null)
            appendix_modules = new List<LOADER_DOTNET>();
          appendix_modules.Add(ldn);
        }
      }
      else
      {
        // Other messages are forwarded. The delegate must be set first, as init_overlay does in
        // LOADER_WIN32.
        module_output_delegate(message_type, message, param);
      }
      
      return ret_val;
    }

    private DOTNET_LOADER_MODULE get_DNLM_for_appendix_load()
    {
      // A new DOTNET_LOADER_MODULE is built per call, rooted at the native DLL's folder and
      // sharing this module's output delegates.
      DOTNET_LOADER_MODULE dnlm = new DOTNET_LOADER_MODULE();
      dnlm.module_path = System.IO.Path.GetDirectoryName(lw32.m_file_name);
      dnlm.module_output_delegate = this.module_output_delegate;
      dnlm.server_output_delegate = lw32.m_server_output_delegate;
      return dnlm;
    }
  }

  /// <summary>
  /// P/Invoke declarations for the LoaderWin32.dll helper, which loads and unloads the DLLs, calls
  /// init_overlay and lists imports.
  /// </summary>
  internal class WIN32_MODULE
  {
    [DllImport("LoaderWin32.dll", CharSet = CharSet.Ansi)]
    public extern static uint load_win32_overlay([MarshalAs(UnmanagedType.LPStr)] string library_file_path,
                                                 ref IntPtr module_handle);
    
    //--------------------------------------
    [DllImport("LoaderWin32.dll")]
    public extern static uint unload_win32_overlay(IntPtr unload_win32_overlay);
    
    //--------------------------------------
    [DllImport("LoaderWin32.dll", CharSet = CharSet.Ansi)]
    public extern static int call_init_overlay(
                              IntPtr init_overlay,
                              DisplayProc display_proc,
                              IntPtr app_data,
                              [MarshalAs(UnmanagedType.LPStr)]
                              string cmd_line);

    //--------------------------------------
    [DllImport("LoaderWin32.dll", CharSet = CharSet.Ansi)]
    public extern static void get_module_imports([MarshalAs(UnmanagedType.LPStr)]
                                                 string file_name,
                                                 StringBuilder imports_str,
                                                 int imports_str_max);
  }
}
