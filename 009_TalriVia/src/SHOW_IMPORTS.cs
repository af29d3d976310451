using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
    /// <summary>
    /// Capture file of a show channel: a file channel writes to it, a console channel copies its
    /// output to it when OPEN_CAPTURE_FILE_MASK is set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class SHOW_OUTPUT_FILE_PARAMS
    {
        public SHOW_OUTPUT_FILE_MODE mode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string file_name_ptr = String.Empty;
    }

    /// <summary>
    /// Console of a show channel; sofp_ptr points at an unmanaged SHOW_OUTPUT_FILE_PARAMS or is zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class SHOW_OUTPUT_CONSOLE_PARAMS
    {
        public SHOW_OUTPUT_CONSOLE_MODE mode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string console_title;
        public uint buffer_size;
        public IntPtr sofp_ptr = IntPtr.Zero;
    }

    /// <summary>
    /// The native show debug output library.
    /// </summary>
    internal class SHOW_IMPORTS
    {
        [DllImport("show.dll", CharSet = CharSet.Ansi)]
        public static extern uint SHOW_OPEN(SHOW_TYPE_AND_MODE show_type_and_mode, SHOW_OUTPUT_CONSOLE_PARAMS console_params, out IntPtr show_handle, uint ring3_buffer_size, IntPtr ring3_name_ptr, int ring3_name_length, IntPtr title_ptr, int max_line_length, IntPtr reserved_ptr);

        [DllImport("show.dll", CharSet = CharSet.Ansi)]
        public static extern uint SHOW_OPEN(SHOW_TYPE_AND_MODE show_type_and_mode, SHOW_OUTPUT_FILE_PARAMS file_params, out IntPtr show_handle, uint ring3_buffer_size, IntPtr ring3_name_ptr, int ring3_name_length, IntPtr title_ptr, int max_line_length, IntPtr reserved_ptr);

        [DllImport("show.dll", CharSet = CharSet.Ansi)]
        public static extern void SHOW_STRING(IntPtr show_handle, string str);

        [DllImport("show.dll")]
        public static extern void SHOW_START_MULTI_CALL_OUTPUT(IntPtr show_handle);

        [DllImport("show.dll")]
        public static extern void SHOW_END_MULTI_CALL_OUTPUT(IntPtr show_handle);

        [DllImport("show.dll")]
        public static extern void SHOW_CR_LF(IntPtr show_handle);

        [DllImport("show.dll")]
        public static extern void SHOW_CHANGE_MODE(IntPtr show_handle, SHOW_TYPE_AND_MODE show_type_and_mode);

        [DllImport("show.dll")]
        public static extern void SHOW_CLOSE(IntPtr show_handle);
    }
}
