using System;

namespace TalriVia
{
	/// <summary>
	/// Message classes. A message number holds its class in bits 16-31, its index in bits 8-15
	/// and its severity in the low byte; the loader counts severity 0 or 3 as a successful
	/// load and 1, 2 or 3 as a successful unload. The enum type name is the class name looked
	/// up in Messages.xml.
	/// </summary>
	public enum FB_MSG_CLASSES : uint
	{
		GENERIC = 0x0100,
		DOTNET_FB_UTIL_MSG_CLASS = 0x0101,
		VERIFY = 0x0102,
		FAX_DEVICE = 0x0103,
		FBCLASS_FB_DLL = 0x0104,
		WEB_SERVER = 0x0105,
		DOTFAX_PLUGIN = 0x0106,
		DOTFAX = 0x0107,
		PLUGIN_FAX = 0x0108,
		IPFS = 0x0109,
		USER_SERVICE = 0x010A,
		DOTNET_UNKNOWN_MSG_CLASS = 0xFFFF
	}

	public enum GENERIC_MSG_CLASS : uint
	{
		UNKNOWN = 0x0100000A,
		SUCCESS = 0x01000100,
		UNLOAD = 0x01000201,
		NOT_LOADED = 0x01000304,
		ALREADY_LOADED = 0x01000404,
		CANT_OPEN_REGISTRY_KEY = 0x01000504,
		FBMSG_GENERIC_CLASS = 0x01000600,
		PLUGIN_INIT_SUCCESSFUL = 0x01000700,
		PLUGIN_TERMINATION_SUCCESSFUL = 0x01000801,
		PLUGIN_INIT_RUNNING = 0x01000904,
		PLUGIN_INIT_UNLOADED = 0x01000A04
	}

	public enum HTTP_SERVICE_MSG_CLASS : uint
	{
		BEGIN = 0x01050000,
		CONFIG_FILE_FAILURE = 0x01050104,
		EXCEPTION = 0x01050204,
		INTERFACE_REG_FAILURE = 0x01050304,
		CANT_LOAD_INI_FILE = 0x01050404,
		NO_LOG_FILE_PATH = 0x01050504,
		CANT_READ_CFG_FILE_ELEMENT = 0x01050604,
		IIS_SERVICE_CONFIG_ERROR = 0x01050704,
		IIS_SERVICE_CONFIG_FILE_ERROR = 0x01050804,
		IIS_SERVICE_CONFIG_MISSING_ERROR = 0x01050904
	}

	public enum DOTFAX_PLUGIN_MSG_CLASS : uint
	{
		DOTFAX_PLUGIN_SIGNON_MSG = 0x01060100
	}

	public enum VERIFY_MSG_CLASS : uint
	{
		FUNCTION_CALL_FAILED = 0x01020104
	}

	public enum FAX_DEVICE_MSG_CLASS : uint
	{
		CANT_FINISH_COMMAND_WHIILE_NOT_ENABLED = 0x01030104
	}

	public enum USER_SERVICE_MSG_CLASS : uint
	{
		NOT_AUTH = 0x010A0104,
		PERMISSION_DENIED = 0x010A0204
	}

	public enum GENERIC_MSG_NUM : uint
	{
		FBMSG_PRESS_CTRL_C = 0x01000B00
	}

	/// <summary>
	/// PLUGIN_FAX results returned to the native fax server; OK must be 0.
	/// </summary>
	public enum PLUGIN_FAX_MSG_CLASS : uint
	{
		OK = 0,
		IN_USE = 0x01080104,
		NO_SUCH_DEVICE = 0x01080204,
		INTERNAL_ERROR = 0x01080304,
		DLL_OUT_OF_MEMORY = 0x01080404,
		BUSY = 0x01080504,
		EXCEPTION_UNKNOWN_ERROR = 0x01080604
	}

	/// <summary>
	/// IPFS errors; err_30061 is the status number the IPFS peers exchange for an unknown remote error.
	/// </summary>
	public enum IPFS_MSG_CLASS : uint
	{
		NoConfigOption = 0x01090104,
		ConfigFileNotFound = 0x01090204,
		UnknownException = 0x01090304,
		err_30061_IPFC_AN_UNKNOWN_REMOTE_ERR = 30061
	}

	public enum DOTNET_FB_UTIL_MSG_CLASS : uint
	{
		SUCCESS = 0x01010000,
		DLLIMPORT_CALL_FAILED = 0x01010104,
		RESULT_ELEMENT_NOT_FOUND = 0x01010204
	}

	/// <summary>
	/// Any message enum is unboxed through this type to get its number.
	/// </summary>
	public enum DUMMY_UINT_ENUM : uint
	{
		DUMMY_UINT_ENUM_MAX = 0xFFFFFFFF
	}

	public enum MESSAGE_DLL_RETURN : uint
	{
		ORES_FOUND_REQUESTED_RESOURCE_MESSAGE_STR = 0,
		OK = ORES_FOUND_REQUESTED_RESOURCE_MESSAGE_STR,
		ORES_FOUND_UNKNOWN_RESOURCE_MESSAGE_STR = 1
	}

	public enum FB_SEND_ERROR_TYPE : uint
	{
		SUCCESS = 0,
		BUSY,
		NO_DIAL_TONE,
		NO_ANSWER,
		RETRYABLE,
		DOCUMENT_CONVERSION,
		VOICE_ANSWERED,
		ABORTED,
		NON_RETRYABLE,
		SET_USER_ABORT = ABORTED
	}
}
