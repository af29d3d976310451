/*
 * Declares the managed signatures of the fax device callbacks, with native buffers and thread
 * routines passed as IntPtr. None has an UnmanagedFunctionPointer attribute, so interop uses the
 * defaults: the platform calling convention (stdcall on x86 Windows), ANSI for string parameters
 * and a 4-byte Win32 BOOL for bool parameters.
 */
using System;

namespace TalriVia {
  // The fax_comm entry points of a plug-in fax device, called back by plugin_fax_w32.dll.
  public delegate uint   FAX_COMM_OPEN_DELEGATE( IntPtr fax_comm_ptr, string device_name );
  public delegate void   FAX_COMM_CLOSE_DELEGATE();
  public delegate void   FAX_COMM_RESET_DELEGATE();
  public delegate void   FAX_COMM_GET_STATUS_DELEGATE( IntPtr fax_status_ptr );
  public delegate void   FAX_COMM_SET_AUTO_ANSWER_MODE_DELEGATE();
  public delegate void   FAX_COMM_DIAL_DELEGATE( bool dont_use_dial_prefix );
  public delegate void   FAX_COMM_MANUAL_RECEIVE_DELEGATE();
  public delegate uint   FAX_COMM_GET_READ_IMAGE_PTR_DELEGATE();
  public delegate void   FAX_COMM_PUT_READ_IMAGE_PTR_DELEGATE( uint count_to_put );
  public delegate uint   FAX_COMM_GET_WRITE_IMAGE_PTR_DELEGATE();
  public delegate void   FAX_COMM_PUT_WRITE_IMAGE_PTR_DELEGATE( uint count_to_put );
  public delegate void   FAX_COMM_NEXT_RECEIVE_TRANSFER_PAGE_DELEGATE();
  public delegate void   FAX_COMM_END_SEND_TRANSFER_PAGE_DELEGATE( bool more_pages_to_follow, uint page_line_count );
  public delegate void   FAX_COMM_RELEASE_HOLDUP_DELEGATE( bool accept_call );
  /// <summary>
  /// Both the routine and its argument come as raw native pointers; nothing here checks or types
  /// them.
  /// </summary>
  public delegate void   START_THREAD_VIA_DOTNET_DELEGATE( IntPtr thread_func_ptr, IntPtr thread_param_ptr );
  public delegate void   WAIT_THREAD_EXIT_VIA_DOTNET_DELEGATE();
  /// <summary>
  /// This getter returns an IntPtr rather than a uint, and its count is passed by ref, so the
  /// callee can change it.
  /// </summary>
  public delegate IntPtr GET_READ_AUDIO_PTR_DELEGATE( ref uint count_ptr );
  public delegate void   PUT_READ_AUDIO_PTR_DELEGATE( uint count_to_put );
  public delegate void   SET_MEGA_DIAL_NUMBER_DELEGATE( string mega_dial_number );
  public delegate void   SET_SIP_AUTHENTICATION_USERNAME_PASSWORD_DELEGATE( string username, string password );
  public delegate void   SET_SIP_CUSTOM_TAGS_DELEGATE( string tags );
}
