using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
    /// <summary>
    /// One fax device (port) of a fax driver, laid out as the native fax_comm FAX_DEVICE; strings
    /// are fixed char arrays of the FAX_CONSTANTS sizes plus the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class FAX_DEVICE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_FAX_DEVICE_NAME_STRLEN + 1)]
        public string fax_device_name = String.Empty;
        public FAX_DEVICE_MODE mode;
        public FAX_DEVICE_TYPE specific_fax_device_type = FAX_DEVICE_TYPE.UNKNOWN_FAX_DEVICE_TYPE;
        public byte rings_before_answer;
        public IntPtr show_ring3_handle = IntPtr.Zero;
        public FAX_TRANSFER_TYPES allowed_send_transfer_types;
        public FAX_TRANSFER_TYPES allowed_receive_transfer_types;
        public FAX_IMAGE_TYPES allowed_send_image_types;
        public FAX_IMAGE_TYPES allowed_receive_image_types;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_CSID_STRLEN + 1)]
        public string default_csid = String.Empty;
        [MarshalAs(UnmanagedType.LPStr)]
        public string dial_prefix_string_ptr = String.Empty;
    }
}
