/*
 * Declares the managed entry points into the native plugin_fax_w32.dll as static extern methods
 * with no managed body. One call hands the library a device pointer, a set of managed callbacks
 * and a buffer size. The others pass raw pointers, enum values or counts across one at a time.
 * Each returns void, so none of them reports success or failure back to managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia {
  /// <summary>
  /// Holds only P/Invoke declarations, so the class keeps no state of its own; each call goes
  /// straight to the native library, which is loaded by name when one of these methods is first
  /// called.
  /// </summary>
  internal class PLUGIN_FAX_W32_IMPORTS {
    /// <summary>
    /// Each delegate argument is marshaled as an unmanaged function pointer, and that pointer is
    /// valid only while the delegate object stays alive. The marshaler does not keep the delegate
    /// alive after this call returns, so the caller must hold its own reference to each delegate
    /// for as long as native code may call it. audio_read_buffer_size crosses as a 32-bit unsigned
    /// value.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void add_fax_device(IntPtr fax_device_ptr,
                                             FAX_COMM_OPEN_DELEGATE fax_comm_open_delegate,
                                             FAX_COMM_CLOSE_DELEGATE fax_comm_close_delegate,
                                             FAX_COMM_RESET_DELEGATE fax_comm_reset_delegate,
                                             FAX_COMM_GET_STATUS_DELEGATE fax_comm_get_status_delegate,
                                             FAX_COMM_SET_AUTO_ANSWER_MODE_DELEGATE fax_comm_set_auto_answer_mode_delegate,
                                             FAX_COMM_DIAL_DELEGATE fax_comm_dial_delegate,
                                             FAX_COMM_MANUAL_RECEIVE_DELEGATE fax_comm_manual_receive_delegate,
                                             FAX_COMM_GET_READ_IMAGE_PTR_DELEGATE fax_comm_get_read_image_ptr_delegate,
                                             FAX_COMM_PUT_READ_IMAGE_PTR_DELEGATE fax_comm_put_read_image_ptr_delegate,
                                             FAX_COMM_GET_WRITE_IMAGE_PTR_DELEGATE fax_comm_get_write_image_ptr_delegate,
                                             FAX_COMM_PUT_WRITE_IMAGE_PTR_DELEGATE fax_comm_put_write_image_ptr_delegate,
                                             FAX_COMM_NEXT_RECEIVE_TRANSFER_PAGE_DELEGATE fax_comm_next_receive_transfer_page_delegate,
                                             FAX_COMM_END_SEND_TRANSFER_PAGE_DELEGATE fax_comm_end_send_transfer_page_delegate,
                                             FAX_COMM_RELEASE_HOLDUP_DELEGATE fax_comm_release_holdup_delegate,
                                             START_THREAD_VIA_DOTNET_DELEGATE start_thread_via_dotnet_delegate,
                                             WAIT_THREAD_EXIT_VIA_DOTNET_DELEGATE wait_thread_exit_via_dotnet_delegate,
                                             GET_READ_AUDIO_PTR_DELEGATE get_read_audio_ptr_delegate,
                                             PUT_READ_AUDIO_PTR_DELEGATE put_read_audio_ptr_delegate,
                                             uint audio_read_buffer_size,
                                             SET_MEGA_DIAL_NUMBER_DELEGATE set_mega_dial_number_delegate,
                                             SET_SIP_AUTHENTICATION_USERNAME_PASSWORD_DELEGATE set_sip_authentication_username_password_delegate,
                                             SET_SIP_CUSTOM_TAGS_DELEGATE set_sip_custom_tags_delegate);
    
    /// <summary>
    /// Takes a single pointer-sized device argument, of the same type as the first argument of
    /// add_fax_device.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void remove_fax_device(IntPtr fax_device_ptr);
    
    /// <summary>
    /// Argument order is comm pointer first, device pointer second, the reverse of
    /// assign_fax_device_active_fax_comm_ptr below, so swapping them compiles without error.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_comm_fax_device_ptr(IntPtr fax_comm_ptr,
                                                             IntPtr fax_device_ptr);

    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_device_active_fax_comm_ptr(IntPtr fax_device_ptr,
                                                                    IntPtr fax_comm_ptr);

    /// <summary>
    /// FAX_DEVICE_MODE is marshaled as its underlying integer value, so its member values must
    /// match what the native side expects.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_device_mode(IntPtr fax_device_ptr,
                                                     FAX_DEVICE_MODE mode);

    /// <summary>
    /// The FAX_STATUS_DELTA_BITS value crosses as a plain integer of the enum's underlying type.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_comm_status_delta_bits(IntPtr fax_comm_ptr,
                                                                FAX_STATUS_DELTA_BITS status_delta_bits);

    /// <summary>
    /// The event is passed as a bare IntPtr, not a SafeHandle, so nothing in the marshaling keeps
    /// the handle open during or after the call.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_comm_wait_status_change_event(IntPtr fax_comm_ptr,
                                                                       IntPtr wait_status_change_event);

    /// <summary>
    /// The image pointer crosses as an opaque pointer-sized value; the marshaler copies no data
    /// behind it.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_comm_transfer_image_ptr(IntPtr fax_comm_ptr,
                                                                 IntPtr transfer_image_ptr);

    /// <summary>
    /// Both arguments are opaque pointers that pass through managed code unread and go back to
    /// native code unchanged.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void call_thread_func(IntPtr thread_func_ptr,
                                               IntPtr thread_param_ptr);

    /// <summary>
    /// Both addresses are pointer-sized, while length crosses as a signed 32-bit int.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void fax_comm_memcpy(IntPtr dst_ptr,
                                              IntPtr src_ptr,
                                              int length);
    
    /// <summary>
    /// The count crosses as a 32-bit unsigned value, the same type as audio_read_buffer_size in
    /// add_fax_device.
    /// </summary>
    [DllImport("plugin_fax_w32.dll", CharSet = CharSet.Ansi)]
    public static extern void assign_fax_device_audio_read_buffer_count(IntPtr fax_device_ptr,
                                                                        uint audio_read_buffer_count);
  } // PLUGIN_FAX_W32_IMPORTS
} // TalriVia
