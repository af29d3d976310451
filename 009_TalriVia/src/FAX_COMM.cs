/*
 * Mirrors the native FAX_COMM record with sequential ANSI layout, so the object can be marshaled
 * to and from unmanaged memory as one block. Field order and the fixed sizes of strings and arrays
 * decide the native offsets, so adding, removing or reordering a field shifts every field after
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
    /// <summary>
    /// One fax call on a fax device, laid out as the native fax_comm FAX_COMM.
    /// wait_status_change_event is a native event handle, set when the status changes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class FAX_COMM
    {
        public FAX_COMM_MODE mode;
        public byte rings_before_answer;
        public FAX_TRANSFER_TYPES allowed_send_transfer_types;
        public FAX_TRANSFER_TYPES allowed_receive_transfer_types;
        public FAX_IMAGE_TYPES allowed_send_image_types;
        public FAX_IMAGE_TYPES allowed_receive_image_types;
        /// <summary>
        /// ByValTStr reserves SizeConst chars including the terminating zero, so at most
        /// MAX_DIAL_NUMBER_STRLEN characters reach the native side, and longer text is cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_DIAL_NUMBER_STRLEN + 1)]
        public string dial_number = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_DIAL_PREFIX_STRLEN + 1)]
        public string dial_prefix_used = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_CSID_STRLEN + 1)]
        public string local_csid = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_CSID_STRLEN + 1)]
        public string remote_csid = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_DTMF_DIGITS_STRLEN + 1)]
        public string remote_dtmf_digits = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_DTMF_DIGITS_STRLEN + 1)]
        public string sub_address = String.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FAX_CONSTANTS.MAX_CALLER_ID_STRLEN + 1)]
        public string caller_id = String.Empty;
        public FAX_RECEIVED_DIAL_NUMBER_TYPE received_dial_number_type;
        public FAX_RECEIVED_RING_TYPE received_ring_type;
        /// <summary>
        /// dis_length counts the used bytes of dis; the array itself is marshaled as all
        /// MAX_DIS_SIZE bytes.
        /// </summary>
        public byte dis_length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)FAX_CONSTANTS.MAX_DIS_SIZE)]
        public byte[] dis = new byte[(int)FAX_CONSTANTS.MAX_DIS_SIZE];
        /// <summary>
        /// nsf1_length and nsf2_length each count the used bytes of the array that follows them.
        /// </summary>
        public byte nsf1_length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)FAX_CONSTANTS.MAX_NSF_SIZE)]
        public byte[] nsf1 = new byte[(int)FAX_CONSTANTS.MAX_NSF_SIZE];
        public byte nsf2_length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)FAX_CONSTANTS.MAX_NSF_SIZE)]
        public byte[] nsf2 = new byte[(int)FAX_CONSTANTS.MAX_NSF_SIZE];
        /// <summary>
        /// IntPtr takes the pointer width of the process, matching a native handle on both 32-bit
        /// and 64-bit builds.
        /// </summary>
        public IntPtr wait_status_change_event = IntPtr.Zero;
    }
}
