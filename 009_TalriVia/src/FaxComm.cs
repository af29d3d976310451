/*
 * Lets code written with the fax_comm names, such as FaxComm.FAX_STATUS_MODE.RINGING, compile
 * against the TalriVia enums. FAX_BAUD_RATE is declared here as a real enum. Each nested static
 * class holds consts typed as the TalriVia enum, so its values compare with FAX_STATUS fields or
 * combine with them without casts.
 */
using System;

namespace TalriVia
{
    /// <summary>
    /// The fax_comm names as the porta fax session writes them (FaxComm.FAX_STATUS_MODE.X, ...):
    /// each one is the fb_defs member of the same meaning.
    /// </summary>
    public static class FaxComm
    {
        /// <summary>
        /// Modem rates of FAX_STATUS (baud_rate, highest_image_rate, lowest_image_rate), in bits per second.
        /// </summary>
        public enum FAX_BAUD_RATE : uint
        {
            /// <summary>
            /// Only UNKNOWN is named here. Any other rate, such as 14400, is still held by the uint
            /// enum as its number.
            /// </summary>
            UNKNOWN = 0
        }

        /// <summary>
        /// A static class rather than an enum lets this name sit beside TalriVia.FAX_STATUS_MODE.
        /// Inside it, the bare name would resolve to this nested class, so every value needs the
        /// full TalriVia. prefix.
        /// </summary>
        public static class FAX_STATUS_MODE
        {
            /// <summary>
            /// Each const is copied into the code that uses it when that code compiles, so a
            /// changed TalriVia value only reaches callers when they are recompiled.
            /// </summary>
            public const TalriVia.FAX_STATUS_MODE TERMINATED = TalriVia.FAX_STATUS_MODE.TERMINATED;
            public const TalriVia.FAX_STATUS_MODE RINGING = TalriVia.FAX_STATUS_MODE.RINGING;
            public const TalriVia.FAX_STATUS_MODE HANGING_UP = TalriVia.FAX_STATUS_MODE.HANGING_UP;
            public const TalriVia.FAX_STATUS_MODE COPY_QUALITY_OK = TalriVia.FAX_STATUS_MODE.COPY_QUALITY_OK;
            public const TalriVia.FAX_STATUS_MODE OVERFLOW_OCCURRED = TalriVia.FAX_STATUS_MODE.OVERFLOW_OCCURRED;
            public const TalriVia.FAX_STATUS_MODE END_OF_PAGE_OK = TalriVia.FAX_STATUS_MODE.END_OF_PAGE_OK;
        }

        /// <summary>
        /// These values can be OR'ed together and tested with &amp; against
        /// FAX_STATUS.status_delta_bits to see which fields changed.
        /// </summary>
        public static class FAX_STATUS_DELTA_BITS
        {
            public const TalriVia.FAX_STATUS_DELTA_BITS MODE = TalriVia.FAX_STATUS_DELTA_BITS.MODE;
            public const TalriVia.FAX_STATUS_DELTA_BITS PROTOCOL_STATE = TalriVia.FAX_STATUS_DELTA_BITS.PROTOCOL_STATE;
            public const TalriVia.FAX_STATUS_DELTA_BITS MODEM_PARMS = TalriVia.FAX_STATUS_DELTA_BITS.MODEM_PARMS;
            public const TalriVia.FAX_STATUS_DELTA_BITS PAGE_COUNT = TalriVia.FAX_STATUS_DELTA_BITS.PAGE_COUNT;
            public const TalriVia.FAX_STATUS_DELTA_BITS ERROR_CODE = TalriVia.FAX_STATUS_DELTA_BITS.ERROR_CODE;
            public const TalriVia.FAX_STATUS_DELTA_BITS TIMERS = TalriVia.FAX_STATUS_DELTA_BITS.TIMERS;
            public const TalriVia.FAX_STATUS_DELTA_BITS CURRENT_IMAGE_TYPE = TalriVia.FAX_STATUS_DELTA_BITS.CURRENT_IMAGE_TYPE;
            public const TalriVia.FAX_STATUS_DELTA_BITS CURRENT_TRANSFER_TYPE = TalriVia.FAX_STATUS_DELTA_BITS.CURRENT_TRANSFER_TYPE;
            public const TalriVia.FAX_STATUS_DELTA_BITS ERROR_COUNTS = TalriVia.FAX_STATUS_DELTA_BITS.ERROR_COUNTS;
            public const TalriVia.FAX_STATUS_DELTA_BITS MODULATION_PAGE_BYTES_SENT = TalriVia.FAX_STATUS_DELTA_BITS.MODULATION_PAGE_BYTES_SENT;
            public const TalriVia.FAX_STATUS_DELTA_BITS TRANSFER_PAGE_NUMBER = TalriVia.FAX_STATUS_DELTA_BITS.TRANSFER_PAGE_NUMBER;
        }

        /// <summary>
        /// Values for comparing against FAX_STATUS.protocol_state; only these states have a name
        /// under FaxComm.
        /// </summary>
        public static class FAX_PROTOCOL_STATE
        {
            public const TalriVia.FAX_PROTOCOL_STATE RESYNCING = TalriVia.FAX_PROTOCOL_STATE.RESYNCING;
            public const TalriVia.FAX_PROTOCOL_STATE ESTABLISHING_SEND_MODEM_PARMS = TalriVia.FAX_PROTOCOL_STATE.ESTABLISHING_SEND_MODEM_PARMS;
            public const TalriVia.FAX_PROTOCOL_STATE ESTABLISHING_SEND_TRAINING = TalriVia.FAX_PROTOCOL_STATE.ESTABLISHING_SEND_TRAINING;
            public const TalriVia.FAX_PROTOCOL_STATE TRANSFERRING_IMAGE_DATA = TalriVia.FAX_PROTOCOL_STATE.TRANSFERRING_IMAGE_DATA;
            public const TalriVia.FAX_PROTOCOL_STATE TRANSFERRING_ECM_COMMAND_DATA = TalriVia.FAX_PROTOCOL_STATE.TRANSFERRING_ECM_COMMAND_DATA;
            public const TalriVia.FAX_PROTOCOL_STATE RECEIVING_RESPONSE = TalriVia.FAX_PROTOCOL_STATE.RECEIVING_RESPONSE;
            public const TalriVia.FAX_PROTOCOL_STATE SENDING_RESPONSE = TalriVia.FAX_PROTOCOL_STATE.SENDING_RESPONSE;
            public const TalriVia.FAX_PROTOCOL_STATE GENERATING_TONE = TalriVia.FAX_PROTOCOL_STATE.GENERATING_TONE;
        }
    }
}
