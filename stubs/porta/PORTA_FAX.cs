// Stand-in for the porta SIP/T.38 fax engine (porta_fax_dotnet, a C++/CLI assembly Mono can't load): the engine, with no SIP stack. It plays the far end of every call: the call a send session places comes back in to the engine as a receive session, and what the sender writes is given to the receiver page by page, through the callbacks the host registered.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using porta_fax_dotnet;

namespace TalriVia
{
	public class PORTA_FAX
	{
		public delegate int GET_OPTIONAL_SEND_T30_FRAME_CALLBACK(T30_FRAME_ID frame_id, IntPtr frame_ptr);
		public delegate void SIGNAL_ACTION_NEEDED_CALLBACK(ACTIONS action);
		public delegate UInt32 START_RECEIVE_SESSION_CALLBACK(PORTA_HOST_SESSION porta_host_session, PORTA_FAX_SESSION_PARAMS session_params, out GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback, out SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback);
		public delegate UInt32 START_SEND_SESSION_CALLBACK(PORTA_HOST_SESSION porta_host_session, PORTA_FAX_SESSION_PARAMS session_params, out GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_optional_send_t30_frame_callback, out SIGNAL_ACTION_NEEDED_CALLBACK signal_action_needed_callback);
		public delegate void SHUTDOWN_COMPLETION_CALLBACK();

		// Call results, numbers the product's send error classes know (008 FB_MSG.get_send_error_type).
		internal const uint ERROR_BUSY = 30245u;            // no port free to take the call
		internal const uint ERROR_NO_ANSWER = 30247u;       // the called side refused the call
		internal const uint ERROR_LINE_DROPPED = 30209u;    // the other side hung up during the call
		internal const uint ERROR_NOT_COMPATIBLE = 30220u;  // no image or transfer type in common

		public PORTA_FAX_CONFIG config;

		internal readonly object engine_lock = new object();
		internal List<PORTA_HOST_SESSION> sessions = new List<PORTA_HOST_SESSION>();
		START_RECEIVE_SESSION_CALLBACK start_receive_session_callback;
		START_SEND_SESSION_CALLBACK start_send_session_callback;
		SIGNAL_ACTION_NEEDED_CALLBACK global_signal_action_needed_callback;
		Queue<string> global_debug_data = new Queue<string>();
		int call_count;

		public void init_porta_fax(PORTA_FAX_CONFIG config, PORTA_FAX_INIT_PARAMS init_params, START_RECEIVE_SESSION_CALLBACK start_receive_session_callback, START_SEND_SESSION_CALLBACK start_send_session_callback, SIGNAL_ACTION_NEEDED_CALLBACK global_signal_action_needed_callback)
		{
			this.config = config;
			this.start_receive_session_callback = start_receive_session_callback;
			this.start_send_session_callback = start_send_session_callback;
			this.global_signal_action_needed_callback = global_signal_action_needed_callback;
			global_debug_write(string.Format("porta fax started: {0} send, {1} send and receive, {2} receive devices",
				config.config_unmanaged.send_device_count, config.config_unmanaged.send_and_receive_device_count, config.config_unmanaged.receive_device_count));
		}

		internal void global_debug_write(string str)
		{
			lock (global_debug_data)
				global_debug_data.Enqueue(str);
			if (global_signal_action_needed_callback != null)
				global_signal_action_needed_callback(ACTIONS.DEBUG_DATA_NEEDED);
		}

		public string read_global_debug_data()
		{
			lock (global_debug_data)
				return global_debug_data.Count > 0 ? global_debug_data.Dequeue() : null;
		}

