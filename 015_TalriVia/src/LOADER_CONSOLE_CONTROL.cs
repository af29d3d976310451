/*
 * Starts LoaderConsole.exe with a load or unload switch and, when asked, polls GLOBAL_LOAD_STATE
 * for the same directory until the summary reaches a target state or a pass limit runs out. Flags
 * choose whether to wait, whether waiting pumps the Windows Forms message queue, and whether /ni
 * is appended. Unloading also probes a named Win32 event to tell whether a controlled unload is
 * under way, and then waits for that event to go away.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace TalriVia
{
  public class LOADER_CONSOLE_CONTROL
  {
    const string LOADER_CONSOLE_PROGRAM = "LoaderConsole.exe";
    /// <summary>
    /// This directory is used both to find LoaderConsole.exe and to find Global.xml for state
    /// polling.
    /// </summary>
    string m_program_path;

    /// <summary>
    /// Values are bit flags and are meant to be combined with |.
    /// </summary>
    public enum FLAGS : uint
    {
      NoFlags                      = 0,
      WaitUntilDone                = 1,
      CallDoEventsWhileWaiting     = 2,
      UnloadConsoleAfterwards      = 4
    }

    //----------------------------------------------
    public LOADER_CONSOLE_CONTROL()
    {
      m_program_path = Application.StartupPath;
    }

    //------------------------------------------------------
    /// <param name="console_program_directory">
    /// The full name of the directory containing Global.xml and LoaderConsole.exe
    /// </param>
    public LOADER_CONSOLE_CONTROL(string console_program_directory)
    {
      m_program_path = console_program_directory;
    }

    //----------------------------------------------
    /// <param name="flags">WaitUntilDone, CallDoEventsWhileWaiting</param>
    public FB_ERROR load_all_processes(LOADER_CONSOLE_CONTROL.FLAGS flags)
    {
      FB_ERROR fb_error = null;
      int count = 0;

      string cmd_line = "/l";
      if (is_flag_set(flags, FLAGS.UnloadConsoleAfterwards))
      {
        cmd_line += " /ni";
      }
      if ((fb_error = run_program(LOADER_CONSOLE_PROGRAM, cmd_line)) == null)
      {
        if (is_flag_set(flags, FLAGS.WaitUntilDone))
        {
          GLOBAL_LOAD_STATE gls = new GLOBAL_LOAD_STATE(m_program_path);
          
          // The first poll comes 2 s after the start, and each later one 1 s after the last.
          sleep(2000, flags);
          while ((fb_error = gls.set_state()) == null)
          {
            // The first two polls never end the wait. From the third on, Loaded or PartiallyLoaded
            // stops it, and the 30th poll (about 31 s of sleeping) stops it in any state. A
            // set_state error ends the loop and is returned.
            if (++count >= 3)
            {
              if (gls.load_state == GLOBAL_LOAD_STATE.LOAD_STATE.Loaded
                  || gls.load_state == GLOBAL_LOAD_STATE.LOAD_STATE.PartiallyLoaded
                  || count >= 30)
              {
                break;
              }
            }
            sleep(1000, flags);
          }
        }
      }
      return fb_error;
    }

    //----------------------------------------------
    /// <param name="flags">WaitUntilDone, CallDoEventsWhileWaiting</param>
    public FB_ERROR unload_all_processes(LOADER_CONSOLE_CONTROL.FLAGS flags)
    {
      FB_ERROR fb_error = null;
      
      int count = 0;
      bool controlled_unload_in_progress = false;
      // The event name is derived from the full path of Global.xml in the program directory.
      string event_3_name = LOADER_SERVER.get_ldr_console_splash_event_name(
                                    Path.Combine(m_program_path, "Global.xml"));
                        
      GLOBAL_LOAD_STATE gls = new GLOBAL_LOAD_STATE(m_program_path);
      
      // The state is polled once before the console is started; the start happens on the first
      // pass.
      while ((fb_error = gls.set_state()) == null)
      {
        if (count++ == 0)
        {
          string cmd_line = "/u";
          if (is_flag_set(flags, FLAGS.UnloadConsoleAfterwards))
          {
            cmd_line += " /ni";
          }
          // Without WaitUntilDone the method returns straight after starting the console.
          if ((fb_error = run_program(LOADER_CONSOLE_PROGRAM, cmd_line)) != null
              || is_flag_set(flags, FLAGS.WaitUntilDone) == false)
          {
            break;
          }
        }
        
        // On the first pass this checks the state read before the start, so an already unloaded
        // system returns at once.
        if (gls.load_state == GLOBAL_LOAD_STATE.LOAD_STATE.NotLoaded)
          break;
        
        // From the third pass on, the event is probed once per pass until it is found; once found,
        // the flag stays set.
        if (count >= 3 && controlled_unload_in_progress == false)
        {
          try  // to see if controlled unload is in progress
          {
            const W32Event.EVENT_FLASGS
              SYNCHRONIZE = W32Event.EVENT_FLASGS.SYNCHRONIZE,
              EVENT_ALL_ACCESS = W32Event.EVENT_FLASGS.EVENT_ALL_ACCESS,
              GENERIC_ALL_ACCESS = SYNCHRONIZE | EVENT_ALL_ACCESS;
            uint h3;
            if ((h3 = W32Event.OpenEvent(GENERIC_ALL_ACCESS, false, event_3_name)) != 0)
            {
              W32Event.CloseHandle(h3);
              controlled_unload_in_progress = true;
            }            
          }
          catch { }
        }
        // If a controlled unload was seen, passes 7 and later stop on Loaded or PartiallyLoaded;
        // otherwise that check starts at pass 10. Pass 30 stops in any state.
        if (count >= 7 && (controlled_unload_in_progress || count >= 10))
        {
          if ((gls.load_state == GLOBAL_LOAD_STATE.LOAD_STATE.Loaded
               || gls.load_state == GLOBAL_LOAD_STATE.LOAD_STATE.PartiallyLoaded)
              || count >= 30)
          {
            break;
          }
        }
        sleep(1000, flags);
      }

      if (fb_error == null)
      {
        if (controlled_unload_in_progress)
        {
          // The event is probed every 500 ms, at most ten times (about 4.5 s), until OpenEvent
          // returns 0 or throws.
          count = 0;
          while (true)
          {
            uint h3 = 0;
            try
            {
              const W32Event.EVENT_FLASGS
              SYNCHRONIZE = W32Event.EVENT_FLASGS.SYNCHRONIZE,
              EVENT_ALL_ACCESS = W32Event.EVENT_FLASGS.EVENT_ALL_ACCESS,
              GENERIC_ALL_ACCESS = SYNCHRONIZE | EVENT_ALL_ACCESS;
              if ((h3 = W32Event.OpenEvent(GENERIC_ALL_ACCESS, false, event_3_name)) == 0)
              {
                break;
              }
              W32Event.CloseHandle(h3);
            }
            catch
            {
              break;
            }
            if (++count >= 10)
              break;
            sleep(500, flags);
          }
        }
      }
      return fb_error;
    }
    
    FB_ERROR run_program(string program_to_run, string cmd_line)
    {
      FB_ERROR fb_error = null;

      // A bare program name is looked for in m_program_path; if it is not there, the name is
      // passed on unchanged.
      if (program_to_run.IndexOfAny(new char[] { '/', '\\' }) == -1)
      {
        string full_name = Path.Combine(m_program_path, program_to_run);
        if (File.Exists(full_name))
          program_to_run = full_name;
      }
      
      try
      {
        ProcessStartInfo psi = new ProcessStartInfo(
                             program_to_run, cmd_line);
                         
        psi.UseShellExecute = false;
        // The started process is neither waited on nor kept.
        Process.Start(psi);
      }
      catch (Exception e)
      {
        fb_error = new FB_ERROR(e.Message);
      }
      return fb_error;
    }
    
    void sleep(int millisecond_delay, FLAGS flags)
    {
      if (is_flag_set(flags, FLAGS.CallDoEventsWhileWaiting))
      {
        // The delay is sliced into 100 ms steps with message pumping; 2000 gives 20 steps. Because
        // of the do-while, anything under 200 (such as 50, where to_do is 0) still runs exactly
        // one step.
        int to_do = millisecond_delay / 100;
        do
        {
          Thread.Sleep(100);
          Application.DoEvents();
        }
        while (--to_do > 0);
      }
      else
      {
        Thread.Sleep(millisecond_delay);
      }
      return;
    }
    
    bool is_flag_set(FLAGS flags, FLAGS this_flag)
    {
      // This is true only when every bit of this_flag is set, so testing NoFlags is always true.
      return (flags & this_flag) == this_flag;
    }

  }
}
