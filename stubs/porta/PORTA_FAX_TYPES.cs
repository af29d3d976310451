// Stand-in for the porta SIP/T.38 fax engine (porta_fax_dotnet, a C++/CLI assembly Mono can't load): the session parameter, status and enum types the DotFax porta back end uses.
using System;

namespace TalriVia
{
	/// <summary>
	/// Start-up parameters of the engine; this stand-in has no SIP stack and reads none of them.
	/// </summary>
	public class PORTA_FAX_INIT_PARAMS
	{
	}

	[Flags]
	public enum TRANSFER_TYPES : uint
	{
		T30 = 0x0001,
		T38 = 0x0002,
		MEET_ME = 0x0004,
		SNIFFER = 0x0008,
	}

	/// <summary>
	/// Vertical resolution and page width pairs.
	/// </summary>
	[Flags]
	public enum IMAGE_TYPES : uint
	{
		NORMAL_RES_NORMAL_WIDTH = 0x0001,
		NORMAL_RES_A4_WIDTH = 0x0002,
		NORMAL_RES_B4_WIDTH = 0x0004,
		FINE_RES_NORMAL_WIDTH = 0x0008,
		FINE_RES_A4_WIDTH = 0x0010,
		FINE_RES_B4_WIDTH = 0x0020,
		SUPERFINE_RES_NORMAL_WIDTH = 0x0040,
		SUPERFINE_RES_A4_WIDTH = 0x0080,
		SUPERFINE_RES_B4_WIDTH = 0x0100,
		F300_RES_NORMAL_WIDTH = 0x0200,
		F300_RES_A4_WIDTH = 0x0400,
		F300_RES_B4_WIDTH = 0x0800,
	}

	/// <summary>
	/// The image type groups of the T.30 standard, fine and superfine resolutions.
	/// </summary>
	public static class PORTA_IMAGE_TYPES
	{
		public const IMAGE_TYPES SG3 = IMAGE_TYPES.NORMAL_RES_NORMAL_WIDTH | IMAGE_TYPES.NORMAL_RES_A4_WIDTH | IMAGE_TYPES.NORMAL_RES_B4_WIDTH;
		public const IMAGE_TYPES SC3 = IMAGE_TYPES.FINE_RES_NORMAL_WIDTH | IMAGE_TYPES.FINE_RES_A4_WIDTH | IMAGE_TYPES.FINE_RES_B4_WIDTH;
		public const IMAGE_TYPES SM3 = IMAGE_TYPES.SUPERFINE_RES_NORMAL_WIDTH | IMAGE_TYPES.SUPERFINE_RES_A4_WIDTH | IMAGE_TYPES.SUPERFINE_RES_B4_WIDTH |
			IMAGE_TYPES.F300_RES_NORMAL_WIDTH | IMAGE_TYPES.F300_RES_A4_WIDTH | IMAGE_TYPES.F300_RES_B4_WIDTH;
	}

	[Flags]
	public enum PORTA_AUDIO_TYPES : uint
	{
		G711_ALAW_TYPE = 0x0001,
		G711_MULAW_TYPE = 0x0002,
		XBOX_TYPE = 0x0004,
	}

	/// <summary>
	/// What a session's host is asked to do through its SIGNAL_ACTION_NEEDED_CALLBACK.
	/// </summary>
	[Flags]
	public enum ACTIONS : uint
	{
		DEBUG_DATA_NEEDED = 0x0001,
		STATUS_NEEDED = 0x0002,
		AUDIO_DATA_NEEDED = 0x0004,
		HAVE_RECEIVE_IMAGE_DATA = 0x0008,
		NEED_SEND_IMAGE_DATA = 0x0010,
		HAVE_RECEIVED_T30_FRAME = 0x0020,
		RELEASE_HOLDUP = 0x0040,
		START_END_SESSION = 0x0080,
		DONE = 0x0100,
	}

	public enum HOLDUP_MODE : uint
	{
		NEED_RECEIVER_ACCEPT = 1,
		REJECT = 2,
	}

