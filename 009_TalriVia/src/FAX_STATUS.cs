/*
 * Mirrors the native FAX_STATUS record in sequential ANSI layout: the mode and protocol state, the
 * modem rates, the page, timer and error counters, and the current image and transfer types of one
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
    /// <summary>
    /// The status of a fax call, laid out as the native fax_comm FAX_STATUS. status_delta_bits
    /// marks the fields changed since the reader last cleared it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class FAX_STATUS
    {
        public FAX_STATUS_DELTA_BITS status_delta_bits;
        public FAX_STATUS_MODE mode;
        public FAX_COMMAND_STATE command_state;
        public FAX_PROTOCOL_STATE protocol_state;
        /// <summary>
        /// The three rate fields use FaxComm.FAX_BAUD_RATE, a uint enum, so each one takes four
        /// bytes in the layout.
        /// </summary>
        public FaxComm.FAX_BAUD_RATE baud_rate;
        public FaxComm.FAX_BAUD_RATE highest_image_rate;
        public FaxComm.FAX_BAUD_RATE lowest_image_rate;
        /// <summary>
        /// The ushort counters take two bytes each, so changing their type shifts every later
        /// field.
        /// </summary>
        public ushort max_image_transfer_size;
        public ushort transfer_page_number;
        public ushort page_count;
        public ushort connect_seconds;
        public ushort dial_seconds;
        public ushort v21_frame_error_count;
        public ushort ecm_frame_error_count;
        public ushort rtn_count;
        public ushort rtp_count;
        public uint error_code;
        public uint extended_error_code;
        public uint modulation_page_bytes_sent;
        public uint end_of_page_scan_line_count;
        public uint end_of_page_bad_scan_line_count;
        public FAX_IMAGE_TYPES current_image_type;
        public FAX_TRANSFER_TYPES current_transfer_type;
        /// <summary>
        /// LPStr fields are native ANSI string pointers; marshaling to managed code turns them into
        /// strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string sip_call_id_str_ptr;
        [MarshalAs(UnmanagedType.LPStr)]
        public string referred_by_str_ptr;
    }
}