		/// <summary>
		/// Places the call of a send session. The call is answered by this engine itself, which
		/// offers it to the host as an incoming call on another port. Returns 0 when the session
		/// started; how the call goes is then told through the session's status.
		/// </summary>
		public UInt32 start_send_session(PORTA_HOST_SESSION porta_host_session, PORTA_FAX_SESSION_PARAMS session_params, out UInt32 extended_error_code, bool use_registrar)
		{
			GET_OPTIONAL_SEND_T30_FRAME_CALLBACK get_frame;
			SIGNAL_ACTION_NEEDED_CALLBACK signal;
			UInt32 result;
			int call_number;

			extended_error_code = 0;
			lock (engine_lock)
				call_number = ++call_count;
			session_params.sip_call_id_value_str = Guid.NewGuid().ToString("N") + "@porta_fax";
			session_params.device_name_str = "PORTA_FAX_OUT_" + call_number;
			porta_host_session.session_params = session_params;
			if ((result = start_send_session_callback(porta_host_session, session_params, out get_frame, out signal)) != 0)
				return result;
			porta_host_session.start(get_frame, signal);
			porta_host_session.debug_write("INVITE " + session_params.sip_request_uri_str + " from " + session_params.sip_from_uri_str);

			PORTA_HOST_SESSION far_session = new PORTA_HOST_SESSION(this);
			PORTA_FAX_SESSION_PARAMS far_params = new PORTA_FAX_SESSION_PARAMS();

			far_params.sip_request_uri_str = session_params.sip_request_uri_str;
			far_params.sip_to_uri_str = session_params.sip_request_uri_str;
			far_params.sip_from_uri_str = session_params.sip_from_uri_str;
			far_params.sip_call_id_value_str = session_params.sip_call_id_value_str;
			far_params.allowed_transfer_types = session_params.allowed_transfer_types & ~TRANSFER_TYPES.SNIFFER;
			far_params.allowed_image_types = session_params.allowed_image_types;
			far_params.device_name_str = "PORTA_FAX_IN_" + call_number;
			far_session.session_params = far_params;
			porta_host_session.peer = far_session;
			far_session.peer = porta_host_session;

			if (start_receive_session_callback(far_session, far_params, out get_frame, out signal) != 0)
			{
				far_session.peer = null;
				porta_host_session.hang_up(ERROR_BUSY);
				return 0;
			}
			far_session.start(get_frame, signal);
			far_session.debug_write("incoming call " + far_params.sip_request_uri_str + " from " + far_params.sip_from_uri_str);
			porta_host_session.set_status(PORTA_FAX_STATUS_DELTA_BITS.MODE, status => status.mode |= PortaFax.SESSION_STATUS_MODE_BITS.IN_CALLED_STATE, 0);
			far_session.set_status(PORTA_FAX_STATUS_DELTA_BITS.MODE, status => status.mode |= PortaFax.SESSION_STATUS_MODE_BITS.IN_CALLED_STATE, ACTIONS.RELEASE_HOLDUP);
			return 0;
		}

		/// <summary>
		/// Hangs up every call still up, then reports the shutdown complete.
		/// </summary>
		public void shutdown_porta_fax(SHUTDOWN_COMPLETION_CALLBACK shutdown_completion_callback)
		{
			PORTA_HOST_SESSION[] sessions_up;

			lock (engine_lock)
				sessions_up = sessions.ToArray();
			foreach (PORTA_HOST_SESSION session in sessions_up)
				session.hang_up(ERROR_LINE_DROPPED);
			shutdown_completion_callback();
		}

		public void close()
		{
			global_signal_action_needed_callback = null;
		}

		/// <summary>
		/// T.30 identity frames carry 20 characters, last character first, padded with spaces,
		/// after the three header bytes.
		/// </summary>
		public void copy_string_to_backwards_frame_id_unmanaged(IntPtr frame_ptr, string str, int length)
		{
			for (int i = 0; i < length; i++)
				Marshal.WriteByte(frame_ptr, 3 + length - 1 - i, (byte)(i < str.Length ? str[i] : ' '));
		}

		public void copy_backwards_frame_id_to_string_unmanaged(IntPtr frame_ptr, uint frame_length, StringBuilder sb, int length)
		{
			int count = Math.Min(length, (int)frame_length - 3);

			sb.Length = 0;
			for (int i = count - 1; i >= 0; i--)
				sb.Append((char)Marshal.ReadByte(frame_ptr, 3 + i));
			string str = sb.ToString().Trim();
			sb.Length = 0;
			sb.Append(str);
		}
	}
}