	/// <summary>
	/// T.30 frame control fields (the X bit, bit 0, cleared). DIS and DCS name the identity
	/// frames sent with them (CSI and TSI), EDIS the DIS capabilities frame itself.
	/// </summary>
	public enum T30_FRAME_ID : byte
	{
		NSF = 0x20,
		DIS = 0x40,
		DCS = 0x42,
		SUB = 0xC2,
		EDIS = 0x80,
	}

	public enum PROTOCOL_STATE : uint
	{
		NONE = 0,
		RESYNCING,
		ESTABLISHING_SEND_MODEM_PARMS,
		ESTABLISHING_SEND_TRAINING,
		TRANSFERRING_IMAGE_DATA,
		TRANSFERRING_ECM_COMMAND_DATA,
		RECEIVING_RESPONSE,
		SENDING_RESPONSE,
		GENERATING_TONE,
	}

	[Flags]
	public enum PORTA_FAX_STATUS_DELTA_BITS : uint
	{
		MODE = 0x0001,
		PROTOCOL_STATE = 0x0002,
		BAUD_RATE = 0x0004,
		PAGE_NUMBER = 0x0008,
		ERROR_CODE = 0x0010,
		CONNECT_SECONDS = 0x0020,
		DIAL_SECONDS = 0x0040,
		CURRENT_IMAGE_TYPE = 0x0080,
		CURRENT_TRANSFER_TYPE = 0x0100,
		CURRENT_AUDIO_TYPE = 0x0200,
		IMAGE_PAGE_BYTES_SENT = 0x0400,
		ERROR_COUNTS = 0x0800,
	}

	/// <summary>
	/// A T.30 or SIP result code of a session; 0 is success.
	/// </summary>
	public struct T30_ERROR
	{
		uint value;

		public T30_ERROR(uint value)
		{
			this.value = value;
		}

		public static explicit operator T30_ERROR(uint value)
		{
			return new T30_ERROR(value);
		}

		public static implicit operator uint(T30_ERROR error)
		{
			return error.value;
		}
	}

	/// <summary>
	/// The SIP side of a session, and what it may transfer.
	/// </summary>
	public class PORTA_FAX_SESSION_PARAMS
	{
		public TRANSFER_TYPES allowed_transfer_types;
		public IMAGE_TYPES allowed_image_types;
		public IntPtr allowed_image_types_array = IntPtr.Zero;
		public uint allowed_image_types_array_length;
		public string sip_request_uri_str;
		public string sip_from_uri_str;
		public string sip_to_uri_str;
		public string sip_diversion_str;
		public string sip_user_name_str;
		public string sip_password_str;
		public string sip_custom_tags_str;
		public string sip_call_id_value_str;
		public string sip_referred_by_str;
		public string device_name_str;
	}

	/// <summary>
	/// A session's status; status_delta_bits marks what changed since the host last read it.
	/// </summary>
	public class PORTA_FAX_STATUS
	{
		public PORTA_FAX_STATUS_DELTA_BITS status_delta_bits;
		public PortaFax.SESSION_STATUS_MODE_BITS mode;
		public PROTOCOL_STATE protocol_state;
		public uint baud_rate;
		public uint highest_image_rate;
		public uint lowest_image_rate;
		public uint page_number;
		public uint error_code;
		public uint extended_error_code;
		public uint connect_seconds;
		public uint dial_seconds;
		public IMAGE_TYPES current_image_type;
		public TRANSFER_TYPES current_transfer_type;
		public PORTA_AUDIO_TYPES current_audio_type;
		public uint image_page_bytes_sent;
		public uint v21_frame_error_count;
		public uint ecm_frame_error_count;
		public uint rtn_count;
		public uint rtp_count;

		internal PORTA_FAX_STATUS clone()
		{
			return (PORTA_FAX_STATUS)MemberwiseClone();
		}
	}
}

namespace PortaFax
{
	[Flags]
	public enum SESSION_STATUS_MODE_BITS : uint
	{
		IN_CALLED_STATE = 0x0001,
		IN_HANGUP_STATE = 0x0002,
	}
}
