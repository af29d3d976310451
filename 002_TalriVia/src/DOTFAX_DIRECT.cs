/*
 * Wraps a native fax comm driver interface as managed fax ports and sessions. DOTFAX_DIRECT links
 * each selected driver, walks its device list and opens one DOTFAX_DIRECT_PORT per device, which
 * starts that port's worker thread. The thread blocks on an event that the native side and managed
 * callers signal, refreshes status into the port's managed structures, and acts on pending dial or
 * release commands or on a detected ring, running the session's process_callback on itself. A
 * DOTFAX_DIRECT_SESSION drives image writes and reads, audio reads and page ends through its port,
 * waiting on the same event between steps. Transmit-capable ports wait on a shared free list, from
 * which start_send_port takes one and to which _release_session returns it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;

namespace TalriVia
{
  // =============================================================================
  // DOTFAX_DIRECT_PORT:
  // A fax port driven directly through the fax comm interface.

  public class DOTFAX_DIRECT_PORT
  {
    
    /// <summary>
    /// Owning DOTFAX_DIRECT, used for the shared free list, the receive callback and the log
    /// callback.
    /// </summary>
    internal         DOTFAX_DIRECT             dotfax_direct;
    /// <summary>
    /// Native comm handle from fax_comm_open. It is zero before open and after close, and it is
    /// where port.fax_comm is marshalled to before each native call that reads parameters.
    /// </summary>
    internal         IntPtr                    fc_ptr = IntPtr.Zero;
    public           DOTFAX_PORT               port;
    internal         DOTFAX_DIRECT_SESSION     direct_session;
    /// <summary>
    /// Interface pointer of the driver this device belongs to, shared by every port of that driver.
    /// </summary>
    internal         IntPtr                    fci_ptr;
    /// <summary>
    /// Points at this device's entry in the driver's native device list; it is re-read into
    /// port.device.fax_device when a configuration change is reported.
    /// </summary>
    internal         IntPtr                    fd_ptr; 
    /// <summary>
    /// Unmanaged buffer of FAX_STATUS size, allocated in open and freed in close, that
    /// fax_comm_get_status fills before it is copied into port.fax_status.
    /// </summary>
    internal         IntPtr                    fax_status_ptr = IntPtr.Zero;
    
    /// <summary>
    /// Worker thread running thread_func; release_session compares the current thread against it to
    /// decide whether to release inline.
    /// </summary>
    internal         Thread                    thread;
    /// <summary>
    /// Pending command bits for the worker thread, read and cleared under the port's monitor.
    /// start_send_port assigns DIAL_MASK outright, replacing any other pending bit.
    /// </summary>
    internal         DOTFAX_DIRECT_THREAD_CMDS thread_cmds;
    
    /// <summary>
    /// Dial parameters that thread_func copies into port.fax_comm when it handles DIAL_MASK;
    /// cleared when the session is released.
    /// </summary>
    internal         DOTFAX_START_SEND_PORT    start_send_port;
    
    /// <summary>
    /// Wraps the native event from port.fax_comm; the worker thread and session waits block on it,
    /// and managed code sets it to wake them. Being auto-reset, each Set releases one waiter.
    /// </summary>
    internal         AutoResetEvent            wait_status_change_event;

    /// <summary>
    /// Node for the shared free list, created only for transmit-capable devices. Its List is null
    /// while the port is taken for a session, and non-null while the port is free.
    /// </summary>
    internal         LinkedListNode<DOTFAX_DIRECT_PORT>     send_capable_free_list_node;

    internal         SHOW                      show = new SHOW();
    /// <summary>
    /// Count of audio bytes reported by the latest get_status; read_audio_data sizes its buffer
    /// from it.
    /// </summary>
    internal         uint                      audio_read_buffer_count;
    /// <summary>
    /// One-based position of the port across all drivers in init order; _release_session uses it to
    /// order receive-capable ports on the free list.
    /// </summary>
    internal         int                       channel_number;
  
    // =============================================================================
   
    internal DOTFAX_DIRECT_PORT(DOTFAX_DIRECT dotfax_direct, DOTFAX_DRIVER driver, IntPtr fd_ptr, FAX_DEVICE fd)
    {
      this.dotfax_direct = dotfax_direct;
      // The DOTFAX_PORT holds the managed copies of the device, comm and status structures that
      // every other method reads and writes.
      port = new DOTFAX_PORT(driver.driver_name, fd);
      fci_ptr = driver.fci_ptr;
      this.fd_ptr = fd_ptr;
    }
  
    // =============================================================================

    public SHOW get_show() { return show; }

    // =============================================================================

    public DOTFAX_DIRECT_SESSION get_direct_session() { return direct_session; }
    
    // =============================================================================
    
    internal void get_status()
    {
      // Monitor locks are reentrant, so this also works when the caller already holds the port, as
      // thread_func does.
      lock(this) 
      {
        // Fills the unmanaged status buffer and reports how many audio bytes are ready.
        DOTFAX_W32_IMPORTS.fax_comm_get_status(fci_ptr, 
                                               fc_ptr,
                                               fax_status_ptr,
                                               out audio_read_buffer_count);

        // PtrToStructure overwrites every field, delta bits included, so the bits gathered by
        // earlier refreshes are saved and ORed back. Example: a first refresh that reports a
        // configuration change and a second that reports none still leave that bit set until
        // thread_func clears it after its pass.
        FAX_STATUS_DELTA_BITS status_delta_bits = port.fax_status.status_delta_bits;
        Marshal.PtrToStructure(fax_status_ptr, port.fax_status);
        port.fax_status.status_delta_bits |= status_delta_bits;

        // Only on a configuration change are the comm and device structures copied back from
        // native memory, picking up values the driver changed.
        if((port.fax_status.status_delta_bits & FAX_STATUS_DELTA_BITS.CONFIGURED_MASK) != 0) {
          Marshal.PtrToStructure(fc_ptr, port.fax_comm);
          Marshal.PtrToStructure(fd_ptr, port.device.fax_device);
        }
      }
    }
    
    // =============================================================================

    internal void reset() 
    { 
      show.line_write("reset"); 
      // Completion is not awaited here; reset_and_set_auto_answer_mode waits for the driver's
      // command_state to reach zero.
      DOTFAX_W32_IMPORTS.fax_comm_reset(fci_ptr, fc_ptr); 
    }

    // =============================================================================

    internal void dial(bool dont_use_dial_prefix)
    { 
      show.line_write("dial dont_use_dial_prefix = {0}  number = {1}",
                      dont_use_dial_prefix, port.fax_comm.dial_number);
      // The driver reads the dial number and the other send parameters from fc_ptr, so the managed
      // copy is pushed first.
      Marshal.StructureToPtr(port.fax_comm, fc_ptr, false);
      DOTFAX_W32_IMPORTS.fax_comm_dial(fci_ptr, fc_ptr, dont_use_dial_prefix); 
    }

    // =============================================================================

    internal void set_auto_answer_mode(byte rings_before_answer)
    {
      // Kept in the managed copy so later StructureToPtr calls, such as in dial or accept_receive,
      // carry the same ring count.
      port.fax_comm.rings_before_answer = rings_before_answer;
      show.line_write("set_auto_answer_mode rings_before_answer = {0}",
                      port.fax_comm.rings_before_answer);
      Marshal.StructureToPtr(port.fax_comm, fc_ptr, false);
      DOTFAX_W32_IMPORTS.fax_comm_set_auto_answer_mode(fci_ptr, fc_ptr);
    }

    // =============================================================================

    internal void write_image_data(byte[] image_data, int offset, int count)
    {
      // Each pass asks how many bytes the driver's write buffer accepts, copies at most that many
      // into the shared transfer area and commits them. Example: count 5000 with 2048 accepted per
      // pass writes 2048, 2048, then 904, ending when count reaches zero.
      while(count != 0) {
        int max_bytes_to_write = (int)DOTFAX_W32_IMPORTS.fax_comm_get_write_image_ptr(fci_ptr, fc_ptr);
        if(max_bytes_to_write > count)
          max_bytes_to_write = count;
        Marshal.Copy(image_data, 
                     offset, 
                     DOTFAX_W32_IMPORTS.get_transfer_image_ptr(fc_ptr),
                     max_bytes_to_write);
        DOTFAX_W32_IMPORTS.fax_comm_put_write_image_ptr(fci_ptr, 
                                                        fc_ptr, 
                                                        (uint)max_bytes_to_write);
        count -= max_bytes_to_write;
        offset += max_bytes_to_write;
      }
    }

    // =============================================================================

    internal byte[] read_image_data()
    {
      // The buffer's size comes from the last refreshed max_image_transfer_size and bounds the
      // total read; with a size of zero an empty array, not null, is returned.
      int expected_image_read_size = port.fax_status.max_image_transfer_size;
      
      byte[] image_data = new byte[expected_image_read_size];
      
      int actual_image_read_size = 0;
      
      // Each pass reads the bytes available, ending on zero. A pass is clamped to the buffer's
      // remaining room and only the copied count is committed, so the rest stays with the driver.
      // Example: a 1000-byte buffer with passes offering 600 then 700 takes 600, then 400, and
      // stops full.
      while((expected_image_read_size = (int)DOTFAX_W32_IMPORTS.fax_comm_get_read_image_ptr(fci_ptr, fc_ptr))
              != 0) {
        if(expected_image_read_size + actual_image_read_size > image_data.Length)
          expected_image_read_size = image_data.Length - actual_image_read_size;
        Marshal.Copy(DOTFAX_W32_IMPORTS.get_transfer_image_ptr(fc_ptr),
                     image_data, 
                     actual_image_read_size,
                     expected_image_read_size);
        DOTFAX_W32_IMPORTS.fax_comm_put_read_image_ptr(fci_ptr, 
                                                       fc_ptr, 
                                                       (uint)expected_image_read_size);
        actual_image_read_size += expected_image_read_size;
        if(actual_image_read_size >= image_data.Length) break;
      }
      
      // A short read is trimmed to an exact-length copy, for example 300 of 1000 bytes gives a
      // 300-byte array; nothing read at all gives null.
      if(actual_image_read_size != image_data.Length) {
        if(actual_image_read_size == 0) return null;
        byte[] new_image_data = new byte[actual_image_read_size];
        Array.Copy(image_data, new_image_data, actual_image_read_size);
        return new_image_data;
      }
      
      return image_data;
    }

    // =============================================================================

    internal byte[] read_audio_data()
    {
      // Sized from audio_read_buffer_count of the last get_status; the same clamp-and-commit loop
      // as read_image_data fills it, but the array keeps its full length, so bytes past those read
      // stay zero.
      byte[] audio_data = new byte[audio_read_buffer_count];
      
      int actual_audio_read_size = 0;
      
      IntPtr audio_ptr;
      int expected_audio_read_size;
      
      while((expected_audio_read_size = (int)DOTFAX_W32_IMPORTS.get_read_audio_ptr(fci_ptr, fc_ptr, out audio_ptr))
              != 0) {
        if(expected_audio_read_size + actual_audio_read_size > audio_data.Length)
          expected_audio_read_size = audio_data.Length - actual_audio_read_size;        
        Marshal.Copy(audio_ptr,
                     audio_data, 
                     actual_audio_read_size,
                     expected_audio_read_size);
        DOTFAX_W32_IMPORTS.put_read_audio_ptr(fci_ptr, 
                                              fc_ptr, 
                                              (uint)expected_audio_read_size);
        actual_audio_read_size += expected_audio_read_size;
        if(actual_audio_read_size >= audio_data.Length) break;
      }
      
      return audio_data;
    }
    
    // =============================================================================

    internal void end_send_page(bool more_pages_to_follow, 
                                uint page_line_count)
    { 
      show.line_write(string.Format("end_send_page more_pages={0} lines={1}", 
                                    more_pages_to_follow, page_line_count)); 
      // Tells the driver the current page is finished, whether another page follows, and how many
      // lines it had.
      DOTFAX_W32_IMPORTS.fax_comm_end_send_transfer_page(fci_ptr, 
                                                         fc_ptr,
                                                         more_pages_to_follow,
                                                         page_line_count);
    }
     
    // =============================================================================

    internal void next_receive_page() 
    { 
      show.line_write("next_receive_page"); 
      // Asks the driver to move on to the next received page; the caller does not wait for a
      // status change afterwards.
      DOTFAX_W32_IMPORTS.fax_comm_next_receive_transfer_page(fci_ptr, fc_ptr); 
    }
    
    // =============================================================================

    private void reset_and_set_auto_answer_mode()
    {
      // Resets the channel, then wakes on each event signal and refreshes status until the driver
      // reports a command_state of zero. Only then, and unless DOTFAX.doing_uninit is set,
      // receive-capable devices are re-armed with their configured ring count.
      reset();
      
      for(;;) {
        wait_status_change_event.WaitOne();
        lock(this) {
          get_status();
          if(port.fax_status.command_state == 0) break;
        }
      }
      if(!DOTFAX.doing_uninit &&
         (port.device.fax_device.mode & FAX_MODE.RECV_CAPABLE_MASK) != 0)
        set_auto_answer_mode(port.device.fax_device.rings_before_answer);
    }
    
    // =============================================================================

    private void _release_session()
    {
      show.line_write("_release_session");
      // The port is returned to idle before direct_session is cleared, and release_session on
      // another thread spins until that field changes, so it returns only after the reset has
      // finished.
      reset_and_set_auto_answer_mode();
      start_send_port = null;
      direct_session = null;
      // Only transmit-capable ports have a node, and a node whose List is null is off the free
      // list; this keeps a port from being added twice.
      if(send_capable_free_list_node != null && send_capable_free_list_node.List == null) {
        lock(dotfax_direct.send_capable_free_list) {
          if((port.device.fax_device.mode & FAX_MODE.RECV_CAPABLE_MASK) != 0) {
            //---------------------------------------------------------------------
            // keep the receive capable ports ordered ahead of the send only ports

            LinkedListNode<DOTFAX_DIRECT_PORT> curr_node = dotfax_direct.send_capable_free_list.Last;
            // Walks back from the tail and inserts after the first port with a lower channel
            // number or no receive capability, so receive-capable ports stay after send-only ones
            // in channel order. Example: list S1, R2, R4 with R3 returning: R4 is skipped, R2
            // matches, giving S1, R2, R3, R4. An empty list takes it at the front.
            for(;;) {
              if(curr_node == null) {
                dotfax_direct.send_capable_free_list.AddFirst(send_capable_free_list_node);
                break;
              }
              DOTFAX_DIRECT_PORT curr_direct_port = curr_node.Value;
              if(channel_number > curr_direct_port.channel_number ||
                 (curr_direct_port.port.device.fax_device.mode & FAX_MODE.RECV_CAPABLE_MASK) == 0) {
                dotfax_direct.send_capable_free_list.AddAfter(curr_node, send_capable_free_list_node);
                break;
              }
              curr_node = curr_node.Previous;
            }
          }
            
          else
            dotfax_direct.send_capable_free_list.AddFirst(send_capable_free_list_node);
        }
      }
      show.line_write("_release_session EXIT");
    }
    
    // =============================================================================

    internal void release_session(DOTFAX_DIRECT_SESSION session_to_release)
    {
      show.line_write("release_session");
      // On the port's own thread, as when a session closes inside process_callback, the release
      // runs inline. Otherwise the request is posted, the thread is woken, and the caller yields
      // until direct_session no longer holds the session being released.
      if(Thread.CurrentThread == thread)
        _release_session();
      else {
        lock(this) 
          thread_cmds |= DOTFAX_DIRECT_THREAD_CMDS.RELEASE_SESSION_MASK;
      
        wait_status_change_event.Set();

        while(direct_session == session_to_release)
          Thread.Sleep(0);
      } 
      show.line_write("release_session EXIT");
    }
    
    // =============================================================================

    private void thread_func()
    {
      show.line_write("thread_func START");
      
      // The first reset runs before the monitor is taken, so it does not hold the port while
      // waiting for the driver.
      reset_and_set_auto_answer_mode();

      // The monitor is held for the whole loop and released only around blocking waits and
      // callbacks, so status refresh and command checks are atomic with respect to other code that
      // locks this port, such as start_send_port's check of direct_session.
      Monitor.Enter(this);

      for(;;) {
        // This is the loop's only exit: direct_session is cleared and the monitor released.
        if(DOTFAX.doing_uninit) {
          direct_session = null;
          Monitor.Exit(this);
          break;
        }
        // The finally clears status_delta_bits after every pass, continue paths included, so the
        // bits get_status ORs together cover only the refreshes of one pass, including those the
        // session makes inside process_callback.
        try {
          get_status();
            
          // The monitor is released around _release_session because it blocks on the status event;
          // the bit is cleared only after the monitor is held again.
          if((thread_cmds & DOTFAX_DIRECT_THREAD_CMDS.RELEASE_SESSION_MASK) != 0) {
            Monitor.Exit(this);
            _release_session();
            Monitor.Enter(this);
            thread_cmds &= ~DOTFAX_DIRECT_THREAD_CMDS.RELEASE_SESSION_MASK;
          }
            
          // Copies the queued send parameters into port.fax_comm, adds sniffer mode when asked
          // for, and dials. The session's process_callback then runs on this thread without the
          // monitor and drives the whole transfer; the loop resumes once it returns.
          if((thread_cmds & DOTFAX_DIRECT_THREAD_CMDS.DIAL_MASK) != 0) {
            show.line_write("direct thread - DIAL CMD");
            thread_cmds &= ~DOTFAX_DIRECT_THREAD_CMDS.DIAL_MASK;
            if(dotfax_direct.net_server_log_write_callback != null)
              dotfax_direct.net_server_log_write_callback("DOTFAX_DIRECT_PORT dial-" + port.device.fax_device.fax_device_name);
            port.fax_comm.local_csid = start_send_port.local_csid;
            port.fax_comm.sub_address = start_send_port.sub_address;
            port.fax_comm.caller_id = start_send_port.caller_id;
            port.fax_comm.allowed_send_transfer_types = start_send_port.allowed_transfer_types;
            port.fax_comm.allowed_send_image_types = start_send_port.allowed_image_types;
            port.fax_comm.dial_number = start_send_port.dial_number;
            if(start_send_port.sniffer_mode)
              port.fax_comm.mode |= FAX_COMM_MODE.SNIFFER_MODE;
            dial(start_send_port.dont_use_dial_prefix);
            Monitor.Exit(this);
            direct_session.process_callback(direct_session);
            Monitor.Enter(this);
            continue;
          }
          
          // A ring creates a session with no callbacks, which start_receive_port_callback fills
          // through its out parameters. With no callback, or one that declines, the held call is
          // released with false and the session dropped. Otherwise the port leaves the free list
          // so it cannot be picked for sending, and process_callback runs without the monitor.
          if((port.fax_status.mode & FAX_MODE.RING_DETECTED) != 0) {
            if(dotfax_direct.net_server_log_write_callback != null)
              dotfax_direct.net_server_log_write_callback("DOTFAX_DIRECT_PORT HOLDUP-" + port.device.fax_device.fax_device_name);
            direct_session = new DOTFAX_DIRECT_SESSION(this, null, null);
          
            Monitor.Exit(this);
            DOTFAX_DEBUG_CALLBACK debug_callback;
            if(dotfax_direct.start_receive_port_callback == null ||
               !dotfax_direct.start_receive_port_callback(direct_session, 
                                                          out direct_session.status_changed_callback,
                                                          out direct_session.process_callback,
                                                          out debug_callback)) {
              Monitor.Enter(this);
              DOTFAX_W32_IMPORTS.fax_comm_release_holdup(fci_ptr, fc_ptr, false);
              direct_session = null;
            } else {
              if(send_capable_free_list_node != null) {
                lock(dotfax_direct.send_capable_free_list) {
                  dotfax_direct.send_capable_free_list.Remove(send_capable_free_list_node);              
                }              
              }
              direct_session.process_callback(direct_session);
                  
              Monitor.Enter(this);
            }
            continue;
          }

          // An idle line is reset and re-armed for auto answer, with the monitor released during
          // the wait.
          if((port.fax_status.mode & FAX_MODE.IDLE_MASK) != 0) {
            Monitor.Exit(this);
            reset_and_set_auto_answer_mode();
            Monitor.Enter(this);
            continue;
          }
            
          // Nothing to act on, so the monitor is released while waiting for the next driver or
          // managed signal.
          Monitor.Exit(this);
          wait_status_change_event.WaitOne();
          Monitor.Enter(this);
        } 
        catch { // Any exceptions, probably thread aborted thread.
          // The monitor may have been released when the exception arose; it is held again before
          // the next pass.
          try { Monitor.Exit(this); } catch(SynchronizationLockException) {}
          // The monitor is entered again so the next pass runs holding it, as the rest of the loop
          // expects.
          Monitor.Enter(this);
        }
        finally {port.fax_status.status_delta_bits = 0;}
      }
      show.line_write("thread_func EXIT");
    }

    // =============================================================================

    internal void open() 
    {
      show.line_write("open");
      // The status buffer is allocated before the worker thread can call get_status.
      INTEROP_UTIL.alloc_unmanaged_data(ref fax_status_ptr, Marshal.SizeOf(typeof(FAX_STATUS)));
      uint err;
      // On an open failure an exception is thrown, and neither the event nor the thread is set up.
      if((err = DOTFAX_W32_IMPORTS.fax_comm_open(fci_ptr, fd_ptr, out fc_ptr)) != 0) 
        FB_EXCEPTION.throw_fb_exception(new FB_ERROR(err));
      show.open(port.device.fax_device);
      // Initial managed copy of the comm structure, whose event handle is used next.
      port.fax_comm = (FAX_COMM)Marshal.PtrToStructure(fc_ptr, typeof(FAX_COMM));
      wait_status_change_event = new AutoResetEvent(false);
      // Points the managed event at the driver's native event; with ownsHandle false, disposing
      // the managed handle does not close the native one.
      wait_status_change_event.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(port.fax_comm.wait_status_change_event, false);
      port.fax_status = new FAX_STATUS();
      // The worker thread gets a 128 KiB stack and starts last, after the status buffer and event
      // are ready.
      thread = new Thread(thread_func, 131072);
      thread.Start();
    }
    
    // =============================================================================

    internal void close() 
    { 
      show.line_write("close"); 
      // Set wakes the thread, and Join returns only after thread_func exits, which it does once
      // DOTFAX.doing_uninit is set.
      if(thread != null) {
        wait_status_change_event.Set();
        thread.Join();
        thread = null;
      }
      if(fc_ptr != IntPtr.Zero) {
        // The native comm handle is closed after the thread has stopped using it, and zeroed so a
        // repeat close skips this.
        DOTFAX_W32_IMPORTS.fax_comm_close(fci_ptr, fc_ptr);
        fc_ptr = IntPtr.Zero;
      }
      if(wait_status_change_event != null)
        wait_status_change_event.SafeWaitHandle = null;
      INTEROP_UTIL.free_unmanaged_data(ref fax_status_ptr);
      port.fax_status = null;
      port.fax_comm = null;
    }
  }

  // =============================================================================

  public class DOTFAX_DIRECT_SESSION : DOTFAX_SESSION
  {
    /// <summary>
    /// Port this session runs on; its event, status and show are shared with the port.
    /// </summary>
    public DOTFAX_DIRECT_PORT direct_port;
  
    //---------------------------------------------------------------------------

    public DOTFAX_PROCESS_CALLBACK process_callback;
      
    //---------------------------------------------------------------------------

    internal bool _aborting;
    /// <summary>
    /// Null for a receive session until start_receive_port_callback fills it through its out
    /// parameter.
    /// </summary>
    internal DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback;
    
    //===========================================================================

    internal DOTFAX_DIRECT_SESSION(DOTFAX_DIRECT_PORT direct_port,
                                   DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
                                   DOTFAX_PROCESS_CALLBACK process_callback) : base (direct_port.port)
    {
      // The base class is given the port's DOTFAX_PORT, so the session and the port share the same
      // status and comm structures.
      this.status_changed_callback = status_changed_callback; 
      this.direct_port = direct_port;
      this.process_callback = process_callback;
    }

    // =============================================================================
    
    public override SHOW show
    { 
      // Logging goes to the port's SHOW; assigning this property has no effect.
      get { return direct_port.show; }
      set { }
    }

    // =============================================================================

    public override AutoResetEvent wait_event
    {
      // The same auto-reset event the port thread waits on.
      get { return direct_port.wait_status_change_event; }
    }

    // =============================================================================
    
    public override bool aborting 
    { 
      get { return _aborting; }
      set
      {
        // The assigned value is ignored: any set marks the session aborting, and signals the event
        // so a blocked wait returns and sees the flag.
        _aborting = true;
        direct_port.wait_status_change_event.Set();
      }
    }

    // =============================================================================

    public override uint audio_read_buffer_count 
    { get { return direct_port.audio_read_buffer_count; } }

    // =============================================================================

    public override void update_status() 
    {
      // Refreshes the port's status, then reports it through the session's status callback.
      direct_port.get_status();
      status_changed_callback(this);
    }
 
    // =============================================================================

    // Will return after status has changed.
    // Returns immediately if in on hook state.
    
    public override void wait_and_update_status() 
    {
      // Returns without waiting once aborting is set, as well as in the on-hook state.
      if(_aborting || (port.fax_status.mode & FAX_MODE.IDLE_MASK) != 0) return;
      direct_port.wait_status_change_event.WaitOne();
      update_status(); 
    }
    
    // =============================================================================
    
    public override void write(DOTFAX_WRITE write)
    {
      for(;;) {
        // Stops on abort or on an idle line, leaving write.offset and write.count at the progress
        // made so far.
        if(_aborting || (direct_port.port.fax_status.mode & FAX_MODE.IDLE_MASK) != 0) break;
        int max_image_transfer_size = port.fax_status.max_image_transfer_size; 
        int amt = max_image_transfer_size;
        // Writes at most the room the driver reports, clamped to what remains, then waits for the
        // next status change before writing more. Example: count 3000 with 1024 of room writes
        // 1024, then 1024, then 952. With no room it only waits.
        if(max_image_transfer_size > 0) { // can write more image data
          if(amt > write.count) amt = write.count;
          direct_port.write_image_data(write.data, write.offset, amt);
          write_debug_page(write.data, write.offset, amt);
          wait_and_update_status();
          write.offset += amt;
          if((write.count -= amt) != 0) continue;
          break;
        } else
          wait_and_update_status();
      }
    }
    
    // =============================================================================

    public override byte[] read() 
    {
      for(;;) {
        if(_aborting || (port.fax_status.mode & FAX_MODE.IDLE_MASK) != 0) break;
        // Data is read once at least 1024 bytes are available, or any amount once the body phase
        // is reported. The managed size is reduced by the bytes read so a later call before the
        // next refresh does not read them again, for example 1500 minus 1500 leaving zero.
        if((port.fax_status.max_image_transfer_size >= 1024) ||
         (port.fax_status.max_image_transfer_size>0 && (port.fax_status.mode & FAX_MODE.BODY_MASK) != 0)) {
          byte[] read_data = direct_port.read_image_data();
          if(read_data != null) {
            port.fax_status.max_image_transfer_size -= (ushort)read_data.Length;
            write_debug_page(read_data, 0, read_data.Length);
          }
          return read_data; // image data or null if no more image data
        }
        // In the body phase with nothing available, null is returned at once instead of waiting.
        if((port.fax_status.mode & FAX_MODE.BODY_MASK) != 0) return null;
        wait_and_update_status();
      } 
      return null;
    }

    // ============================================================================

    public override byte[] read_audio_data() { return direct_port.read_audio_data(); }
    
    // =============================================================================
    
    public override void end_send_page(DOTFAX_END_SEND_PAGE end_send_page) 
    { 
      // Skipped when aborting; otherwise the page is ended and the call waits for the driver's
      // next status change.
      if(_aborting) return;
      direct_port.end_send_page(end_send_page.more_pages_to_follow, 
                                end_send_page.page_line_count);
      wait_and_update_status();
    }

    // ============================================================================

    public override void next_receive_page(DOTFAX_NEXT_RECEIVE_PAGE next_receive_page) 
    { 
      // Skipped when aborting; unlike end_send_page it does not wait afterwards.
      if(_aborting) return;
      direct_port.next_receive_page(); 
    }

    // ============================================================================

    public override void accept_receive(DOTFAX_ACCEPT_RECEIVE accept_receive) 
    {
      // Fills in the answering parameters on the held incoming call before it is accepted.
      port.fax_comm.local_csid = accept_receive.local_csid;
      port.fax_comm.allowed_receive_transfer_types = accept_receive.allowed_transfer_types;
      port.fax_comm.allowed_receive_image_types = accept_receive.allowed_image_types;
      if(accept_receive.nsf != null) {
        // The NSF is copied into a fixed 64-byte array, with its length capped at 64: an 80-byte
        // NSF keeps its first 64 bytes.
        if((port.fax_comm.nsf1_length = (byte)accept_receive.nsf.Length) > 64) 
          port.fax_comm.nsf1_length = 64;
        port.fax_comm.nsf1 = new byte[64];
        Array.Copy(accept_receive.nsf, port.fax_comm.nsf1, port.fax_comm.nsf1_length);
      }
      // The parameters are pushed to native memory before the holdup is released with true, which
      // accepts the call; thread_func releases with false to reject it.
      Marshal.StructureToPtr(port.fax_comm, direct_port.fc_ptr, false);
      DOTFAX_W32_IMPORTS.fax_comm_release_holdup(direct_port.fci_ptr, direct_port.fc_ptr, true);
    } 

    // =============================================================================
    
    public override void close()
    { 
      // The base close runs first, then release_session, which unless on the port thread blocks
      // until the port has been reset and its session cleared.
      if(direct_port != null) direct_port.show.line_write("close");
      base.close(); 
      if(direct_port != null) direct_port.release_session(this);
    }
  }
  
  // =============================================================================

  public class DOTFAX_DIRECT
  {
  // =============================================================================

    public delegate void INIT_OUTPUT_CALLBACK(string str);
     
     /// <summary>
     /// Optional log sink; each use checks it for null first.
     /// </summary>
     public DOTFAX_NET_SERVER_LOG_WRITE_CALLBACK net_server_log_write_callback; 
     
     /// <summary>
     /// Every opened port across all drivers in channel order; set even when init fails, to the
     /// ports opened so far, so uninit_dotfax_direct can close them.
     /// </summary>
     public DOTFAX_DIRECT_PORT[] ports;
     
    /// <summary>
    /// Free transmit-capable ports, send-only ones first; every change is made while holding a lock
    /// on the list itself.
    /// </summary>
    public LinkedList<DOTFAX_DIRECT_PORT> send_capable_free_list;

    /// <summary>
    /// Decides whether an incoming ring is answered; while null, every ring is rejected.
    /// </summary>
    internal DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback;

    // =============================================================================

    public void uninit_dotfax_direct()
    {
      // Each port is closed first, which joins its worker thread, then every linked driver is
      // unlinked and its fci_ptr zeroed so a repeat call skips it.
      if(ports != null) {
        foreach(DOTFAX_DIRECT_PORT dfp in ports)
          dfp.close();
        ports = null;
      }
      foreach(DOTFAX_DRIVER dd in DOTFAX.drivers) {
        if(dd.fci_ptr != IntPtr.Zero) {
          DOTFAX_W32_IMPORTS.fax_comm_unlink_interface(dd.driver_name);
          dd.fci_ptr = IntPtr.Zero;
        }
      }
    }

    //================================================================================
    // driver_names_to_init - null then try to init all drivers

    public void init_dotfax_direct(INIT_OUTPUT_CALLBACK init_output_callback,
                                   string[] driver_names_to_init)
    { bool drivers_initted = false;
      // Ports are gathered here so the catch can still publish them if init fails part way
      // through.
      ArrayList port_list_arr = new ArrayList();
      send_capable_free_list = new LinkedList<DOTFAX_DIRECT_PORT>();      
      try {
        init_output_callback("\r\nFax Drivers...\r\n");
        foreach(DOTFAX_DRIVER dd in DOTFAX.drivers) {
          bool do_driver = false;
          // Names must match a driver name exactly; a null list selects every driver.
          if(driver_names_to_init != null) {
            foreach(string name in driver_names_to_init) {
              if(name == dd.driver_name) {
                do_driver = true;
                break;
              }
            }
          } else
            do_driver = true;
          if(do_driver) {
            uint    error;
            // A link failure throws only when drivers were named explicitly; when all drivers are
            // tried, one that fails is skipped.
            if((error = DOTFAX_W32_IMPORTS.fax_comm_link_interface(dd.driver_name,
                                                                   out dd.fci_ptr,
                                                                   out dd.fax_device_list)) != 0)
            {
              if(driver_names_to_init != null) 
                FB_EXCEPTION.throw_fb_exception(new FB_ERROR(error));
            } else {
              uint port_count = 0;
              uint recv_capable_port_count = 0;
              uint send_capable_port_count = 0;
              drivers_initted = true;
              init_output_callback("  " + dd.driver_name + "\r\n");
              // Walks the driver's native device list until the next-device pointer is zero.
              for(IntPtr fax_device_ptr = dd.fax_device_list;
                         fax_device_ptr != IntPtr.Zero;
                         fax_device_ptr = DOTFAX_W32_IMPORTS.get_next_fax_device_ptr(fax_device_ptr)) {
                FAX_DEVICE fax_device = (FAX_DEVICE)Marshal.PtrToStructure(fax_device_ptr, typeof(FAX_DEVICE));
                DOTFAX_DIRECT_PORT direct_port = new DOTFAX_DIRECT_PORT(this, dd, fax_device_ptr, fax_device);
                // Each device is counted once: as send and receive, send only, or receive only. A
                // device with neither bit is counted nowhere but still becomes a port.
                if((fax_device.mode & (FAX_MODE.RECV_CAPABLE_MASK | FAX_MODE.XMT_CAPABLE_MASK)) ==
                                      (FAX_MODE.RECV_CAPABLE_MASK | FAX_MODE.XMT_CAPABLE_MASK))
                  ++port_count;
                else if((fax_device.mode & FAX_MODE.XMT_CAPABLE_MASK) != 0) 
                  ++send_capable_port_count;
                else if((fax_device.mode & FAX_MODE.RECV_CAPABLE_MASK) != 0) 
                  ++recv_capable_port_count;
                // Only transmit-capable ports get a free-list node; send-only ones go to the front
                // and dual-mode ones to the back, so start_send_port tries send-only ports first.
                if((fax_device.mode & FAX_MODE.XMT_CAPABLE_MASK) != 0) {
                  direct_port.send_capable_free_list_node = new LinkedListNode<DOTFAX_DIRECT_PORT>(direct_port);
                  if((fax_device.mode & FAX_MODE.RECV_CAPABLE_MASK) == 0) 
                    send_capable_free_list.AddFirst(direct_port.send_capable_free_list_node);
                  else 
                    send_capable_free_list.AddLast(direct_port.send_capable_free_list_node);
                }
                port_list_arr.Add(direct_port);
                // The count after adding gives a one-based channel number, for example 1, 2, 3
                // across two drivers with 2 and 1 devices.
                direct_port.channel_number = port_list_arr.Count;
                // Opening starts the port's worker thread, so it can take calls before init
                // returns.
                direct_port.open();
              }
              init_output_callback(string.Format("    send/receive port count = {0}\r\n" +
                                                 "    send port count = {1}\r\n" +
                                                 "    receive port count = {2}\r\n",
                                                 port_count,
                                                 send_capable_port_count,
                                                 recv_capable_port_count));
            }
          }
        }
        //If not one driver was initialized we should report the error that
        //the driver has aleady been loaded 
        if(!drivers_initted)
          FB_EXCEPTION.throw_fb_exception(FB_MSG_CLASSES.FBCLASS_FB_DLL, 
                DOTFAX_MSG_CLASS.FBCLASS_FAX_COMM_ALREADY_LOADED);
        // Published only after every selected driver has been handled.
        ports = (DOTFAX_DIRECT_PORT[])port_list_arr.ToArray(typeof(DOTFAX_DIRECT_PORT));
      } catch {
        // Publishes the ports opened before the failure so uninit_dotfax_direct can close them,
        // then rethrows.
        if(port_list_arr != null) 
        ports = (DOTFAX_DIRECT_PORT[])port_list_arr.ToArray(typeof(DOTFAX_DIRECT_PORT));
        throw;
      }
    }
    
    // =============================================================================

    public DOTFAX_SESSION start_send_port(DOTFAX_DIRECT_PORT direct_port,
                                          DOTFAX_START_SEND_PORT start_send_port,
                                          DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
                                          DOTFAX_PROCESS_CALLBACK process_callback)
    { 
      // The caller must already have taken the port off the free list. The session is stored
      // before DIAL_MASK is set and the event signalled, so the worker thread finds it when it
      // dials. The session returns at once; dialing happens on the port thread.
      direct_port.show.line_write("new DOTFAX_DIRECT_SESSION - START DIAL");
      direct_port.direct_session = new DOTFAX_DIRECT_SESSION(direct_port, 
                                                             status_changed_callback,
                                                             process_callback);
      direct_port.start_send_port = start_send_port;
      direct_port.thread_cmds =DOTFAX_DIRECT_THREAD_CMDS.DIAL_MASK;
      direct_port.wait_status_change_event.Set();
      return direct_port.direct_session;
    }
    
    // =============================================================================

    public DOTFAX_SESSION start_send_port(DOTFAX_START_SEND_PORT start_send_port,
                                          bool uses_a_receive_session,
                                          DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback,
                                          DOTFAX_PROCESS_CALLBACK process_callback)
    {
      // Takes the first free port with no session, holding the list lock and then the port's lock.
      // The port thread takes the list lock only after releasing its own monitor, so these locks
      // are never taken in the opposite order.
      lock(send_capable_free_list) {
        for(LinkedListNode<DOTFAX_DIRECT_PORT> node = send_capable_free_list.First;
                                               node != null;
                                               node = node.Next) {
          DOTFAX_DIRECT_PORT dfp = node.Value;
          lock(dfp) {
            if(dfp.direct_session == null) {
              send_capable_free_list.Remove(node);
              return this.start_send_port(dfp,
                                          start_send_port,
                                          status_changed_callback, 
                                          process_callback);
            }
          }
        }    
      }
      // Reached only when no port on the free list is idle.
      FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.FBCLASS_NO_FAX_HARDWARE_RESOURCES_AVAIL);
      return null;
    }

    // =============================================================================

    public void set_start_receive_port_callback(DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback)
    {
      // Replaces the ring handler that thread_func calls for each incoming call.
      this.start_receive_port_callback = start_receive_port_callback; 
    }

    // =============================================================================
  }
}
