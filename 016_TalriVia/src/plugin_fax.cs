/*
 * Bridges a native fax engine to managed code by registering one plugin instance as a fax device
 * and serving the engine's callbacks. add_fax_device copies fax_device into unmanaged memory and
 * hands the native layer a set of delegates. The native side then drives open, reset, auto-answer,
 * dial or manual receive, image and audio buffer pointer exchange, page transitions, status reads
 * and close through those delegates. State is shared through fax_status, the plugin mode flags,
 * and two ring buffers (image and audio), each described by start, in, out and end pointers plus a
 * byte count. Status changes build up in status_delta_bits. check_and_set_wait_status_change_event
 * signals the native wait event, and fax_comm_get_status copies the status out and clears the
 * bits. read_device_registry must run before add_fax_device, because the show settings and
 * audio_read_buffer_size are used when the device is added.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalriVia {
  /// <summary>
  /// Derived classes implement the abstract fax_comm_* entry points that the registered delegates
  /// invoke. The public _fax_comm_* methods hold shared bookkeeping that those overrides can call.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public abstract class PLUGIN_FAX {

    /// <summary>
    /// Managed copy of the device settings, filled by read_device_registry. add_fax_device copies
    /// it to fax_device_ptr, and later mode changes are pushed to that copy with
    /// assign_fax_device_mode.
    /// </summary>
    public FAX_DEVICE         fax_device                   = new FAX_DEVICE();
    /// <summary>
    /// Byte size of the image ring buffer allocated in _fax_comm_open. Being a ushort it tops out
    /// at 65535, and free space is computed as io_buffer_size minus image_buffer_count.
    /// </summary>
    public ushort             io_buffer_size               = 8192;
    /// <summary>
    /// A value of zero means _fax_comm_open allocates no audio buffer. The value is also passed to
    /// the native add_fax_device.
    /// </summary>
    public uint               audio_read_buffer_size;

    /// <summary>
    /// Default combination of output flags. read_device_registry uses only the low four bits of
    /// this value as the fallback for "debug_show_output".
    /// </summary>
    public SHOW_TYPE_AND_MODE show_mode                    = SHOW_TYPE_AND_MODE.SEPARATE_FILES_AS_COMMAND_LINE
                                                                                                                                      |
                                                                               SHOW_TYPE_AND_MODE.TO_CONSOLE_AS_COMMAND_LINE
                                                                                                                                      |
                                                                               SHOW_TYPE_AND_MODE.TO_FILE_FROM_PRECISE_TIME_MASK
                                                                                                                                      |
                                                                               SHOW_TYPE_AND_MODE.TO_RING3_BUFFER_FROM_PRECISE_TIME_MASK;
    /// <summary>
    /// Passed to show.open in add_fax_device and cleared to an empty string immediately afterwards.
    /// </summary>
    public string             show_file_path               = String.Empty;
    public uint               show_ring3_buffer_size       = 0x10000;
    public uint               show_console_scroll_back_buffer_size
                                                           =                                                                      0x40000;

    /// <summary>
    /// Unmanaged copy of fax_device, allocated by add_fax_device and freed by remove_fax_device.
    /// Zero means the device is not registered.
    /// </summary>
    protected IntPtr          fax_device_ptr               = IntPtr.Zero;
    /// <summary>
    /// Native FAX_COMM block supplied to _fax_comm_open. fax_comm is read from it with
    /// PtrToStructure, and fields are written back through assign_* calls and fax_comm_memcpy.
    /// </summary>
    protected IntPtr          fax_comm_ptr                 = IntPtr.Zero;

    /// <summary>
    /// Managed snapshot of the native FAX_COMM. It is re-read on open, auto-answer, dial, manual
    /// receive and release holdup, and written back whole by fax_comm_get_status when the
    /// CAPABILITIES delta bit is set. _fax_comm_close sets it to null.
    /// </summary>
    protected FAX_COMM        fax_comm;
    /// <summary>
    /// Replaced by a fresh instance on every reset and marshalled to the caller in
    /// fax_comm_get_status.
    /// </summary>
    protected FAX_STATUS      fax_status                   = new FAX_STATUS();

    /// <summary>
    /// Image ring buffer of io_buffer_size bytes. Data is written at in and consumed at out, and
    /// each pointer moves back to start once it reaches end. image_buffer_count holds the bytes
    /// currently stored.
    /// </summary>
    protected IntPtr          image_buffer_start_ptr       = IntPtr.Zero;
    protected IntPtr          image_buffer_in_ptr;
    protected IntPtr          image_buffer_out_ptr;
    protected IntPtr          image_buffer_end_ptr;
    protected ushort          image_buffer_count;

    /// <summary>
    /// Audio ring buffer of audio_read_buffer_size bytes, managed like the image ring. Its count is
    /// pushed to the native device after each change so native code sees how much audio is waiting.
    /// </summary>
    protected IntPtr          audio_buffer_start_ptr       = IntPtr.Zero;
    protected IntPtr          audio_buffer_in_ptr;
    protected IntPtr          audio_buffer_out_ptr;
    protected IntPtr          audio_buffer_end_ptr;
    protected uint            audio_buffer_count;

    /// <summary>
    /// Plugin-private flags, separate from fax_status.mode. _fax_comm_reset overwrites them with
    /// only the pending-signal flag.
    /// </summary>
    protected PLUGIN_FAX_MODE mode;

    protected uint            page_line_count;

    /// <summary>
    /// Set only through the native-invoked setter delegates. They are protected so derived classes
    /// can read them.
    /// </summary>
    protected string          mega_dial_number;
    protected string          sip_authentication_username;
    protected string          sip_authentication_password;
    protected string          sip_custom_tags;

    /// <summary>
    /// Debug output sink. add_fax_device opens it and remove_fax_device closes it.
    /// </summary>
    protected SHOW            show                         = new SHOW();

    /// <summary>
    /// Unmanaged string that StructureToPtr created for the SIP call id on the last status read. It
    /// is kept so it can be freed with FreeCoTaskMem when a newer one replaces it, or on reset.
    /// </summary>
    private  IntPtr           sip_call_id_int_ptr          = IntPtr.Zero;

    // Under Mono (no kernel32) the status change event is this AutoResetEvent; its handle is what
    // the native side is given.
    private  AutoResetEvent   mono_wait_status_change_event;

    /// <summary>
    /// Byte offset of the string pointer inside the marshalled FAX_STATUS, computed once per type.
    /// fax_comm_get_status reads the freshly allocated pointer back from that offset.
    /// </summary>
    private static IntPtr     sip_call_id_str_ptr_unmanaged_fax_status_offset

                                                         = Marshal.OffsetOf(

                                                                typeof(FAX_STATUS),

                                                                            "sip_call_id_str_ptr" );

    /// <summary>
    /// Unmanaged string for the referred-by field, owned and freed the same way as
    /// sip_call_id_int_ptr.
    /// </summary>
    private  IntPtr           referred_by_int_ptr          = IntPtr.Zero;

    private static IntPtr     referred_by_str_ptr_unmanaged_fax_status_offset

                                                         = Marshal.OffsetOf(

                                                                typeof(FAX_STATUS),

                                                                            "referred_by_str_ptr" );

    /// <summary>
    /// Managed thread that start_thread_via_dotnet creates to run a native thread function.
    /// wait_thread_exit_via_dotnet joins it and clears it.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )]
    private Thread            thread;

    /// <summary>
    /// Native function pointer and its argument, stored by start_thread_via_dotnet so that
    /// thread_func can invoke them on the new thread.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )] private IntPtr thread_func_ptr;

    [MarshalAs( UnmanagedType.FunctionPtr )] private IntPtr thread_param_ptr;

    /// <summary>
    /// The delegates handed to native code are kept in fields so they stay reachable while native
    /// code holds their function pointers. If the garbage collector reclaimed one, native code
    /// would be left calling a dead callback.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_OPEN_DELEGATE                          fax_comm_open_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_CLOSE_DELEGATE                         fax_comm_close_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_RESET_DELEGATE                         fax_comm_reset_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_GET_STATUS_DELEGATE                    fax_comm_get_status_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_SET_AUTO_ANSWER_MODE_DELEGATE          fax_comm_set_auto_answer_mode_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_DIAL_DELEGATE                          fax_comm_dial_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_MANUAL_RECEIVE_DELEGATE                fax_comm_manual_receive_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_GET_READ_IMAGE_PTR_DELEGATE            fax_comm_get_read_image_ptr_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_PUT_READ_IMAGE_PTR_DELEGATE            fax_comm_put_read_image_ptr_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_GET_WRITE_IMAGE_PTR_DELEGATE           fax_comm_get_write_image_ptr_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_PUT_WRITE_IMAGE_PTR_DELEGATE           fax_comm_put_write_image_ptr_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_NEXT_RECEIVE_TRANSFER_PAGE_DELEGATE    fax_comm_next_receive_transfer_page_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_END_SEND_TRANSFER_PAGE_DELEGATE        fax_comm_end_send_transfer_page_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private FAX_COMM_RELEASE_HOLDUP_DELEGATE                fax_comm_release_holdup_delegate;

    /// <summary>
    /// These two callbacks let native code run and join its worker thread as a managed Thread.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )]
    private START_THREAD_VIA_DOTNET_DELEGATE                start_thread_via_dotnet_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private WAIT_THREAD_EXIT_VIA_DOTNET_DELEGATE            wait_thread_exit_via_dotnet_delegate;

    /// <summary>
    /// Callbacks through which native code drains the audio ring buffer.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )]
    private GET_READ_AUDIO_PTR_DELEGATE                     get_read_audio_ptr_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private PUT_READ_AUDIO_PTR_DELEGATE                     put_read_audio_ptr_delegate;

    /// <summary>
    /// Callbacks through which native code passes strings that are stored on the plugin.
    /// </summary>
    [MarshalAs( UnmanagedType.FunctionPtr )]
    private SET_MEGA_DIAL_NUMBER_DELEGATE                   set_mega_dial_number_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private SET_SIP_AUTHENTICATION_USERNAME_PASSWORD_DELEGATE

                                                            set_sip_authentication_username_password_delegate;

    [MarshalAs( UnmanagedType.FunctionPtr )]
    private SET_SIP_CUSTOM_TAGS_DELEGATE                    set_sip_custom_tags_delegate;

    /// <summary>
    /// Protected, so only derived classes can create instances.
    /// </summary>
    protected PLUGIN_FAX() {}

    /// <summary>
    /// Static registry of plugins. add_fax_device appends to it, remove_fax_device removes from it,
    /// and get_plugin_fax searches it by device name.
    /// </summary>
    protected static ArrayList plugin_list = new ArrayList();

    /// <summary>
    /// Invoked through static_fax_comm_open. Returns a PLUGIN_FAX_MSG_CLASS value as a uint.
    /// </summary>
    public abstract uint fax_comm_open( IntPtr fax_comm_ptr );

    public abstract void fax_comm_close();

    public abstract void fax_comm_reset();

    public abstract void fax_comm_set_auto_answer_mode();

    public abstract void fax_comm_dial( bool dont_use_dial_prefix );

    public abstract void fax_comm_manual_receive();

    public abstract void fax_comm_put_read_image_ptr( uint count_to_put );

    public abstract void fax_comm_put_write_image_ptr( uint count_to_put );

    public abstract void fax_comm_next_receive_transfer_page();

    /// <summary>
    /// Invoked when native code finishes sending a page. page_line_count is the line count reported
    /// for that page.
    /// </summary>
    public abstract void fax_comm_end_send_transfer_page( bool  more_pages_to_follow,
                                                          uint  page_line_count );

    /// <summary>
    /// ORs new bits into the pending delta set. It raises the signal flag only when at least one
    /// bit was not already pending. Example: with MODE pending, another MODE call changes nothing
    /// and does not request a signal, but adding TRANSFER_SIZE does. This method takes no lock
    /// itself.
    /// </summary>
    public void set_status_delta_bits( FAX_STATUS_DELTA_BITS status_delta_bits ) {
      FAX_STATUS_DELTA_BITS prev_bits = fax_status.status_delta_bits;

      fax_status.status_delta_bits   |= status_delta_bits;
      if ( fax_status.status_delta_bits != prev_bits ) {
        mode |= PLUGIN_FAX_MODE.DO_SET_WAIT_STATUS_CHANGE_EVENT_MASK;
      }
    }

    /// <summary>
    /// The name comparison ignores case, and the first match in insertion order wins. If no plugin
    /// matches, the method returns null.
    /// </summary>
    public static PLUGIN_FAX

           get_plugin_fax( String device_name ) {

      foreach ( PLUGIN_FAX plugin_fax in plugin_list ) {

        if ( String.Compare( device_name, plugin_fax.fax_device.fax_device_name,
                                                                        true ) == 0 ) {

          return plugin_fax;
        }
      }

      return null;
    }

    /// <summary>
    /// Under the lock, reads and clears the signal flag and pushes the current delta bits to the
    /// native FAX_COMM. The push happens even when no signal is due, so the native copy stays
    /// current. The event is then set outside the lock.
    /// </summary>
    public void check_and_set_wait_status_change_event() {
      bool do_set_wait_status_change_event = false;

      lock( this ) {
        do_set_wait_status_change_event
                  =      ( mode & PLUGIN_FAX_MODE.
                                       DO_SET_WAIT_STATUS_CHANGE_EVENT_MASK ) != 0;
        mode &=  ~PLUGIN_FAX_MODE.DO_SET_WAIT_STATUS_CHANGE_EVENT_MASK;

        PLUGIN_FAX_W32_IMPORTS.
                                 assign_fax_comm_status_delta_bits( 
                                            fax_comm_ptr,
                                            fax_status.status_delta_bits );
      }

      if ( do_set_wait_status_change_event ) {
        // The handle comes from the fax_comm snapshot taken at the end of _fax_comm_open, after
        // the new event was stored natively. Under Mono the managed AutoResetEvent is set
        // directly.
        if ( FB_PORTABLE.Mono_Runtime != null ) mono_wait_status_change_event.Set(); else
        KERNEL32_IMPORTS.SetEvent( fax_comm.wait_status_change_event );
      }
    }

    /// <summary>
    /// Records an error and marks the session finished. Completion may be deferred: a send waits
    /// until the audio buffer drains, and a receive waits until transfer_page_number passes
    /// page_count. put_read_audio_ptr and _fax_comm_next_receive_transfer_page call this again with
    /// OK once the condition holds.
    /// </summary>
    public virtual void set_error_and_all_done( uint error_code,
                                                uint extended_error_code ) {
      // Only the first nonzero error is kept. A later call with another error, or with OK, leaves
      // the stored codes untouched.
      if (    fax_status.error_code == 0
           &&          error_code   != 0 ) {

        fax_status.error_code                = error_code;
        fax_status.extended_error_code       = extended_error_code;
        set_status_delta_bits(  FAX_STATUS_DELTA_BITS.ERROR_CODE );
      }

      if ( ( fax_status.mode & FAX_STATUS_MODE.SEND_ACTIVE ) != 0 ) {

        // Buffered audio must still be read. Once put_read_audio_ptr drains the count to zero
        // while protocol_state is IDLE, it calls back here to set ALL_DONE.
        if ( audio_buffer_count == 0 ) {

          fax_status.mode        |=  FAX_STATUS_MODE.ALL_DONE;
          set_status_delta_bits(  FAX_STATUS_DELTA_BITS.MODE );

        } else {

          show.line_write( "waiting for audio read" );
        }

        show.line_write(
              "Send ALL DONE - error_code = {0}  extened_error_code = {1}",
                          fax_status.error_code, fax_status.extended_error_code );

      } else if ( ( fax_status.mode & FAX_STATUS_MODE.RECEIVE_ACTIVE ) != 0 ) {

        // Example: with page_count 3 and transfer_page_number 2 this only logs pending. After two
        // more next-page calls the number is 4, and ALL_DONE is set.
        if ( fax_status.transfer_page_number > fax_status.page_count ) {

          fax_status.mode        |=  FAX_STATUS_MODE.ALL_DONE;
          set_status_delta_bits(  FAX_STATUS_DELTA_BITS.MODE );

          show.line_write(
                "Receive ALL DONE - error_code = {0}  extened_error_code = {1}",
                            fax_status.error_code, fax_status.extended_error_code );

        } else {

          show.line_write( "Receive PENDING ALL DONE" );
        }

      } else {
        fax_status.mode    |=  FAX_STATUS_MODE.ALL_DONE;
        set_status_delta_bits(  FAX_STATUS_DELTA_BITS.MODE );

        show.line_write( "ALL DONE - error_code = {0}  extened_error_code = {1}",
                                      fax_status.error_code,
                                      fax_status.extended_error_code );
      }

      // Every branch leaves protocol_state IDLE, which is the state the deferred completion checks
      // wait for.
      fax_status.protocol_state = FAX_PROTOCOL_STATE.IDLE;
      set_status_delta_bits(   FAX_STATUS_DELTA_BITS.PROTOCOL_STATE );
    }

    public virtual void set_error_and_all_done( uint error_code ) {
      set_error_and_all_done( error_code, 0 );
    }

    /// <summary>
    /// Moves transfer_page_number past page_count so a receive finishes at once. Example:
    /// page_count 5 sets it to 6. The type test is exact, so a subclass of FB_EXCEPTION is reported
    /// as an unknown exception.
    /// </summary>
    public virtual void set_exception_error_and_all_done( Exception e ) {

      fax_status.transfer_page_number   = (ushort)( fax_status.page_count + 1 );
      set_status_delta_bits(  FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER );

      if ( e.GetType() == typeof( FB_EXCEPTION ) ) {

        show.line_write( ((FB_EXCEPTION)e).fb_error.ToString() );
        set_error_and_all_done( ((FB_EXCEPTION)e).fb_error.error_number,
                                ((FB_EXCEPTION)e).fb_error.
                                                  extended_error_number );
        return;
      }

      show.line_write( "Unknown Exception {0}", e.ToString() );
      set_error_and_all_done(
                             (uint)PLUGIN_FAX_MSG_CLASS.EXCEPTION_UNKNOWN_ERROR );
    }

    /// <summary>
    /// Computes the size that native code may transfer next and stores it in
    /// max_image_transfer_size. While sending, it is the free space, or zero when no transfer type
    /// is set, when an image transfer has no image type, or when end of page is pending. Otherwise
    /// it is the number of bytes held. Example: io_buffer_size 8192 with 3000 held gives 5192 when
    /// sending and 3000 otherwise.
    /// </summary>
    public void set_status_transfer_size_and_free_kbytes() {

      // Relies on image_buffer_count never exceeding io_buffer_size, or the ushort subtraction
      // wraps.
      ushort free_bytes = (ushort)( io_buffer_size - image_buffer_count );
      ushort transfer_size;

      if ( ( fax_status.mode & FAX_STATUS_MODE.SEND_ACTIVE ) != 0 ) {

        if (             fax_status.current_transfer_type == FAX_TRANSFER_TYPES.NULL
                          ||
              (        ( fax_status.current_transfer_type
                                    & FAX_TRANSFER_TYPES.IMAGE_MASK ) != 0
                    &&   fax_status.current_image_type     ==
                                               FAX_IMAGE_TYPES.NULL
                          )
                          ||
              ( mode & PLUGIN_FAX_MODE.
                       DO_END_SEND_PAGE_WHEN_BUFFER_EMPTY_MASK ) != 0 ) {

          transfer_size = 0;

        } else {

          transfer_size = free_bytes;
        }

      } else {
        transfer_size = image_buffer_count;
      }

      free_bytes >>= 10;

      // The TRANSFER_SIZE delta bit is raised only when the value actually changes, so repeated
      // calls do not cause extra signals.
      if ( transfer_size    !=  fax_status.max_image_transfer_size ) {

        fax_status.max_image_transfer_size  = transfer_size;
        set_status_delta_bits(   FAX_STATUS_DELTA_BITS.TRANSFER_SIZE );
      }
    }

    /// <summary>
    /// Narrows the types requested in fax_comm to those the device supports. Example: a request for
    /// types A|B against a device that supports A leaves A. Afterwards the transfer size is
    /// recomputed and CAPABILITIES is flagged, so the next status read writes fax_comm back to
    /// native memory.
    /// </summary>
    public void mask_allowed_with_supported() {

      fax_comm.allowed_send_image_types
                        = (FAX_IMAGE_TYPES)( (ushort)( fax_comm.allowed_send_image_types
                                                                &
                                                       fax_device.allowed_send_image_types ) );

      fax_comm.allowed_receive_image_types
                        = (FAX_IMAGE_TYPES)( (ushort)( fax_comm.allowed_receive_image_types
                                                                &
                                                       fax_device.allowed_receive_image_types ) );

      fax_comm.allowed_send_transfer_types
                        = (FAX_TRANSFER_TYPES)( (byte)( fax_comm.allowed_send_transfer_types
                                                                &
                                                        fax_device.allowed_send_transfer_types ) );

      fax_comm.allowed_receive_transfer_types
                        = (FAX_TRANSFER_TYPES)( (byte)( fax_comm.allowed_receive_transfer_types
                                                                &
                                                        fax_device.allowed_receive_transfer_types ) );

      // If no image transfer type survives, image classes and uncompressed transfer types are
      // stripped as well, so none are offered without a way to carry them.
      if ( ( fax_comm.allowed_send_transfer_types
                & FAX_TRANSFER_TYPES.IMAGE_MASK ) == 0 ) {

        fax_comm.allowed_send_image_types
                        &= ~( FAX_IMAGE_TYPES.BILEVEL_MASK
                                        |
                              FAX_IMAGE_TYPES.GRAY_MASK
                                        |
                              FAX_IMAGE_TYPES.COLOR_MASK );

        fax_comm.allowed_send_transfer_types
                        &= ~( FAX_TRANSFER_TYPES.UNCOMPRESSED_FIXED_MASK
                                        |
                              FAX_TRANSFER_TYPES.UNCOMPRESSED_STRIPED_MASK
                                        |
                              FAX_TRANSFER_TYPES.UNCOMPRESSED_SEGMENTED_MASK );
      }

      if ( ( fax_comm.allowed_receive_transfer_types
                 & FAX_TRANSFER_TYPES.IMAGE_MASK ) == 0 ) {

        fax_comm.allowed_receive_image_types
                        &= ~( FAX_IMAGE_TYPES.BILEVEL_MASK
                                         |
                              FAX_IMAGE_TYPES.GRAY_MASK
                                         |
                              FAX_IMAGE_TYPES.COLOR_MASK );

        fax_comm.allowed_receive_transfer_types
                        &= ~( FAX_TRANSFER_TYPES.UNCOMPRESSED_FIXED_MASK
                                         |
                              FAX_TRANSFER_TYPES.UNCOMPRESSED_STRIPED_MASK
                                         |
                              FAX_TRANSFER_TYPES.UNCOMPRESSED_SEGMENTED_MASK );
      }

      set_status_transfer_size_and_free_kbytes();
      set_status_delta_bits( FAX_STATUS_DELTA_BITS.CAPABILITIES );
    }

    /// <summary>
    /// Fills the image ring buffer from the TIFF source. It does nothing once transfer_page_number
    /// passes page_count or after an earlier read failure. When asked, it first advances to the
    /// next page, and returns quietly if that fails. The loop ends only when the buffer is full or
    /// a read returns zero.
    /// </summary>
    public void read_from_tiff( TIFF_FAX tiff_fax, bool do_next_read_page ) {

      if (    fax_status.transfer_page_number <= fax_status.page_count
                &&
              ( fax_status.mode & FAX_STATUS_MODE.
                                       TIFF_READ_FAIL_MASK ) == 0 ) {

        if ( do_next_read_page ) { show.line_write( "tiff_fax.next_read_page" );
          if ( !tiff_fax.next_read_page() ) {
            return;
          }
        }

        while ( true ) {

          int    free_bytes = io_buffer_size - image_buffer_count;
          uint   count;

          // Buffer full. Reading resumes on a later call, after the consumer has freed space.
          if ( free_bytes == 0 ) {
            return;
          }

          count = (uint)free_bytes;

          // Caps each read at the distance to the end of the buffer, so a single read never runs
          // past it. Example: 8192 bytes with 1000 held and in at 7000 gives free 7192 and wrap
          // 1192. After wrapping, the next pass reads at most 6000.
          uint  wrap_count
                      = (uint)( (long)image_buffer_end_ptr - (long)image_buffer_in_ptr );

          if ( count > wrap_count ) {
            count = wrap_count;
          }

          // A zero-byte read sets TIFF_READ_FAIL_MASK. That stops further calls until
          // _fax_comm_next_receive_transfer_page clears it.
          if ( ( count = tiff_fax.read( image_buffer_in_ptr, count ) ) == 0 ) {

            show.line_write( "tiff_fax.read returned 0" );

            fax_status.mode |= FAX_STATUS_MODE.TIFF_READ_FAIL_MASK;
            set_status_delta_bits( FAX_STATUS_DELTA_BITS.MODE );
            return;
          }

          image_buffer_count += (ushort)count;

          image_buffer_in_ptr
                          = (IntPtr)( (ulong)(long)image_buffer_in_ptr
                                                              +
                                                               count );

          if ( (uint)image_buffer_in_ptr >= (uint)image_buffer_end_ptr ) {

            image_buffer_in_ptr   = image_buffer_start_ptr;
          }

          set_status_transfer_size_and_free_kbytes();
        }
      }
    }

    /// <summary>
    /// Opens a session on a device that is not already in use. It creates the status-change event,
    /// allocates the ring buffers, links the native comm and device blocks to each other, marks the
    /// device IN_USE and snapshots fax_comm. On any exception after the comm pointer is stored, it
    /// calls fax_comm_close and returns the FB_EXCEPTION error number, or EXCEPTION_UNKNOWN_ERROR
    /// for other exceptions.
    /// </summary>
    public uint _fax_comm_open( IntPtr fax_comm_ptr ) {

      try {

        show.line_write( "_open" );

        if ( ( fax_device.mode & FAX_DEVICE_MODE.IN_USE_MASK ) != 0 ) {

          show.line_write( "_open return IN USE" );
          return (uint)PLUGIN_FAX_MSG_CLASS.IN_USE;
        }

        this.fax_comm_ptr = fax_comm_ptr;

        // CreateEvent here makes an auto-reset event that starts non-signalled, which matches
        // AutoResetEvent(false) under Mono.
        IntPtr wait_status_change_event = FB_PORTABLE.Mono_Runtime != null ?
                                            ( mono_wait_status_change_event = new AutoResetEvent( false ) ).SafeWaitHandle.DangerousGetHandle() :
                                          KERNEL32_IMPORTS.
                                                            CreateEvent( IntPtr.Zero,
                                                                         false,
                                                                         false,
                                                                         null );
        if ( wait_status_change_event == IntPtr.Zero ) {
          FB_EXCEPTION.throw_fb_exception( PLUGIN_FAX_MSG_CLASS.INTERNAL_ERROR );
        }

        PLUGIN_FAX_W32_IMPORTS.
                              assign_fax_comm_wait_status_change_event(
                                                                   fax_comm_ptr,
                                                                   wait_status_change_event );
        // Any allocation failure is reported as DLL_OUT_OF_MEMORY.
        try {
          INTEROP_UTIL.
                          alloc_unmanaged_data( ref image_buffer_start_ptr,
                                                (int)io_buffer_size );
          if (    audio_read_buffer_size             != 0 ) {

            INTEROP_UTIL.alloc_unmanaged_data( ref audio_buffer_start_ptr,
                                               (int)audio_read_buffer_size );
          }

        } catch {
          FB_EXCEPTION.throw_fb_exception(
                                          PLUGIN_FAX_MSG_CLASS.DLL_OUT_OF_MEMORY );
        }

        image_buffer_end_ptr
                        = (IntPtr)( (ulong)(long)image_buffer_start_ptr
                                                        +
                                                 io_buffer_size );
        // With no audio buffer the end pointer is computed from the start pointer plus zero.
        audio_buffer_end_ptr
                        = (IntPtr)( (ulong)(long)audio_buffer_start_ptr
                                                        +
                                                 audio_read_buffer_size );

        PLUGIN_FAX_W32_IMPORTS.
                                assign_fax_comm_fax_device_ptr(
                                                            fax_comm_ptr,
                                                            fax_device_ptr );

        // Links in both directions: the comm block points to the device, and the device records
        // the comm block as its active session.
        PLUGIN_FAX_W32_IMPORTS.
                                assign_fax_device_active_fax_comm_ptr(
                                                                  fax_device_ptr,
                                                                  fax_comm_ptr );
        fax_device.mode  |= FAX_DEVICE_MODE.IN_USE_MASK;
        PLUGIN_FAX_W32_IMPORTS.assign_fax_device_mode( fax_device_ptr,
                                                            fax_device.mode );
        // The snapshot is taken last, so it includes the event handle and the pointers assigned
        // natively above.
        fax_comm = (FAX_COMM)Marshal.PtrToStructure( fax_comm_ptr,
                                                      typeof( FAX_COMM ) );
        show.line_write( "_open return success" );
        return (uint)PLUGIN_FAX_MSG_CLASS.OK;

      } catch (Exception e) {
        if ( this.fax_comm_ptr != IntPtr.Zero ) {
          fax_comm_close();
        }
        if ( e.GetType() == typeof( FB_EXCEPTION ) ) {
          show.line_write( "_comm_open FB_EXCEPTION return\r\n{0}",
                                             ((FB_EXCEPTION)e).fb_error.ToString() );
          return ((FB_EXCEPTION)e).fb_error.error_number;
        }

        show.line_write( "_comm_open return UNKNOWN_EXCEPTION - {0}", e.Message );
        return (uint)PLUGIN_FAX_MSG_CLASS.EXCEPTION_UNKNOWN_ERROR;
      }
    }

    /// <summary>
    /// Static target of fax_comm_open_delegate, so every registered plugin gives native code the
    /// same entry point, and the device name selects the instance. Returns NO_SUCH_DEVICE when no
    /// registered name matches.
    /// </summary>
    public static uint static_fax_comm_open( IntPtr fax_comm_ptr, string device_name) {

      PLUGIN_FAX plugin_fax = get_plugin_fax( device_name );

      if ( plugin_fax == null ) {
        return (uint)PLUGIN_FAX_MSG_CLASS.NO_SUCH_DEVICE;
      }

      return plugin_fax.fax_comm_open( fax_comm_ptr );
    }

    /// <summary>
    /// Releases what _fax_comm_open set up: the event, the active comm link, the IN_USE flag and
    /// both ring buffers. The event is closed only when a fax_comm snapshot with a nonzero handle
    /// exists. An exception at any step is swallowed and the remaining steps are skipped.
    /// </summary>
    public void _fax_comm_close() {
      try {

        show.line_write( "_close" );

        if (    fax_comm                        != null
                      &&
                fax_comm.wait_status_change_event != IntPtr.Zero ) {

          if ( FB_PORTABLE.Mono_Runtime != null ) mono_wait_status_change_event.Close(); else
          KERNEL32_IMPORTS.CloseHandle( fax_comm.wait_status_change_event );
        }
        fax_comm = null;

        PLUGIN_FAX_W32_IMPORTS.
                            assign_fax_device_active_fax_comm_ptr( fax_device_ptr,
                                                                   IntPtr.Zero );
        fax_device.mode  &= ~FAX_DEVICE_MODE.IN_USE_MASK;
        PLUGIN_FAX_W32_IMPORTS.assign_fax_device_mode( fax_device_ptr,
                                                            fax_device.mode );
        INTEROP_UTIL.free_unmanaged_data( ref image_buffer_start_ptr );

        INTEROP_UTIL.free_unmanaged_data( ref audio_buffer_start_ptr );

      } catch {}
    }

    /// <summary>
    /// Returns the session to a blank state. Needs the fax_comm snapshot from a successful open,
    /// since it writes to its fields. Held marshalled strings are freed, status and comm fields are
    /// cleared or reloaded from device defaults, and both rings are emptied. All delta bits are
    /// raised, and the plugin flags are replaced by just the pending-signal flag, which drops auto
    /// answer and any page flags.
    /// </summary>
    public void _fax_comm_reset() {

      show.line_write( "_reset" );

      if ( sip_call_id_int_ptr   != IntPtr.Zero ) {
        Marshal.FreeCoTaskMem( sip_call_id_int_ptr );
        sip_call_id_int_ptr   = IntPtr.Zero;
      }
      if ( referred_by_int_ptr   != IntPtr.Zero ) {
        Marshal.FreeCoTaskMem( referred_by_int_ptr );
        referred_by_int_ptr   = IntPtr.Zero;
      }
      // A new FAX_STATUS also clears error_code, so the first-error rule in set_error_and_all_done
      // starts over.
      fax_status        = new FAX_STATUS();
      fax_comm.remote_csid              = String.Empty;
      fax_comm.remote_dtmf_digits       = String.Empty;
      fax_comm.sub_address              = String.Empty;
      fax_comm.dial_prefix_used         = String.Empty;
      fax_comm.dial_number              = String.Empty;
      fax_comm.caller_id                = String.Empty;
      fax_comm.local_csid               = String.Empty;
      fax_comm.rings_before_answer      = fax_device.rings_before_answer;

      fax_comm.allowed_send_transfer_types
                                        = fax_device.allowed_send_transfer_types;

      fax_comm.allowed_receive_transfer_types
                                        = fax_device.allowed_receive_transfer_types;

      fax_comm.allowed_send_image_types = fax_device.allowed_send_image_types;
      fax_comm.allowed_receive_image_types
                                        = fax_device.allowed_receive_image_types;
      fax_comm.mode                     = 0;

      image_buffer_in_ptr = image_buffer_out_ptr = image_buffer_start_ptr;
      audio_buffer_out_ptr = audio_buffer_in_ptr = audio_buffer_start_ptr;
      image_buffer_count  = 0;
      audio_buffer_count  = 0;

      PLUGIN_FAX_W32_IMPORTS.
                            assign_fax_device_audio_read_buffer_count(
                                                           fax_device_ptr, 0 );

      set_status_transfer_size_and_free_kbytes();
      set_status_delta_bits( FAX_STATUS_DELTA_BITS.ALL );
      mode = PLUGIN_FAX_MODE.DO_SET_WAIT_STATUS_CHANGE_EVENT_MASK;
    }

    /// <summary>
    /// Copies the status into the caller's buffer under the instance lock. With fDeleteOld false,
    /// StructureToPtr allocates new unmanaged strings on each call. Their pointers are read back at
    /// the precomputed offsets, and the previously held ones are freed, so at most one string per
    /// field stays outstanding. The delta bits are then cleared on both sides.
    /// </summary>
    public void fax_comm_get_status( IntPtr fax_status_ptr ) {
      IntPtr str_ptr;
      lock( this ) {

        Marshal.StructureToPtr( fax_status, fax_status_ptr, false );

        str_ptr = Marshal.ReadIntPtr( fax_status_ptr,
                                      (int)sip_call_id_str_ptr_unmanaged_fax_status_offset );

        // When a new pointer replaces the held one, the old string is freed. A zero pointer also
        // replaces it.
        if ( str_ptr != sip_call_id_int_ptr ) {

          if ( sip_call_id_int_ptr   != IntPtr.Zero ) {
            Marshal.FreeCoTaskMem( sip_call_id_int_ptr );
          }
          sip_call_id_int_ptr = str_ptr;
        }

        str_ptr = Marshal.ReadIntPtr( fax_status_ptr,
                                  (int)referred_by_str_ptr_unmanaged_fax_status_offset );

        if ( str_ptr != referred_by_int_ptr ) {

          if ( referred_by_int_ptr   != IntPtr.Zero ) {
            Marshal.FreeCoTaskMem( referred_by_int_ptr );
          }
          referred_by_int_ptr = str_ptr;
        }

        // Negotiated capabilities live in fax_comm. They are written back whole through a
        // temporary unmanaged copy and memcpy. A failure in the copy is ignored, and the temporary
        // is always freed.
        if ( ( fax_status.status_delta_bits
                                  & FAX_STATUS_DELTA_BITS.CAPABILITIES ) != 0 ) {

          IntPtr fax_comm_copy_ptr = IntPtr.Zero;
          try {

            INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure( ref fax_comm_copy_ptr,
                                                                  fax_comm );

            PLUGIN_FAX_W32_IMPORTS.fax_comm_memcpy( fax_comm_ptr, fax_comm_copy_ptr,
                                  Marshal.SizeOf( typeof( FAX_COMM ) ) );

          } catch {

          } finally {
            INTEROP_UTIL.

                     free_unmanaged_data_structure( ref fax_comm_copy_ptr,
                                                     typeof( FAX_COMM ) );
          }

          PLUGIN_FAX_W32_IMPORTS.assign_fax_device_mode( fax_device_ptr,
                                                              fax_device.mode );
        }

        // Clearing here means the next status read reports only changes made after this one.
        fax_status.status_delta_bits  = 0;
        PLUGIN_FAX_W32_IMPORTS.
                               assign_fax_comm_status_delta_bits( fax_comm_ptr, 0 );
      }
    }

    /// <summary>
    /// Re-reads fax_comm so that values the native side changed, such as rings_before_answer and
    /// the allowed types, are used. Auto answer is enabled only when rings_before_answer is
    /// nonzero.
    /// </summary>
    public void _fax_comm_set_auto_answer_mode() {

      fax_comm = (FAX_COMM)Marshal.PtrToStructure( fax_comm_ptr, typeof( FAX_COMM ) );

      show.line_write( "_set_auto_answer_mode rings_before_answer = {0}"
                                      +       "  local_csid = {1}",
                                                       fax_comm.rings_before_answer,
                                                       fax_comm.local_csid );
      mask_allowed_with_supported();

      if ( fax_comm.rings_before_answer == 0 ) {
        mode &= ~PLUGIN_FAX_MODE.AUTO_ANSWER_MASK;
      } else {
        mode |=   PLUGIN_FAX_MODE.AUTO_ANSWER_MASK;
      }
    }

    /// <summary>
    /// Starts an outgoing session. If a transfer is already active, it releases the holdup without
    /// accepting and throws BUSY to the caller. Otherwise it marks SEND_ACTIVE, narrows the
    /// capabilities, settles whether to use the dial prefix, and sets page 1 in the DIAL state.
    /// </summary>
    public void _fax_comm_dial( bool dont_use_dial_prefix ) {

      mode &= ~PLUGIN_FAX_MODE.AUTO_ANSWER_MASK;

      fax_comm = (FAX_COMM)Marshal.PtrToStructure( fax_comm_ptr, typeof( FAX_COMM ) );

      show.line_write( "_dial dont_use_dial_prefex = {0}"
                                       +    "  number = {1} local_csid = {2}",
                                                dont_use_dial_prefix,
                                                fax_comm.dial_number,
                                                fax_comm.local_csid );
      if (   ( fax_status.mode     &   FAX_STATUS_MODE.
                                            TRANSFER_ACTIVE_MASK  ) != 0 ) {

        fax_comm_release_holdup( false );
        FB_EXCEPTION.throw_fb_exception( PLUGIN_FAX_MSG_CLASS.BUSY );
      }
      fax_status.mode |= FAX_STATUS_MODE.SEND_ACTIVE;

      mask_allowed_with_supported();

      // String equality compares content, so an empty number skips the prefix. A null number does
      // not equal String.Empty and takes the prefix branch.
      if (  dont_use_dial_prefix || fax_comm.dial_number == String.Empty ) {

        mode |=   PLUGIN_FAX_MODE.DONT_USE_DIAL_PREFIX_MASK;

      } else {

        mode &= ~PLUGIN_FAX_MODE.DONT_USE_DIAL_PREFIX_MASK;

        // This runs after mask_allowed_with_supported flagged CAPABILITIES, so the whole fax_comm,
        // including this field, reaches native memory on the next status read.
        fax_comm.dial_prefix_used = fax_device.dial_prefix_string_ptr;
      }

      fax_status.transfer_page_number = 1;
      fax_status.protocol_state       = FAX_PROTOCOL_STATE.DIAL;

      set_status_transfer_size_and_free_kbytes();
      set_status_delta_bits( FAX_STATUS_DELTA_BITS.ALL );
    }

    /// <summary>
    /// Starts an answer-side session: auto answer is cleared, RECEIVE_ACTIVE is set, manual receive
    /// is flagged, and page 1 is set in the ANSWER state.
    /// </summary>
    public void _fax_comm_manual_receive() {

      show.line_write( "_manual_receive" );
      mode &= ~ PLUGIN_FAX_MODE.AUTO_ANSWER_MASK;

      fax_comm = (FAX_COMM)Marshal.PtrToStructure( fax_comm_ptr, typeof( FAX_COMM ) );

      fax_status.mode   |=  FAX_STATUS_MODE.RECEIVE_ACTIVE;
      mode              |=  PLUGIN_FAX_MODE.DOING_MANUAL_RECEIVE_MASK;

      mask_allowed_with_supported();

      fax_status.transfer_page_number = 1;
      fax_status.protocol_state       = FAX_PROTOCOL_STATE.ANSWER;

      set_status_delta_bits( FAX_STATUS_DELTA_BITS.ALL );
    }

    /// <summary>
    /// Publishes the image read position to native code and returns how many bytes may be read
    /// there. That is max_image_transfer_size, capped at the distance to the buffer end. Example:
    /// 8192 bytes with out at 7000 and a max of 3000 returns 1192. The remaining 1808 bytes are
    /// offered from start on the next call.
    /// </summary>
    public uint fax_comm_get_read_image_ptr() {

      uint  count;
      uint  wrap_count;

      lock( this ) {

        PLUGIN_FAX_W32_IMPORTS.
                                  assign_fax_comm_transfer_image_ptr(
                                                              fax_comm_ptr,
                                                              image_buffer_out_ptr );

        wrap_count = (uint)( (long)image_buffer_end_ptr
                                               -
                             (long)image_buffer_out_ptr );

        count = fax_status.max_image_transfer_size;
        if ( count > wrap_count ) {
          count = wrap_count;
        }
      }
      return count;
    }

    /// <summary>
    /// Consumes count_to_put bytes at out, wrapping to start at the end, and recomputes the
    /// transfer size. count_to_put must not exceed the value fax_comm_get_read_image_ptr returned.
    /// This method takes no lock.
    /// </summary>
    public void _fax_comm_put_read_image_ptr( uint count_to_put ) {

      image_buffer_out_ptr =
                      (IntPtr)
                          ( (ulong)(long)image_buffer_out_ptr + count_to_put );

      if ( (uint)image_buffer_out_ptr >=  (uint)image_buffer_end_ptr ) {
        image_buffer_out_ptr = image_buffer_start_ptr;
      }

      image_buffer_count -= (ushort)count_to_put;

      set_status_transfer_size_and_free_kbytes();
    }

    /// <summary>
    /// Write-side counterpart: publishes the in pointer and returns max_image_transfer_size, capped
    /// at the distance to the buffer end.
    /// </summary>
    public uint fax_comm_get_write_image_ptr() {

      uint count;
      uint wrap_count;

      lock( this ) {

        PLUGIN_FAX_W32_IMPORTS.
                                  assign_fax_comm_transfer_image_ptr(
                                                              fax_comm_ptr,
                                                              image_buffer_in_ptr );

        wrap_count = (uint)( (long)image_buffer_end_ptr
                                                -
                             (long)image_buffer_in_ptr );

        count = fax_status.max_image_transfer_size;
        if ( count > wrap_count ) {
          count = wrap_count;
        }
      }
      return count;
    }

    /// <summary>
    /// Adds count_to_put bytes at in, wrapping to start at the end. count_to_put should not exceed
    /// the value fax_comm_get_write_image_ptr returned.
    /// </summary>
    public void _fax_comm_put_write_image_ptr( uint count_to_put ) {

      image_buffer_in_ptr =
                      (IntPtr)
                            ( (ulong)(long)image_buffer_in_ptr + count_to_put );

      if ( (uint)image_buffer_in_ptr >= (uint)image_buffer_end_ptr ) {
        image_buffer_in_ptr  = image_buffer_start_ptr;
      }

      image_buffer_count   += (ushort)count_to_put;

      set_status_transfer_size_and_free_kbytes();
    }

    /// <summary>
    /// Clears the read-failure flag so read_from_tiff can run again, advances the page and sets the
    /// next-page flag. If the page number now exceeds page_count while the protocol is IDLE, the
    /// deferred completion from set_error_and_all_done is finished here.
    /// </summary>
    public void _fax_comm_next_receive_transfer_page() {

      fax_status.mode &= ~FAX_STATUS_MODE.TIFF_READ_FAIL_MASK;

      ++fax_status.transfer_page_number;
      show.line_write( "_next_receive_transfer_page ++transfer_page_number = {0}",
                                      fax_status.transfer_page_number );
      mode |= PLUGIN_FAX_MODE.DO_NEXT_RECEIVE_PAGE_MASK;
      set_status_delta_bits( FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER
                                         |
                             FAX_STATUS_DELTA_BITS.MODE );

      if (    fax_status.transfer_page_number  > fax_status.page_count
                        &&
              fax_status.protocol_state      == FAX_PROTOCOL_STATE.IDLE ) {

        set_error_and_all_done( (uint)PLUGIN_FAX_MSG_CLASS.OK );
      }
    }

    /// <summary>
    /// Records the page's line count and flags end-of-page-when-empty. While sending, that flag
    /// drives max_image_transfer_size to zero.
    /// </summary>
    public void _fax_comm_end_send_transfer_page( bool  more_pages_to_follow,
                                                  uint  page_line_count ) {
      this.page_line_count  =  page_line_count;

      mode |= PLUGIN_FAX_MODE.DO_END_SEND_PAGE_WHEN_BUFFER_EMPTY_MASK;

      if ( more_pages_to_follow ) {
        mode |=   PLUGIN_FAX_MODE.MORE_PAGES_TO_FOLLOW_MASK;

      } else {
        mode &= ~PLUGIN_FAX_MODE.MORE_PAGES_TO_FOLLOW_MASK;
      }

      ++fax_status.transfer_page_number;
      show.line_write( "_end_send_transfer_page more_pages = {0}"
                                    +        "  page_line_count = {1}"
                                    +        " ++transfer_page_number = {2}",
                                                   more_pages_to_follow,
                                                   page_line_count,
                                                   fax_status.transfer_page_number );
      set_status_delta_bits( FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER );
    }

    /// <summary>
    /// The base implementation only refreshes the fax_comm snapshot. _fax_comm_dial calls it before
    /// throwing BUSY.
    /// </summary>
    public virtual void fax_comm_release_holdup( bool accept_call ) {

      fax_comm = (FAX_COMM)Marshal.PtrToStructure( fax_comm_ptr, typeof( FAX_COMM ) );
    }

    private void thread_func() {
      PLUGIN_FAX_W32_IMPORTS.
                              call_thread_func( thread_func_ptr,
                                                thread_param_ptr );
    }

    /// <summary>
    /// Starts the native function on a managed thread with a 128 * 1024 = 131072-byte maximum
    /// stack. Only one thread reference is kept, so a second start before the wait replaces it.
    /// </summary>
    private void start_thread_via_dotnet( IntPtr thread_func_ptr,
                                          IntPtr thread_param_ptr ) {

      this.thread_func_ptr    = thread_func_ptr;
      this.thread_param_ptr   = thread_param_ptr;

      thread = new Thread( new ThreadStart( thread_func ), 128 * 1024 );
      thread.Start();
    }

    /// <summary>
    /// Blocks until the thread exits. When no thread was started it returns at once.
    /// </summary>
    private void wait_thread_exit_via_dotnet() {

      if ( thread != null ) {
        thread.Join();
        thread  =  null;
      }
    }

    /// <summary>
    /// Returns the audio read position and sets count_ptr to the readable bytes, capped at the
    /// distance to the buffer end. Example: 4096 bytes with out at 3500 and 1000 held gives 596.
    /// The remaining 404 bytes come from start on the next call.
    /// </summary>
    private IntPtr get_read_audio_ptr( ref uint count_ptr ) {

      uint  wrap_count;
      IntPtr  new_audio_buffer_out_ptr;

      lock( this ) {

        wrap_count = (uint)( (long)audio_buffer_end_ptr
                                                 -
                             (long)audio_buffer_out_ptr );
        if ( ( count_ptr = audio_buffer_count ) > wrap_count ) {
          count_ptr = wrap_count;
        }
        show.line_write( "get_read_audio_ptr = {0}", count_ptr );

        new_audio_buffer_out_ptr = audio_buffer_out_ptr;
      }
      return new_audio_buffer_out_ptr;
    }

    /// <summary>
    /// Consumes count_to_put bytes of audio. When the buffer empties, both pointers are reset to
    /// start, and if the protocol is already IDLE the deferred send completion runs. The native
    /// count is updated under the lock, and the status event is signalled after the lock is
    /// released.
    /// </summary>
    private void put_read_audio_ptr( uint count_to_put ) {

      lock( this ) {
        show.line_write( "put_read_audio_ptr = {0}", count_to_put );

        if ( (uint)(  audio_buffer_out_ptr
                              =
                      (IntPtr)( (ulong)(long)audio_buffer_out_ptr + count_to_put )
                              ) >= (uint)audio_buffer_end_ptr ) {

          audio_buffer_out_ptr = audio_buffer_start_ptr;
        }

        if ( ( audio_buffer_count      -=  (ushort)count_to_put ) == 0 ) {

          audio_buffer_out_ptr = audio_buffer_in_ptr = audio_buffer_start_ptr;

          if ( fax_status.protocol_state == FAX_PROTOCOL_STATE.IDLE ) {

            set_error_and_all_done( (uint)PLUGIN_FAX_MSG_CLASS.OK );
          }
        }

        show.line_write( "audio_buffer_count = {0}",
                                    audio_buffer_count );
        PLUGIN_FAX_W32_IMPORTS.
                              assign_fax_device_audio_read_buffer_count(
                                                             fax_device_ptr,
                                                             audio_buffer_count );
      }
      check_and_set_wait_status_change_event();
    }

    /// <summary>
    /// Appends audio up to the free space, splitting the copy across the buffer end. Bytes beyond
    /// the free space are not copied. Example: 4096 bytes with 1000 held, in at 3800 and 800 bytes
    /// arriving: 296 bytes go at 3800, in wraps, and 504 go at start, leaving in at 504 and the
    /// count at 1800.
    /// </summary>
    public void write_audio_data_to_unmanaged_audio_buffer( byte[] audio_data ) {

      uint  wrap_count;
      uint  count_to_copy;
      uint  copied_count = 0;

      lock( this ) {

        show.line_write( "write_audio_data_to_unmanaged_audio_buffer = {0}",
                                                audio_data.Length );

        int  free_bytes = (int)audio_read_buffer_size
                                           -
                          (int)audio_buffer_count;

        count_to_copy = (uint)free_bytes;

        if ( (uint)free_bytes > 0 ) {

          if ( (ulong)count_to_copy > (ulong)audio_data.Length ) {
            count_to_copy = (uint)audio_data.Length;
          }

          wrap_count =  (uint)( (long)audio_buffer_end_ptr
                                              -
                                (long)audio_buffer_in_ptr );
          // Using >= means data that exactly reaches the end also moves in back to start. The
          // second copy then has zero bytes.
          if ( count_to_copy  >= wrap_count ) {

            Marshal.Copy( audio_data, 0, audio_buffer_in_ptr, (int)wrap_count );

            audio_buffer_in_ptr = audio_buffer_start_ptr;
            copied_count        = wrap_count;
            count_to_copy      -= wrap_count;
            audio_buffer_count += wrap_count;
          }

          Marshal.Copy( audio_data, (int)copied_count,
                        audio_buffer_in_ptr, (int)count_to_copy );

          audio_buffer_in_ptr
                      = (IntPtr)
                            ( (ulong)(long)audio_buffer_in_ptr + count_to_copy );

          audio_buffer_count += count_to_copy;
          PLUGIN_FAX_W32_IMPORTS.
                                  assign_fax_device_audio_read_buffer_count(
                                                                 fax_device_ptr,
                                                                 audio_buffer_count );
          set_status_delta_bits(  FAX_STATUS_DELTA_BITS.TRANSFER_SIZE );
        }
      }
    }

    /// <summary>
    /// Callback target that stores the number passed in by native code.
    /// </summary>
    private void set_mega_dial_number( String mega_dial_number ) {
      this.mega_dial_number   =  mega_dial_number;
    }

    private void set_sip_authentication_username_password(
                                                      String  username,
                                                      String  password ) {
      sip_authentication_username = username;
      sip_authentication_password = password;
    }

    private void set_sip_custom_tags( String tags ) {
      sip_custom_tags   =  tags;
    }

    /// <summary>
    /// Registers this plugin. It appends to plugin_list, opens the debug output with a header line
    /// carrying the UTC time in RFC 1123 form, builds the callback delegates, copies fax_device to
    /// unmanaged memory, and passes everything to the native add_fax_device. All delegates except
    /// open are bound to this instance.
    /// </summary>
    public void add_fax_device() {

      lock( this ) {

        plugin_list.Add( this );

        show.open( show_mode, show_ring3_buffer_size, show_file_path,
                              show_console_scroll_back_buffer_size,
                              fax_device );
        show.write_line( DateTime.UtcNow.ToString( "r" ) );
        show.write_line( "{0} debug for {1}", this.GetType().Name,
                                              fax_device.fax_device_name );
        // After the header, later output is written in COMMENT mode, and the file path is cleared
        // once it has been used.
        show.change_mode( SHOW_TYPE_AND_MODE.COMMENT );
        show_file_path  = String.Empty;

        fax_comm_open_delegate
          = new FAX_COMM_OPEN_DELEGATE( static_fax_comm_open );
        fax_comm_close_delegate
          = new FAX_COMM_CLOSE_DELEGATE( fax_comm_close );
        fax_comm_reset_delegate
          = new FAX_COMM_RESET_DELEGATE( fax_comm_reset );
        fax_comm_get_status_delegate
          = new FAX_COMM_GET_STATUS_DELEGATE( fax_comm_get_status );
        fax_comm_set_auto_answer_mode_delegate
          = new FAX_COMM_SET_AUTO_ANSWER_MODE_DELEGATE( fax_comm_set_auto_answer_mode );
        fax_comm_dial_delegate
          = new FAX_COMM_DIAL_DELEGATE( fax_comm_dial );
        fax_comm_manual_receive_delegate
          = new FAX_COMM_MANUAL_RECEIVE_DELEGATE( fax_comm_manual_receive );
        fax_comm_get_read_image_ptr_delegate
          = new FAX_COMM_GET_READ_IMAGE_PTR_DELEGATE( fax_comm_get_read_image_ptr );
        fax_comm_put_read_image_ptr_delegate
          = new FAX_COMM_PUT_READ_IMAGE_PTR_DELEGATE( fax_comm_put_read_image_ptr );
        fax_comm_get_write_image_ptr_delegate
          = new FAX_COMM_GET_WRITE_IMAGE_PTR_DELEGATE( fax_comm_get_write_image_ptr );
        fax_comm_put_write_image_ptr_delegate
          = new FAX_COMM_PUT_WRITE_IMAGE_PTR_DELEGATE( fax_comm_put_write_image_ptr );
        fax_comm_next_receive_transfer_page_delegate
          = new FAX_COMM_NEXT_RECEIVE_TRANSFER_PAGE_DELEGATE( fax_comm_next_receive_transfer_page );
        fax_comm_end_send_transfer_page_delegate
          = new FAX_COMM_END_SEND_TRANSFER_PAGE_DELEGATE( fax_comm_end_send_transfer_page );
        fax_comm_release_holdup_delegate
          = new FAX_COMM_RELEASE_HOLDUP_DELEGATE( fax_comm_release_holdup );
        start_thread_via_dotnet_delegate
          = new START_THREAD_VIA_DOTNET_DELEGATE( start_thread_via_dotnet );
        wait_thread_exit_via_dotnet_delegate
          = new WAIT_THREAD_EXIT_VIA_DOTNET_DELEGATE( wait_thread_exit_via_dotnet );
        get_read_audio_ptr_delegate
          = new GET_READ_AUDIO_PTR_DELEGATE( get_read_audio_ptr );
        put_read_audio_ptr_delegate
          = new PUT_READ_AUDIO_PTR_DELEGATE( put_read_audio_ptr );
        set_mega_dial_number_delegate
          = new SET_MEGA_DIAL_NUMBER_DELEGATE( set_mega_dial_number );
        set_sip_authentication_username_password_delegate
          = new SET_SIP_AUTHENTICATION_USERNAME_PASSWORD_DELEGATE( set_sip_authentication_username_password );
        set_sip_custom_tags_delegate
          = new SET_SIP_CUSTOM_TAGS_DELEGATE( set_sip_custom_tags );
        // fax_device_ptr is allocated here, and remove_fax_device frees it.
        INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure( 
                                                          ref fax_device_ptr,
                                                              fax_device );
        PLUGIN_FAX_W32_IMPORTS.
                             add_fax_device(
                   fax_device_ptr,
                   fax_comm_open_delegate,
                   fax_comm_close_delegate,
                   fax_comm_reset_delegate,
                   fax_comm_get_status_delegate,
                   fax_comm_set_auto_answer_mode_delegate,
                   fax_comm_dial_delegate,
                   fax_comm_manual_receive_delegate,
                   fax_comm_get_read_image_ptr_delegate,
                   fax_comm_put_read_image_ptr_delegate,
                   fax_comm_get_write_image_ptr_delegate,
                   fax_comm_put_write_image_ptr_delegate,
                   fax_comm_next_receive_transfer_page_delegate,
                   fax_comm_end_send_transfer_page_delegate,
                   fax_comm_release_holdup_delegate,
                   start_thread_via_dotnet_delegate,
                   wait_thread_exit_via_dotnet_delegate,
                   get_read_audio_ptr_delegate,
                   put_read_audio_ptr_delegate,
                   audio_read_buffer_size,
                   set_mega_dial_number_delegate,
                   set_sip_authentication_username_password_delegate,
                   set_sip_custom_tags_delegate );
      }
    }

    /// <summary>
    /// Unregisters the device natively before freeing its unmanaged copy, so native code no longer
    /// holds the pointer when it is released. A zero pointer skips those two steps.
    /// </summary>
    public void remove_fax_device() {
      lock( this ) {

        if ( fax_device_ptr != IntPtr.Zero ) {

          PLUGIN_FAX_W32_IMPORTS.remove_fax_device( fax_device_ptr );

          INTEROP_UTIL.free_unmanaged_data_structure( ref fax_device_ptr,
                                                         typeof( FAX_DEVICE ) );
        }
        plugin_list.Remove( this );
        show.close();
      }
    }

    /// <summary>
    /// Loads device settings from the registry key, falling back to each field's current value when
    /// a name is missing. io_buffer_size is truncated to a ushort, so 70000 becomes 4464. The mode
    /// is truncated to a byte.
    /// </summary>
    public void read_device_registry( Microsoft.Win32.RegistryKey reg_key ) {

      show_mode
        =
             (SHOW_TYPE_AND_MODE)Utils.read_registry_named_value(
                                                   reg_key,
                                                   "debug_show_output",
                                                   (uint)show_mode & 0xf,
                                                   PLUGIN_FAX_UTIL.
                                                               show_output_named_values );
      show_file_path
        = reg_key.GetValue( "debug_show_file_path",
                                  show_file_path ).ToString();
      show_ring3_buffer_size
        = Utils.
               read_registry_uint( reg_key, "show_ring3_buffer_size",
                                             show_ring3_buffer_size );
      show_console_scroll_back_buffer_size
        = Utils.
               read_registry_uint( reg_key, "show_console_scroll_back_buffer_size",
                                             show_console_scroll_back_buffer_size );
      io_buffer_size
        = (ushort)Utils.
                       read_registry_uint( reg_key, "io_buffer_size",
                                                     io_buffer_size );
      audio_read_buffer_size
        = Utils.
                read_registry_uint( reg_key, "audio_read_buffer_size",
                                              audio_read_buffer_size );
      fax_device.mode         = (FAX_DEVICE_MODE)(byte)
                                                 Utils.
                                                        read_registry_named_masks(
                                                               reg_key,
                                                               "mode",
                                                               (uint)fax_device.mode,
                                                               PLUGIN_FAX_UTIL.
                                                               fax_device_mode_registry_named_masks );
      fax_device.rings_before_answer
                              = (byte)Utils.
                                             read_registry_uint( reg_key,
                                                                 "rings_before_answer",
                                                                 fax_device.rings_before_answer );
      fax_device.default_csid = reg_key.GetValue( "csid",
                                        fax_device.default_csid ).ToString();

      fax_device.dial_prefix_string_ptr
                              = reg_key.GetValue( "dial_prefix",
                                                  fax_device.dial_prefix_string_ptr )
                                                                        .ToString();
      fax_device.allowed_send_image_types
        = (FAX_IMAGE_TYPES)(ushort)Utils.read_registry_named_masks(
                                reg_key,
                                "allowed_send_image_types",
                                (uint)fax_device.allowed_send_image_types,
                                PLUGIN_FAX_UTIL.
                                     image_type_registry_named_masks );
      fax_device.allowed_receive_image_types
        = (FAX_IMAGE_TYPES)(ushort)Utils.read_registry_named_masks(
                                reg_key,
                                "allowed_receive_image_types",
                                (uint)fax_device.allowed_receive_image_types,
                                PLUGIN_FAX_UTIL.
                                     image_type_registry_named_masks );
      fax_device.allowed_send_transfer_types
        = (FAX_TRANSFER_TYPES)(byte)Utils.read_registry_named_masks(
                                reg_key,
                                "allowed_send_transfer_types",
                                (uint)fax_device.allowed_send_transfer_types,
                                PLUGIN_FAX_UTIL.
                                     transfer_type_registry_named_masks );

      fax_device.allowed_receive_transfer_types
        = (FAX_TRANSFER_TYPES)(byte)Utils.read_registry_named_masks(
                                reg_key,
                                "allowed_receive_transfer_types",
                                (uint)fax_device.allowed_receive_transfer_types,
                                PLUGIN_FAX_UTIL.
                                     transfer_type_registry_named_masks );

      // Mirrors mask_allowed_with_supported: with no image transfer type allowed, image classes
      // are removed.
      if ( ( fax_device.allowed_send_transfer_types
                  & FAX_TRANSFER_TYPES.IMAGE_MASK ) == 0 ) {

        fax_device.allowed_send_image_types
                                    &= ~( FAX_IMAGE_TYPES.BILEVEL_MASK
                                                      |
                                          FAX_IMAGE_TYPES.GRAY_MASK
                                                      |
                                          FAX_IMAGE_TYPES.COLOR_MASK );
      }

      if ( ( fax_device.allowed_receive_transfer_types
                  & FAX_TRANSFER_TYPES.IMAGE_MASK ) == 0 ) {

        fax_device.allowed_receive_image_types
                                    &= ~( FAX_IMAGE_TYPES.BILEVEL_MASK
                                                      |
                                          FAX_IMAGE_TYPES.GRAY_MASK
                                                      |
                                          FAX_IMAGE_TYPES.COLOR_MASK );
      }

      // The two MMR bits are added after the clearing step, so that step never removes them.
      fax_device.allowed_send_image_types
                                    |= ( FAX_IMAGE_TYPES.BILEVEL_MMR_MASK
                                                     |
                                         FAX_IMAGE_TYPES.BILEVEL_MMR_SEG_MASK );

      fax_device.allowed_receive_image_types
                                    |= ( FAX_IMAGE_TYPES.BILEVEL_MMR_MASK
                                                     |
                                         FAX_IMAGE_TYPES.BILEVEL_MMR_SEG_MASK );
    }
  };
}
