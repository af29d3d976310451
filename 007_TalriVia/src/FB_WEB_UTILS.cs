/*
 * Declares sequential-layout structs and uint enums for native Windows security calls, covering
 * security buffers and handles, status codes, context request and return flags, package
 * capabilities and token user data. It also declares the logging interface a web server exposes
 * and static helpers built on it. The leveled helpers form one funnel: the brief, verbose and
 * debug wrappers pick a level, and the leveled write_log overloads drop anything above the
 * server's log_level and format the message. Every logging path ends in the server's own
 * write_log. Other helpers flatten exception chains, parse comma-delimited lists and detect
 * interrupted socket calls by walking inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml;


namespace TalriVia
{
	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct SECURITY_BUFFER_DESCRIPTOR
	{
		public uint ulVersion;
		/// <summary>
		/// Number of SECURITY_BUFFER entries in the native array that pBuffers points to; it must
		/// match that array's length.
		/// </summary>
		public uint cBuffers;
		public IntPtr pBuffers;
	}

	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct SECURITY_HANDLE
	{
		/// <summary>
		/// Pointer-sized so the layout matches in both 32- and 64-bit processes; the values are
		/// opaque and nothing shown here reads them.
		/// </summary>
		public IntPtr dwLower;
		public IntPtr dwUpper;
	}

	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct SECURITY_BUFFER
	{
		/// <summary>
		/// Byte length of the block at pvBuffer; BufferType tells the native call how to treat that
		/// block.
		/// </summary>
		public uint cbBuffer;
		public SECURITY_BUFFER_TYPE BufferType;
		public IntPtr pvBuffer;
	}

	/////////////////////////////////////////////////////////////////////////////

	internal enum SECURITY_BUFFER_TYPE : uint {
		/// <summary>
		/// These are native buffer type codes, so they must not be renumbered, and the uint base
		/// keeps BufferType four bytes wide in SECURITY_BUFFER.
		/// </summary>
		EMPTY							= 0,
		DATA							= 1,
		TOKEN							= 2,
		PKG_PARAMS						= 3,
		MISSING							= 4,
		EXTRA							= 5,
		STREAM_TRAILER					= 6,
		STREAM_HEADER					= 7,
		NEGOTIATION_INFO				= 8,
		PADDING							= 9,
		STREAM							= 10,
		MECHLIST						= 11,
		MECHLIST_SIGNATURE				= 12,
		TARGET							= 13,
		CHANNEL_BINDINGS				= 14,
	}

	/////////////////////////////////////////////////////////////////////////////

	internal enum SECURITY_DATA_REPRESENTATION : uint {
		/// <summary>
		/// NATIVE is a flag bit (0x10) while NETWORK is zero, so an unset value reads as NETWORK.
		/// </summary>
		NATIVE							= 0x00000010,
		NETWORK							= 0x00000000,
	}

	/////////////////////////////////////////////////////////////////////////////

	internal enum SECURITY_CREDENTIALS_USE : uint
	{
		INBOUND							= 0x00000001,
		OUTBOUND						= 0x00000002,
		/// <summary>
		/// BOTH is INBOUND | OUTBOUND (1 | 2 = 3).
		/// </summary>
		BOTH							= 0x00000003,
		DEFAULT							= 0x00000004,
	}

	/////////////////////////////////////////////////////////////////////////////

	[Flags]
	internal enum ACCEPT_SECURITY_CONTEXT_REQUEST_ATTRIBUTES : uint
	{
		/// <summary>
		/// Some bits differ from the returned set: CALL_LEVEL is 0x1000 here but 0x2000 in
		/// ACCEPT_SECURITY_CONTEXT_RETURN_ATTRIBUTES, and 0x2000 is FRAGMENT_SUPPLIED on this side,
		/// so values must not be cast between the two enums.
		/// </summary>
		NONE							= 0x00000000,
		DELEGATE						= 0x00000001,
		MUTUAL_AUTH						= 0x00000002,
		REPLAY_DETECT					= 0x00000004,
		SEQUENCE_DETECT					= 0x00000008,
		CONFIDENTIALITY					= 0x00000010,
		USE_SESSION_KEY					= 0x00000020,
		USE_DCE_STYLE					= 0x00000200,
		DATAGRAM						= 0x00000400,
		CONNECTION						= 0x00000800,
		CALL_LEVEL						= 0x00001000,
		EXTENDED_ERROR					= 0x00008000,
		STREAM							= 0x00010000,
		INTEGRITY						= 0x00020000,
		LICENSING						= 0x00040000,
		IDENTIFY						= 0x00080000,
		ALLOW_NULL_SESSION				= 0x00100000,
		ALLOW_NON_USER_LOGONS			= 0x00200000,
		ALLOW_CONTEXT_REPLAY			= 0x00400000,
		FRAGMENT_TO_FIT					= 0x00800000,
		FRAGMENT_SUPPLIED				= 0x00002000
	}

	/////////////////////////////////////////////////////////////////////////////

	[Flags]
	internal enum ACCEPT_SECURITY_CONTEXT_RETURN_ATTRIBUTES : uint
	{
		NONE							= 0x00000000,
		DELEGATE						= 0x00000001,
		MUTUAL_AUTH						= 0x00000002,
		REPLAY_DETECT					= 0x00000004,
		SEQUENCE_DETECT					= 0x00000008,
		CONFIDENTIALITY					= 0x00000010,
		USE_SESSION_KEY					= 0x00000020,
		ALLOCATED_MEMORY				= 0x00000100,
		USED_DCE_STYLE					= 0x00000200,
		DATAGRAM						= 0x00000400,
		CONNECTION						= 0x00000800,
		CALL_LEVEL						= 0x00002000,
		THIRD_LEG_FAILED				= 0x00004000,
		EXTENDED_ERROR					= 0x00008000,
		STREAM							= 0x00010000,
		INTEGRITY						= 0x00020000,
		LICENSING						= 0x00040000,
		IDENTIFY						= 0x00080000,
		NULL_SESSION					= 0x00100000,
		ALLOW_NON_USER_LOGONS			= 0x00200000,
		ALLOW_CONTEXT_REPLAY			= 0x00400000,
		FRAGMENT_ONLY					= 0x00800000
	}

	/////////////////////////////////////////////////////////////////////////////

	internal enum SECURITY_RETURN_VALUES : uint
	{
		/// <summary>
		/// Typed uint because codes such as 0x80090300 (2148074240) exceed int.MaxValue; codes with
		/// the top bit set are failures, while E_OK and the I_ codes are not.
		/// </summary>
		E_OK							= 0x00000000,
		E_INSUFFICIENT_MEMORY			= 0x80090300,
		E_INVALID_HANDLE				= 0x80090301,
		E_UNSUPPORTED_FUNCTION			= 0x80090302,
		E_TARGET_UNKNOWN				= 0x80090303,
		E_INTERNAL_ERROR				= 0x80090304,
		E_SECPKG_NOT_FOUND				= 0x80090305,
		E_NOT_OWNER						= 0x80090306,
		E_CANNOT_INSTALL				= 0x80090307,
		E_INVALID_TOKEN					= 0x80090308,
		E_CANNOT_PACK					= 0x80090309,
		E_QOP_NOT_SUPPORTED				= 0x8009030A,
		E_NO_IMPERSONATION				= 0x8009030B,
		E_LOGON_DENIED					= 0x8009030C,
		E_UNKNOWN_CREDENTIALS			= 0x8009030D,
		E_NO_CREDENTIALS				= 0x8009030E,
		E_MESSAGE_ALTERED				= 0x8009030F,
		E_OUT_OF_SEQUENCE				= 0x80090310,
		E_NO_AUTHENTICATING_AUTHORITY	= 0x80090311,
		I_CONTINUE_NEEDED				= 0x00090312,
		I_COMPLETE_NEEDED				= 0x00090313,
		I_COMPLETE_AND_CONTINUE			= 0x00090314,
		I_LOCAL_LOGON					= 0x00090315,
		E_BAD_PKGID						= 0x80090316,
		E_CONTEXT_EXPIRED				= 0x80090317,
		/// <summary>
		/// Differs from E_CONTEXT_EXPIRED only in the top bit, as do the two INCOMPLETE_CREDENTIALS
		/// codes, so compare whole values and never masked low bits.
		/// </summary>
		I_CONTEXT_EXPIRED				= 0x00090317,
		E_INCOMPLETE_MESSAGE			= 0x80090318,
		E_INCOMPLETE_CREDENTIALS		= 0x80090320,
		E_BUFFER_TOO_SMALL				= 0x80090321,
		I_INCOMPLETE_CREDENTIALS		= 0x00090320,
		/// <summary>
		/// Shares its low bits with E_BUFFER_TOO_SMALL (0x80090321), another pair told apart only
		/// by the top bit.
		/// </summary>
		I_RENEGOTIATE					= 0x00090321,
		E_WRONG_PRINCIPAL				= 0x80090322,
		I_NO_LSA_CONTEXT				= 0x00090323,
		E_TIME_SKEW						= 0x80090324,
		E_UNTRUSTED_ROOT				= 0x80090325,
		E_ILLEGAL_MESSAGE				= 0x80090326,
		E_CERT_UNKNOWN					= 0x80090327,
		E_CERT_EXPIRED					= 0x80090328,
		E_ENCRYPT_FAILURE				= 0x80090329,
		E_DECRYPT_FAILURE				= 0x80090330,
		E_ALGORITHM_MISMATCH			= 0x80090331,
		E_SECURITY_QOS_FAILED			= 0x80090332,
		E_UNFINISHED_CONTEXT_DELETED	= 0x80090333,
		E_NO_TGT_REPLY					= 0x80090334,
		E_NO_IP_ADDRESSES				= 0x80090335,
		E_WRONG_CREDENTIAL_HANDLE		= 0x80090336,
		E_CRYPTO_SYSTEM_INVALID			= 0x80090337,
		E_MAX_REFERRALS_EXCEEDED		= 0x80090338,
		E_MUST_BE_KDC					= 0x80090339,
		E_STRONG_CRYPTO_NOT_SUPPORTED	= 0x8009033A,
		E_TOO_MANY_PRINCIPALS			= 0x8009033B,
		E_NO_PA_DATA					= 0x8009033C,
		E_PKINIT_NAME_MISMATCH			= 0x8009033D,
		E_SMARTCARD_LOGON_REQUIRED		= 0x8009033E,
		E_SHUTDOWN_IN_PROGRESS			= 0x8009033F,
		E_KDC_INVALID_REQUEST			= 0x80090340,
		E_KDC_UNABLE_TO_REFER			= 0x80090341,
		E_KDC_UNKNOWN_ETYPE				= 0x80090342,
		E_UNSUPPORTED_PREAUTH			= 0x80090343,
		E_DELEGATION_REQUIRED			= 0x80090345,
		E_BAD_BINDINGS					= 0x80090346,
		E_MULTIPLE_ACCOUNTS				= 0x80090347,
		E_NO_KERB_KEY					= 0x80090348
	}

	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct SECURITY_PACKAGE_INFO
	{
		/// <summary>
		/// Field order and widths follow the native package info record; reordering them breaks
		/// marshalling.
		/// </summary>
		public SECURITY_PACKAGE_CAPABILITIES fCapabilities;
		public UInt16 wVersion;
		public UInt16 wRPCID;
		public uint cbMaxToken;
		/// <summary>
		/// With CharSet.Auto, LPTStr marshals these strings as UTF-16 pointers on Windows NT-family
		/// systems.
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]
		public string Name;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string Comment;
	}

	/////////////////////////////////////////////////////////////////////////////

	[Flags]
	internal enum SECURITY_PACKAGE_CAPABILITIES : uint
	{
		INTEGRITY						= 0x00000001,
		PRIVACY							= 0x00000002,
		TOKEN_ONLY						= 0x00000004,
		DATAGRAM						= 0x00000008,
		CONNECTION						= 0x00000010,
		MULTI_REQUIRED					= 0x00000020,
		CLIENT_ONLY						= 0x00000040,
		EXTENDED_ERROR					= 0x00000080,
		IMPERSONATION					= 0x00000100,
		ACCEPT_WIN32_NAME				= 0x00000200,
		STREAM							= 0x00000400,
		NEGOTIABLE						= 0x00000800,
		GSS_COMPATIBLE					= 0x00001000,
		LOGON							= 0x00002000,
		ASCII_BUFFERS					= 0x00004000,
		FRAGMENT						= 0x00008000,
		MUTUAL_AUTH						= 0x00010000,
		DELEGATION						= 0x00020000
	}

	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct TOKEN_USER
	{
		public SID_AND_ATTRIBUTES User;
	}

	/////////////////////////////////////////////////////////////////////////////

	internal enum TOKEN_INFORMATION_CLASS : uint
	{
		/// <summary>
		/// Later members count up implicitly from 1 (TokenGroups = 2 through TokenOrigin = 17), so
		/// inserting a member shifts every value after it.
		/// </summary>
		TokenUser = 1,
		TokenGroups,
		TokenPrivileges,
		TokenOwner,
		TokenPrimaryGroup,
		TokenDefaultDacl,
		TokenSource,
		TokenType,
		TokenImpersonationLevel,
		TokenStatistics,
		TokenRestrictedSids,
		TokenSessionId,
		TokenGroupsAndPrivileges,
		TokenSessionReference,
		TokenSandBoxInert,
		TokenAuditPolicy,
		TokenOrigin,
	}

	/////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct SID_AND_ATTRIBUTES
	{
		/// <summary>
		/// Raw pointer only; the SID bytes themselves are not held in this struct.
		/// </summary>
		public IntPtr Sid;
		public uint Attributes;
	}

	/////////////////////////////////////////////////////////////////////////////

	public enum FB_WEB_LOG_LEVEL {
		/// <summary>
		/// Ordered by verbosity: the helpers compare levels numerically and write a message when
		/// its level is at or below the server's level. A server at NONE therefore drops every
		/// BRIEF, VERBOSE and DEBUG message.
		/// </summary>
		NONE = 0,
		BRIEF = 1,
		VERBOSE = 2,
		DEBUG = 3,
	}

	/////////////////////////////////////////////////////////////////////////////

	public interface FB_WEB_SERVER_INTERFACE
	{
		string server_name { get; }
		string version_string { get; }
		string server_hdr_value { get; }
		FB_WEB_SITE web_site { get; }
		/// <summary>
		/// Threshold the leveled helpers read on each call, so a change takes effect on the next
		/// message.
		/// </summary>
		FB_WEB_LOG_LEVEL log_level { get; }
		/// <summary>
		/// Receives already formatted text; the brief, verbose and debug wrappers always pass null
		/// for debug.
		/// </summary>
		void write_log(string process, string message, string debug);
		bool process_http_request(FB_HTTP_REQUEST http_request);
	}

	/////////////////////////////////////////////////////////////////////////////

	public class FB_WEB_UTILS
	{
		/// <summary>
		/// Splits on commas, trims each piece and drops empty ones, keeping order and duplicates:
		/// "a, b,,a " gives [a, b, a]. Returns null rather than an empty list for null input or
		/// input like " , ", so callers must null-check.
		/// </summary>
		public static List<string> build_array_list_from_comma_delimited_string (string list_string)
		{
			if(list_string != null) {
				List<string> list = new List<string>();
				string tmp;
				foreach(string s in list_string.Split(',')){
					if((tmp = s.Trim()) != string.Empty)
						list.Add(tmp);
				}
				if(list.Count > 0)
					return list;
			}
			return null;
		}

		/// <summary>
		/// Returns true at the first exception in the InnerException chain that is exactly
		/// SocketException with ErrorCode 10004. Subclasses are not matched because the type test
		/// is exact. e must not be null, since the do-while calls GetType before testing.
		/// </summary>
		public static bool is_socket_blocking_operation_aborted_exception(Exception e)
		{
			do
			{
				if(e.GetType() == typeof(System.Net.Sockets.SocketException))
				{
					int code = ((System.Net.Sockets.SocketException)e).ErrorCode;
					if(code == 10004/*WSAEINTR*/)
						return true;
				}
				e = e.InnerException;

			}while(e != null);

			return false;
		}

		/// <summary>
		/// Writes unconditionally, ignoring log_level.
		/// </summary>
		public static void write_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message, string debug)
		{
			web_server.write_log(process, message, debug);
		}

		/// <summary>
		/// Formats before delegating; a malformed format string throws FormatException here. Note
		/// that debug comes before args.
		/// </summary>
		public static void write_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message_format, string debug, params object[] args)
		{
			web_server.write_log(process, string.Format(message_format, args), debug);
		}

		/// <summary>
		/// Example: a VERBOSE (2) message is dropped when the server is at BRIEF (1), and written
		/// at VERBOSE or DEBUG.
		/// </summary>
		public static void write_log(FB_WEB_SERVER_INTERFACE web_server, FB_WEB_LOG_LEVEL log_level, string process, string message, string debug)
		{
			if(log_level <= web_server.log_level)
				web_server.write_log(process, message, debug);
		}

		/// <summary>
		/// string.Format runs only after the level check passes, so filtered calls cost no
		/// formatting.
		/// </summary>
		public static void write_log(FB_WEB_SERVER_INTERFACE web_server, FB_WEB_LOG_LEVEL log_level, string process, string message_format, string debug, params object[] args)
		{
			if(log_level <= web_server.log_level)
				web_server.write_log(process, string.Format(message_format, args), debug);
		}

		/// <summary>
		/// Wraps the text in one Debug element and returns that element serialized with markup
		/// characters escaped. Returns null for null input or if building the document throws.
		/// </summary>
		public static string str_to_dbg_xml(string dbg_str)
		{
			if(dbg_str != null)
			{
				// XML requires the CRLF as well as other characters to be represented 
				// as entities otherwise the CLRF or character will be stripped out when the string is added the the xml document
				// This behavior may/does differ between XML versions.
				try
				{
					XmlDocument dbg_xml = new XmlDocument();
					dbg_xml.AppendChild(dbg_xml.CreateElement("Debug")).AppendChild(dbg_xml.CreateTextNode(dbg_str));
					return dbg_xml.OuterXml;
				}
				catch { }
			}
			return null;
		}

		/// <summary>
		/// Logs at BRIEF as "&lt;function&gt; exception: &lt;messages&gt;", joining the chain's
		/// messages outer to inner with "--&gt;", e.g. "Read failed--&gt;Connection reset". The
		/// full e.ToString() goes into debug as XML only when the server is at DEBUG; otherwise
		/// debug is null.
		/// </summary>
		public static void write_log_exception(FB_WEB_SERVER_INTERFACE web_server, string process, string function, Exception e)
		{
			// Checked first so the message chain is not built when logging is off; write_log
			// repeats the same BRIEF test.
			if(web_server.log_level >= FB_WEB_LOG_LEVEL.BRIEF)
			{
				StringBuilder msgs = new StringBuilder();
				for(Exception e2 = e; e2 != null; e2 = e2.InnerException)
				{
					if(msgs.Length > 0)
						msgs.Append("-->");
					msgs.Append(e2.Message);
				}
				// Binds to the leveled format overload: the debug text is the fifth argument and
				// function and msgs fill {0} and {1}, so braces inside exception messages are not
				// parsed as format items.
				write_log(web_server, FB_WEB_LOG_LEVEL.BRIEF, process, "{0} exception: {1}",
					web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG ? str_to_dbg_xml(e.ToString()) : null,
					function, msgs.ToString());
			}
		}
		/// <summary>
		/// Calls with three strings bind to this non-params overload, so message is passed through
		/// unformatted and may contain braces.
		/// </summary>
		public static void write_brief_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.BRIEF, process, message, null);
		}

		public static void write_brief_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message_format, params object[] args)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.BRIEF, process, message_format, null, args);
		}

		/// <summary>
		/// Written only when the server level is VERBOSE or DEBUG.
		/// </summary>
		public static void write_verbose_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.VERBOSE, process, message, null);
		}

		public static void write_verbose_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message_format, params object[] args)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.VERBOSE, process, message_format, null, args);
		}

		/// <summary>
		/// Written only when the server level is DEBUG.
		/// </summary>
		public static void write_debug_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.DEBUG, process, message, null);
		}

		public static void write_debug_log(FB_WEB_SERVER_INTERFACE web_server, string process, string message_format, params object[] args)
		{
			write_log(web_server, FB_WEB_LOG_LEVEL.DEBUG, process, message_format, null, args);
		}
	}
}
