/*
 * Wraps a native DLL as a loader module. load_library creates a WIN32_LOADER_MODULE and loads the
 * file. init_overlay calls the DLL's init_overlay entry through the native helper, passing a
 * callback into managed code. free_library unloads the DLL. init_overlay depends on the entry
 * pointer found by a successful load_library.
 */
using System;
using System.Reflection;

namespace TalriVia
{
  //----------------------------------------------------------------------
  internal delegate uint DisplayProc(int app_data,
                                     uint message_type,
                                     string message,
                                     uint param);

  //----------------------------------------------------------------------
  internal class LOADER_WIN32 : LOADER_MODULE_INTERFACE
  {
    WIN32_LOADER_MODULE m_lm;

    public LOADER_WIN32(string file_name,
                        string description,
                        string cmd_line,
                        MODULE_CERTIFICATE_INFO cert_info,
                        ServerOutputDelegate server_output_delegate)
      : base(file_name, description, cmd_line, cert_info,
             LOADER_FILE_TYPE.WIN32, server_output_delegate)
    {
      m_lm = null;
    }

    //--------------------------------------
    public
    override
    bool load_library()
    {
      try
      {
        m_lm = new WIN32_LOADER_MODULE(this);
        // This changes the current directory for the whole process to the DLL's folder and does
        // not restore it.
        System.IO.Directory.SetCurrentDirectory(
                    System.IO.Path.GetDirectoryName(m_file_name));
        if (m_lm.load(m_file_name) == true)
          return true;
        // The module's failure text becomes the message appended to m_output, and the method
        // returns false.
        throw new Exception(m_lm.last_error_str);
      }
      catch (Exception e)
      {
        m_output.Append(e.Message);
      }
      return false;
    }

    //--------------------------------------
    public override void free_library()
    {
      if (m_lm != null)
      {
        m_lm.unload();
        m_lm = null;
      }
    }

    //--------------------------------------
    public
    override
    FB_ERROR init_overlay(string cmd_line)
    {
      uint errorNumber = 65535;
      uint errorGroup = 65535;
      int error_code;
      try
      {
        // The delegate is set before the call, so messages sent during init_overlay reach
        // loader_module_display_proc.
        m_lm.module_output_delegate = loader_module_display_proc;
        error_code = WIN32_MODULE.call_init_overlay(
                                      m_lm.init_overlay,
                                      m_lm.display_proc_called_from_win32,
                                      IntPtr.Zero,
                                      cmd_line);
        // The returned int is split into a group from the bits above the low byte and a number
        // from the low 8 bits; 0x0203 gives group 2 and number 3. A zero return still yields an
        // FB_ERROR(0, 0), not null.
        return new FB_ERROR((DUMMY_UINT_ENUM)(error_code >> 8),
                            (DUMMY_UINT_ENUM)(error_code & 0xFF));
      }
      catch (TargetInvocationException e)
      {
        // Invocation exceptions are rethrown with a formatted inner message. Any other exception
        // is appended to m_output and yields group 65535 and number 65535.
        throw new Exception(format_invocation_exception_error(e.InnerException));
      }
      catch (Exception e)
      {
        m_output.Append(e.ToString());
      }
      return new FB_ERROR((DUMMY_UINT_ENUM)errorGroup, (DUMMY_UINT_ENUM)errorNumber);
    }
  }
}
