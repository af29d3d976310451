using System;

namespace TalriVia
{
    /// <summary>
    /// The fax_comm names as the direct driver back-end writes them: device mode bits (tested on
    /// fax_device.mode) and status mode bits (tested on fax_status.mode).
    /// </summary>
    public static class FAX_MODE
    {
        public const FAX_DEVICE_MODE RECV_CAPABLE_MASK = FAX_DEVICE_MODE.RECEIVE_CAPABLE_MASK;
        public const FAX_DEVICE_MODE XMT_CAPABLE_MASK = FAX_DEVICE_MODE.SEND_CAPABLE_MASK;
        public const FAX_STATUS_MODE IDLE_MASK = FAX_STATUS_MODE.DONE;
        public const FAX_STATUS_MODE RING_DETECTED = FAX_STATUS_MODE.RINGING;
        public const FAX_STATUS_MODE BODY_MASK = FAX_STATUS_MODE.END_OF_PAGE_OK;
    }
}
