using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// P/Invoke declarations for the native fax_comm interface in dotfax_w32.dll, through which
	/// DOTFAX_DIRECT drives the fax drivers. fci_ptr is a linked driver's interface, fd_ptr one of
	/// its native FAX_DEVICE records, fc_ptr the native FAX_COMM record of an open port; the
	/// driver owns all three.
	/// </summary>
	internal class DOTFAX_W32_IMPORTS
	{
		const string DOTFAX_W32_DLL = "dotfax_w32.dll";

		[DllImport(DOTFAX_W32_DLL, CharSet = CharSet.Ansi)]
		public static extern uint fax_comm_link_interface(string driver_name, out IntPtr fci_ptr, out IntPtr fax_device_list);

		[DllImport(DOTFAX_W32_DLL, CharSet = CharSet.Ansi)]
		public static extern uint fax_comm_unlink_interface(string driver_name);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern IntPtr get_next_fax_device_ptr(IntPtr fd_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_open(IntPtr fci_ptr, IntPtr fd_ptr, out IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_close(IntPtr fci_ptr, IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_reset(IntPtr fci_ptr, IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_set_auto_answer_mode(IntPtr fci_ptr, IntPtr fc_ptr);

		/// <summary>
		/// Copies the port's status into the FAX_STATUS at fax_status_ptr and clears the driver's
		/// delta bits.
		/// </summary>
		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_get_status(IntPtr fci_ptr, IntPtr fc_ptr, IntPtr fax_status_ptr, out uint audio_read_buffer_count);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_dial(IntPtr fci_ptr, IntPtr fc_ptr, bool dont_use_dial_prefix);

		/// <summary>
		/// The get calls return how many bytes may be written to, or read from, the transfer
		/// buffer at get_transfer_image_ptr; the put calls say how many were.
		/// </summary>
		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_get_write_image_ptr(IntPtr fci_ptr, IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_put_write_image_ptr(IntPtr fci_ptr, IntPtr fc_ptr, uint count);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_get_read_image_ptr(IntPtr fci_ptr, IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_put_read_image_ptr(IntPtr fci_ptr, IntPtr fc_ptr, uint count);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern IntPtr get_transfer_image_ptr(IntPtr fc_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint get_read_audio_ptr(IntPtr fci_ptr, IntPtr fc_ptr, out IntPtr audio_ptr);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint put_read_audio_ptr(IntPtr fci_ptr, IntPtr fc_ptr, uint count);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_end_send_transfer_page(IntPtr fci_ptr, IntPtr fc_ptr, bool more_pages_to_follow, uint page_line_count);

		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_next_receive_transfer_page(IntPtr fci_ptr, IntPtr fc_ptr);

		/// <summary>
		/// Answers (accept) or refuses a call held up after a ring.
		/// </summary>
		[DllImport(DOTFAX_W32_DLL)]
		public static extern uint fax_comm_release_holdup(IntPtr fci_ptr, IntPtr fc_ptr, bool accept);
	}
}
