// Stand-in for the porta SIP/T.38 fax engine's configuration types (porta_fax_dotnet, a C++/CLI assembly Mono can't load).
using System;

namespace porta_fax_dotnet
{
	[Flags]
	public enum PORTA_FAX_CONFIG_MODES : uint
	{
		PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION = 0x0001,
		PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE = 0x0002,
	}

	[Flags]
	public enum AUDIO_TYPES : uint
	{
		AUDIO_TYPE_G711_ALAW = 0x0001,
		AUDIO_TYPE_G711_MUNLAW = 0x0002,
		AUDIO_TYPE_G729 = 0x0004,
	}

	/// <summary>
	/// The settings the engine reads: port counts by direction, modes, audio types and the SIP registrar.
	/// </summary>
	public struct PORTA_FAX_CONFIG_UNMANAGED
	{
		public uint receive_device_count;
		public uint send_device_count;
		public uint send_and_receive_device_count;
		public PORTA_FAX_CONFIG_MODES mode;
		public AUDIO_TYPES allowed_audio_types;
		public TalriVia.TRANSFER_TYPES allowed_transfer_types;
		public TalriVia.IMAGE_TYPES allowed_image_types;
		public string sip_registrar_str;
		public string sip_registrar_user_name_str;
		public string sip_registrar_password_str;
	}

	/// <summary>
	/// One SIP gateway the engine sends through: its address, how many calls it takes, and its login.
	/// </summary>
	public class PORTA_FAX_SIP_REMOTE
	{
		public string gateway_address_str;
		public uint capacity;
		public string user_name_str;
		public string password_str;
	}

	public class PORTA_FAX_CONFIG
	{
		public PORTA_FAX_CONFIG_UNMANAGED config_unmanaged;
		public PORTA_FAX_SIP_REMOTE[] sip_remotes_array;
	}
}
